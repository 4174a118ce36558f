/*
 * Owns one native pointer and frees it through Module1.DeleteNative; both Dispose paths,
 * ReleasePointer and FinalizePointer all make that same call.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
  internal class NativeHandle : context_node_base, IDisposable
  {
    private unsafe sbyte* _ptr;

    private unsafe void ReleasePointer()
    {
      Module1.DeleteNative(this._ptr);
    }

    private unsafe void FinalizePointer()
    {
      Module1.DeleteNative(this._ptr);
    }

    /// <summary>
    /// Both branches free _ptr, so release does not depend on whether the call came from Dispose.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Module1.DeleteNative(this._ptr);
      }
      else
      {
        this.FinalizePointer();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
