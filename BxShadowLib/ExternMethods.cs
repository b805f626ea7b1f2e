/*
 * Declares the entry points in BxShadowLib_CLI.dll that BxClient calls. Every method here except
 * SetCallbacks uses thiscall, so the native client pointer arrives as the native object's this
 * pointer; SetCallbacks uses cdecl.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

namespace BxShadowLib
{
   // extern
    [SuppressUnmanagedCodeSecurity]
    [BestFitMapping(false)]
    internal static unsafe partial class ExternMethods
    {
		/// <summary>
		/// U1 marshals the bool as a single byte, 0 or 1, to match a one-byte native bool.
		/// </summary>
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "ct", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern void ShowLogWindow(NativeClient* client, [MarshalAs(UnmanagedType.U1)] bool show);

		/// <summary>
		/// The monitor argument is the native monitor interface, not the managed BxClientMonitor.
		/// </summary>
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cu", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern void Monitor(NativeClient* client, IBEClientMonitor* monitor, int dwUser);

		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cv", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern void UnMonitor(NativeClient* client, IBEClientMonitor* monitor);

		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cw", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern void SetAutoConnect(NativeClient* client, [MarshalAs(UnmanagedType.U1)] bool autoConnect);

		/// <summary>
		/// The address must be a null-terminated ANSI string that stays valid for the call;
		/// BxClient.Connect frees it as soon as this returns.
		/// </summary>
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cx", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern void Connect(NativeClient* client, sbyte* address);

		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cy", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern void Disconnect(NativeClient* client);

		/// <summary>
		/// The returned byte is marshalled back to bool, where any nonzero value becomes true.
		/// </summary>
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cz", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool IsConnected(NativeClient* client);

		/// <summary>
		/// Hands the native side the functions through which it calls every monitor back, from its
		/// own thread.
		/// </summary>
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "SetCallbacks", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern void SetCallbacks(System.IntPtr onConnect, System.IntPtr onDisconnect, System.IntPtr onChannelAdded, System.IntPtr onChannelSamples);

	}
}
