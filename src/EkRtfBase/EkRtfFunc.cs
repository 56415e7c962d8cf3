using System;
using System.Globalization;
using System.IO;
using EkRtfCons;

namespace EkRtfBase
{
    /// <summary>
    /// Content of a template field (data field, variable, constant or expression)
    /// as it is kept in the compiled stream
    /// </summary>
    public struct EkRowContent
    {
        /// <summary>
        /// The field as written in the template (\\field\\), put back when it is not found
        /// </summary>
        public string stestf;
        /// <summary>
        /// Alias of the data source
        /// </summary>
        public string Dalias;
        /// <summary>
        /// Column, variable or constant text; expression text
        /// </summary>
        public string Field;
        /// <summary>
        /// RTF written after the value
        /// </summary>
        public string sout;
        /// <summary>
        /// Column index; function number of an expression
        /// </summary>
        public int NField;
        /// <summary>
        /// Format function of the field; FmtNumber 0 means none.
        /// </summary>
        public EkFieldFormat fmt;
        public EkRcTypes ftype;
        /// <summary>
        /// Found on first output and written back into the compiled stream.
        /// </summary>
        public EkRcTypes DefinedType;
        /// <summary>
        /// NField and DefinedType are known
        /// </summary>
        public bool Defined;
    }   // record EkRowContent

    /// <summary>
    /// Helper functions in the manner of Pascal
    /// </summary>
    public static class EkRtfBase
    {
        /// <summary>
        /// Pascal Copy: Count characters from the 1-based Index; an Index below 1 counts
        /// as 1, the part past the end of the string is left out
        /// </summary>
        public static string Copy(string s, int Index, int Count)
        {
            // Example: Copy("abcdef", 3, 2) is "cd"; Copy("abc", 0, 2) is "ab"; Copy("abc", 2, 10)
            // is "bc"; a null s gives "".
            if (s == null) return "";
            if (Index < 1) Index = 1;
            if (Index > s.Length || Count <= 0) return "";
            if (Count > s.Length - Index + 1) Count = s.Length - Index + 1;
            return s.Substring(Index - 1, Count);
        }

        /// <summary>
        /// Pascal Pos: 1-based position of SubStr in s, 0 when it is not there
        /// </summary>
        public static int Pos(string SubStr, string s)
        {
            // Ordinal and case-sensitive; an empty SubStr gives 0, not 1.
            if (String.IsNullOrEmpty(SubStr) || s == null) return 0;
            return s.IndexOf(SubStr, StringComparison.Ordinal) + 1;
        }

        public static bool Digit(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Latin letter (of an RTF control word)
        /// </summary>
        public static bool Letter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Pascal Str(x:Width:Decimals, s): fixed notation with "." and Decimals digits,
        /// right-aligned with spaces to Width characters
        /// </summary>
        public static void ProcStr(double x, int Width, int Decimals, ref string s)
        {
            // Example: 3.14159 with Width 8 and Decimals 2 gives "    3.14"; a longer result is
            // not cut to Width.
            s = x.ToString("F" + Decimals.ToString(), CultureInfo.InvariantCulture).PadLeft(Width);
        }

        /// <summary>
        /// Replaces the character at the 0-based Index
        /// </summary>
        public static void StrReplace(ref string s, int Index, char c)
        {
            // Index must lie inside s, or Substring throws.
            s = s.Substring(0, Index) + c + s.Substring(Index + 1);
        }

        /// <summary>
        /// Date of a date constant: its delimiters (a quote, # ...) are taken off,
        /// the rest is read as Convert.ToDateTime does
        /// </summary>
        public static DateTime VarStrToDate(string s)
        {
            s = s.Trim();
            // Both ends must be non-alphanumeric, so a quoted or #-delimited text loses its
            // delimiters and a bare one is read as is.
            if (s.Length > 1 && !Char.IsLetterOrDigit(s[0]) && !Char.IsLetterOrDigit(s[s.Length - 1]))
                s = s.Substring(1, s.Length - 2).Trim();
            // Read in the current culture; text that is not a date throws.
            return Convert.ToDateTime(s);
        }

        /// <summary>
        /// True when the formatted number is zero: it has digits and all of them are 0
        /// </summary>
        public static bool ZeroOut(string s)
        {
            // Example: "0,00" and "-0.00" count as zero; "" and "n/a" do not, having no digits.
            bool HasDigit = false;
            foreach (char c in s)
                if (Digit(c))
                {
                    if (c != '0') return false;
                    HasDigit = true;
                }
            return HasDigit;
        }

        /// <summary>
        /// x to the integer power n
        /// </summary>
        public static double ipwr(double x, int n)
        {
            double Result = 1.0;
            int m = n < 0 ? -n : n;
            // Square and multiply: x = 3, n = 5 (binary 101) gives 3 * 81 = 243 in three rounds; n
            // = 0 gives 1.
            while (m > 0)
            {
                if ((m & 1) != 0) Result *= x;
                x *= x;
                m >>= 1;
            }
            // A negative n gives the reciprocal: ipwr(2, -3) = 0.125.
            return n < 0 ? 1.0 / Result : Result;
        }

        /// <summary>
        /// Copies Count bytes from the current position of Source to Dest;
        /// a Count of 0 copies the rest of Source
        /// </summary>
        public static void CopyStream(Stream Source, Stream Dest, long Count)
        {
            byte[] Buffer = new byte[65536];
            int n;
            // A Count of 0 means "to the end", so a caller with nothing to copy must not pass 0.
            if (Count == 0)
            {
                while ((n = Source.Read(Buffer, 0, Buffer.Length)) > 0)
                    Dest.Write(Buffer, 0, n);
                return;
            }
            while (Count > 0)
            {
                // Reads at most one buffer or the remaining Count, whichever is smaller.
                n = Source.Read(Buffer, 0, (int)Math.Min(Count, Buffer.Length));
                // Stops early when Source ends before Count bytes.
                if (n <= 0) break;
                Dest.Write(Buffer, 0, n);
                Count -= n;
            }
        }
    }
}
