/*
 * Public BxClient operations, each logging its name to the console and then forwarding to the
 * native client held in nativeClient, either through ExternMethods or through the given
 * BxClientMonitor.
 */
using System;

namespace BxShadowLib
{
	public partial class BxClient : IDisposable
    {
		public unsafe void ShowLogWindow(bool fShow)
        {
            System.Console.WriteLine("BxClient::ShowLogWindow(" + (fShow ? 1 : 0) + ")");
			ExternMethods.ShowLogWindow(nativeClient, fShow);
		}

		public unsafe void Monitor(BxClientMonitor pMonitor, int dwUser)
        {
            System.Console.WriteLine("BxClient::Monitor()");
			// Hands this native client and dwUser to the monitor, which makes the native call
			// itself; dwUser is passed on unchanged.
			pMonitor.Monitor(nativeClient, dwUser);
		}

		public unsafe void UnMonitor(BxClientMonitor pMonitor)
        {
            System.Console.WriteLine("BxClient::UnMonitor()");
			pMonitor.UnMonitor(nativeClient);
		}

		public unsafe void SetAutoConnect(bool fAutoConnect)
        {
            System.Console.WriteLine("BxClient::SetAutoConnect()");
			ExternMethods.SetAutoConnect(nativeClient, fAutoConnect);
		}

		public void Connect(String pszAddress)
        {
            System.Console.WriteLine("BxClient::Connect()");
			unsafe
			{
				// The address is copied into unmanaged ANSI memory and freed right after Connect
				// returns, so the native side may use that pointer only during the call.
				sbyte* pAddress = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pszAddress);
				ExternMethods.Connect(nativeClient, pAddress);
				System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)pAddress);
			}
		}

		public unsafe void Disconnect()
        {
            System.Console.WriteLine("BxClient::Disconnect()");
			ExternMethods.Disconnect(nativeClient);
		}

		public unsafe bool IsConnected()
        {
            System.Console.WriteLine("BxClient::IsConnected()");
			return ExternMethods.IsConnected(nativeClient);
		}
    }
}
