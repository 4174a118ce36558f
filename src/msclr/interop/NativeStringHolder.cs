/*
 * Copies a managed string into unmanaged UTF-16 memory, writes its address through the caller's
 * pointer and frees that memory on Dispose.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
  internal class NativeStringHolder : context_node_base, IDisposable
  {
    private IntPtr _ip;

    /// <summary>
    /// StringToHGlobalUni adds a terminating null; for a null string it yields IntPtr.Zero, so the
    /// caller receives a null pointer. The pointer stays valid only until Dispose.
    /// </summary>
    public unsafe NativeStringHolder(char** _to_object, string _from_object)
    {
      this._ip = Marshal.StringToHGlobalUni(_from_object);
      *_to_object = (char*) this._ip.ToPointer();
    }

    private void ReleaseString()
    {
      this.FreeString();
    }

    private void FreeString()
    {
      // Zero means nothing was allocated, so there is nothing to free.
      if (this._ip == IntPtr.Zero)
        return;
      Marshal.FreeHGlobal(this._ip);
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        this.FreeString();
      else
        this.FreeString();
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
