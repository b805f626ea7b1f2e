using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

namespace BxShadowLib
{
	// declarations
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	unsafe partial struct NativeClient { }

   // extern
    [SuppressUnmanagedCodeSecurity]
    [BestFitMapping(false)]
    internal static unsafe partial class ExternMethods
    {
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

	}
}
