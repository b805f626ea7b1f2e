/*
 * Ties each managed monitor object to an 8-byte native monitor block, with a root to the managed
 * object stored at byte offset 4. A static constructor hands four native callbacks to the native
 * library once. Each callback uses that root to find the managed object and then calls its virtual
 * handler. Monitor and UnMonitor pass the block to a native client, and Dispose releases the root
 * before freeing the block.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BxShadowLib
{
    public class BxClientMonitor : IDisposable
    {
        /// <summary>
        /// Cdecl marshalling matches the function pointers handed to SetCallbacks; the bool is
        /// marshalled as one byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate void ConnectCallback(IBEClientMonitor* monitor, int dwUser, string pszAddress, [MarshalAs(UnmanagedType.U1)] bool success);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate void DisconnectCallback(IBEClientMonitor* monitor, int dwUser);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate void ChannelAddedCallback(IBEClientMonitor* monitor, int dwUser, int channelID, string pszName, double sampleRate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate void ChannelSamplesCallback(IBEClientMonitor* monitor, int dwUser, int channelID, double* pSamples, int cSamples);

        // Held for the library's life: the native side keeps the function pointers made from them.
        static readonly unsafe ConnectCallback onConnect = (m, dwUser, pszAddress, success) => Of(m)?.OnConnect(dwUser, pszAddress, success);
        /// <summary>
        /// With the ?. operator, a callback does nothing when the root no longer yields a target.
        /// </summary>
        static readonly unsafe DisconnectCallback onDisconnect = (m, dwUser) => Of(m)?.OnDisconnect(dwUser);
        static readonly unsafe ChannelAddedCallback onChannelAdded = (m, dwUser, channelID, pszName, sampleRate) => Of(m)?.OnChannelAdded(dwUser, channelID, pszName, sampleRate);
        static readonly unsafe ChannelSamplesCallback onChannelSamples = (m, dwUser, channelID, pSamples, cSamples) => Of(m)?.OnChannelSamples(dwUser, channelID, pSamples, cSamples);

        unsafe static BxClientMonitor()
        {
            // A static constructor runs before any instance is made, so every monitor created
            // later already has these four callbacks registered.
            ExternMethods.SetCallbacks(Marshal.GetFunctionPointerForDelegate(onConnect), Marshal.GetFunctionPointerForDelegate(onDisconnect),
                Marshal.GetFunctionPointerForDelegate(onChannelAdded), Marshal.GetFunctionPointerForDelegate(onChannelSamples));
        }

        /// <summary>
        /// Finds the BxClientMonitor of a native monitor through its root at byte offset 4.
        /// </summary>
        static unsafe BxClientMonitor Of(IBEClientMonitor* monitor)
        {
            // This offset must match the one written in the constructor and released in
            // DestroyNativeMonitor.
            return ((MonitorRoot*)((byte*)monitor + 4))->Target;
        }

        public unsafe BxClientMonitor()
        {
            // Bytes 4 through 7 of the block receive the MonitorRoot, so the block must be at
            // least 8 bytes.
            nativeMonitor = (NativeClientMonitor*)ExternMethods.@new(8u);
            *(MonitorRoot*)((byte*)nativeMonitor + 4) = new MonitorRoot(this);
        }

        private unsafe void DestroyNativeMonitor()
        {
            // Because the pointer is nulled after deletion, a second Dispose call finds null and
            // does nothing.
            if (nativeMonitor != null)
            {
                // The member at byte offset 4 is passed to ReleaseRoot before the 8-byte block itself
                // is deleted; swapping these two calls would read memory that has already been freed.
                ExternMethods.ReleaseRoot((MonitorRoot*)((byte*)nativeMonitor + 4));
                ExternMethods.delete(nativeMonitor, 8u);
                nativeMonitor = null;
            }
        }

        /// <summary>
        /// The static constructor registers callbacks only for connect, disconnect, channel added
        /// and channel samples, so this handler and similar ones are reached only if other code
        /// calls them.
        /// </summary>
        public virtual void OnServerAdded(int dwUser, string pszAddress)
        {
            System.Console.WriteLine("BxClientMonitor::OnServerAdded(" + dwUser + ", " + pszAddress + ")");
        }

        public virtual void OnServerRemoved(int dwUser, string pszAddress)
        {
            System.Console.WriteLine("BxClientMonitor::OnServerRemoved(" + dwUser + ", " + pszAddress + ")");
        }

        public virtual void OnConnect(int dwUser, string pszAddress, bool success)
        {
            System.Console.WriteLine("BxClientMonitor::OnConnect(" + dwUser + ", " + pszAddress + ", " + success + ")");
        }

        public virtual void OnDisconnect(int dwUser)
        {
            System.Console.WriteLine("BxClientMonitor::OnDisconnect(" + dwUser + ")");
        }

        public virtual void OnChannelAdded(int dwUser, int channelID, string pszName, double sampleRate)
        {
            System.Console.WriteLine("BxClientMonitor::OnChannelAdded(" + dwUser + ", " + channelID + ", " + pszName + ", " + sampleRate + ")");
        }

        public virtual void OnChannelRemoved(int dwUser, int channelID)
        {
            System.Console.WriteLine("BxClientMonitor::OnChannelRemoved(" + dwUser + ", " + channelID + ")");
        }

        public virtual void OnChannelNameChanged(int dwUser, int channelID, string pszName)
        {
            System.Console.WriteLine("BxClientMonitor::OnChannelNameChanged(" + dwUser + ", " + channelID + ", " + pszName + ")");
        }

        public virtual void OnChannelSampleRateChanged(int dwUser, int channelID, double sampleRate)
        {
            System.Console.WriteLine("BxClientMonitor::OnChannelSampleRateChanged(" + dwUser + ", " + channelID + ", " + sampleRate + ")");
        }

        /// <summary>
        /// The default ignores the samples; overrides receive a raw pointer and a count, for
        /// example cSamples 3 with values at pSamples[0] to pSamples[2].
        /// </summary>
        public unsafe virtual void OnChannelSamples(int dwUser, int channelID, double* pSamples, int cSamples)
        {
        }

        public virtual void OnPlay(int dwUser)
        {
            System.Console.WriteLine("BxClientMonitor::OnPlay(" + dwUser + ")");
        }

        public virtual void OnPause(int dwUser)
        {
            System.Console.WriteLine("BxClientMonitor::OnPause(" + dwUser + ")");
        }

        public virtual void OnStop(int dwUser)
        {
            System.Console.WriteLine("BxClientMonitor::OnStop(" + dwUser + ")");
        }

        internal unsafe void Monitor(NativeClient* nativeClient, int dwUser)
        {
            // The native side receives the same pointer that later reaches the callbacks, where Of
            // turns it back into this object; dwUser, for example 7, comes back unchanged as the
            // first handler argument.
            ExternMethods.Monitor(nativeClient, (IBEClientMonitor*)nativeMonitor, dwUser);
        }

        internal unsafe void UnMonitor(NativeClient* nativeClient)
        {
            // The same block pointer that was passed to Monitor is passed here.
            ExternMethods.UnMonitor(nativeClient, (IBEClientMonitor*)nativeMonitor);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The native block is freed only on the disposing path.
            if (disposing)
            {
                DestroyNativeMonitor();
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so finalization is skipped.
            GC.SuppressFinalize(this);
        }

        #endregion

        //  Members

        unsafe private NativeClientMonitor* nativeMonitor;
    }
}
