/*
 * Owns the native client pointer, which is created at construction and torn down once.
 */
using System;

namespace BxShadowLib
{
	public partial class BxClient : IDisposable
    {
		BxClientMonitor bxcm;

		unsafe NativeClient* nativeClient;

		public unsafe BxClient()
		{
			nativeClient = ExternMethods.Construct((NativeClient*)ExternMethods.@new(8u));
		}

		unsafe void DestroyNativeClient()
		{
			if(nativeClient != null)
			{
				ExternMethods.Destroy(nativeClient);
				ExternMethods.delete(nativeClient, 8);
				// Nulling the pointer makes any later call do nothing.
				nativeClient = null;
			}
		}
    }
}
