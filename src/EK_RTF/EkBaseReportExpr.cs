using System;
using System.Collections;
using EkRtfCons;

namespace EkRtfBase
{
    /// <summary>
    /// Expressions, function names, constants, formats and numbers of the report engine
    /// </summary>
    public partial class EkBaseReport
    {
        internal int FIifNumber;

        protected internal int GetNextIifNumber() { FIifNumber++; return FIifNumber; }
        protected internal void ResetIifNumber() { FIifNumber = 0; }

        protected internal void SplitArgs(string s, ref ArrayList Args) { throw new NotImplementedException(); }
        protected internal bool ProcessUDFName(string s, ArrayList Args, out int UdfNumber) { throw new NotImplementedException(); }
        protected internal string ConvertExpression(ref string s, bool DotAsColon) { throw new NotImplementedException(); }
        protected internal int GetNextExprField(ref string s, ref string s1, ref string s2, bool DotAsColon) { throw new NotImplementedException(); }
        protected internal EkFieldFormat CheckFormat(ref string s) { throw new NotImplementedException(); }
        protected internal bool CheckUdfFormat(ref int UdfNumber, ref EkFieldFormat fmt) { throw new NotImplementedException(); }
        protected internal EkUDFResultType GetUDFResultType(int UdfNumber) { throw new NotImplementedException(); }
        protected internal bool IsQuoted(string s) { throw new NotImplementedException(); }
        protected internal string DateConstToStr(string s) { throw new NotImplementedException(); }
        public string FormatFloat(string Format, double Value) { throw new NotImplementedException(); }
        public string FloatToStrF(double Value, EkFloatFormat Format, int Precision, int Digits) { throw new NotImplementedException(); }
    }
}
