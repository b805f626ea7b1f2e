/*
 * Disposal destroys the native client; with disposing false, nothing is freed.
 */
using System;

namespace BxShadowLib
{
	public partial class BxClient : IDisposable
    {
		protected virtual void Dispose(bool disposing)
        {
			if(disposing)
				DestroyNativeClient();
		}

        public void Dispose()
        {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
