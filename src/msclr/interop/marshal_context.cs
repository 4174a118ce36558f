/*
 * Keeps a list of objects and disposes each disposable one when the context itself is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
  internal class marshal_context : IDisposable
  {
    internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

    public marshal_context()
    {
    }

    /// <summary>
    /// Disposes items in list order from first to last, skips any that are not IDisposable and
    /// leaves the list unchanged.
    /// </summary>
    private void CleanUp()
    {
      foreach (object item in this._clean_up_list)
      {
        if (item is IDisposable)
        {
          ((IDisposable) item).Dispose();
        }
      }
    }

    /// <summary>
    /// With disposing false nothing is cleaned up.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        this.CleanUp();
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    public class ScopeToken
    {
      public ScopeToken()
      {
      }
    }
  }
}
