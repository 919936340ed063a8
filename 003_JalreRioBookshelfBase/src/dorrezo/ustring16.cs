/*
 * Opaque 28-byte native string value whose copying and destruction are done in native code.
 * Destroy hands the same memory to DestroyString as a std.NativeString.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualC;

namespace dorrezo
{
	[StructLayout(LayoutKind.Sequential, Size = 28)]
	internal struct ustring16
	{
		[SpecialName]
		public unsafe static void CopyFrom(ustring16* s, ustring16* t)
		{
			NativeMethods.CopyUString16(s, t);
		}

		[SpecialName]
		public unsafe static void Destroy(ustring16* s)
		{
			NativeMethods.DestroyString((std.NativeString*)s);
		}
	}
}
