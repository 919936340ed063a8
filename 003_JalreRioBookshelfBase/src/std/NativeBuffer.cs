/*
 * Opaque 28-byte native buffer whose copy and destroy operations are forwarded to native code. Raw
 * pointers are passed through without managed checks.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualC;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal struct NativeBuffer
	{
		[SpecialName]
		public unsafe static void CopyFrom(NativeBuffer* s, NativeBuffer* t)
		{
			NativeMethods.CopyNativeBuffer(s, t);
		}

		[SpecialName]
		public unsafe static void Destroy(NativeBuffer* s)
		{
			NativeMethods.DestroyNativeBuffer(s);
		}
	}
}
