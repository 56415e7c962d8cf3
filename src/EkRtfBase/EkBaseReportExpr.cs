using System;
using System.Collections;
using System.Globalization;
using EkRtfCons;

namespace EkRtfBase
{
    /// <summary>
    /// Expressions, function names, constants, formats and numbers of the report engine
    /// </summary>
    public partial class EkBaseReport
    {
        // What GetNextExprField finds (the rc... codes of EkRtf; rcBlockBal is "nothing known")
        private const int rcFieldColon = -2;
        private const int rcDataField = -1;
        private const int rcReportVar = 0;
        private const int rcUDF = 1;
        private const int rcConstFloat = 2;
        private const int rcConstStr = 3;
        private const int rcConstBool = 4;
        private const int rcConstDate = 5;
        // a bracketed part of an expression (only inside this file)
        private const int rcExprGroup = 100;

        // Format of a number format function without its second argument
        private const int DefaultPrecision = 15;
        private const int DefaultDecimals = 2;

        internal int FIifNumber;

        /// <summary>
        /// Each call returns the next number, 1 for the first call after ResetIifNumber.
        /// </summary>
        protected internal int GetNextIifNumber() { FIifNumber++; return FIifNumber; }
        protected internal void ResetIifNumber() { FIifNumber = 0; }

        #region Scanning the text of a command
        internal static bool IsIdentChar(char c)
        {
            return Char.IsLetterOrDigit(c) || c == '_';
        }

        internal static bool IsIdentStart(char c)
        {
            return Char.IsLetter(c) || c == '_';
        }

        internal static int SkipSpaces(string s, int i)
        {
            while (i < s.Length && Char.IsWhiteSpace(s[i]))
                i++;
            return i;
        }

        /// <summary>
        /// Index of the bracket that closes the one at i, -1 when there is none; quoted strings are skipped
        /// </summary>
        internal static int MatchBracket(string s, int i)
        {
            // i is expected at an opening bracket.
            int depth = 0;
            char q = '\0';
            for (; i < s.Length; i++)
            {
                char c = s[i];
                if (q != '\0')
                {
                    // Brackets inside quotes don't count, so "(a, ')')" closes at its last
                    // bracket. An unclosed quote hides everything after it, and the result is -1.
                    if (c == q)
                        q = '\0';
                }
                else if (c == '"' || c == '\'')
                    q = c;
                else if (c == '(')
                    depth++;
                else if (c == ')')
                {
                    depth--;
                    if (depth == 0)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A call NAME(...) taking the whole text: the index of its opening bracket, -1 when the text is no call.
        /// The name may be empty (brackets only).
        /// </summary>
        internal static int CallBracket(string t)
        {
            int b = t.IndexOf('(');
            // The first opening bracket has to close at the last character, so "(a)+(b)" or "F(x)
            // * 2" is no call. An empty text returns -1 at the first test.
            if (b < 0 || t[t.Length - 1] != ')' || MatchBracket(t, b) != t.Length - 1)
                return -1;
            for (int i = 0; i < b; i++)
                if (!IsIdentChar(t[i]) && !Char.IsWhiteSpace(t[i]))
                    return -1;
            // A name of two words, such as "MY FUNC", makes no call.
            if (t.Substring(0, b).Trim().IndexOf(' ') >= 0)
                return -1;
            return b;
        }

        /// <summary>
        /// End of the column of a data field that starts at i: a name (of one or more words, as
        /// "Unit Price") or a column number in brackets "(3)"; -1 when there is none
        /// </summary>
        internal static int ScanFieldName(string s, int i)
        {
            int n = s.Length;
            int j = i;
            if (j < n && s[j] == '(')
            {
                j++;
                while (j < n && EkRtfBase.Digit(s[j]))
                    j++;
                // At least one digit and a closing bracket are required, so "()" or "(3" gives -1.
                if (j == i + 1 || j >= n || s[j] != ')')
                    return -1;
                return j + 1;
            }
            while (j < n && IsIdentChar(s[j]))
                j++;
            if (j == i)
                return -1;
            int k = SkipSpaces(s, j);
            // k > j requires spaces between the words. Every further word separated only by spaces
            // becomes part of the name, and trailing spaces are not included: in "A:Unit Price *
            // 2" the name ends after "Price".
            while (k > j && k < n && IsIdentChar(s[k]))
            {
                j = k;
                while (j < n && IsIdentChar(s[j]))
                    j++;
                k = SkipSpaces(s, j);
            }
            return j;
        }

        /// <summary>
        /// Finds the operand that starts at i: returns where it ends (-1 when there is none) and its kind
        /// (rcFieldColon, rcDataField, rcReportVar, rcUDF, rcConst..., rcExprGroup)
        /// </summary>
        internal int ScanOperand(string s, int i, bool DotAsColon, out int kind)
        {
            // kind stays rcBlockBal whenever -1 is returned.
            kind = rcBlockBal;
            int n = s.Length;
            if (i >= n)
                return -1;
            char c = s[i];
            int j;
            if (c == '(')
            {
                j = MatchBracket(s, i);
                if (j < 0)
                    return -1;
                kind = rcExprGroup;
                return j + 1;
            }
            if (c == '"' || c == '\'')
            {
                // A string has no escape: it ends at the next quote of the same kind.
                j = s.IndexOf(c, i + 1);
                if (j < 0)
                    return -1;
                kind = rcConstStr;
                return j + 1;
            }
            if (c == '#')
            {
                // date constant #yyyy-mm-dd# (or a date and time), as VarStrToDate reads it
                j = s.IndexOf('#', i + 1);
                DateTime d;
                // The text between the hashes must parse with DateTime.TryParse under the current
                // culture; otherwise "#" starts no operand.
                if (j < 0 || !DateTime.TryParse(s.Substring(i + 1, j - i - 1).Trim(), out d))
                    return -1;
                kind = rcConstDate;
                return j + 1;
            }
            // A number may start with a decimal point only when a digit follows, as in ".5".
            if (EkRtfBase.Digit(c) || (c == '.' && i + 1 < n && EkRtfBase.Digit(s[i + 1])))
            {
                j = i;
                while (j < n && EkRtfBase.Digit(s[j]))
                    j++;
                if (j < n && s[j] == '.')
                {
                    j++;
                    while (j < n && EkRtfBase.Digit(s[j]))
                        j++;
                }
                if (j < n && (s[j] == 'e' || s[j] == 'E'))
                {
                    int k = j + 1;
                    if (k < n && (s[k] == '+' || s[k] == '-'))
                        k++;
                    // The exponent is taken only when a digit follows "e" and its sign, so in "2e"
                    // the number ends before the "e".
                    if (k < n && EkRtfBase.Digit(s[k]))
                    {
                        j = k;
                        while (j < n && EkRtfBase.Digit(s[j]))
                            j++;
                    }
                }
                kind = rcConstFloat;
                return j;
            }
            if (!IsIdentStart(c))
                return -1;
            j = i;
            while (j < n && IsIdentChar(s[j]))
                j++;
            int b = SkipSpaces(s, j);
            // Spaces may stand between a name and its bracket, so "ABS (x)" is a call too.
            if (b < n && s[b] == '(')
            {
                int e = MatchBracket(s, b);
                if (e < 0)
                    return -1;
                kind = rcUDF;
                return e + 1;
            }
            // A colon followed by "=" is the assignment operator, not ALIAS:Field. A colon or dot
            // at the very end of the text is not taken as a field.
            if (j + 1 < n && ((s[j] == ':' && s[j + 1] != '=') || (DotAsColon && s[j] == '.')))
            {
                int e = ScanFieldName(s, j + 1);
                if (e < 0)
                    return -1;
                kind = s[j] == ':' ? rcFieldColon : rcDataField;
                return e;
            }
            string w = s.Substring(i, j - i).ToUpper();
            // TRUE and FALSE are recognized in any case; every other bare name is a report
            // variable.
            kind = (w == "TRUE" || w == "FALSE") ? rcConstBool : rcReportVar;
            return j;
        }

        /// <summary>
        /// The binary operator of EkRules.EkMathIDs that starts at i (the longest one): its index, -1 when none
        /// </summary>
        internal int MatchBinaryOp(string s, int i, out int len)
        {
            len = 0;
            int Result = -1;
            EkIdentMapEntry[] ops = FEkRules.EkMathIDs;
            for (int k = 0; k < ops.Length; k++)
            {
                string o = ops[k].Name;
                // Unary entries are never matched as binary operators. "u-" and "u+" cannot occur
                // in the text, and a lone "!" is only a prefix, while longer names that begin with
                // "!" are still compared.
                if (o == "u-" || o == "u+" || o == "!")
                    continue;
                // Only a strictly longer match replaces the one already found, so a two-character
                // operator wins over its one-character start. Among entries of equal length, the
                // first one in EkMathIDs is kept.
                if (o.Length > len && i + o.Length <= s.Length && String.CompareOrdinal(s, i, o, 0, o.Length) == 0)
                {
                    Result = k;
                    len = o.Length;
                }
            }
            return Result;
        }

        /// <summary>
        /// Binding strength of an operator: := lowest, then ||, &&, comparisons, + -, * / %
        /// </summary>
        internal static int OpPriority(string op)
        {
            switch (op)
            {
                case ":=": return 1;
                case "||": return 2;
                case "&&": return 3;
                case "+":
                case "-": return 5;
                case "*":
                case "/":
                case "%": return 6;
                default: return 4;
            }
        }

        /// <summary>
        /// SYS_... function name of an operator of EkRules.EkMathIDs
        /// </summary>
        internal string SysName(string op)
        {
            foreach (EkIdentMapEntry m in FEkRules.EkMathIDs)
                if (m.Name == op)
                    foreach (EkIdentMapEntry f in FEkRules.EkSysIDs)
                        if (f.Value == m.Value)
                            return f.Name;
            throw new Exception("Unknown operator " + op);
        }
        #endregion

        #region Arguments and function names
        /// <summary>
        /// Splits s at its commas that stand outside brackets and quoted strings ("..." and '...');
        /// the parts, trimmed, are added to Args. Nothing is added for an empty text.
        /// </summary>
        protected internal void SplitArgs(string s, ref ArrayList Args)
        {
            if (Args == null)
                Args = new ArrayList();
            if (s == null || s.Trim().Length == 0)
                return;
            int start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int e = 0;
                if (c == '"' || c == '\'')
                    e = s.IndexOf(c, i + 1);
                else if (c == '(')
                    e = MatchBracket(s, i);
                else if (c == ',')
                {
                    // Empty parts are kept: "a,,b" gives three arguments, the middle one empty.
                    Args.Add(s.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                // e is 0 for an ordinary character. An unclosed quote or bracket gives -1 and
                // stops the scan, so the rest of the text, commas included, becomes the last
                // argument.
                if (e < 0)
                    break;
                if (e > 0)
                    i = e;
            }
            Args.Add(s.Substring(start).Trim());
        }

        /// <summary>
        /// Function number of a built-in function name (the negative Id of EkRules.EkBaseFunctionsArr), 0 when none
        /// </summary>
        internal int FindBaseFunction(string Name, out int ArgMin, out int ArgMax)
        {
            ArgMin = 0;
            ArgMax = 0;
            foreach (EKBaseFunctionIDs f in FEkRules.EkBaseFunctionsArr)
                if (String.Compare(f.Name, Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ArgMin = f.ArgMin;
                    ArgMax = f.ArgMax;
                    return f.Id;
                }
            return 0;
        }

        /// <summary>
        /// For a call NAME(arg, ...) gives the function number (a built-in's negative Id, or the index of a
        /// user function in UDFList.Functions; "(x)" is the function with the empty name) and adds the
        /// argument texts to Args. False when s is no call or the name is unknown; an exception when the
        /// number of arguments doesn't fit the function.
        /// </summary>
        protected internal bool ProcessUDFName(string s, ArrayList Args, out int UdfNumber)
        {
            UdfNumber = 0;
            string t = s == null ? "" : s.Trim();
            if (t.Length == 0)
                return false;
            int b = CallBracket(t);
            if (b < 0)
                return false;
            string name = t.Substring(0, b).Trim();
            int ArgMin, ArgMax;
            // Built-in functions are looked up first, so a user function with a built-in's name is
            // never found here.
            int n = FindBaseFunction(name, out ArgMin, out ArgMax);
            if (n == 0)
            {
                // A call with an empty name that no built-in has is no call.
                if (name.Length == 0 || FUDFList == null)
                    return false;
                n = FUDFList.FindFunction(name);
                if (n < 0)
                    return false;
                ArgMin = FUDFList.Functions[n].ArgMinCount;
                ArgMax = FUDFList.Functions[n].ArgMaxCount;
            }
            ArrayList a = new ArrayList();
            SplitArgs(t.Substring(b + 1, t.Length - b - 2), ref a);
            if (a.Count < ArgMin)
                throw new Exception("Too few arguments of function " + (name.Length > 0 ? name : "()") + " (at least " + ArgMin + " expected): " + t);
            if (a.Count > ArgMax)
                throw new Exception("Too many arguments of function " + (name.Length > 0 ? name : "()") + " (at most " + ArgMax + " expected): " + t);
            // Args grows only when the call is accepted.
            Args.AddRange(a);
            UdfNumber = n;
            return true;
        }

        /// <summary>
        /// Result type of a function: a built-in's of EkRules.EkBaseFunctionsArr, a user function's ResultType
        /// </summary>
        protected internal EkUDFResultType GetUDFResultType(int UdfNumber)
        {
            if (UdfNumber < 0)
            {
                foreach (EKBaseFunctionIDs f in FEkRules.EkBaseFunctionsArr)
                    if (f.Id == UdfNumber)
                        return f.ResultType;
                return EkUDFResultType.udfrNil;
            }
            // A number of 0 or more is an index into FUDFList.Functions.
            return FUDFList.Functions[UdfNumber].ResultType;
        }
        #endregion

        #region Expressions
        /// <summary>
        /// Turns the infix operators of an expression into nested SYS_... calls by precedence
        /// (unary - + !; * / %; + -; comparisons; &&; ||; := right to left). A binary operator's
        /// arguments are written right operand first: "a - b" gives "SYS_SUB(b, a)". The arguments of
        /// function calls are converted as well; an operand alone comes back as it is.
        /// </summary>
        protected internal string ConvertExpression(ref string s, bool DotAsColon)
        {
            string t = s.Trim();
            int p = 0;
            string Result = ConvertPart(t, ref p, 0, DotAsColon, s);
            p = SkipSpaces(t, p);
            // Text left over after the longest expression, as in "a b", is an error.
            if (p < t.Length)
                throw new Exception("Illegal expression: " + s.Trim() + " - operator expected at \"" + t.Substring(p) + "\"");
            return Result;
        }

        /// <summary>
        /// Converts the expression from p on as long as its operators bind stronger than MinPriority
        /// </summary>
        internal string ConvertPart(string s, ref int p, int MinPriority, bool DotAsColon, string Whole)
        {
            string left = ConvertOperand(s, ref p, DotAsColon, Whole);
            while (true)
            {
                int q = SkipSpaces(s, p);
                int len;
                int op = MatchBinaryOp(s, q, out len);
                if (op < 0)
                    break;
                string opname = FEkRules.EkMathIDs[op].Name;
                int pr = OpPriority(opname);
                if (pr <= MinPriority)
                    break;
                p = q + len;
                // := passes one less than its own priority, so a following := is taken by the
                // recursion and "a := b := c" nests the "b := c" part inside, right to left. Every
                // other operator passes its own priority, so an operator of equal priority ends
                // the right operand.
                string right = ConvertPart(s, ref p, opname == ":=" ? pr - 1 : pr, DotAsColon, Whole);
                // The right operand comes first in the call, so "a - b" gives SYS_SUB(b, a).
                // Operators of equal priority are taken by this loop, so "a - b - c" nests as
                // SYS_SUB(c, SYS_SUB(b, a)), left to right.
                left = SysName(opname) + "(" + right + ", " + left + ")";
            }
            return left;
        }

        /// <summary>
        /// Converts the operand at p with its unary operators
        /// </summary>
        internal string ConvertOperand(string s, ref int p, bool DotAsColon, string Whole)
        {
            p = SkipSpaces(s, p);
            if (p < s.Length && (s[p] == '-' || s[p] == '+' || s[p] == '!'))
            {
                // A unary operator takes only the single operand after it, so it binds tighter
                // than any binary one: "-a * b" multiplies b by the negated a. Stacked operators
                // nest, so "--x" calls the unary minus twice.
                string op = s[p] == '!' ? "!" : "u" + s[p];
                p++;
                string x = ConvertOperand(s, ref p, DotAsColon, Whole);
                return SysName(op) + "(" + x + ")";
            }
            int kind;
            int e = ScanOperand(s, p, DotAsColon, out kind);
            if (e < 0)
            {
                if (p >= s.Length)
                    throw new Exception("Illegal expression: " + Whole.Trim() + " - operand expected at the end");
                throw new Exception("Illegal expression: " + Whole.Trim() + " - operand expected at \"" + s.Substring(p) + "\"");
            }
            string t = s.Substring(p, e - p).Trim();
            p = e;
            if (kind == rcExprGroup)
            {
                string inner = t.Substring(1, t.Length - 2);
                if (inner.Trim().Length == 0)
                    throw new Exception("Illegal expression: " + Whole.Trim() + " - empty brackets");
                // The brackets are dropped, because the nesting of the calls keeps the grouping.
                return ConvertExpression(ref inner, DotAsColon);
            }
            if (kind == rcUDF)
            {
                // A function name holds no bracket, so the first bracket opens the argument list.
                int b = t.IndexOf('(');
                ArrayList a = new ArrayList();
                SplitArgs(t.Substring(b + 1, t.Length - b - 2), ref a);
                for (int i = 0; i < a.Count; i++)
                {
                    string arg = (string)a[i];
                    // Empty arguments stay empty, as in "F(a,,b)".
                    if (arg.Length > 0)
                        a[i] = ConvertExpression(ref arg, DotAsColon);
                }
                return t.Substring(0, b).Trim() + "(" + String.Join(", ", (string[])a.ToArray(typeof(string))) + ")";
            }
            return t;
        }

        /// <summary>
        /// Classifies a command: its first operand goes to s1 and, when an operator follows, the rest from
        /// that operator to s2 (the command is then an expression). Returns rcFieldColon (ALIAS:Field),
        /// rcDataField (ALIAS.Field when DotAsColon), rcReportVar, rcUDF (a call, or a bracketed part
        /// followed by an operator), rcConstFloat, rcConstStr ("..." or '...'), rcConstBool (TRUE, FALSE),
        /// rcConstDate (#yyyy-mm-dd#), or rcBlockBal when the text is none of these.
        /// A command in brackets as a whole is classified by what stands inside them.
        /// </summary>
        protected internal int GetNextExprField(ref string s, ref string s1, ref string s2, bool DotAsColon)
        {
            s1 = "";
            s2 = "";
            string t = s == null ? "" : s.Trim();
            if (t.Length == 0)
                return rcBlockBal;
            int kind;
            // When the text starts with a unary operator, only the first operand after it is
            // checked. s1 stays empty, and the whole text goes to s2.
            if (t[0] == '-' || t[0] == '+' || t[0] == '!')
            {
                // an expression that starts with a unary operator, when an operand follows
                int u = 0;
                while (u < t.Length && (t[u] == '-' || t[u] == '+' || t[u] == '!' || Char.IsWhiteSpace(t[u])))
                    u++;
                if (ScanOperand(t, u, DotAsColon, out kind) < 0)
                    return rcBlockBal;
                s2 = t;
                return rcUDF;
            }
            int e = ScanOperand(t, 0, DotAsColon, out kind);
            if (e < 0)
                return rcBlockBal;
            string rest = t.Substring(e).Trim();
            if (kind == rcExprGroup)
            {
                if (rest.Length == 0)
                {
                    // e is the index just after the closing bracket, so e - 2 characters lie
                    // between the brackets. "((a))" is unwrapped twice.
                    string inner = t.Substring(1, e - 2);
                    return GetNextExprField(ref inner, ref s1, ref s2, DotAsColon);
                }
                // A bracketed part followed by more text is treated as an expression.
                kind = rcUDF;
            }
            if (rest.Length > 0)
            {
                int len;
                // The text after the first operand has to start with a binary operator; otherwise,
                // as in "a b", the command is nothing known.
                if (MatchBinaryOp(rest, 0, out len) < 0)
                    return rcBlockBal;
            }
            s1 = t.Substring(0, e).Trim();
            s2 = rest;
            return kind;
        }
        #endregion

        #region Formats
        /// <summary>
        /// When s is a format function of EkFormats.EkBaseFormatsArr, as FFIX(expression, 10.2), leaves the
        /// expression in s and returns the format: for the number formats the precision and decimals
        /// ("precision.decimals", or one number for the decimals), for FIMG the image format index given
        /// to OnImageFormat, for FDTM the date format (a quoted string or a variable name) kept with
        /// CmAddString. Otherwise s stays and the format is NOFORMAT.
        /// </summary>
        protected internal EkFieldFormat CheckFormat(ref string s)
        {
            EkFieldFormat fmt = new EkFieldFormat(0, DefaultPrecision, DefaultDecimals, 0, 0);
            string t = s == null ? "" : s.Trim();
            if (t.Length == 0)
                return fmt;
            int b = CallBracket(t);
            // b == 0 means brackets without a name, which is no format function.
            if (b <= 0)
                return fmt;
            string name = t.Substring(0, b).Trim().ToUpper();
            EkBaseFormatIDs[] arr = FEkFormats.EkBaseFormatsArr;
            int id = 0;
            // Entry 0 is skipped because FmtNumber 0 means no format, as CheckUdfFormat treats it.
            // The name is compared in upper case, and when names repeat, the last entry wins.
            for (int k = 1; k < arr.Length; k++)
                if (arr[k].Name == name)
                    id = k;
            if (id == 0)
                return fmt;
            ArrayList a = new ArrayList();
            SplitArgs(t.Substring(b + 1, t.Length - b - 2), ref a);
            if (a.Count < arr[id].ArgMin || a.Count > arr[id].ArgMax || ((string)a[0]).Length == 0)
                throw new Exception("Illegal use of format function " + arr[id].Name + " (" + arr[id].ArgMin +
                    (arr[id].ArgMax > arr[id].ArgMin ? " to " + arr[id].ArgMax : "") + " arguments expected): " + t);
            fmt.FmtNumber = arr[id].Id;
            string spec = a.Count > 1 ? (string)a[1] : "";
            if (spec.Length > 0)
            {
                if (arr[id].IsFloat)
                {
                    // "10.2" gives precision 10 and 2 decimals, while "3" only sets 3 decimals and
                    // keeps precision 15. NumberStyles.None accepts no sign or inner spaces, so
                    // "10." or "-1" throws.
                    int p = spec.IndexOf('.');
                    int x, y;
                    if (p < 0)
                    {
                        if (!Int32.TryParse(spec, NumberStyles.None, CultureInfo.InvariantCulture, out y))
                            throw new Exception("Illegal format " + spec + " in format function " + arr[id].Name + ": " + t);
                        fmt.Decimals = y;
                    }
                    else
                    {
                        if (!Int32.TryParse(spec.Substring(0, p), NumberStyles.None, CultureInfo.InvariantCulture, out x) ||
                                !Int32.TryParse(spec.Substring(p + 1), NumberStyles.None, CultureInfo.InvariantCulture, out y))
                            throw new Exception("Illegal format " + spec + " in format function " + arr[id].Name + ": " + t);
                        fmt.Precision = x;
                        fmt.Decimals = y;
                    }
                }
                else if (arr[id].Name == "FIMG")
                {
                    int x;
                    if (!Int32.TryParse(spec, NumberStyles.None, CultureInfo.InvariantCulture, out x))
                        throw new Exception("Illegal image format " + spec + " in format function FIMG: " + t);
                    fmt.ImgFmt = x;
                }
                else if (arr[id].Name == "FDTM")
                    fmt.NDtStr = CmAddString(spec);
            }
            // s becomes the first argument only for a format function; in every other case it
            // keeps its text.
            s = (string)a[0];
            return fmt;
        }

        /// <summary>
        /// True when there is no format, or the format takes the result type of the function
        /// </summary>
        protected internal bool CheckUdfFormat(ref int UdfNumber, ref EkFieldFormat fmt)
        {
            if (fmt.FmtNumber == 0)
                return true;
            // The ArgType of the format lists the result types it accepts.
            return Array.IndexOf(FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].ArgType, GetUDFResultType(UdfNumber)) >= 0;
        }

        /// <summary>
        /// True for a text in double or single quotes
        /// </summary>
        protected internal bool IsQuoted(string s)
        {
            // A lone quote character counts as not quoted, and so do mismatched quotes.
            if (s == null || s.Length < 2)
                return false;
            char c = s[0];
            return (c == '"' || c == '\'') && s[s.Length - 1] == c;
        }

        /// <summary>
        /// The date of a date constant (#yyyy-mm-dd#) as the text of a date variable: the short date,
        /// or the date and time when it has a time
        /// </summary>
        protected internal string DateConstToStr(string s)
        {
            DateTime d = EkRtfBase.VarStrToDate(s);
            // A date without a time of day gives the current culture's short date; otherwise the
            // result is the default text of the date and time.
            if (d.TimeOfDay.Ticks == 0)
                return d.ToShortDateString();
            return d.ToString();
        }
        #endregion

        #region Numbers
        /// <summary>
        /// Number format of the current culture with the report's DecimalSeparator
        /// </summary>
        internal NumberFormatInfo ReportNumberFormat()
        {
            // The culture's NumberFormat is cloned because it may be read-only and must not change
            // for the whole culture. Only the decimal separators are replaced; the thousands
            // separator stays the culture's.
            NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            if (!String.IsNullOrEmpty(FDecimalSeparator))
            {
                nfi.NumberDecimalSeparator = FDecimalSeparator;
                nfi.CurrencyDecimalSeparator = FDecimalSeparator;
                nfi.PercentDecimalSeparator = FDecimalSeparator;
            }
            return nfi;
        }

        /// <summary>
        /// Formats a number by a pattern as "0000" or "#,##0.00" (0 digit, # optional digit, "," thousands,
        /// "." decimal point written as DecimalSeparator, E+00 exponent, ";" sections)
        /// </summary>
        public string FormatFloat(string Format, double Value)
        {
            // The "." and "," of the pattern are written as the decimal and group separators of
            // the report's number format, as .NET custom numeric formats do.
            return Value.ToString(Format, ReportNumberFormat());
        }

        /// <summary>
        /// Formats a number in the manner of Delphi's FloatToStrF: Precision significant digits (at most 15);
        /// ffGeneral the shortest form, scientific when the number is too large or small; ffExponent
        /// d.dddE+xx with at least Digits exponent digits; ffFixed, ffNumber (with thousands separators) and
        /// ffCurrency with Digits decimals, scientific when there are more integer digits than Precision.
        /// </summary>
        public string FloatToStrF(double Value, EkFloatFormat Format, int Precision, int Digits)
        {
            if (Double.IsNaN(Value))
                return "NAN";
            if (Double.IsPositiveInfinity(Value))
                return "INF";
            if (Double.IsNegativeInfinity(Value))
                return "-INF";
            if (Precision < 1 || Precision > 15)
                Precision = 15;
            if (Digits < 0)
                Digits = 0;
            NumberFormatInfo nfi = ReportNumberFormat();
            // the value rounded to Precision significant digits: its digits and the exponent of the first one
            string e = Math.Abs(Value).ToString("E" + (Precision - 1).ToString(), CultureInfo.InvariantCulture);
            int ep = e.IndexOf('E');
            string digits = e.Substring(0, ep).Replace(".", "");
            int exp = Int32.Parse(e.Substring(ep + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            // Rounding never leaves a nonzero value with all-zero digits, so only -0.0 is printed
            // without a minus sign.
            bool neg = Value < 0 && digits.Trim('0').Length > 0;
            string sign = neg ? "-" : "";
            switch (Format)
            {
                case EkFloatFormat.ffExponent:
                    return sign + Mantissa(digits, nfi) + "E" + (exp < 0 ? "-" : "+") +
                        Math.Abs(exp).ToString(CultureInfo.InvariantCulture).PadLeft(Math.Min(Digits, 4), '0');

                case EkFloatFormat.ffFixed:
                case EkFloatFormat.ffNumber:
                case EkFloatFormat.ffCurrency:
                    {
                        // A number with more integer digits than Precision falls back to
                        // ffGeneral: 123456 with Precision 4 gives "1.235E5".
                        if (exp >= Precision)
                            return FloatToStrF(Value, EkFloatFormat.ffGeneral, Precision, 0);
                        // The value is rounded twice, first to Precision significant digits and
                        // then to Digits decimals by the .NET format. Decimals are capped at 18.
                        double rounded = Double.Parse(e, CultureInfo.InvariantCulture);
                        if (neg)
                            rounded = -rounded;
                        string f = Format == EkFloatFormat.ffFixed ? "F" : (Format == EkFloatFormat.ffNumber ? "N" : "C");
                        return rounded.ToString(f + Math.Min(Digits, 18).ToString(), nfi);
                    }

                default:
                    {
                        string d = digits.TrimEnd('0');
                        if (d.Length == 0)
                            return "0";
                        // The form turns scientific from exp -6 on: 0.00001 stays "0.00001", while
                        // 0.000001 becomes "1E-6" when Digits is 0. A positive exponent has no
                        // plus sign here.
                        if (exp >= Precision || exp < -5)
                            return sign + Mantissa(d, nfi) + "E" + (exp < 0 ? "-" : "") +
                                Math.Abs(exp).ToString(CultureInfo.InvariantCulture).PadLeft(Math.Min(Digits, 4), '0');
                        if (exp < 0)
                            return sign + "0" + nfi.NumberDecimalSeparator + new string('0', -exp - 1) + d;
                        if (d.Length <= exp + 1)
                            return sign + d.PadRight(exp + 1, '0');
                        return sign + d.Substring(0, exp + 1) + nfi.NumberDecimalSeparator + d.Substring(exp + 1);
                    }
            }
        }

        internal static string Mantissa(string digits, NumberFormatInfo nfi)
        {
            // A single digit gets no decimal separator.
            if (digits.Length <= 1)
                return digits;
            return digits.Substring(0, 1) + nfi.NumberDecimalSeparator + digits.Substring(1);
        }
        #endregion
    }
}
