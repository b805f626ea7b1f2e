using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

namespace BxShadowLib
{
	// declarations
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	unsafe partial struct NativeClient { }

	/// <summary>
	/// The native monitor: 8 bytes, with its MonitorRoot at byte offset 4. The client library knows
	/// it only as the IBEClientMonitor it calls back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	unsafe partial struct NativeClientMonitor { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	unsafe partial struct IBEClientMonitor { }

	/// <summary>
	/// The monitor's root: a 4-byte handle that keeps its managed BxClientMonitor and finds it again
	/// when the native side calls the monitor back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	struct MonitorRoot
	{
		static readonly Dictionary<int, BxClientMonitor> roots = new Dictionary<int, BxClientMonitor>();
		static int lastHandle;

		int handle;

		internal MonitorRoot(BxClientMonitor monitor)
		{
			lock (roots)
			{
				handle = ++lastHandle;
				roots.Add(handle, monitor);
			}
		}

		internal BxClientMonitor Target
		{
			get
			{
				BxClientMonitor monitor;
				lock (roots)
					roots.TryGetValue(handle, out monitor);
				return monitor;
			}
		}

		internal void Free()
		{
			lock (roots)
				roots.Remove(handle);
		}
	}

   // extern
    internal static unsafe partial class ExternMethods
    {
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "new", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern void* @new(uint size);

		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cr", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern NativeClient* Construct(NativeClient* client);

		/// <summary>
		/// ThisCall passes the client pointer as the native object the method runs on.
		/// </summary>
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "cs", CallingConvention = CallingConvention.ThisCall, CharSet = CharSet.Ansi)]
		public static extern void Destroy(NativeClient* client);

		/// <summary>
		/// The size argument matches the 8 bytes declared for NativeClient.
		/// </summary>
		[DllImport("BxShadowLib_CLI.dll", EntryPoint = "delete", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern void delete(void* pointer, uint size);

		/// <summary>
		/// Releases the monitor's root, so its BxClientMonitor is no longer kept or found.
		/// </summary>
		public static void ReleaseRoot(MonitorRoot* root)
		{
			root->Free();
		}

	}
}
