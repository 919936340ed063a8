/*
 * Native-layout pair type whose Swap exchanges the contents of two pairs through the native
 * SwapPairs routine.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;

namespace std
{
    [MiscellaneousBits(64)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct PointerPair
    {
        [SpecialName]
        public unsafe static void Swap(PointerPair* s, PointerPair* t)
        {
            Module1.SwapPairs(s, t);
        }
    }
}
