/*
 * Declares the fixed lookup tables of the report language: field format descriptors,
 * operator-to-name maps, built-in function signatures and a boolean control matrix, with small
 * structs that carry their rows. EkFormats and EkRules hold the tables as readonly instance
 * arrays, so each instance builds its own copy. The operator maps link a symbol to a SYS_ name
 * through a shared Value. That name also appears in the function table, under its own negative Id.
 */
using System;

namespace EkRtfCons
{
    #region Служебные типы
    /// <summary>
    /// Plain carrier of five integer settings. The constructor only copies its arguments, and a
    /// default instance has all five at zero.
    /// </summary>
    public struct EkFieldFormat
	{
		public int FmtNumber;
		public int Precision;
		public int Decimals;
		public int ImgFmt;
		public int NDtStr;

        public EkFieldFormat(int FmtNumber, int Precision, int Decimals, int ImgFmt, int NDtStr)
        {
            this.FmtNumber = FmtNumber;
            this.Precision = Precision;
            this.Decimals = Decimals;
            this.ImgFmt = ImgFmt;
            this.NDtStr = NDtStr;
        }
    }

    /// <summary>
    /// One row of EkBaseFormatsArr: the format name, the allowed argument count ArgMin..ArgMax, the
    /// argument types, a float flag and the EkFloatFormat. In the shown table, IsFloat is true on
    /// exactly the rows whose FloatFormat is not ffGeneral.
    /// </summary>
    public struct EkBaseFormatIDs
	{
		public int Id;
		public string Name;
		public int ArgMin;
		public int ArgMax;
		/// <summary>
		/// The length varies by row and need not equal ArgMax: it is empty for NOFORMAT, has two
		/// entries for FIMG and one for every other row.
		/// </summary>
		public EkUDFResultType[] ArgType;
		public bool IsFloat;
		public EkFloatFormat FloatFormat;

        public EkBaseFormatIDs(int Id, string Name, int ArgMin, int ArgMax, EkUDFResultType[] ArgType, bool IsFloat, EkFloatFormat FloatFormat)
        {
            this.Id = Id;
            this.Name = Name;
            this.ArgMin = ArgMin;
            this.ArgMax = ArgMax;
            this.ArgType = ArgType;
            this.IsFloat = IsFloat;
            this.FloatFormat = FloatFormat;
        }
    }
    #endregion

    #region Форматы
    internal class EkFormats
	{
		/// <summary>
		/// Border style codes 0 through 6, with no gaps.
		/// </summary>
		public const byte brNone = 0;
		public const byte brSingle = 1;
		public const byte brDouble = 2;
		public const byte brThick = 3;
		public const byte brShadow = 4;
		public const byte brDot = 5;
		public const byte brHair = 6;

		/// <summary>
		/// Names only the bounds 0 and 6, which match brNone and brHair. Codes in between have no
		/// enum name, but casting any of them to this byte-based enum is valid.
		/// </summary>
		public enum EkImageBorderType : byte
		{
			MinValue = 0,
			MaxValue = 6
		}

		/// <summary>
		/// Groups a border type with a width and a 16-bit color index. The constructor copies all
		/// three as given, without range checks.
		/// </summary>
		public struct EkImageBorder
		{
			public EkImageBorderType BrType;
			public float Width;
			public System.UInt16 ColorIndex;

            public EkImageBorder(EkImageBorderType BrType, float Width, UInt16 ColorIndex)
            {
                this.BrType = BrType;
                this.Width = Width;
                this.ColorIndex = ColorIndex;
            }
        }

        /// <summary>
        /// Row position equals Id, 0 through 11, so a format Id can index the array directly. FDTM
        /// is the only row that requires exactly two arguments, and NOFORMAT, FLNK, FBOOL and FRTF
        /// accept exactly one. FFIXR and FNUMR share their FloatFormat with FFIX and FNUM.
        /// </summary>
        public readonly EkBaseFormatIDs[] EkBaseFormatsArr = new EkBaseFormatIDs[] {
            // {Int32 Id, String Name, Int32 ArgMin, Int32 ArgMax, EkUDFResultType() ArgType, Boolean IsFloat, EkFloatFormat FloatFormat}
            new EkBaseFormatIDs(0, "NOFORMAT", 1, 1, new EkUDFResultType[]{}, false, EkFloatFormat.ffGeneral),
            new EkBaseFormatIDs(1, "FEXP", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffExponent),
            new EkBaseFormatIDs(2, "FFIX", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffFixed),
            new EkBaseFormatIDs(3, "FNUM", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffNumber),
            new EkBaseFormatIDs(4, "FCUR", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffCurrency),
            new EkBaseFormatIDs(5, "FIMG", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable, EkUDFResultType.udfrImage}, false, EkFloatFormat.ffGeneral),
            new EkBaseFormatIDs(6, "FLNK", 1, 1, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral),
            new EkBaseFormatIDs(7, "FFIXR", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffFixed),
            new EkBaseFormatIDs(8, "FNUMR", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffNumber),
            new EkBaseFormatIDs(9, "FDTM", 2, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral),
            new EkBaseFormatIDs(10, "FBOOL", 1, 1, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral),
            new EkBaseFormatIDs(11, "FRTF", 1, 1, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral)
        };
    }
    #endregion

    #region Основные функции
	/// <summary>
	/// Signature row for a built-in function: its name, the allowed argument count ArgMin..ArgMax
	/// and its result type.
	/// </summary>
	public struct EKBaseFunctionIDs
	{
		public int Id;
		public string Name;
		public int ArgMin;
		public int ArgMax;
        public EkUDFResultType ResultType;

        public EKBaseFunctionIDs(int Id, string Name, int ArgMin, int ArgMax, EkUDFResultType ResultType)
        {
            this.Id = Id;
            this.Name = Name;
            this.ArgMin = ArgMin;
            this.ArgMax = ArgMax;
            this.ResultType = ResultType;
        }
    }
    #endregion

    #region Карты Id
    /// <summary>
    /// Pairs an integer with a name. EkRules uses it for both operator maps, where Value equals the
    /// row index.
    /// </summary>
    public struct EkIdentMapEntry
    {
        public int Value;
        public string Name;
        public EkIdentMapEntry(int Value, string Name)
        {
            this.Value = Value;
            this.Name = Name;
        }
    }

    internal class EkRules
    {
        public EkRules() {}
        /// <summary>
        /// Operator symbols numbered 0 to 18 in array order. The same Value in EkSysIDs gives the
        /// SYS_ name; for example, "&amp;&amp;" is 0 and maps to SYS_AND, which EkBaseFunctionsArr
        /// lists with Id -5.
        /// </summary>
        public  readonly EkIdentMapEntry[] EkMathIDs = new EkIdentMapEntry[] {
            new EkIdentMapEntry(0, "&&"),
            new EkIdentMapEntry(1, "||"),
            new EkIdentMapEntry(2, "<="),
            new EkIdentMapEntry(3, "=>"),
            new EkIdentMapEntry(4, ">="),
            new EkIdentMapEntry(5, "<>"),
            new EkIdentMapEntry(6, "!="),
            new EkIdentMapEntry(7, "u-"),
            new EkIdentMapEntry(8, "u+"),
            new EkIdentMapEntry(9, "!"),
            new EkIdentMapEntry(10, "*"),
            new EkIdentMapEntry(11, "/"),
            new EkIdentMapEntry(12, "%"),
            new EkIdentMapEntry(13, "+"),
            new EkIdentMapEntry(14, "-"),
            new EkIdentMapEntry(15, ">"),
            new EkIdentMapEntry(16, "<"),
            new EkIdentMapEntry(17, "="),
            new EkIdentMapEntry(18, ":=")
            };
		/// <summary>
		/// Values 3 and 4 both map to SYS_GTEQ, and 5 and 6 both map to SYS_NOTEQ. As a result,
		/// "=&gt;" and "&gt;=" share one name, as do "&lt;&gt;" and "!=".
		/// </summary>
		public readonly EkIdentMapEntry[] EkSysIDs = new EkIdentMapEntry[] {
            new EkIdentMapEntry(0, "SYS_AND"),
            new EkIdentMapEntry(1, "SYS_OR"),
            new EkIdentMapEntry(2, "SYS_LTEQ"),
            new EkIdentMapEntry(3, "SYS_GTEQ"),
            new EkIdentMapEntry(4, "SYS_GTEQ"),
            new EkIdentMapEntry(5, "SYS_NOTEQ"),
            new EkIdentMapEntry(6, "SYS_NOTEQ"),
            new EkIdentMapEntry(7, "SYS_UMINUS"),
            new EkIdentMapEntry(8, "SYS_UPLUS"),
            new EkIdentMapEntry(9, "SYS_NOT"),
            new EkIdentMapEntry(10, "SYS_MULT"),
            new EkIdentMapEntry(11, "SYS_DIV"),
            new EkIdentMapEntry(12, "SYS_PERCENT"),
            new EkIdentMapEntry(13, "SYS_ADD"),
            new EkIdentMapEntry(14, "SYS_SUB"),
            new EkIdentMapEntry(15, "SYS_GT"),
            new EkIdentMapEntry(16, "SYS_LT"),
            new EkIdentMapEntry(17, "SYS_EQ"),
            new EkIdentMapEntry(18, "SYS_LET")
            };
		/// <summary>
		/// Ids run from -1 to -68 in order, so the row at index i has Id -(i + 1). The SYS_ rows do
		/// not follow EkSysIDs order (SYS_EQ is -23 and SYS_LET is -65), so a map Value cannot be
		/// turned into an Id by arithmetic. SUM, CTN, CTS, VAR, SET, NEXT, PRIOR, FIRST, LAST and
		/// SYS_LET return udfrNil. NOW, DATE and TIME take no arguments, IIF takes exactly three,
		/// and VAR accepts up to 10000.
		/// </summary>
		public readonly EKBaseFunctionIDs[] EkBaseFunctionsArr = new EKBaseFunctionIDs[] {
            // {Int32 Id, String Name, Int32 ArgMin, Int32 ArgMax, EkUDFResultType ResultType}
            new EKBaseFunctionIDs(-1, "SUM", 2, 3, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-2, "CTN", 2, 3, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-3, "CTS", 2, 3, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-4, "VAR", 1, 10000, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-5, "SYS_AND", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-6, "SYS_OR", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-7, "SYS_LTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-8, "SYS_GTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-9, "SYS_NOTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-10, "SYS_UMINUS", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-11, "SYS_UPLUS", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-12, "SYS_NOT", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-13, "SYS_MULT", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-14, "SYS_DIV", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-15, "SYS_PERCENT", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-16, "SYS_ADD", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-17, "SYS_SUB", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-18, "SYS_GT", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-19, "SYS_LT", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-20, "IF", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-21, "WHILE", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-22, "", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-23, "SYS_EQ", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-24, "SET", 2, 2, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-25, "TRIM", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-26, "MID", 2, 3, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-27, "SUBSTR", 2, 3, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-28, "COPY", 2, 3, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-29, "UPPER", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-30, "LOWER", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-31, "STR", 1, 3, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-32, "VAL", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-33, "EOF", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-34, "BOF", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-35, "NEXT", 1, 1, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-36, "PRIOR", 1, 1, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-37, "FIRST", 1, 1, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-38, "LAST", 1, 1, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-39, "INT", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-40, "FRAC", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-41, "ROUND", 1, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-42, "NOW", 0, 0, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-43, "DATE", 0, 0, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-44, "TIME", 0, 0, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-45, "DATETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-46, "DATETIMETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-47, "TIMETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-48, "STRTODATE", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-49, "STRTODATETIME", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-50, "STRTOTIME", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-51, "YEAR", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-52, "MONTH", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-53, "DAY", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-54, "SYEAR", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-55, "SMONTH", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-56, "SDAY", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-57, "DTOS", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-58, "STOD", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-59, "FORMATFLOAT", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-60, "POWER", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-61, "INTPOWER", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-62, "IIF", 3, 3, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-63, "ELSIF", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-64, "POS", 2, 2, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-65, "SYS_LET", 2, 2, EkUDFResultType.udfrNil),
            new EKBaseFunctionIDs(-66, "SYS_IIF_TEST", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-67, "SYS_IIF_TRUE", 1, 1, EkUDFResultType.udfrEkReportVariable),
            new EKBaseFunctionIDs(-68, "SYS_IIF_FALSE", 1, 1, EkUDFResultType.udfrEkReportVariable)
        };
        /// <summary>
        /// Eight rows of eight booleans, matching the eight eklng constants that follow. Columns 0
        /// and 4 are true in every row.
        /// </summary>
        public readonly Boolean[,] EkBaseLangControl = new Boolean[,] { {true, true, true, true, true, false, false, false}, {true, false, true, true, true, false, false, false}, {true, false, false, true, true, false, false, false}, {true, false, false, true, true, true, true, true}, {true, false, false, false, true, true, true, true}, {true, false, false, false, true, false, true, false}, {true, true, true, true, true, true, true, false}, {true, false, false, false, true, true, true, true}};
        /// <summary>
        /// Values 0 to 7 with no gaps, so each constant fits as an index into either dimension of
        /// EkBaseLangControl.
        /// </summary>
        public const int eklngScan = 0;
        public const int eklngScanEntry = 1;
        public const int eklngScanFooter = 2;
        public const int eklngEndScan = 3;
        public const int eklngIf = 4;
        public const int eklngElse = 5;
        public const int eklngEndIf = 6;
        public const int eklngElsIf = 7;
    }
    #endregion
}
