/*
 * Provides a fixed-size byte buffer that is read and written as chars, and an integer replacement
 * table that maps old values to new ones. Mappings can be appended in any order. The table is
 * sorted by old value on the first lookup after a change, and Old2New and Exists share the same
 * narrowing binary search. Old2New returns values that have no mapping unchanged.
 */
using System;

namespace EkRtfStream
{
    public struct TEKkwAction
    {
        public string n;
        public EKkwActionMethod a;
        public ushort proc;

        public TEKkwAction(string n, EKkwActionMethod a, ushort proc)
        {
            this.n = n;
            this.a = a;
            this.proc = proc;
        }
    }

    public class EkGetMem : IDisposable
    {
        internal byte[] FMem;

        protected internal bool Disposed_;

        public byte[] Mem
        {
            get
            {
                return FMem;
            }
        }

        public char this[int index]
        {
            get
            {
                return GetItem(index);
            }
            set
            {
                SetItem(index, value);
            }
        }

        public EkGetMem(int Size)
        {
            // Resizing the null array creates a zero-filled buffer of Size bytes.
            Array.Resize(ref FMem, Size);
        }

        protected internal char GetItem(int index)
        {
            {
                {
                    // Widens the byte to the char with the same code, in the range 0 to 255.
                    return Convert.ToChar(FMem[index]);
                }
            }
        }

        protected internal void SetItem(int index, char Value)
        {
            {

                FMem[index] = (byte)Value;
            }
        }

        public void Dispose()
        {
            if (Disposed_)
                return;
            // Leaves an empty array rather than null, so Mem stays non-null after disposal.
            Array.Resize(ref FMem, 0);
            Disposed_ = true;
        }
    }

    public class EKReplTable : IDisposable
    {
        internal EKReplCell[] FRepl;
        internal int FReplCount;
        internal bool FReplSorted;

        protected internal bool Disposed_;

        public EKReplTable()
        {
            FRepl = null;
            FReplCount = 0;
            FReplSorted = false;
        }

        /// <summary>
        /// Quicksort on old, with the middle element as pivot. Entries that share an old value keep
        /// no particular order.
        /// </summary>
        private static void SortReplTable_Sort(EKReplTable Self, int l, int r)
        {
            {
                int i = l;
                int j = r;
                int p = Self.FRepl[(l + r) / 2].old;
                do
                {
                    while (Self.FRepl[i].old < p)
                        i++;
                    while (p < Self.FRepl[j].old)
                        j--;
                    if (i <= j)
                    {
                        EKReplCell W = Self.FRepl[i];
                        Self.FRepl[i] = Self.FRepl[j];
                        Self.FRepl[j] = W;
                        i++;
                        j--;
                    }
                } while (i <= j);
                if (l < j)
                    SortReplTable_Sort(Self, l, j);
                if (i < r)
                    SortReplTable_Sort(Self, i, r);
            }
            
        }

        protected internal void SortReplTable()
        {
            {
                // The first FReplCount entries are the whole array, because AddRepl sizes the
                // array exactly.
                SortReplTable_Sort(this, 0, FReplCount - 1);
                FReplSorted = true;
            }
        }

        /// <summary>
        /// Grows the array by one entry per call and marks it unsorted. A repeated old value is not
        /// rejected.
        /// </summary>
        protected internal void AddRepl(int vrepl, int vnew)
        {
            {
                FReplCount += 1;
                Array.Resize(ref FRepl, FReplCount);
                FRepl[FReplCount - 1].old = vrepl;
                FRepl[FReplCount - 1].new_ = vnew;
                FReplSorted = false;
            }
        }

        /// <summary>
        /// Narrows a window over the sorted entries until it is at most two wide, then checks both
        /// ends. Example with old values 2, 5, 9 and n = 9: medIndex = 0 + Round(1.0) = 1, and 9
        /// &gt; 5 gives minIndex = 1, so the window 1..2 ends the loop and entry 2 matches. With n
        /// = 4 the window becomes 0..1, neither end matches, and 4 is returned.
        /// </summary>
        protected internal int Old2New(int n)
        {
            {
                int new_ = n;
                if (FReplCount != 0)
                {
                    if (!FReplSorted)
                        SortReplTable();
                    int minIndex = 0;
                    int maxIndex = (FRepl != null ? FRepl.Length : 0) - 1;
                    do
                    {
                        int medIndex = minIndex + (int) Math.Round((maxIndex - minIndex) / 2.0);
                        if (n == FRepl[medIndex].old)
                        {
                            minIndex = medIndex;
                            break;
                        }
                        else if (n < FRepl[medIndex].old)
                            maxIndex = medIndex;
                        else
                            minIndex = medIndex;
                    } while (maxIndex - minIndex >= 2); // Loop
                    if (n == FRepl[minIndex].old)
                        new_ = FRepl[minIndex].new_;
                    else if (n == FRepl[maxIndex].old)
                        new_ = FRepl[maxIndex].new_;
                }
            return new_;
            }
        }

        /// <summary>
        /// Runs the same search as Old2New and only reports whether old value n exists.
        /// </summary>
        protected internal bool Exists(int n)
        {
            {
                bool result = false;
                if (FReplCount != 0)
                {
                    if (!FReplSorted)
                        SortReplTable();
                    int minIndex = 0;
                    int maxIndex = (FRepl != null ? FRepl.Length : 0) - 1;
                    do
                    {
                        int medIndex = minIndex + (int) Math.Round((maxIndex - minIndex) / 2.0);
                        if (n == FRepl[medIndex].old)
                        {
                            minIndex = medIndex;
                            break;
                        }
                        else if (n < FRepl[medIndex].old)
                            maxIndex = medIndex;
                        else
                            minIndex = medIndex;
                    } while (maxIndex - minIndex >= 2); // Loop
                    if (n == FRepl[minIndex].old)
                        result = true;
                    else if (n == FRepl[maxIndex].old)
                        result = true;
                }
            return result;
            }
        }

        public virtual void Dispose()
        {
            // The flag makes every Dispose call after the first do nothing.
            if (Disposed_)
                return;
            FRepl = null;
            Disposed_ = true;
        }
    }
}
