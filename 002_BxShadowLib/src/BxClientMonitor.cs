using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BxShadowLib
{
    public class BxClientMonitor : IDisposable
    {
        private unsafe void DestroyNativeMonitor()
        {
            NativeClientMonitor* monitor = nativeMonitor;
            if (monitor != null)
            {
                // The member at byte offset 4 is passed to dt before the 8-byte block itself is
                // deleted; swapping these two calls would read memory that has already been freed.
                Module1.dt((l*)((byte*)monitor + 4));
                Module1.delete((void*)monitor, 8u);
                // Cleared so a repeated Dispose skips the free, and Monitor or UnMonitor pass null
                // rather than a freed address.
                nativeMonitor = null;
            }
        }

        public virtual void OnServerAdded(int dwUser, string pszAddress)
        {
            System.Console.WriteLine("BxClientMonitor::OnServerAdded(" + dwUser + ", " + pszAddress + ")");
        }

        public virtual void OnServerRemoved(int dwUser, string pszAddress)
        {
            System.Console.WriteLine("BxClientMonitor::OnServerRemoved(" + dwUser + ", " + pszAddress + ")");
        }

        /// <summary>
        /// U1 marshals success as a one-byte boolean for the native caller.
        /// </summary>
        public virtual void OnConnect(int dwUser, string pszAddress, [MarshalAs(UnmanagedType.U1)] bool success)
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
        /// Empty in the base class, so sample blocks are seen only by overrides; every other
        /// callback writes a console line.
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

        public unsafe void Monitor(NativeClient* nativeClient, int dwUser)
        {
            // Passes the same native monitor on every call, so one instance can watch several
            // clients under different dwUser values.
            Module1.cu(nativeClient, (IBEClientMonitor*)nativeMonitor, dwUser);
        }

        public unsafe void UnMonitor(NativeClient* nativeClient)
        {
            Module1.cv(nativeClient, (IBEClientMonitor*)nativeMonitor);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Native state is released only when disposing is true; a call with false frees
            // nothing.
            if (disposing)
            {
                DestroyNativeMonitor();
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        //  Members

        unsafe private NativeClientMonitor* nativeMonitor;
    }
}
