/*
 * Represents a text range as two integer offsets that may be stored in either order. It converts
 * to and from the native OTextRange layout of two consecutive ints, writing the smaller offset
 * first. It also offers ordering and collapsing helpers.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
    public sealed class MTextRange
    {
        public MTextRange(int inBegin, int inEnd)
        {
            this.fStart = inBegin;
            this.fEnd = inEnd;
        }

        public MTextRange(MTextRange val)
        {
            this.fStart = val.fStart;
            this.fEnd = val.fEnd;
        }

        public MTextRange()
        {
            this.fStart = 0;
            this.fEnd = 0;
        }

        /// <summary>
        /// Reads the start from the first int and the end from the int 4 bytes after it, without
        /// reordering.
        /// </summary>
        internal unsafe MTextRange(dorrezo.OTextRange* val)
        {
            this.fStart = *(int*)val;
            this.fEnd = *(int*)((nint)val + 4);
        }

        /// <summary>
        /// Example: Start 10 and End 4 writes 4 then 10, so the native side receives begin &lt;=
        /// end while this object stays unchanged.
        /// </summary>
        internal unsafe void CopyToRange(dorrezo.OTextRange* outRange)
        {
            int fEnd;
            int fStart = this.fStart;
            fEnd = this.fEnd;
            if (fStart <= fEnd)
            {
                *(int*)outRange = fStart;
                *(int*)((nint)outRange + 4) = this.fEnd;
            }
            else
            {
                *(int*)outRange = fEnd;
                *(int*)((nint)outRange + 4) = this.fStart;
            }
        }

        public int Start { get { return this.fStart; } set { this.fStart = value; } }

        public int End { get { return this.fEnd; } set { this.fEnd = value; } }

        /// <summary>
        /// Works on reversed ranges: Start 10 and End 4 gives 6.
        /// </summary>
        public int Length
        {
            get
            {
                return Math.Abs(this.fEnd - this.fStart);
            }
        }

        public bool IsEmpty
        {
            get
            {
                return (byte)((this.fStart == this.fEnd) ? 1 : 0) != 0;
            }
        }

        public void Normalize()
        {
            int fEnd;
            int fStart = this.fStart;
            fEnd = this.fEnd;
            if (fStart > fEnd)
            {
                int num = fEnd;
                this.fEnd = fStart;
                this.fStart = num;
            }
        }

        /// <summary>
        /// Keeps Start even when it is the larger offset. NormalizeAndCollapse lands on the lower
        /// one instead.
        /// </summary>
        public void Collapse()
        {
            this.fEnd = this.fStart;
        }

        /// <summary>
        /// Example: (10, 4) becomes (4, 10) and then (4, 4), whereas Collapse alone would give (10,
        /// 10).
        /// </summary>
        public void NormalizeAndCollapse()
        {
            int fEnd;
            int fStart = this.fStart;
            fEnd = this.fEnd;
            if (fStart > fEnd)
            {
                int num = fEnd;
                this.fEnd = fStart;
                this.fStart = num;
            }
            this.fEnd = this.fStart;
        }

        private int fStart;

        private int fEnd;
    }
}
