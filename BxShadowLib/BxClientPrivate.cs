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
			NativeClient* nativeClientT = nativeClient;
			if(nativeClientT != null)
			{
				ExternMethods.Destroy(nativeClientT);
				ExternMethods.delete((void*)nativeClientT, 8);
				// Clearing the field makes a repeated call, such as a second Dispose, do nothing.
				nativeClient = null;
			}
		}
    }
}
