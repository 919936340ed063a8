/*
 * Opaque native value that can only be copied, through native code; no destroy is offered.
 */
using System.Runtime.CompilerServices;

namespace std
{
	internal struct NativeCopyable
	{
		[SpecialName]
		public unsafe static void CopyFrom(NativeCopyable* s, NativeCopyable* t)
		{
			NativeMethods.CopyNativeCopyable(s, t);
		}
	}
}
