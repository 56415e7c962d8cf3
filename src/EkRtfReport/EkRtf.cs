using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Data;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.IO;

using EkRtfBase;
using EkRtfCons;
using EkFunc;


namespace EkRtfReport
{
    /// <summary>
    /// Report component that adds template compilation, expression evaluation and RTF output on top
    /// of EkBaseRTFReport; the attribute makes it available in the designer toolbox.
    /// </summary>
    [ToolboxItem(true)]
    public class EkRtf : EkBaseRTFReport
    {

        /// <summary>
        /// Bit flags for the last argument of GdipEmfToWmfBits. The values can be combined, but
        /// this class only ever passes the default value, in CreateRtfImageWMF.
        /// </summary>
        internal enum EmfToWmfBitsFlags : byte
        {
            EmfToWmfBitsFlagsDefault = 0x00,
            EmfToWmfBitsFlagsEmbedEmf = 0x01,
            EmfToWmfBitsFlagsIncludePlaceable = 0x02,
            EmfToWmfBitsFlagsNoXORClip = 0x04
        }

        // Compiled template record identifiers
        const int rcEnd = -10000;
        /// <summary>
        /// Record identifiers written to the compiled stream and read back as CmLastId. The
        /// negative values mark structure: document tables, literal blocks, scan and if keywords,
        /// expression begin and end, and call records. The values 0 to 5 are also the field kinds
        /// that fldnum returns for variables, functions and constants. ProcessScanDefinition relies
        /// on the numeric order rcFieldColon..rcUDF (-2 to 1) to accept fields, variables and
        /// functions with one range test.
        /// </summary>
        const int rcListOverrideTable = -29;
        const int rcListTable = -28;
        const int rcbIfElsif = -27;
        const int rcbIfElse = -25;
        const int rcbIfEnd = -24;
        const int rcbIfBegin = -23;
        /// <summary>
        /// Saved just before a scan's footer or end. At run time it advances the scanned dataset by
        /// one record and, for while scans, clears ManageResult.
        /// </summary>
        const int rcbScanSkip = -22;
        /// <summary>
        /// Read back in place of rcbScanBegin for a scan that was compiled with a while option; the
        /// run pass treats both the same way when it starts a scan or jumps back to it.
        /// </summary>
        const int rcbScanWhileBegin = -21;
        const int rcDocInfo = -20;
        const int rcStyleSheet = -19;
        const int rcColorTable = -18;
        const int rcFontTable = -17;
        const int rcRawdata = -16;
        /// <summary>
        /// Call record that follows its arguments. It stores the function number, the argument
        /// count, the IIF number and the argument index and function number of the enclosing call.
        /// </summary>
        const int rcExecUDF = -15;
        const int rcExpandEnd = -14;
        /// <summary>
        /// Opens a compiled expression; rcExpandEnd closes it. fldnum also returns rcExpand for
        /// field text that parses into more than one part, which is how infix expressions reach
        /// ProcessExpression.
        /// </summary>
        const int rcExpand = -13;
        const int rcbScanFooter = -12;
        const int rcbScanEntry = -11;
        /// <summary>
        /// Both block kinds make the run pass copy raw template bytes between CmLastPnt - 1 and Pnt
        /// into the output.
        /// </summary>
        const int rcBalancedBlock = -10;
        const int rcFieldColonEx = -9;
        const int rcTableEnd = -7;
        const int rcTableBegin = -6;
        const int rcBlockBal = -5;
        const int rcbScanEnd = -4;
        const int rcbScanBegin = -3;
        const int rcFieldColon = -2;
        const int rcDataField = -1;
        const int rcReportVar = 0;
        const int rcUDF = 1;
        const int rcConstFloat = 2;
        const int rcConstStr = 3;
        const int rcConstBool = 4;
        const int rcConstDate = 5;

        // Language control identifiers
        const int lcScanBegin = 0;
        /// <summary>
        /// Language-control ids. The id a frame is opened with becomes its EkLngId, and the same
        /// numbers are the column index into FEkRules.EkBaseLangControl. The lookup [frame id,
        /// keyword id] therefore decides whether a keyword such as else or scanentry may appear
        /// inside that frame.
        /// </summary>
        const int lcScanEntry = 1;
        const int lcScanFooter = 2;
        const int lcEndScan = 3;
        const int lcIfBegin = 4;
        const int lcIfElse = 5;
        const int lcEndIf = 6;
        const int lcIfElsIf = 7;

        // Graphic modes
        const byte gmWmf = 0;
        /// <summary>
        /// Picture modes for GetImagePrefix: gmWmf selects the \wmetafile8 picture header, and any
        /// other value selects \emfblip.
        /// </summary>
        const byte gmEmf = 1;

        /// <summary>
        /// Each handler field holds one delegate. The event accessors further down replace the
        /// stored delegate instead of combining delegates, so only the last subscriber is called.
        /// </summary>
        internal EkOnScanBefore FOnScanBefore;
        internal EkOnScanRecord FOnScanRecord;
        internal EkOnScanEof FOnScanEof;
        /// <summary>
        /// Called by GetImagePrefix for every picture, so a caller can change the displayed size in
        /// millimetres and the border before the picture header is built.
        /// </summary>
        internal EkOnImageFormat FOnImageFormat;
        /// <summary>
        /// Frame stack for scans and ifs. ExecReport creates a new one for every run and PutField
        /// disposes it in its finally block.
        /// </summary>
        internal EkScans FScs;
        /// <summary>
        /// Boolean result of the last expression compiled with the manage flag (if, elsif and while
        /// conditions). Scan-skip records clear it for while scans, and endif records restore it
        /// from their frame.
        /// </summary>
        internal bool FManageResult;
        /// <summary>
        /// Outcome of the last Execute, ExecuteOpen or ExecuteStream call. CommonCreate and each of
        /// those methods reset it before running.
        /// </summary>
        internal bool FExecuteSuccessful;
        internal string FLastErrMsg;

        /// <summary>
        /// GDI export. Called with size 0 and a null buffer, it returns the number of bytes needed;
        /// CreateRtfImageEMF uses that number to size the array before a second call fills it.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetEnhMetaFileBits", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern uint GetEnhMetaFileBits(IntPtr Handle, uint Size, [Out] params Byte[] lpData);
        /// <summary>
        /// Same export declared with a raw pointer buffer. Because both overloads accept null, the
        /// call site casts null to byte[] to pick the array form.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetEnhMetaFileBits", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern uint GetEnhMetaFileBits(IntPtr Handle, uint Size, IntPtr lpData);
        /// <summary>
        /// Ends recording into a metafile device context and returns the handle of the finished
        /// enhanced metafile.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CloseEnhMetaFile", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr CloseEnhMetaFile(IntPtr hdc);
        /// <summary>
        /// Frees an enhanced metafile handle; both image builders call it once the bytes have been
        /// copied out.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteEnhMetaFile", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeleteEnhMetaFile(IntPtr hemf);
        /// <summary>
        /// Unsafe because the bounds rectangle is a raw pointer. Passing null for the rectangle and
        /// the file name makes GDI keep the metafile in memory and work out its bounds from what is
        /// drawn.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateEnhMetaFile")]
        internal static unsafe extern IntPtr CreateEnhMetaFile(IntPtr hdcRef, string lpFileName, void* lpRect, string lpDescription);

        /// <summary>
        /// GDI+ export that converts an EMF handle to Windows metafile bytes. CreateRtfImageWMF
        /// calls it twice: first with a zero size to learn the length, then with a buffer of that
        /// length.
        /// </summary>
        [DllImport("gdiplus.dll", EntryPoint = "GdipEmfToWmfBits", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern uint GdipEmfToWmfBits(IntPtr _hEmf, uint _bufferSize, Byte[] _buffer, uint _mappingMode, EmfToWmfBitsFlags _flags);

        /// <summary>
        /// Called by the constructor. It puts the success flag, the error text and the manage flag
        /// into a known state before any run.
        /// </summary>
        internal void CommonCreate()
        {
            FExecuteSuccessful = false;
            FLastErrMsg = "";
            FManageResult = false;
        }

        /// <summary>
        /// The frame stack shared by the compile and run passes. Every Process* method and the run
        /// loop in PutField read Scs.CurrentScanNum or Scs.CurrentScanInfo, so ExecReport must
        /// assign it before PutField starts.
        /// </summary>
        protected internal EkScans Scs
        {
            get { return FScs; }
            set { FScs = value; }
        }

        /// <summary>
        /// Last condition value. OutUDF sets it for manage-flagged expressions, scan-skip records
        /// of while scans clear it, and endif records restore it from the if frame.
        /// </summary>
        protected internal bool ManageResult
        {
            get { return FManageResult; }
            set { FManageResult = value; }
        }

        /// <summary>
        /// Copies one operand, either a report variable or a dataset field, into the local variable
        /// v through the accessor that matches dt. This lets each DoFunctions case compare or
        /// compute through one typed variable no matter where the value came from. An ekdtUnknown
        /// dt assigns nothing and leaves v as it was; the operator cases reject unknown types
        /// before calling this.
        /// </summary>
        protected internal void UDFArg2Var(object Arg, EkReportVariable v, EkDataType dt)
        {

            if (Arg is EkReportVariable)
            {
                switch (dt)
                {
                    case EkDataType.ekdtDateTime:
                        {
                            v.AsDateTime = (Arg as EkReportVariable).AsDateTime;
                            break;
                        }
                    case EkDataType.ekdtBoolean:
                        {
                            v.AsBoolean = (Arg as EkReportVariable).AsBoolean;
                            break;
                        }
                    case EkDataType.ekdtNumber:
                        {
                            v.AsFloat = (Arg as EkReportVariable).AsFloat;
                            break;
                        }
                    case EkDataType.ekdtString:
                        {
                            v.AsString = (Arg as EkReportVariable).AsString;
                            break;
                        }
                }
                // Returns after a variable operand so that the field branch below is not tried as
                // well.
                return;
            }

            if (Arg is EkDataField)
            {
                object val;
                // Reads the value at the dataset's current position by column index. The Convert
                // calls below throw when this value does not convert to the requested type.
                val = (Arg as EkDataField).Source.GetItemByIndex((Arg as EkDataField).ColumnIndex);
                switch (dt)
                {
                    case EkDataType.ekdtDateTime:
                        {
                            v.AsDateTime = Convert.ToDateTime(val);
                            break;
                        }
                    case EkDataType.ekdtBoolean:
                        {
                            v.AsBoolean = Convert.ToBoolean(val);
                            break;
                        }
                    case EkDataType.ekdtNumber:
                        {
                            Type tp;
                            tp = (Arg as EkDataField).Source.GetColumnType((Arg as EkDataField).ColumnIndex);
                            // Integer column types go through AsInteger as an Int64, so whole
                            // numbers are not turned into doubles first. Every other numeric
                            // column, including decimal and float, goes through AsFloat.
                            if (tp.Equals(typeof(byte)) || tp.Equals(typeof(sbyte)) || tp.Equals(typeof(short)) || tp.Equals(typeof(int)) || tp.Equals(typeof(long)) || tp.Equals(typeof(ushort)) || tp.Equals(typeof(uint)) || tp.Equals(typeof(ulong)))
                                v.AsInteger = Convert.ToInt64(val);
                            else
                                v.AsFloat = Convert.ToDouble(val);
                            break;
                        }
                    case EkDataType.ekdtString:
                        {
                            v.AsString = Convert.ToString(val);
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Maps a column's CLR type to an expression type. string and char become string; the
        /// eleven listed numeric types become number; bool and DateTime map directly. Anything
        /// else, such as a byte-array column, stays ekdtUnknown, and most DoFunctions cases then
        /// raise an "Operand type unknown" error for it.
        /// </summary>
        protected internal EkDataType FieldType2VarType(EkDataField DataField)
        {

            EkDataType tmpry = EkDataType.ekdtUnknown;
            Type tp;
            tp = DataField.Source.GetColumnType(DataField.ColumnIndex);
            if (tp.Equals(typeof(string)) || tp.Equals(typeof(char)))
                tmpry = EkDataType.ekdtString;
            else if (tp.Equals(typeof(byte)) || tp.Equals(typeof(sbyte)) || tp.Equals(typeof(decimal)) || tp.Equals(typeof(double)) || tp.Equals(typeof(short)) || tp.Equals(typeof(int)) || tp.Equals(typeof(long)) || tp.Equals(typeof(ushort)) || tp.Equals(typeof(uint)) || tp.Equals(typeof(ulong)) || tp.Equals(typeof(float)))
                tmpry = EkDataType.ekdtNumber;
            else if (tp.Equals(typeof(bool)))
                tmpry = EkDataType.ekdtBoolean;
            else if (tp.Equals(typeof(DateTime)))
                tmpry = EkDataType.ekdtDateTime;
            return tmpry;
        }

        /// <summary>
        /// Starts one run. It marks the component as executing, replaces the frame stack with a
        /// fresh one and calls ResetIifNumber, because ProcessUDFArgs draws a new number from
        /// GetNextIifNumber for every IIF it compiles. PutField then compiles and writes the
        /// report.
        /// </summary>
        protected internal void ExecReport()
        {
            IsExecute = true;
            Scs = new EkScans(this);
            ResetIifNumber();
            PutField();
        }

        /// <summary>
        /// Resolves a field reference to a column index in the dataset named by R.Dalias. Field
        /// text of the form "(n)" with digits only selects column n directly, provided n is at most
        /// the last column index; any other text is looked up by name. On success NField gets the
        /// index and DefinedType becomes rcdata. Otherwise NField stays -1 and the type stays
        /// rcsimple, which OutField treats as a missing field.
        /// </summary>
        protected internal void DefineFieldNumber(ref EkRowContent R)
        {

            int n;
            // Starts from the unresolved state, so every path that fails below leaves the record
            // marked as simple.
            R.NField = -1;
            R.DefinedType = EkRcTypes.rcsimple;
            n = ReportData.Count - 1;
            int di;
            di = this.CtoN(R.Dalias);
            // CtoN maps the alias to a dataset index. A value outside 0..Count-1 means the alias
            // is unknown, and the field stays unresolved.
            if (-1 < di && di <= n)
            {
                int m;
                m = ReportData[di].ColumnsCount() - 1;
                int l;
                l = (R.Field != null ? R.Field.Length : 0);
                if (R.Field[0] == '(' && R.Field[l - 1] == ')' && l > 2)
                {
                    string z;
                    // Strips the parentheses. For "(12)" the length is 4, so Copy from position 2
                    // for 2 characters gives "12".
                    z = EkRtfBase.EkRtfBase.Copy(R.Field, 2, l - 2);
                    bool inner;
                    inner = true;
                    // Every character must be a digit. Text such as "(1a)" or "(-1)" fails here,
                    // and the field is left unresolved; it is not looked up by name.
                    foreach (char x in z)
                        if (!EkRtfBase.EkRtfBase.Digit(x))
                            inner = false;
                    // Example: with five columns m is 4, so "(4)" resolves to the last column and
                    // "(5)" stays unresolved.
                    if (inner && Convert.ToInt32(z) <= m)
                    {
                        R.NField = Convert.ToInt32(z);
                        R.DefinedType = EkRcTypes.rcdata;
                    }
                }
                else
                {
                    int di2;
                    // A plain name is searched among the dataset's columns; IndexOf gives -1 when
                    // there is no such column.
                    di2 = ReportData[di].IndexOf(R.Field);
                    if (-1 < di2)
                    {
                        R.NField = di2;
                        R.DefinedType = EkRcTypes.rcdata;
                    }
                }
            }

        }

        /// <summary>
        /// Prepares the arguments of built-in functions that write to report variables, so that
        /// DoFunctions finds them ready. SkipIifPart and InitSkipUDF also call it on its own for
        /// expressions they skip. The accumulating functions (-1 to -3) and the VAR function (-4)
        /// may name variables that do not exist yet; this method creates them and replaces the name
        /// in Args with the variable object. Every other function number passes through unchanged.
        /// </summary>
        protected internal void InitFunctions(int udfnumber, object[] Args, int ArgCount, ref string ishexpr)
        {
            int xi;
            switch (udfnumber)
            {
                case -2:
                case -1:
                case -3:
                    {
                        // Args[1] still holds the raw variable name here, because ExecUDF does not
                        // resolve it for these function numbers. A blank name is rejected.
                        if (Args[1] is string)
                            if ((Args[1] as string).Trim().Length == 0)
                                throw new System.Exception("Illegal function use: " + ishexpr + " - SUM CTN CTS functions may be used only with second argument as a variable");
                        string tmp;
                        tmp = Args[1] as string;
                        // A missing accumulator is created with 0.0, so the first addition starts
                        // from zero.
                        if (!VarList.ContainsKey(tmp))
                            CreateVar(tmp, 0.0);
                        Args[1] = VarList[tmp];
                        bool swriteflag;
                        swriteflag = true;
                        // An optional third argument equal to NORESET, ignoring case and
                        // surrounding spaces, turns off the reset below.
                        if (ArgCount == 3)
                            if (Args[2] is string)
                                if (string.Compare((Args[2] as string).Trim().ToUpper(), "NORESET") == 0)
                                    swriteflag = false;
                        // The accumulator is zeroed only outside any scan, or on the first pass of
                        // the current scan, so within one scan run it keeps growing record by
                        // record. Example: over three records holding 2, 3 and 5, the first pass
                        // resets the total to 0 and it ends at 10. With NORESET, a later run of
                        // the same scan continues from 10.
                        if (swriteflag)
                            if (Scs.ScLevel == 0 || Scs.CurrentScanInfo.FirstPass == true)
                                (Args[1] as EkReportVariable).AsInteger = 0;
                        break;
                    }

                case -4:
                    {
                        // The first loop only validates, so nothing is created when any argument
                        // is invalid. Each argument must be a non-blank name or a named variable
                        // that is not local.
                        for (xi = 0; xi <= ArgCount - 1; xi++)
                        {
                            if (!((Args[xi] is string) || Args[xi] is EkReportVariable))
                                throw new System.Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");
                            if (Args[xi] is string)
                                if ((Args[xi] as string).Trim().Length == 0)
                                    throw new System.Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");
                            if (Args[xi] is EkReportVariable)
                                if ((Args[xi] as EkReportVariable).Local || (Args[xi] as EkReportVariable).Name.Trim().Length == 0)
                                    throw new System.Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");
                        }
                        // The second loop creates each missing variable with an empty string value
                        // and swaps every name for its variable object.
                        for (xi = 0; xi <= ArgCount - 1; xi++)
                        {
                            string tmp;
                            tmp = Args[xi] as string;
                            if (!VarList.ContainsKey(tmp))
                                CreateVar(tmp, "");
                            Args[xi] = VarList[tmp];
                        }
                        break;
                    }

                default:
                    break;
            }

        }

        /// <summary>
        /// Returns the trimmed dataset identifier passed to the navigation functions. The argument
        /// may be the raw identifier string, which ExecUDF leaves unresolved for these functions,
        /// or a named non-local report variable, whose name is used instead of its value. Anything
        /// else, including a local temporary or a blank name, raises ErrMsg.
        /// </summary>
        protected internal string GetCheckDataNameFromArg(string ErrMsg, object[] Args)
        {
            string tmpry = "";
            if (!(Args[0] is EkReportVariable || Args[0] is string))
                throw new System.Exception(ErrMsg);
            if (Args[0] is EkReportVariable)
            {
                string z;
                z = (Args[0] as EkReportVariable).Name.Trim();
                if ((Args[0] as EkReportVariable).Local || (z != null ? z.Length : 0) == 0)
                    throw new System.Exception(ErrMsg);
                tmpry = z;
            }
            else
            {
                string z;
                z = (Args[0] as string).Trim();
                if ((z != null ? z.Length : 0) == 0)
                    throw new System.Exception(ErrMsg);
                tmpry = z;
            }
            return tmpry;
        }

        /// <summary>
        /// Executes one built-in function on arguments that OutUDF has already popped from the
        /// stack. For infix operators Args[1] holds the left operand and Args[0] the right one;
        /// this is why the cases compute tmppar op tmpgbl, and why ":=" expects its target in
        /// Args[1]. Each case checks operand kinds and types, copies the operands into new local
        /// variables with UDFArg2Var, and writes the answer into UDFResult. OutUDF pre-creates
        /// UDFResult as a local variable when the function's result type calls for one; cases
        /// without a result leave it alone.
        /// </summary>
        protected internal void DoFunctions(int udfnumber, object[] Args, object UDFResult, ref string ishexpr)
        {

            PrintRTI("In DoFinctions Expression=[" + ishexpr + "]  udfnumber=" + udfnumber + " Args count=" + (Args == null ? "null" : Args.Length.ToString()));
            double r, s, t;
            EkDataType tp, tp2;
            bool lb1, lb2;
            EkReportVariable tmpgbl, tmppar;
            switch (udfnumber)
            {
                // Adds the value of a field or variable to the accumulator in Args[1]. A field
                // whose dataset is at end-of-file adds nothing. Example: accumulator 10 and field
                // value 2.5 give 12.5.
                case -1:
                    {
                        r = (Args[1] as EkReportVariable).AsFloat;
                        if (Args[0] is EkDataField)
                        {
                            if (!(Args[0] as EkDataField).Source.Eof())
                                r += Convert.ToDouble((Args[0] as EkDataField).Value);
                        }
                        else
                            r += (Args[0] as EkReportVariable).AsFloat;
                        (Args[1] as EkReportVariable).AsFloat = r;
                        break;
                    }

                // Counts non-zero values. The accumulator grows by one for each field or variable
                // whose numeric value differs from 0; a field at end-of-file is not counted.
                case -2:
                    {
                        r = (Args[1] as EkReportVariable).AsFloat;
                        if (Args[0] is EkDataField)
                        {
                            if (!(Args[0] as EkDataField).Source.Eof())
                                if (0 != Convert.ToDouble((Args[0] as EkDataField).Value))
                                    r += 1;
                        }
                        else if (0 != (Args[0] as EkReportVariable).AsFloat)
                            r++;
                        (Args[1] as EkReportVariable).AsFloat = r;
                        break;
                    }

                // Counts non-blank text. After trimming, any non-empty string adds one, so a value
                // made only of spaces does not count.
                case -3:
                    {
                        r = (Args[1] as EkReportVariable).AsFloat;
                        if (!(Args[0] is EkReportVariable))
                        {
                            if (!(Args[0] as EkDataField).Source.Eof())
                                if (string.Compare((Convert.ToString((Args[0] as EkDataField).Value)).Trim(), "") > 0)
                                    r += 1;
                        }
                        else if (string.Compare((Args[0] as EkReportVariable).AsString.Trim(), "") > 0)
                            r += 1;
                        (Args[1] as EkReportVariable).AsFloat = r;
                        break;
                    }

                // Logical AND of two boolean operands. Both operands were already evaluated onto
                // the stack, so neither side is skipped when the other is false.
                case -5:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"&&\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"&&\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"&&\", expression " + ishexpr);
                        // Both sides must be boolean. Mixing types, or using numbers as truth
                        // values, raises a mismatch error.
                        if (tp2 != tp || tp != EkDataType.ekdtBoolean)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"&&\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = tmppar.AsBoolean && tmpgbl.AsBoolean;
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Logical OR under the same rules as the AND case: two evaluated boolean operands,
                // no other types.
                case -6:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"||\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"||\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"||\", expression " + ishexpr);
                        if (tp2 != tp || tp != EkDataType.ekdtBoolean)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"||\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = tmppar.AsBoolean || tmpgbl.AsBoolean;
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Less-or-equal for two operands of the same type, testing the left operand
                // (Args[1]) against the right one (Args[0]). Strings, numbers, dates and booleans
                // are supported; mixed types raise a mismatch error.
                case -7:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"<=\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"<=\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"<=\", expression " + ishexpr);
                        if (tp2 != tp)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"<=\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = false;
                        if (tp == EkDataType.ekdtBoolean)
                            lb1 = !(tmppar.AsBoolean || !tmpgbl.AsBoolean) || tmpgbl.AsBoolean == tmppar.AsBoolean;
                        if (tp == EkDataType.ekdtString)
                            lb1 = string.Compare(tmppar.AsString, tmpgbl.AsString) <= 0;
                        if (tp == EkDataType.ekdtNumber)
                            lb1 = tmppar.AsFloat <= tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime)
                            lb1 = tmppar.AsDateTime.CompareTo(tmpgbl.AsDateTime) <= 0;
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Mirror of the <= case. For booleans the expression reduces to (left true and
                // right false) or equal, so true>=false holds.
                case -8:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \">=\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \">=\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \">=\", expression " + ishexpr);
                        if (tp2 != tp)
                            throw new System.Exception("Operator/operand type mismatch. Operation \">=\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = false;
                        if (tp == EkDataType.ekdtBoolean)
                            lb1 = !(!tmppar.AsBoolean || tmpgbl.AsBoolean) || tmpgbl.AsBoolean == tmppar.AsBoolean;
                        if (tp == EkDataType.ekdtString)
                            lb1 = string.Compare(tmppar.AsString, tmpgbl.AsString) >= 0;
                        if (tp == EkDataType.ekdtNumber)
                            lb1 = tmppar.AsFloat >= tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime)
                            lb1 = tmppar.AsDateTime.CompareTo(tmpgbl.AsDateTime) >= 0;
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Not-equal for two operands of the same type. Numbers are compared with exact
                // double equality, and strings with the culture-sensitive string.Compare.
                case -9:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"not equal\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"not equal\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"not equal\", expression " + ishexpr);
                        if (tp2 != tp)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"not equal\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = false;
                        if (tp == EkDataType.ekdtBoolean)
                            lb1 = !(tmppar.AsBoolean == tmpgbl.AsBoolean);
                        if (tp == EkDataType.ekdtString)
                            lb1 = !(string.Compare(tmppar.AsString, tmpgbl.AsString) == 0);
                        if (tp == EkDataType.ekdtNumber)
                            lb1 = !(tmppar.AsFloat == tmpgbl.AsFloat);
                        if (tp == EkDataType.ekdtDateTime)
                            lb1 = !(tmppar.AsDateTime.CompareTo(tmpgbl.AsDateTime) == 0);
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Unary minus. Only numbers are accepted, and the result is always written as a
                // float. Example: 4 gives -4.
                case -10:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation unary \"-\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation unary \"-\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("Operator/operand type mismatch. Operation unary \"-\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsFloat = -tmpgbl.AsFloat;
                        break;
                    }

                // Unary plus. It copies a numeric value unchanged and rejects every other type.
                case -11:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation unary \"+\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation unary \"+\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("Operator/operand type mismatch. Operation unary \"+\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsFloat = tmpgbl.AsFloat;
                        break;
                    }

                // Logical NOT of a single boolean operand; any other type is a mismatch.
                case -12:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation not \"!\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation not \"!\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtBoolean)
                            throw new System.Exception("Operator/operand type mismatch. Operation not \"!\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsBoolean = !tmpgbl.AsBoolean;
                        break;
                    }

                // Multiplication of two numbers; the product is written through AsFloat.
                case -13:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"*\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"*\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"*\", expression " + ishexpr);
                        if (tp2 != tp || tp != EkDataType.ekdtNumber)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"*\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        (UDFResult as EkReportVariable).AsFloat = tmppar.AsFloat * tmpgbl.AsFloat;
                        break;
                    }

                // Divides the left operand (Args[1]) by the right one (Args[0]). The divisor is
                // converted first, so a zero divisor raises an error before the dividend is read.
                // Division is always done in doubles: 7 / 2 gives 3.5.
                case -14:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"/\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"/\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"/\", expression " + ishexpr);
                        if (tp2 != tp || tp != EkDataType.ekdtNumber)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"/\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        if (tmpgbl.AsFloat == 0)
                            throw new System.Exception("Division by zero. Operation \"/\", expression " + ishexpr);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        (UDFResult as EkReportVariable).AsFloat = tmppar.AsFloat / tmpgbl.AsFloat;
                        break;
                    }

                // Remainder with a truncated quotient, so the sign follows the left operand. 7 % 3
                // gives 7 - 3*2 = 1, -7 % 3 gives -7 - 3*(-2) = -1, and fractions work too: 5.5 %
                // 2 gives 1.5. A zero right operand is an error, as in division.
                case -15:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"%\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"%\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"%\", expression " + ishexpr);
                        if (tp2 != tp || tp != EkDataType.ekdtNumber)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"%\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        if (tmpgbl.AsFloat == 0)
                            throw new System.Exception("Division by zero. Operation \"%\", expression " + ishexpr);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        r = tmpgbl.AsFloat;
                        s = tmppar.AsFloat;
                        t = Math.Truncate(s / r);
                        double rr;
                        rr = r * t;
                        (UDFResult as EkReportVariable).AsFloat = s - rr;
                        break;
                    }

                // Addition accepts number+number, string+string (concatenation, left text first),
                // date+date, and date+number in either order. Any other pairing fails the five-way
                // test below with a mismatch error.
                case -16:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"+\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"+\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"+\", expression " + ishexpr);
                        if ((tp2 != tp || tp != EkDataType.ekdtNumber) &&
                                (tp2 != tp || tp != EkDataType.ekdtString) &&
                                (tp2 != tp || tp != EkDataType.ekdtDateTime) &&
                                (tp != EkDataType.ekdtDateTime || tp2 != EkDataType.ekdtNumber) &&
                                (tp2 != EkDataType.ekdtDateTime || tp != EkDataType.ekdtNumber))
                            throw new System.Exception("Operator/operand type mismatch. Operation \"+\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        if (tp == EkDataType.ekdtString && tp2 == EkDataType.ekdtString)
                            (UDFResult as EkReportVariable).AsString = tmppar.AsString + tmpgbl.AsString;
                        if (tp == EkDataType.ekdtNumber && tp2 == EkDataType.ekdtNumber)
                            (UDFResult as EkReportVariable).AsFloat = tmppar.AsFloat + tmpgbl.AsFloat;
                        // Dates are added through their OLE Automation serial numbers, in whole
                        // days and fractions of a day. Adding 1.5 to a date therefore moves it
                        // forward one day and twelve hours.
                        if (tp == EkDataType.ekdtDateTime && tp2 == EkDataType.ekdtDateTime)
                            (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(tmppar.AsDateTime.ToOADate() + tmpgbl.AsDateTime.ToOADate());
                        if (tp == EkDataType.ekdtDateTime && tp2 == EkDataType.ekdtNumber)
                            (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(tmpgbl.AsDateTime.ToOADate() + tmppar.AsFloat);
                        if (tp2 == EkDataType.ekdtDateTime && tp == EkDataType.ekdtNumber)
                            (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(tmppar.AsDateTime.ToOADate() + tmpgbl.AsFloat);
                        break;
                    }

                // Subtraction accepts number-number, date-date and the two mixed date/number
                // pairs; strings are not allowed.
                case -17:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"-\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"-\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"-\", expression " + ishexpr);
                        if ((tp2 != tp || tp != EkDataType.ekdtNumber) &&
                                (tp2 != tp || tp != EkDataType.ekdtDateTime) &&
                                (tp != EkDataType.ekdtDateTime || tp2 != EkDataType.ekdtNumber) &&
                                (tp2 != EkDataType.ekdtDateTime || tp != EkDataType.ekdtNumber))
                            throw new System.Exception("Operator/operand type mismatch. Operation \"-\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        if (tp == EkDataType.ekdtNumber && tp2 == EkDataType.ekdtNumber)
                            (UDFResult as EkReportVariable).AsFloat = tmppar.AsFloat - tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime && tp2 == EkDataType.ekdtDateTime)
                            (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(tmppar.AsDateTime.ToOADate() - tmpgbl.AsDateTime.ToOADate());
                        if (tp2 == EkDataType.ekdtDateTime && tp == EkDataType.ekdtNumber)
                            (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(tmppar.AsDateTime.ToOADate() - tmpgbl.AsFloat);
                        if (tp == EkDataType.ekdtDateTime && tp2 == EkDataType.ekdtNumber)
                            (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(tmppar.AsFloat - tmpgbl.AsDateTime.ToOADate());
                        break;
                    }

                // Greater-than for two operands of the same type. For booleans only true > false
                // holds.
                case -18:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \">\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \">\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \">\", expression " + ishexpr);
                        if (tp2 != tp)
                            throw new System.Exception("Operator/operand type mismatch. Operation \">\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = false;
                        if (tp == EkDataType.ekdtBoolean)
                            lb1 = tmppar.AsBoolean && !tmpgbl.AsBoolean;
                        if (tp == EkDataType.ekdtString)
                            lb1 = string.Compare(tmppar.AsString, tmpgbl.AsString) > 0;
                        if (tp == EkDataType.ekdtNumber)
                            lb1 = tmppar.AsFloat > tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime)
                            lb1 = tmppar.AsDateTime.CompareTo(tmpgbl.AsDateTime) > 0;
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Less-than for two operands of the same type. For booleans only false < true
                // holds.
                case -19:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"<\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"<\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"<\", expression " + ishexpr);
                        if (tp2 != tp)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"<\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = false;
                        if (tp == EkDataType.ekdtBoolean)
                            lb1 = !tmppar.AsBoolean && tmpgbl.AsBoolean;
                        if (tp == EkDataType.ekdtString)
                            lb1 = string.Compare(tmppar.AsString, tmpgbl.AsString) < 0;
                        if (tp == EkDataType.ekdtNumber)
                            lb1 = tmppar.AsFloat < tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime)
                            lb1 = tmppar.AsDateTime.CompareTo(tmpgbl.AsDateTime) < 0;
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Turns a single operand into a boolean result. A variable goes through AsBoolean
                // and a field through Convert.ToBoolean of its raw value. A field at end-of-file
                // yields false without reading the value, and a value that Convert cannot turn
                // into a boolean becomes a type-mismatch error naming the expression.
                case -63:
                case -20:
                case -21:
                    {
                        lb1 = false;
                        if (Args[0] is EkReportVariable)
                            lb1 = (Args[0] as EkReportVariable).AsBoolean;
                        else if (!(Args[0] as EkDataField).Source.Eof())
                        {
                            try
                            {
                                lb1 = Convert.ToBoolean((Args[0] as EkDataField).Source.GetItemByIndex((Args[0] as EkDataField).ColumnIndex));
                            }
                            catch (System.Exception)
                            {
                                throw new System.Exception("Operator/operand type mismatch. Expression " + ishexpr);
                            }
                        }
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Passes a bracketed variable through as text. ExecUDF has already replaced a name
                // with its variable object or thrown, so Args[0] is a variable here.
                case -22:
                    {
                        (UDFResult as EkReportVariable).AsString = (Args[0] as EkReportVariable).AsString;
                        break;
                    }

                // Equality for two operands of the same type. Numbers use exact double equality
                // and strings use the culture-sensitive string.Compare.
                case -23:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"=\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Operation \"=\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown || tp2 == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Operation \"=\", expression " + ishexpr);
                        if (tp2 != tp)
                            throw new System.Exception("Operator/operand type mismatch. Operation \"=\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        UDFArg2Var(Args[1], tmppar, tp2);
                        lb1 = false;
                        if (tp == EkDataType.ekdtBoolean)
                            lb1 = tmppar.AsBoolean == tmpgbl.AsBoolean;
                        if (tp == EkDataType.ekdtString)
                            lb1 = string.Compare(tmppar.AsString, tmpgbl.AsString) == 0;
                        if (tp == EkDataType.ekdtNumber)
                            lb1 = tmppar.AsFloat == tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime)
                            lb1 = tmppar.AsDateTime.CompareTo(tmpgbl.AsDateTime) == 0;
                        (UDFResult as EkReportVariable).AsBoolean = lb1;
                        break;
                    }

                // Assigns the second argument to the variable named by the first. The write goes
                // through the accessor matching the source type, so a string value is stored with
                // AsString and a number with AsFloat. Only a named non-local variable may be the
                // target, and UDFResult is not touched.
                case -24:
                    {
                        if (!(Args[0] is EkReportVariable))
                            throw new System.Exception("Illegal function use: " + ishexpr + " - variable expected as a first argument of function \"SET\"");
                        string tmp;
                        tmp = (Args[0] as EkReportVariable).Name.Trim();
                        if ((Args[0] as EkReportVariable).Local || (tmp != null ? tmp.Length : 0) == 0)
                            throw new System.Exception("Illegal function use: " + ishexpr + " - variable identifier expected as a first argument of function \"SET\"");
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Second operand type unknown. Function \"SET\", expression " + ishexpr);
                        if (Args[1] is EkReportVariable)
                            tp = (Args[1] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[1] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"SET\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[1], tmpgbl, tp);
                        if (tp == EkDataType.ekdtBoolean)
                            (Args[0] as EkReportVariable).AsBoolean = tmpgbl.AsBoolean;
                        if (tp == EkDataType.ekdtString)
                            (Args[0] as EkReportVariable).AsString = tmpgbl.AsString;
                        if (tp == EkDataType.ekdtNumber)
                            (Args[0] as EkReportVariable).AsFloat = tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime)
                            (Args[0] as EkReportVariable).AsDateTime = tmpgbl.AsDateTime;
                        break;
                    }

                // The same assignment as the SET case, but with operands in operator order: the
                // target is Args[1], the left side, and the value is Args[0].
                case -65:
                    {
                        if (!(Args[1] is EkReportVariable))
                            throw new System.Exception("Illegal expression: " + ishexpr + " - variable expected as a left argument of operation \":=\"");
                        string tmp;
                        tmp = (Args[1] as EkReportVariable).Name.Trim();
                        if ((Args[1] as EkReportVariable).Local || (tmp != null ? tmp.Length : 0) == 0)
                            throw new System.Exception("Illegal expression: " + ishexpr + " - variable identifier expected as a left argument of operation \":=\"");
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Right argument type unknown. Operation \":=\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Right argument type unknown. Operation \":=\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        if (tp == EkDataType.ekdtBoolean)
                            (Args[1] as EkReportVariable).AsBoolean = tmpgbl.AsBoolean;
                        if (tp == EkDataType.ekdtString)
                            (Args[1] as EkReportVariable).AsString = tmpgbl.AsString;
                        if (tp == EkDataType.ekdtNumber)
                            (Args[1] as EkReportVariable).AsFloat = tmpgbl.AsFloat;
                        if (tp == EkDataType.ekdtDateTime)
                            (Args[1] as EkReportVariable).AsDateTime = tmpgbl.AsDateTime;
                        break;
                    }

                // Trims leading and trailing white space from a string operand; other types are
                // rejected.
                case -25:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"TRIM\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"TRIM\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = tmpgbl.AsString.Trim();
                        break;
                    }

                // Substring of the first argument, starting at the one-based position in the
                // second. With a third argument that many characters are taken. Without it, and
                // with a start between 1 and the length, the rest of the string is taken: for
                // "ABCDE" and start 2, n becomes 5 - 2 + 1 = 4, giving "BCDE". With no third
                // argument and a start outside that range, n stays 0.
                case -26:
                case -27:
                case -28:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("First operand of string type expected in functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Second operand type unknown. Functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp2 != EkDataType.ekdtNumber)
                            throw new System.Exception("Second operand of numeric type expected in functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[1], tmpgbl, tp2);
                        int l, n;
                        l = (int)tmpgbl.AsInteger;
                        n = 0;
                        lb1 = false;
                        // Args.Length decides whether a count was given. OutUDF sizes Args to
                        // exactly the call's argument count, so this matches the number written in
                        // the template.
                        if (Args.Length > 2)
                        {
                            if (!(Args[2] is EkDataField || Args[2] is EkReportVariable))
                                throw new System.Exception("Third operand type unknown. Functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);
                            if (Args[2] is EkReportVariable)
                                tp2 = (Args[2] as EkReportVariable).DataType;
                            else
                                tp2 = FieldType2VarType(Args[2] as EkDataField);
                            if (tp2 != EkDataType.ekdtNumber)
                                throw new System.Exception("Third operand of numeric type expected in functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);
                            // The temporary tmpgbl is reused for the third argument; the start
                            // position was already read out of it into l.
                            UDFArg2Var(Args[2], tmpgbl, tp2);
                            n = (int)tmpgbl.AsInteger;
                            lb1 = true;
                        }
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmppar, tp);
                        string tmp2;
                        tmp2 = tmppar.AsString;
                        int m;
                        m = (tmp2 != null ? tmp2.Length : 0);
                        if (!lb1)
                            if (l <= m)
                                if (l > 0)
                                    n = m - l + 1;
                        (UDFResult as EkReportVariable).AsString = EkRtfBase.EkRtfBase.Copy(tmppar.AsString, l, n);
                        break;
                    }

                // Upper-cases a string operand with the current culture's rules.
                case -29:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"UPPER\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"UPPER\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = tmpgbl.AsString.ToUpper();
                        break;
                    }

                // Lower-cases a string operand with the current culture's rules.
                case -30:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"LOWER\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"LOWER\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = tmpgbl.AsString.ToLower();
                        break;
                    }

                // Formats a number as text. With one argument the default ToString is used and the
                // first decimal separator becomes '.', giving the same text under any culture.
                // With a width as the second argument, ProcStr formats with that width and no
                // decimals. With width and decimals, ProcStr uses both; a width below 1 switches
                // to width 18 followed by Trim.
                case -31:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Functions \"STR\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("First operand of numeric type expected in function \"STR\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        int q, p;
                        q = 0;
                        lb1 = false;
                        if (Args.Length > 1)
                        {
                            if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                                throw new System.Exception("Second operand type unknown. Function \"STR\", expression " + ishexpr);
                            if (Args[1] is EkReportVariable)
                                tp2 = (Args[1] as EkReportVariable).DataType;
                            else
                                tp2 = FieldType2VarType(Args[1] as EkDataField);
                            if (tp2 != EkDataType.ekdtNumber)
                                throw new System.Exception("Second operand of numeric type expected in function \"STR\", expression " + ishexpr);
                            UDFArg2Var(Args[1], tmpgbl, tp2);
                            q = (int)tmpgbl.AsInteger;
                            lb1 = true;
                        }
                        p = 0;
                        lb2 = false;
                        if (Args.Length > 2)
                        {
                            if (!(Args[2] is EkDataField || Args[2] is EkReportVariable))
                                throw new System.Exception("Third operand type unknown. Function \"STR\", expression " + ishexpr);
                            if (Args[2] is EkReportVariable)
                                tp2 = (Args[2] as EkReportVariable).DataType;
                            else
                                tp2 = FieldType2VarType(Args[2] as EkDataField);
                            if (tp2 != EkDataType.ekdtNumber)
                                throw new System.Exception("Third operand of numeric type expected in function \"STR\", expression " + ishexpr);
                            UDFArg2Var(Args[2], tmpgbl, tp2);
                            p = (int)tmpgbl.AsInteger;
                            lb2 = true;
                        }
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        string tmps;
                        tmps = "";
                        UDFArg2Var(Args[0], tmppar, tp);
                        if (!lb1 && !lb2)
                        {
                            tmps = Convert.ToString(tmppar.AsFloat).Trim();
                            int qq;
                            // Pos returns a one-based index, or 0 when the text is absent, while
                            // StrReplace is given qq - 1, the zero-based index of the same
                            // character.
                            qq = EkRtfBase.EkRtfBase.Pos(DecimalSeparator, tmps);
                            if (qq > 0)
                                EkRtfBase.EkRtfBase.StrReplace(ref tmps, qq - 1, '.');
                        }
                        if (lb1 && !lb2)
                            EkRtfBase.EkRtfBase.ProcStr(tmppar.AsFloat, q, 0, ref tmps);
                        if (lb1)
                        {
                            // lb2 can only be true when lb1 is, because a third argument implies a
                            // second. Decimals without a width therefore never reach this point.
                            if (lb2)
                                if (q < 1)
                                {
                                    EkRtfBase.EkRtfBase.ProcStr(tmppar.AsFloat, 18, p, ref tmps);
                                    tmps = tmps.Trim();
                                }
                                else
                                    EkRtfBase.EkRtfBase.ProcStr(tmppar.AsFloat, q, p, ref tmps);
                        }
                        (UDFResult as EkReportVariable).AsString = tmps;
                        break;
                    }

                // Parses text into a number. When the current DecimalSeparator is not '.', every
                // '.' is first replaced by it, so "3.5" parses the same way under any culture.
                // Text that still fails to parse gives 0 instead of an error.
                case -32:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"VAL\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"VAL\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        string z;
                        z = tmpgbl.AsString;
                        t = 0.0;
                        if (DecimalSeparator != ".")
                        {
                            int qqq;
                            qqq = EkRtfBase.EkRtfBase.Pos(".", z);
                            if (qqq > 0)
                                z = z.Replace(".", DecimalSeparator);
                        }
                        try
                        {
                            t = Convert.ToDouble(z);
                        }
                        catch (System.Exception)
                        {
                            t = 0.0;
                        }
                        (UDFResult as EkReportVariable).AsFloat = t;
                        break;
                    }

                // Tests end-of-file on the dataset named by the argument. An unknown alias is an
                // error rather than a false result.
                case -33:
                    {
                        string z;
                        z = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"EOF\"", Args);
                        int dataindex;
                        dataindex = this.CtoN(z);
                        if (dataindex < 0 || dataindex > ReportData.Count - 1)
                            throw new System.Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + z);
                        (UDFResult as EkReportVariable).AsBoolean = ReportData[dataindex].Eof();
                        break;
                    }

                // Tests beginning-of-file on the named dataset; an unknown alias is an error.
                case -34:
                    {
                        string z;
                        z = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"BOF\"", Args);
                        int dataindex;
                        dataindex = this.CtoN(z);
                        if (dataindex < 0 || dataindex > ReportData.Count - 1)
                            throw new System.Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + z);
                        (UDFResult as EkReportVariable).AsBoolean = ReportData[dataindex].Bof();
                        break;
                    }

                // Moves the named dataset one record forward and produces no result value. ExecUDF
                // leaves the identifier unresolved for this function, so it is never read as a
                // variable's value.
                case -35:
                    {
                        string z;
                        z = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"NEXT\"", Args);
                        int dataindex;
                        dataindex = this.CtoN(z);
                        if (dataindex < 0 || dataindex > ReportData.Count - 1)
                            throw new System.Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + z);
                        ReportData[dataindex].Next();
                        break;
                    }

                // Moves the named dataset one record back; there is no result value.
                case -36:
                    {
                        string z;
                        z = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"PRIOR\"", Args);
                        int dataindex;
                        dataindex = this.CtoN(z);
                        if (dataindex < 0 || dataindex > ReportData.Count - 1)
                            throw new System.Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + z);
                        ReportData[dataindex].Prior();
                        break;
                    }

                // Moves the named dataset to its first record; there is no result value.
                case -37:
                    {
                        string z;
                        z = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"FIRST\"", Args);
                        int dataindex;
                        dataindex = this.CtoN(z);
                        if (dataindex < 0 || dataindex > ReportData.Count - 1)
                            throw new System.Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + z);
                        ReportData[dataindex].First();
                        break;
                    }

                // Moves the named dataset to its last record; there is no result value.
                case -38:
                    {
                        string z;
                        z = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"LAST\"", Args);
                        int dataindex;
                        dataindex = this.CtoN(z);
                        if (dataindex < 0 || dataindex > ReportData.Count - 1)
                            throw new System.Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + z);
                        ReportData[dataindex].Last();
                        break;
                    }

                // Truncates toward zero through an int cast: 3.9 gives 3 and -3.9 gives -3.
                case -39:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"INT\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"INT\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("Operand of numeric type expected. Function \"INT\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        r = tmpgbl.AsFloat;
                        (UDFResult as EkReportVariable).AsFloat = (int)Math.Truncate(r);
                        break;
                    }

                // Keeps the fractional part with the sign of the input: 3.75 gives 0.75 and -3.75
                // gives -0.75.
                case -40:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"FRAC\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"FRAC\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("Operand of numeric type expected. Function \"FRAC\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        r = tmpgbl.AsFloat;
                        (UDFResult as EkReportVariable).AsFloat = r - (int)Math.Truncate(r);
                        break;
                    }

                // Rounds half away from zero to p decimal places; p is 0 when no second argument
                // is given. The sign is removed first and put back at the end, so -2.5 rounds to
                // -3 just as 2.5 rounds to 3.
                case -41:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Functions \"ROUND\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("First operand of numeric type expected in function \"ROUND\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        int sgn, p;
                        p = 0;
                        if (Args.Length > 1)
                        {
                            if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                                throw new System.Exception("Second operand type unknown. Function \"ROUND\", expression " + ishexpr);
                            if (Args[1] is EkReportVariable)
                                tp2 = (Args[1] as EkReportVariable).DataType;
                            else
                                tp2 = FieldType2VarType(Args[1] as EkDataField);
                            if (tp2 != EkDataType.ekdtNumber)
                                throw new System.Exception("Second operand of numeric type expected in function \"ROUND\", expression " + ishexpr);
                            UDFArg2Var(Args[1], tmpgbl, tp2);
                            p = (int)tmpgbl.AsInteger;
                        }
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmppar, tp);
                        r = tmppar.AsFloat;
                        sgn = 1;
                        if (r < 0)
                        {
                            r = -r;
                            sgn = -1;
                        }
                        // With p = 0 the fraction decides alone: 7.5 has fraction 0.5 and becomes
                        // 8, and 7.49 stays 7.
                        if (p == 0)
                        {
                            int rr;
                            rr = (int)Math.Truncate(r);
                            double qq;
                            qq = r - rr;
                            if (qq >= 0.5)
                                (UDFResult as EkReportVariable).AsFloat = sgn * (rr + 1);
                            else
                                (UDFResult as EkReportVariable).AsFloat = sgn * rr;
                        }
                        else
                        {
                            // Example with 1.25 and p = 1: t is 10, r*t is 12.5, rr is 12, and the
                            // remainder 0.5 rounds up to 13. The result is 13 times 10 to the
                            // power -1, which is 1.3.
                            t = EkRtfBase.EkRtfBase.ipwr(10, p);
                            int rr;
                            rr = (int)Math.Truncate(r * t);
                            double qq;
                            qq = r * t - rr;
                            if (qq >= 0.5)
                                (UDFResult as EkReportVariable).AsFloat = sgn * EkRtfBase.EkRtfBase.ipwr(10, -p) * (rr + 1);
                            else
                                (UDFResult as EkReportVariable).AsFloat = sgn * EkRtfBase.EkRtfBase.ipwr(10, -p) * rr;
                        }
                        break;
                    }

                // Current date and time from the local clock.
                case -42:
                    {
                        (UDFResult as EkReportVariable).AsDateTime = DateTime.Now;
                        break;
                    }

                // Current date and time, stored through the date accessor of the result.
                case -43:
                    {
                        (UDFResult as EkReportVariable).AsDate = DateTime.Now;
                        break;
                    }

                case -44:
                    {
                        DateTime st;
                        // Takes the current time of day and places it on the OLE Automation zero
                        // date. Its serial number is therefore the day fraction alone; noon has
                        // serial 0.5.
                        st = DateTime.Now;
                        (UDFResult as EkReportVariable).AsDateTime = new DateTime(1899, 12, 30, st.Hour, st.Minute, st.Second, st.Millisecond);
                        break;
                    }

                // Date part as text in the current culture's short date format.
                case -45:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"DATETOSTR\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"DATETOSTR\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"DATETOSTR\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = tmpgbl.AsDate.ToShortDateString();
                        break;
                    }

                // Date and time as text through the default DateTime.ToString of the current
                // culture.
                case -46:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"DATETIMETOSTR\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"DATETIMETOSTR\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"DATETIMETOSTR\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = tmpgbl.AsDateTime.ToString();
                        break;
                    }

                // Time of day as text in the current culture's long time format.
                case -47:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"TIMETOSTR\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"TIMETOSTR\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = tmpgbl.AsDateTime.ToLongTimeString();
                        break;
                    }

                // Parses text as a date under the current culture; text that does not parse throws
                // out of the expression.
                case -48:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"STRTODATE\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"STRTODATE\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsDate = Convert.ToDateTime(tmpgbl.AsString);
                        break;
                    }

                // Parses text as a date and time under the current culture.
                case -49:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"STRTODATETIME\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"STRTODATETIME\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsDateTime = Convert.ToDateTime(tmpgbl.AsString);
                        break;
                    }

                // Parses text as a time and keeps only the time of day, moved onto the OLE
                // Automation zero date as in the time function above.
                case -50:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"STRTOTIME\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"STRTOTIME\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        DateTime tmpdt;
                        tmpdt = Convert.ToDateTime(tmpgbl.AsString);
                        (UDFResult as EkReportVariable).AsDateTime = new DateTime(1899, 12, 30, tmpdt.Hour, tmpdt.Minute, tmpdt.Second, tmpdt.Millisecond);
                        break;
                    }

                // The year of a date as an integer result.
                case -51:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"YEAR\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"YEAR\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"YEAR\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsInteger = tmpgbl.AsDate.Year;
                        break;
                    }

                // The month of a date, 1 to 12, as an integer result.
                case -52:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"MONTH\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"MONTH\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"MONTH\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsInteger = tmpgbl.AsDate.Month;
                        break;
                    }

                // The day of the month as an integer result.
                case -53:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"DAY\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"DAY\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"DAY\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsInteger = tmpgbl.AsDate.Day;
                        break;
                    }

                // The year as four-digit text through FormatFloat; the year 987 would give "0987".
                case -54:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"SYEAR\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"SYEAR\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"SYEAR\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = this.FormatFloat("0000", tmpgbl.AsDate.Year);
                        break;
                    }

                // The month as two-digit text: month 3 gives "03".
                case -55:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"SMONTH\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"SMONTH\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"SMONTH\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = this.FormatFloat("00", tmpgbl.AsDate.Month);
                        break;
                    }

                // The day as two-digit text: day 7 gives "07".
                case -56:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"SDAY\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"SDAY\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"SDAY\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        (UDFResult as EkReportVariable).AsString = this.FormatFloat("00", tmpgbl.AsDate.Day);
                        break;
                    }

                // Year, month and day zero-padded and joined with no separators. This is the
                // reverse of the STOD case below.
                case -57:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"DTOS\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp == EkDataType.ekdtUnknown)
                            throw new System.Exception("Operand type unknown. Function \"DTOS\", expression " + ishexpr);
                        if (tp != EkDataType.ekdtDateTime)
                            throw new System.Exception("Operand of date/time type expected. Function \"DTOS\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        DateTime dd;
                        dd = tmpgbl.AsDate;
                        (UDFResult as EkReportVariable).AsString = this.FormatFloat("0000", dd.Year) + this.FormatFloat("00", dd.Month) + this.FormatFloat("00", dd.Day);
                        break;
                    }

                // Builds a date from eight-character text: characters 1 to 4 give the year, 5 and
                // 6 the month, 7 and 8 the day. Any other length is rejected. Non-digit text makes
                // Convert.ToInt32 throw, and an impossible month or day makes the DateTime
                // constructor throw.
                case -58:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("Operand type unknown. Function \"STOD\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("Operand of string type expected. Function \"STOD\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[0], tmpgbl, tp);
                        string sval;
                        sval = tmpgbl.AsString;
                        if ((sval != null ? sval.Length : 0) != 8)
                            throw new System.Exception("Operand of string type YYYYMMDD expected. Function \"STOD\", expression " + ishexpr);
                        ushort yy, mm, dd;
                        yy = (ushort)Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(sval, 1, 4));
                        mm = (ushort)Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(sval, 5, 2));
                        dd = (ushort)Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(sval, 7, 2));
                        (UDFResult as EkReportVariable).AsDate = new DateTime(yy, mm, dd);
                        break;
                    }

                // Formats a number with a pattern: the first argument is the pattern text, the
                // second the number, and the result is FormatFloat's text trimmed.
                case -59:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Function \"FLOATFORMAT\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("First operand of string type expected in function \"FLOATFORMAT\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Second operand type unknown. Function \"FLOATFORMAT\", expression " + ishexpr);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp2 != EkDataType.ekdtNumber)
                            throw new System.Exception("Second operand of numeric type expected in function \"FLOATFORMAT\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[1], tmpgbl, tp2);
                        r = tmpgbl.AsFloat;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmppar, tp);
                        (UDFResult as EkReportVariable).AsString = FormatFloat(tmppar.AsString, r).Trim();
                        break;
                    }

                // Raises the first number to the power of the second with Math.Pow. A negative
                // base with a fractional exponent gives NaN.
                case -60:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Function \"POWER\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("First operand of numeric type expected in function \"POWER\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Second operand type unknown. Function \"POWER\", expression " + ishexpr);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp2 != EkDataType.ekdtNumber)
                            throw new System.Exception("Second operand of numeric type expected in function \"POWER\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[1], tmpgbl, tp2);
                        s = tmpgbl.AsFloat;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmppar, tp);
                        r = tmppar.AsFloat;
                        (UDFResult as EkReportVariable).AsFloat = Math.Pow(r, s);
                        break;
                    }

                // Raises the first number to an integer power through ipwr. The exponent comes
                // from AsInteger of the second argument.
                case -61:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Function \"INTPOWER\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtNumber)
                            throw new System.Exception("First operand of numeric type expected in function \"INTPOWER\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Second operand type unknown. Function \"INTPOWER\", expression " + ishexpr);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp2 != EkDataType.ekdtNumber)
                            throw new System.Exception("Second operand of integer numeric type expected in functions \"INTPOWER\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[1], tmpgbl, tp2);
                        int n;
                        n = (int)tmpgbl.AsInteger;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmppar, tp);
                        r = tmppar.AsFloat;
                        (UDFResult as EkReportVariable).AsFloat = EkRtfBase.EkRtfBase.ipwr(r, n);
                        break;
                    }

                // Picks Args[1] when the condition in Args[0] is true and Args[2] otherwise. By
                // the time this runs, OutUDF has skipped the compiled code of the branch not taken
                // and left null in its slot, so only the chosen branch is checked and copied. The
                // copy keeps the branch's own type. A chosen branch that holds null, such as a nil
                // function result, gives an empty string with type ekdtUnknown.
                case -62:
                    {
                        int argnumber;
                        if ((Args[0] as EkReportVariable).AsBoolean)
                        {
                            argnumber = 1;
                            if (!(Args[1] == null || Args[1] is EkDataField || Args[1] is EkReportVariable))
                                throw new System.Exception("Second operand type unknown. Function \"IIF\", expression " + ishexpr);
                        }
                        else
                        {
                            argnumber = 2;
                            if (!(Args[2] == null || Args[2] is EkDataField || Args[2] is EkReportVariable))
                                throw new System.Exception("Third operand type unknown. Function \"IIF\", expression " + ishexpr);
                        }
                        if (Args[argnumber] != null)
                        {
                            tmppar = new EkReportVariable(this);
                            tmppar.Local = true;
                            if (Args[argnumber] is EkReportVariable)
                                tp = (Args[argnumber] as EkReportVariable).DataType;
                            else
                                tp = FieldType2VarType(Args[argnumber] as EkDataField);
                            UDFArg2Var(Args[argnumber], tmppar, tp);
                            if (tp == EkDataType.ekdtBoolean)
                                (UDFResult as EkReportVariable).AsBoolean = tmppar.AsBoolean;
                            if (tp == EkDataType.ekdtString)
                                (UDFResult as EkReportVariable).AsString = tmppar.AsString;
                            if (tp == EkDataType.ekdtNumber)
                                (UDFResult as EkReportVariable).AsFloat = tmppar.AsFloat;
                            if (tp == EkDataType.ekdtDateTime)
                                (UDFResult as EkReportVariable).AsDateTime = tmppar.AsDateTime;
                        }
                        else
                        {
                            (UDFResult as EkReportVariable).AsString = "";
                            (UDFResult as EkReportVariable).DataType = EkDataType.ekdtUnknown;
                        }
                        break;
                    }

                // Returns the one-based position of the first argument's text inside the second
                // argument's text, or 0 when it is absent, as Pos computes it.
                case -64:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Function \"POS\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtString)
                            throw new System.Exception("First operand of string type expected in function \"POS\", expression " + ishexpr);
                        if (!(Args[1] is EkDataField || Args[1] is EkReportVariable))
                            throw new System.Exception("Second operand type unknown. Function \"POS\", expression " + ishexpr);
                        if (Args[1] is EkReportVariable)
                            tp2 = (Args[1] as EkReportVariable).DataType;
                        else
                            tp2 = FieldType2VarType(Args[1] as EkDataField);
                        if (tp2 != EkDataType.ekdtString)
                            throw new System.Exception("Second operand of string type expected in function \"POS\", expression " + ishexpr);
                        tmpgbl = new EkReportVariable(this);
                        tmpgbl.Local = true;
                        UDFArg2Var(Args[1], tmpgbl, tp2);
                        string s2;
                        s2 = tmpgbl.AsString;
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmppar, tp);
                        (UDFResult as EkReportVariable).AsInteger = EkRtfBase.EkRtfBase.Pos(tmppar.AsString, s2);
                        break;
                    }

                // Evaluates an IIF condition on its own. ProcessUDFArgs saves this call right
                // after the first IIF argument, so OutUDF can read the boolean and skip a branch
                // before either branch runs. The condition must be boolean.
                case -66:
                    {
                        if (!(Args[0] is EkDataField || Args[0] is EkReportVariable))
                            throw new System.Exception("First operand type unknown. Function \"IIF\", expression " + ishexpr);
                        if (Args[0] is EkReportVariable)
                            tp = (Args[0] as EkReportVariable).DataType;
                        else
                            tp = FieldType2VarType(Args[0] as EkDataField);
                        if (tp != EkDataType.ekdtBoolean)
                            throw new System.Exception("First operand of boolean type expected in function \"IIF\", expression " + ishexpr);
                        tmppar = new EkReportVariable(this);
                        tmppar.Local = true;
                        UDFArg2Var(Args[0], tmppar, tp);
                        (UDFResult as EkReportVariable).AsBoolean = tmppar.AsBoolean;
                        break;
                    }

                // Markers saved after the second and third IIF arguments. They do nothing here:
                // OutUDF uses them as skip targets and keeps the argument value on the stack
                // instead of a result.
                case -68:
                    break;
                case -67:
                    break;
                default:
                    break;
            }

            PrintRTI("EXIT DoFunctions");

        }



        /// <summary>
        /// Dispatches one call record. Non-negative numbers are user functions from UDFList: every
        /// argument still held as a variable name is replaced by its report variable, an unknown
        /// name is an error, and the function's OnCalculate handler, when set, gets the arguments
        /// and may replace UDFResult. Negative numbers are built-in functions: names are resolved
        /// according to the rules of each function, and then InitFunctions and DoFunctions run in
        /// that order.
        /// </summary>
        protected internal void ExecUDF(int udfnumber, object[] Args, int ArgCount, ref object UDFResult, ref string ishexpr)
        {
            int Mxfunc;
            // Highest argument index. It is -1 when Args is null, so the resolve loops then do
            // nothing.
            Mxfunc = (Args != null ? Args.Length : 0) - 1;
            if (udfnumber > -1)
            {
                for (int i = 0; i <= Mxfunc; i++)
                    if (Args[i] is string)
                    {
                        string tmp;
                        tmp = Args[i] as string;
                        if (VarList.ContainsKey(tmp))
                            Args[i] = VarList[tmp];
                        else
                            throw new System.Exception("Illegal function use: " + ishexpr + " - report variable " + tmp + " not found");
                    }
                // A user function without a handler leaves UDFResult as OutUDF created it.
                if (UDFList.Functions[udfnumber].get_OnCalculate() != null)
                {
                    EkUDFEventArgs args;
                    args = new EkUDFEventArgs();
                    args.Args = Args;
                    args.ArgCount = ArgCount;
                    // The result object travels in and back out through the event arguments, so a
                    // handler may either fill the supplied object or assign a new one.
                    args.UDFResult = UDFResult;
                    UDFList.Functions[udfnumber].get_OnCalculate()(this, args);
                    UDFResult = args.UDFResult;
                }
            }
            else
            {
                switch (udfnumber)
                {
                    // The navigation functions take a dataset identifier, and VAR takes variable
                    // names that may not exist yet, so their string arguments must stay as text.
                    case -38:
                    case -37:
                    case -36:
                    case -35:
                    case -34:
                    case -33:
                    case -4:
                        break;

                    // A bracketed sub-expression must hold a variable or a variable name; the name
                    // is resolved here so that DoFunctions always gets an object.
                    case -22:
                        {
                            if (!(Args[0] is EkReportVariable || Args[0] is string))
                                throw new System.Exception("Illegal brackets use in expression: " + ishexpr + " - result type udfrTEkReportVariable expected inside the brackets");
                            if (Args[0] is string)
                            {
                                string tmp;
                                tmp = Args[0] as string;
                                if (VarList.ContainsKey(tmp))
                                    Args[0] = VarList[tmp];
                                else
                                    throw new System.Exception("Illegal expression: " + ishexpr + " - report variable " + tmp + " not found");
                            }
                            break;
                        }

                    // For the accumulating functions only the value argument is resolved. Args[1]
                    // must stay a name so that InitFunctions can create the accumulator on first
                    // use.
                    case -3:
                    case -2:
                    case -1:
                        {
                            if (Args[0] is string)
                            {
                                string tmp;
                                tmp = Args[0] as string;
                                if (VarList.ContainsKey(tmp))
                                    Args[0] = VarList[tmp];
                                else
                                    throw new System.Exception("Illegal function use: " + ishexpr + " - report variable " + tmp + " not found");
                            }
                            break;
                        }

                    default:
                        {
                            int i;
                            for (i = 0; i <= Mxfunc; i++)
                                if (Args[i] is string)
                                {
                                    string tmp;
                                    tmp = Args[i] as string;
                                    if (VarList.ContainsKey(tmp))
                                        Args[i] = VarList[tmp];
                                    else
                                        throw new System.Exception("Illegal function use: " + ishexpr + " - report variable " + tmp + " not found");
                                }
                            break;
                        }
                }
                // InitFunctions must come first, because it creates or resets the accumulator that
                // DoFunctions then adds to.
                InitFunctions(udfnumber, Args, ArgCount, ref ishexpr);
                DoFunctions(udfnumber, Args, UDFResult, ref ishexpr);
            }
        }

        /// <summary>
        /// Classifies one template field text and returns a record id. Keywords are matched by
        /// prefix on an upper-cased copy, in the order SCAN(, SCANENTRY, SCANFOOTER, ENDSCAN, IF(,
        /// ENDIF, ELSE, ELSIF(. Any other text goes to CheckFormat, which returns the format into
        /// fformat and may change tst, and then to GetNextExprField, which gives the kind of the
        /// first token. Example: "scan(Orders) page" gives rcbScanBegin, because its ')' is at
        /// position 12, beyond 5.
        /// </summary>
        protected internal int fldnum(ref string tst, ref EkFieldFormat fformat)
        {
            int tmpry;
            string testru = tst.ToUpper();
            // Pos is one-based, so "> 5" needs a ')' somewhere after the five-character prefix.
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 5) == "SCAN(" && EkRtfBase.EkRtfBase.Pos(")", testru) > 5)
                tmpry = rcbScanBegin;
            else
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 9) == "SCANENTRY")
                tmpry = rcbScanEntry;
            else
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 10) == "SCANFOOTER")
                tmpry = rcbScanFooter;
            else
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 7) == "ENDSCAN")
                tmpry = rcbScanEnd;
            else
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 3) == "IF(" && EkRtfBase.EkRtfBase.Pos(")", testru) > 4)
                tmpry = rcbIfBegin;
            else
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 5) == "ENDIF")
                tmpry = rcbIfEnd;
            else
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 4) == "ELSE")
                tmpry = rcbIfElse;
            else
            if (EkRtfBase.EkRtfBase.Copy(testru, 1, 6) == "ELSIF(" && EkRtfBase.EkRtfBase.Pos(")", testru) > 7)
                tmpry = rcbIfElsif;
            else
            {
                fformat = CheckFormat(ref tst);
                tst = tst.Trim();
                string s1;
                string s2;
                s1 = "";
                s2 = "";
                // s2 receives what follows the first token. A non-empty remainder turns the field
                // into an expression (rcExpand), unless the token is a block.
                tmpry = GetNextExprField(ref tst, ref s1, ref s2, eoDotAsColon);
                if ((s2 != null ? s2.Length : 0) > 0 && tmpry != rcBlockBal)
                    tmpry = rcExpand;
                // For simple kinds tst is replaced by the parsed token, so callers get the clean
                // name; expressions keep their full text for ConvertExpression.
                if (tmpry != rcBlockBal && tmpry != rcExpand)
                    tst = s1;
            }
            return tmpry;
        }

        /// <summary>
        /// Builds the record for a dataset field written as alias.field, or alias:field for the
        /// colon kinds. Example: "DS.Amount" has its dot at position 3, so Dalias is "DS" and Field
        /// is "Amount". The column is not resolved here: NField stays -1 and Defined stays false
        /// until OutAnyField or OutUDF reach the record at run time. EkRowContent is a value type,
        /// so every field is assigned before it is returned.
        /// </summary>
        protected internal EkRowContent ProcessField(int id, ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
        {

            int testr;
            EkRowContent icontent;
            string tmp;
            tmp = "";
            if (id == rcFieldColonEx || id == rcFieldColon)
                tmp = ":";
            else
                tmp = ".";
            icontent.fmt = infmtvar;
            testr = EkRtfBase.EkRtfBase.Pos(tmp, infldname);
            // A separator at position 2 means a one-letter alias, which is kept as written instead
            // of being upper-cased.
            if (testr == 2)
                icontent.Dalias = infldname[0].ToString();
            else
                icontent.Dalias = EkRtfBase.EkRtfBase.Copy(infldname, 1, testr - 1).ToUpper();
            // stestf keeps the original field text wrapped in two backslashes on each side.
            // OutField writes it back for an unresolved field when missing fields are not cleared.
            icontent.stestf = "\\\\" + intestf + "\\\\";
            icontent.Field = EkRtfBase.EkRtfBase.Copy(infldname, testr + 1, infldname.Length - testr);
            icontent.NField = -1;
            icontent.sout = infldoutstr;
            icontent.ftype = EkRcTypes.rcsimple;
            icontent.DefinedType = EkRcTypes.rcsimple;
            icontent.Defined = false;
            return icontent;
        }

        /// <summary>
        /// Record for a report variable. The name itself goes in Field and is looked up by name
        /// when OutVar writes the value.
        /// </summary>
        protected internal EkRowContent ProcessVar(ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
        {

            EkRowContent icontent;
            icontent.fmt = infmtvar;
            icontent.Dalias = "";
            icontent.stestf = "\\\\" + intestf + "\\\\";
            icontent.Field = infldname;
            icontent.NField = -1;
            icontent.sout = infldoutstr;
            icontent.ftype = EkRcTypes.rcsimple;
            icontent.DefinedType = EkRcTypes.rcsimple;
            icontent.Defined = false;
            return icontent;
        }

        /// <summary>
        /// Record for a literal constant. For string constants the first and last characters, the
        /// quotes, are removed, so a quoted abc of length 5 becomes abc.
        /// </summary>
        protected internal EkRowContent ProcessConst(int n, ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
        {
            EkRowContent icontent;
            icontent.fmt = infmtvar;
            icontent.Dalias = "";
            icontent.stestf = "\\\\" + intestf + "\\\\";
            if (n == rcConstStr)
                icontent.Field = EkRtfBase.EkRtfBase.Copy(infldname, 2, infldname.Length - 2);
            else
                icontent.Field = infldname;
            icontent.NField = -1;
            icontent.sout = infldoutstr;
            icontent.ftype = EkRcTypes.rcsimple;
            icontent.DefinedType = EkRcTypes.rcsimple;
            icontent.Defined = false;
            return icontent;
        }

        /// <summary>
        /// Record that opens an expression. NField holds the function number rather than a column
        /// index, and the record is created already Defined with type rcdata, so no field lookup is
        /// tried on it. Its stestf is empty, so an expression has no fallback text.
        /// </summary>
        protected internal EkRowContent ProcessUDFExprBegin(int udfnumber, ref string infldname, ref string infldoutstr, ref EkFieldFormat infmtvar)
        {
            EkRowContent icontent;
            icontent.fmt = infmtvar;
            icontent.Dalias = "";
            icontent.stestf = "";
            icontent.Field = infldname;
            icontent.NField = udfnumber;
            icontent.sout = infldoutstr;
            icontent.ftype = EkRcTypes.rcdata;
            icontent.DefinedType = EkRcTypes.rcdata;
            icontent.Defined = true;
            return icontent;
        }

        /// <summary>
        /// Saves the arguments of one call in postfix order, followed by the call record, recursing
        /// for nested expressions and function calls. Example: F(a, G(b)) saves a, b, the call of G
        /// with one argument, then the call of F with two. For an IIF (-62) a new IIF number is
        /// drawn, and after each of its three arguments a one-argument marker call is saved: -66
        /// after the condition, -67 after the true value, -68 after the false value.
        /// </summary>
        protected internal void ProcessUDFArgs(int udfnumber, ArrayList udfargs, int iifnumber, int MainArgNumber, int MainUdfNumber)
        {

            PrintRTI("In ProcessUDFArgs udfnumber=" + udfnumber);
            string tmp;
            tmp = "";
            int argIIFNum;
            argIIFNum = 0;
            int argUdfNum;
            argUdfNum = 0;
            // Only an IIF draws a number. For any other call argIIFNum stays 0, and nested calls
            // carry 0.
            if (udfnumber == -62)
                argIIFNum = GetNextIifNumber();
            EkFieldFormat uformat;
            uformat = new EkFieldFormat(0, 0, 0, 0, 0);
            for (int i = 0; i <= udfargs.Count - 1; i++)
            {
                string fldname;
                fldname = (string)udfargs[i];
                int fldnr;
                fldnr = fldnum(ref fldname, ref uformat);
                // A format function is only allowed on the outermost expression, never on one of
                // its arguments.
                if (uformat.FmtNumber > 0)
                    throw new System.Exception("Illegal function use: expression " + fldname + " has format function " + FEkFormats.EkBaseFormatsArr[uformat.FmtNumber].Name + ", which is not allowed within another expression");
                switch (fldnr)
                {
                    case rcFieldColon:
                    case rcDataField:
                        {
                            tmp = "";
                            CmSaveField(fldnr, ProcessField(fldnr, ref fldname, ref tmp, ref tmp, ref uformat));
                            break;
                        }

                    case rcReportVar:
                        {
                            tmp = "";
                            CmSaveField(rcReportVar, ProcessVar(ref fldname, ref tmp, ref tmp, ref uformat));
                            break;
                        }

                    case rcExpand:
                        {
                            ArrayList tmpAr;
                            tmpAr = new ArrayList();
                            fldname = ConvertExpression(ref fldname, eoDotAsColon);
                            if (!ProcessUDFName(fldname, tmpAr, out argUdfNum))
                                throw new System.Exception("Function not found: " + fldname);
                            else
                                ProcessUDFArgs(argUdfNum, tmpAr, argIIFNum, i, udfnumber);
                            break;
                        }

                    case rcUDF:
                        {
                            ArrayList tmpAr;
                            tmpAr = new ArrayList();
                            if (!ProcessUDFName(fldname, tmpAr, out argUdfNum))
                                throw new System.Exception("Function not found: " + fldname);
                            else
                                ProcessUDFArgs(argUdfNum, tmpAr, argIIFNum, i, udfnumber);
                            break;
                        }

                    case rcConstFloat:
                    case rcConstStr:
                    case rcConstBool:
                    case rcConstDate:
                        {
                            tmp = "";
                            CmSaveField(fldnr, ProcessConst(fldnr, ref fldname, ref tmp, ref tmp, ref uformat));
                            break;
                        }

                    default:
                        {
                            // Block texts and any other kinds cannot serve as values. An empty
                            // name is reported as "empty string" so the message can still be read.
                            if (string.IsNullOrEmpty(fldname))
                                fldname = "empty string";
                            throw new System.Exception("Cannot use " + fldname + " as argument for another expression");
                        }
                }
                // Each marker goes right after that argument's own records, so at run time it
                // finds exactly that argument's value on top of the stack.
                if (udfnumber == -62)
                    switch (i)
                    {
                        case 0:
                            {
                                CmSaveExecuteUDFItem(-66, 1, argIIFNum, i, -62);
                                break;
                            }

                        case 1:
                            {
                                CmSaveExecuteUDFItem(-67, 1, argIIFNum, i, -62);
                                break;
                            }

                        case 2:
                            {
                                CmSaveExecuteUDFItem(-68, 1, argIIFNum, i, -62);
                                break;
                            }
                    }
            }
            // The call record comes last, so at run time all of its arguments are already on the
            // stack. Nested calls record the enclosing IIF number and their argument index here.
            CmSaveExecuteUDFItem(udfnumber, udfargs.Count, iifnumber, MainArgNumber, MainUdfNumber);
            PrintRTI("In ProcessUDFArgs");
        }

        /// <summary>
        /// Compiles "elsif(cond)" as an else followed by a nested if. It closes the current branch
        /// with an endif record and leaves its frame, opens an else frame, compiles the condition
        /// with the manage flag so its value lands in ManageResult, and opens an if frame that is
        /// skipped when that value is false. ScElsIfCount records how many extra frames endif must
        /// close.
        /// </summary>
        protected internal void ProcessElsIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {

            bool imArg;
            imArg = false;
            bool imLoc, imLoc2;
            imLoc = true;
            imLoc2 = true;
            bool imScanFirstPass;
            imScanFirstPass = false;
            bool imScanIf;
            imScanIf = true;
            ArrayList udfargs, udfargsIf;
            udfargs = new ArrayList();
            udfargsIf = new ArrayList();
            string ssb;
            ssb = fldname;
            SplitArgs(ssb, ref udfargs);
            // An elsif takes exactly one argument, its condition.
            if (udfargs.Count > 1)
                throw new System.Exception("Illegal using of \"elsif\" command: " + fldname);
            string tmpG;
            tmpG = udfargs[0] as string;
            int tmpIx;
            tmpIx = (tmpG != null ? tmpG.Length : 0);
            // The condition text must end with ')'; text such as "elsif(x" fails here.
            if (tmpG[tmpIx - 1] != ')')
                throw new System.Exception("Illegal using of \"elsif\" keyword: " + tmpG);
            if (Scs.ScLevel > 0)
            {
                // The enclosing frame must allow elsif according to the language-control table.
                // Outside any frame, elsif is an error.
                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, lcIfElsIf])
                    throw new System.Exception("Error: \"elseif\" is not expected: " + fldname);
                else
                {
                    MPar = "";
                    string tmpOut;
                    tmpOut = "";
                    // The endif that closes the previous branch gets empty text, since MPar was
                    // cleared just above; the keyword's own texts are saved with the records that
                    // follow.
                    CmSaveEndIfItem(ref tmpOut, ref MPar, Scs.CurrentScanNum);
                    Scs.ExitScan();
                }
            }
            else
                throw new System.Exception("Error: \"elseif\" must be after \"if\": " + fldname);
            MCMpos = CmPos;
            EkReportDataItem ScanDataSet;
            ScanDataSet = null;
            string condition;
            condition = "";
            bool ScanPageBreak, ScanNoEof;
            ScanPageBreak = false;
            ScanNoEof = false;
            // The flag saved here is true. At run time an if record skips its block when its flag
            // equals Scs.LastManageResult(), so this else part is skipped when the earlier
            // condition was true.
            CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, imScanIf);
            Scs.EnterScan(MCMpos, Pnt, ScanDataSet, ScanPageBreak, ScanNoEof, imLoc2, condition, lcIfElse);
            condition = (udfargs[0] as string).Trim();
            udfargsIf.Clear();
            int udfnumber;
            ProcessUDFName(condition, udfargsIf, out udfnumber);
            string ishexpr;
            ishexpr = "";
            EkFieldFormat fmt;
            fmt = new EkFieldFormat(0, 0, 0, 0, 0);
            // The condition expression has imArg false, so its value is not written to the
            // document, and imLoc true, so it sets ManageResult.
            CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref condition, ref ishexpr, ref fmt), imArg, imLoc, Scs.CurrentScanNum);
            ProcessUDFArgs(udfnumber, udfargsIf, 0, 0, 0);
            CmSaveExprEndItem();
            MCMpos = CmPos;
            MPar = KillPar();
            ScanDataSet = null;
            // Flag false: the nested if is skipped when the elsif condition is false.
            CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, imScanFirstPass);
            Scs.EnterScan(MCMpos, Pnt, ScanDataSet, ScanPageBreak, ScanNoEof, imLoc2, condition, lcIfElsIf);
            // Counts this extra nesting so ProcessEndIfDefinition can close it.
            Scs.ScElsIfCount = Scs.ScElsIfCount + 1;
            // Only the first control keyword compiled sets LastBoundaryPnt; later keywords leave
            // it unchanged.
            if (LastBoundaryPnt == -1)
                LastBoundaryPnt = KwdPnt;
        }

        /// <summary>
        /// Closes the if branch with an endif record, leaves its frame and opens an else frame. The
        /// else's if record carries the flag true, so at run time the else block is skipped when
        /// the managed result is true. No condition is compiled for else.
        /// </summary>
        protected internal void ProcessElseDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            bool imArg;
            imArg = true;
            bool imLoc;
            imLoc = true;
            ArrayList udfargs;
            udfargs = new ArrayList();
            string fldoutstr2;
            fldoutstr2 = "";
            string ssb;
            ssb = fldname;
            SplitArgs(ssb, ref udfargs);
            if (udfargs.Count > 1)
                throw new System.Exception("Illegal using of \"Else\" command: " + fldname);
            if (Scs.ScLevel > 0)
                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, lcIfElse])
                    throw new System.Exception("Error: \"else\" is not expected: " + fldname);
                else
                {
                    // The text that KillPar returns is saved with the closing endif record and
                    // written when that record is read.
                    MPar = KillPar();
                    CmSaveEndIfItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                    Scs.ExitScan();
                }
            else
                throw new System.Exception("Error: \"else\" must be after \"if\": " + fldname);
            MCMpos = CmPos;
            EkReportDataItem ScanDataSet;
            ScanDataSet = null;
            string ScanWhileJmp;
            ScanWhileJmp = "";
            bool ScanPageBreak, ScanNoEof;
            ScanPageBreak = false;
            ScanNoEof = false;
            // The else record itself gets empty paragraph text; the text pending at this keyword
            // went into the endif above.
            MPar = "";
            CmSaveIfItem(ref fldoutstr2, ref MPar, Scs.ScCount + 1, imArg);
            Scs.EnterScan(MCMpos, Pnt, ScanDataSet, ScanPageBreak, ScanNoEof, imLoc, ScanWhileJmp, lcIfElse);
        }

        /// <summary>
        /// Compiles "if(cond)". The condition expression comes first, saved with the manage flag.
        /// Then comes the if record with flag false, so the block is skipped when the condition is
        /// false, and then a new if frame.
        /// </summary>
        protected internal void ProcessIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {

            bool imArg;
            imArg = false;
            bool imLoc, imLoc2;
            imLoc = true;
            imLoc2 = true;
            bool imScanState;
            imScanState = false;
            ArrayList udfargs, udfargsIf;
            udfargs = new ArrayList();
            udfargsIf = new ArrayList();
            string ssb;
            ssb = fldname;
            SplitArgs(ssb, ref udfargs);
            if (udfargs.Count > 1)
                throw new System.Exception("Illegal using of \"if\" command: " + fldname);
            bool SNoEof, SPage;
            SNoEof = false;
            SPage = false;
            string tmpG;
            tmpG = udfargs[0] as string;
            int tmpIx;
            tmpIx = (tmpG != null ? tmpG.Length : 0);
            if (tmpG[tmpIx - 1] != ')')
                throw new System.Exception("Illegal using of \"if\" keyword: " + tmpG);
            string condition;
            condition = (udfargs[0] as string).Trim();
            udfargsIf.Clear();
            int udfnumber;
            ProcessUDFName(condition, udfargsIf, out udfnumber);
            string ishexpr;
            ishexpr = "";
            EkFieldFormat fmt;
            fmt = new EkFieldFormat(0, 0, 0, 0, 0);
            CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref condition, ref ishexpr, ref fmt), imArg, imLoc, Scs.CurrentScanNum);
            ProcessUDFArgs(udfnumber, udfargsIf, 0, 0, 0);
            CmSaveExprEndItem();
            MCMpos = CmPos;
            MPar = KillPar();
            EkReportDataItem ScanDataSet;
            ScanDataSet = null;
            // The record carries ScCount + 1, the number expected for the frame that EnterScan
            // opens on the next line. Run-time reads select the frame by this number with
            // SetCurrentScan.
            CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, imScanState);
            Scs.EnterScan(MCMpos, Pnt, ScanDataSet, SPage, SNoEof, imLoc2, condition, lcIfBegin);
            if (LastBoundaryPnt == -1)
                LastBoundaryPnt = KwdPnt;
        }

        /// <summary>
        /// Closes an if chain. It first saves one endif record and closes one frame for every elsif
        /// that opened an extra nested if, then saves the endif record of the chain's first frame,
        /// which carries the closing text and paragraph text. Example: if, elsif, elsif, endif
        /// leaves ScElsIfCount at 2, so the endif keyword saves three endif records.
        /// </summary>
        protected internal void ProcessEndIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            string tmpOut;
            tmpOut = "";
            ArrayList udfargs;
            udfargs = new ArrayList();
            string ssb;
            ssb = fldname;
            SplitArgs(ssb, ref udfargs);
            if (udfargs.Count > 1)
                throw new System.Exception("Illegal using of \"endif\" command: " + fldname);
            if (Scs.ScLevel > 0)
            {
                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, lcEndIf])
                    throw new System.Exception("Error: \"endif\" is not expected: " + fldname);
                // The extra endif records get empty texts, so only the last one writes the text
                // found at the endif keyword.
                while (Scs.ScElsIfCount > 0)
                {
                    CmSaveEndIfItem(ref tmpOut, ref tmpOut, Scs.CurrentScanNum);
                    Scs.ExitScan();
                    Scs.ScElsIfCount = Scs.ScElsIfCount - 1;
                }
                MPar = KillPar();
                CmSaveEndIfItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                Scs.ExitScan();
            }
            else
                throw new System.Exception("Error: \"endif\" must be after \"if\": " + fldname);
        }

        /// <summary>
        /// Compiles a field that names a function call. If the name cannot be resolved, the field
        /// is either dropped, leaving a raw record with infldoutstr when missing fields are
        /// cleared, or kept as literal template text. Otherwise the format is checked against the
        /// function, and the call is saved as expression begin, arguments and expression end, with
        /// imArg true (write the result) and imLoc false (leave ManageResult alone).
        /// </summary>
        protected internal void ProcessUDF(ref string infldname, ref string inishexpr, ref string infldoutstr, ref EkFieldFormat infmtvar)
        {
            PrintRTI("In ProcessUDF infldname=[" + infldname + "] source expression=[" + inishexpr + "]");
            bool imArg, imLoc;
            imArg = true;
            imLoc = false;
            ArrayList udfargs;
            udfargs = new ArrayList();
            int udfnumber;
            if (!ProcessUDFName(infldname, udfargs, out udfnumber))
            {
                if (eoClearMissedFields)
                    CmSaveRawItem(ref infldoutstr);
                else
                    CmSaveBlocItem();
                PrintRTI("EXIT return ProcessUDF");
                return;
            }
            // A format that does not fit the function's result is a compile error naming the
            // format.
            if (!CheckUdfFormat(ref udfnumber, ref infmtvar))
                throw new System.Exception("Format function " + FEkFormats.EkBaseFormatsArr[infmtvar.FmtNumber].Name + " doesn't conform to it's expression: " + infldname);
            CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref inishexpr, ref infldoutstr, ref infmtvar), imArg, imLoc, Scs.CurrentScanNum);
            ProcessUDFArgs(udfnumber, udfargs, 0, 0, 0);
            CmSaveExprEndItem();
            PrintRTI("EXIT ProcessUDF");
        }

        /// <summary>
        /// ConvertExpression rewrites the infix expression text into the call form that
        /// ProcessUDFName parses. The original text ex is kept as the expression's label, so error
        /// messages show what the template author wrote.
        /// </summary>
        protected internal void ProcessExpression(ref string ex, ref string infldoutstr, ref EkFieldFormat infmtvar)
        {

            string istr;
            istr = ConvertExpression(ref ex, eoDotAsColon);
            ProcessUDF(ref istr, ref ex, ref infldoutstr, ref infmtvar);
        }

        /// <summary>
        /// Compiles the scan keywords. For "scan(...)" it reads the dataset alias and the options
        /// page, noeof and while(cond), compiling the while condition ahead of the scan record. For
        /// scanentry it sets where each pass restarts. Remaining arguments of any scan keyword
        /// become expressions that are neither written nor used as conditions, such as accumulating
        /// functions. For scanfooter and endscan it saves the record that advances the dataset and
        /// compiles the while condition again after it; endscan then closes the frame.
        /// </summary>
        protected internal void ProcessScanDefinition(int ItemId, ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            bool imArg;
            imArg = false;
            bool imLoc;
            imLoc = true;
            bool imScanNoEof;
            imScanNoEof = false;
            string ScanWhileJmp;
            ScanWhileJmp = "";
            int udfnumber;
            udfnumber = 0;
            EkFieldFormat fmt2, fmt;
            fmt2 = new EkFieldFormat(0, 0, 0, 0, 0);
            fmt = new EkFieldFormat(0, 0, 0, 0, 0);
            ArrayList udfargs, localargs;
            udfargs = new ArrayList();
            localargs = new ArrayList();
            string ssb;
            ssb = fldname;
            SplitArgs(ssb, ref udfargs);
            switch (ItemId)
            {
                case rcbScanBegin:
                    {
                        bool SWhile;
                        bool SPage, SNoEof;
                        bool UseWhile;
                        SWhile = false;
                        SPage = false;
                        SNoEof = false;
                        UseWhile = false;
                        string sssb1;
                        sssb1 = (string)udfargs[0];
                        int n;
                        n = sssb1.Length;
                        // The first argument must end with ')'; "scan(Orders" fails here.
                        if (sssb1[n - 1] != ')')
                            throw new System.Exception("Illegal using of \"scan\" keyword: " + sssb1);
                        string sdataset;
                        // Takes the text between the first '(' and the final ')'. For
                        // "scan(Orders)" of length 12 the '(' is at position 5, so Copy from 6 for
                        // 6 characters gives "Orders".
                        sdataset = EkRtfBase.EkRtfBase.Copy(sssb1, EkRtfBase.EkRtfBase.Pos("(", sssb1) + 1, n - EkRtfBase.EkRtfBase.Pos("(", sssb1) - 1);
                        string dataset_alias;
                        dataset_alias = sdataset.ToUpper().Trim();
                        // An empty alias is allowed only together with a while option; the check
                        // comes after the options are read.
                        if (dataset_alias.Length > 0)
                        {
                            if (this.CtoN(dataset_alias) < 0 || this.CtoN(dataset_alias) > ReportData.Count - 1)
                                throw new System.Exception("Scan Alias not found: " + sdataset);
                            else
                                UseWhile = true;
                        }
                        int k;
                        k = 1;
                        bool f1;
                        f1 = false;
                        // Walks the options after the first argument. Recognised options are
                        // removed and the rest stay for compiling as expressions.
                        while (k <= udfargs.Count - 1)
                        {
                            if (f1)
                            {
                                // The option recognised in the previous round is removed now,
                                // without advancing k, so the next argument moves into position k.
                                // Example: ["scan(D)", "page", "sum(x,t)"]. At k=1 "page" sets f1,
                                // the next round removes it, and k=1 then sees the sum call, which
                                // stays and moves k to 2.
                                udfargs.RemoveAt(k);
                                f1 = false;
                            }
                            else
                            {
                                f1 = false;
                                string lu;
                                // Options are matched on the whole trimmed, lower-cased argument,
                                // so "Page" and " NOEOF " are both recognised.
                                lu = ((string)udfargs[k]).Trim().ToLower();
                                if ("page" == lu)
                                {
                                    SPage = true;
                                    f1 = true;
                                }
                                else
                                if ("noeof" == lu)
                                {
                                    SNoEof = true;
                                    f1 = true;
                                }
                                else
                                if ((lu != null && lu.Length > 7) && "while(" == EkRtfBase.EkRtfBase.Copy(lu, 1, 6) && ')' == lu[lu.Length - 1])
                                {
                                    // A while option must be longer than seven characters, start
                                    // with "while(" and end with ')', so "while()" is not taken as
                                    // one. Only one while option is allowed per scan.
                                    if (SWhile)
                                        throw new System.Exception("More than one \"while\" function is not allowed in command " + fldname);
                                    else
                                    {
                                        SWhile = true;
                                        f1 = true;
                                        // The original-case text is kept for compiling; lu was
                                        // lowered only for matching.
                                        ScanWhileJmp = ((string)udfargs[k]).Trim();
                                        localargs.Clear();
                                        ProcessUDFName(ScanWhileJmp, localargs, out udfnumber);
                                    }
                                }
                                else
                                    k++;
                            }
                        }
                        string leftoverStr;
                        // The while condition is compiled before the scan record with the manage
                        // flag, so its value is already in ManageResult when the scan record is
                        // read.
                        if (SWhile)
                        {
                            leftoverStr = "";
                            CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref ScanWhileJmp, ref leftoverStr, ref fmt2), imArg, imLoc, Scs.CurrentScanNum);
                            ProcessUDFArgs(udfnumber, localargs, 0, 0, 0);
                            CmSaveExprEndItem();
                        }
                        MCMpos = CmPos;
                        MPar = KillPar();
                        EkReportDataItem ScanDataSet;
                        ScanDataSet = null;
                        // The alias was checked against ReportData above, so the index is valid
                        // here.
                        if (UseWhile)
                            ScanDataSet = ReportData[this.CtoN(dataset_alias)];
                        // A scan needs a dataset, a while condition or both.
                        if (!UseWhile && !SWhile)
                            throw new System.Exception("Either \"scan\" with DataSet or \"while\" function must be present in command " + fldname);
                        if (SWhile)
                        {
                            // With a while option the scan-while record is saved, and the frame
                            // keeps the condition text so that footer and endscan can compile it
                            // again; a dataset, if one was named, stays attached.
                            CmSaveScanWhileItem(ref fldoutstr, ref MPar, Scs.ScCount + 1);
                            Scs.EnterScan(MCMpos, Pnt, ScanDataSet, SPage, SNoEof, true, ScanWhileJmp, lcScanBegin);
                        }
                        else
                        {
                            CmSaveScanItem(ref fldoutstr, ref MPar, Scs.ScCount + 1);
                            Scs.EnterScan(MCMpos, Pnt, ScanDataSet, SPage, SNoEof, false, "", lcScanBegin);
                        }
                        if (LastBoundaryPnt == -1)
                            LastBoundaryPnt = KwdPnt;
                        break;
                    }

                case rcbScanEntry:
                    {
                        // scanentry is only valid inside a frame, at most once per scan, before
                        // any scanfooter, and only where the language-control table allows it.
                        if (Scs.ScLevel > 0)
                        {
                            if (Scs.CurrentTopScanInfo.IsEntry)
                                throw new System.Exception("Error: Scanentry already exists for scan block: " + fldname);
                            if (Scs.CurrentTopScanInfo.IsFooter)
                                throw new System.Exception("Error: Scanentry not allowed after scanfooter: " + fldname);
                            if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, lcScanEntry])
                                throw new System.Exception("Error: Scanentry is not expected: " + fldname);
                            MPar = KillPar();
                            MCMpos = CmPos;
                            CmSaveScanEntryItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                            // Passes this record's position to the frame. The run loop in PutField
                            // jumps back to the frame's EntryCmPosition and accepts a scanentry
                            // record there, so each repeated pass starts at this point.
                            Scs.SetScanEntry(MCMpos, Pnt);
                        }
                        else
                            throw new System.Exception("Error: Scanentry must be after scan: " + fldname);
                        break;
                    }

                default:
                    break;
            }

            int i;
            i = 1;
            // Index 0 is the keyword itself. Every further argument, after the option removal
            // above, is compiled as a separate call.
            while (i <= udfargs.Count - 1)
            {
                localargs.Clear();
                ssb = (string)udfargs[i];
                // Each extra argument must be a plain function call. An operator expression, field
                // or constant is rejected here.
                if (fldnum(ref ssb, ref fmt2) != rcUDF)
                    throw new System.Exception("Cannot process expression " + (string)udfargs[i] + " in scan command " + fldname);
                if (fmt2.FmtNumber != 0)
                    throw new System.Exception("Format function " + (string)udfargs[i] + " not allowed in scan command " + fldname);
                if (!ProcessUDFName(ssb, localargs, out udfnumber))
                    throw new System.Exception("Function not found: " + (string)udfargs[i]);
                switch (udfnumber)
                {
                    // Every argument of VAR must be a report variable name.
                    case -4:
                        {
                            for (int j = 0; j <= localargs.Count - 1; j++)
                            {
                                string varname;
                                varname = (string)localargs[j];
                                int udftype;
                                udftype = fldnum(ref varname, ref fmt);
                                if (fmt.FmtNumber != 0)
                                    throw new System.Exception("Illegal function use: " + varname + " - format function not allowed in scan command in expression " + ssb);
                                if (udftype != rcReportVar)
                                    throw new System.Exception("Illegal function use: " + varname + " - report variable expected as argument in expression " + ssb);
                            }
                            break;
                        }

                    // The accumulating functions take a value (field, variable or function: the
                    // rcFieldColon..rcUDF range), a target variable and an optional NORESET
                    // keyword.
                    case -1:
                    case -2:
                    case -3:
                        {
                            string varname;
                            varname = (string)localargs[0];
                            int udftype;
                            udftype = fldnum(ref varname, ref fmt);
                            if (fmt.FmtNumber != 0)
                                throw new System.Exception("Illegal function use: " + varname + " - format function not allowed in scan command in expression " + ssb);
                            if (udftype < rcFieldColon || udftype > rcUDF)
                                throw new System.Exception("Illegal function use: " + varname + " - datafield, variable or UDF expected as first argument in expression " + ssb);
                            varname = (string)localargs[1];
                            udftype = fldnum(ref varname, ref fmt);
                            if (fmt.FmtNumber != 0)
                                throw new System.Exception("Illegal function use: " + varname + " - format function not allowed in scan command in expression " + ssb);
                            if (udftype != rcReportVar)
                                throw new System.Exception("Illegal function use: " + varname + " - report variable expected as second argument in expression " + ssb);
                            if (localargs.Count > 2)
                            {
                                varname = (localargs[2] as string).Trim().ToUpper();
                                if (varname != "NORESET")
                                    throw new System.Exception("Illegal function use: " + varname + " - symbol \")\" or keyword \"NORESET\" expected as third argument in expression " + ssb);
                            }
                            break;
                        }
                    default:
                        break;
                }
                string ishexpr2;
                ishexpr2 = "";
                // imArg false and imScanNoEof false: the result is neither written nor stored in
                // ManageResult, so these calls only act through side effects such as accumulating.
                CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref ssb, ref ishexpr2, ref fmt2), imArg, imScanNoEof, Scs.CurrentScanNum);
                ProcessUDFArgs(udfnumber, localargs, 0, 0, 0);
                CmSaveExprEndItem();
                i++;
            }
            switch (ItemId)
            {
                case rcbScanFooter:
                    {
                        // A footer is valid only inside a frame, once per scan, and where the
                        // language-control table allows it.
                        if (Scs.ScLevel > 0)
                        {
                            if (Scs.CurrentTopScanInfo.IsFooter)
                                throw new System.Exception("Error: Scanfooter already exists for scan block: " + fldname);
                            if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, lcScanFooter])
                                throw new System.Exception("Error: Scanfooter is not expected: " + fldname);
                            // The skip record comes before the footer record, so each pass
                            // advances the dataset before the footer decides whether to loop.
                            CmSaveScanSkipItem(Scs.CurrentScanNum);
                            // For while scans the condition is compiled again right after the skip
                            // record, so the loop test sees the condition evaluated on the new
                            // record.
                            if (Scs.CurrentTopScanInfo.IsWhile)
                            {
                                ScanWhileJmp = Scs.CurrentTopScanInfo.WhileString;
                                localargs.Clear();
                                if (!ProcessUDFName(ScanWhileJmp, localargs, out udfnumber))
                                    throw new System.Exception("Function not found: " + ScanWhileJmp);
                                string ishexpr;
                                ishexpr = "";
                                CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref ScanWhileJmp, ref ishexpr, ref fmt2), imArg, imLoc, Scs.CurrentScanNum);
                                ProcessUDFArgs(udfnumber, localargs, 0, 0, 0);
                                CmSaveExprEndItem();
                            }
                            // Footer texts are saved with the footer record, and the frame learns
                            // its position through SetScanFooter.
                            MPar = KillPar();
                            MCMpos = CmPos;
                            CmSaveScanFooterItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                            Scs.SetScanFooter(MCMpos, Pnt);
                        }
                        else
                            throw new System.Exception("Error: Scanfooter must be after Scan: " + fldname);
                        break;
                    }

                case rcbScanEnd:
                    {
                        if (Scs.ScLevel > 0)
                        {
                            if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, lcEndScan])
                                throw new System.Exception("Error: Endscan is not expected: " + fldname);
                            // When a footer exists it already carries the skip record and the
                            // repeated while condition, so endscan adds them only for scans
                            // without a footer.
                            if (!Scs.CurrentTopScanInfo.IsFooter)
                                CmSaveScanSkipItem(Scs.CurrentScanNum);
                            if (Scs.CurrentTopScanInfo.IsWhile && !Scs.CurrentTopScanInfo.IsFooter)
                            {
                                ScanWhileJmp = Scs.CurrentTopScanInfo.WhileString;
                                localargs.Clear();
                                if (!ProcessUDFName(ScanWhileJmp, localargs, out udfnumber))
                                    throw new System.Exception("Function not found: " + ScanWhileJmp);
                                string ishexpr;
                                ishexpr = "";
                                CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref ScanWhileJmp, ref ishexpr, ref fmt2), imArg, imLoc, Scs.CurrentScanNum);
                                ProcessUDFArgs(udfnumber, localargs, 0, 0, 0);
                                CmSaveExprEndItem();
                            }
                            MPar = KillPar();
                            CmSaveEndScanItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                            // Closes the scan frame; records compiled after this belong to the
                            // enclosing frame.
                            Scs.ExitScan();
                        }
                        else
                            throw new System.Exception("Error: Endscan must be after scan: " + fldname);
                        break;
                    }

                default:
                    return;
            }
        }

        /// <summary>
        /// Writes an RTF HYPERLINK field. The text is split at the first '|' into caption and
        /// target; without a '|' the whole text is both. Example: "Home|index.html" shows Home and
        /// links to index.html. A leading '|' at position 1 leaves caption and target both empty.
        /// Both parts go through txt2rtf, and soutrtf follows the field.
        /// </summary>
        protected internal void WriteLink(string s, ref string soutrtf)
        {

            string LangNum;
            LangNum = Convert.ToString(Lang);
            string scaption;
            scaption = "";
            string surl;
            surl = "";
            int p;
            p = EkRtfBase.EkRtfBase.Pos("|", s);
            if (p == 0)
                scaption = s;
            if (p > 1)
            {
                scaption = EkRtfBase.EkRtfBase.Copy(s, 1, p - 1);
                surl = EkRtfBase.EkRtfBase.Copy(s, p + 1, s.Length - p);
            }
            if (surl.Length == 0)
                surl = scaption;
            wr("{\\field{\\*\\fldinst {\\lang" + LangNum + " HYPERLINK \"" + txt2rtf(surl) + "\" }}{\\fldrslt \\lang" + LangNum + " " + txt2rtf(scaption) + "}}" + soutrtf);
        }

        /// <summary>
        /// Builds the opening of an RTF picture group: '{', the picture type, the natural size in
        /// hundredths of a millimetre (picw and pich), the displayed size in twips (picwgoal and
        /// pichgoal) and optional border controls. The caller writes the picture data and the
        /// closing '}'. The OnImageFormat handler may change the displayed size and the border.
        /// </summary>
        protected internal string GetImagePrefix(System.Drawing.Image _image, byte ImgType, ref EkFieldFormat fmt)
        {
            string tmpS;
            tmpS = "";
            System.Drawing.Graphics gr;
            System.Drawing.Bitmap newBmp = null;
            // Graphics.FromImage throws for some images, such as indexed-pixel bitmaps. A blank
            // 32-bit bitmap with the same resolution is then used, only to read the DPI.
            try
            {
                gr = System.Drawing.Graphics.FromImage(_image);
            }
            catch
            {
                newBmp = new System.Drawing.Bitmap(_image.Width, _image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                newBmp.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
                gr = System.Drawing.Graphics.FromImage(newBmp);
            }
            double horz, vert;
            horz = gr.DpiX;
            vert = gr.DpiY;
            gr.Dispose();
            if (newBmp != null)
                newBmp.Dispose();
            double PSizeHimetricX, PSizeHimetricY, PGoalTwipX, PGoalTwipY;
            // Example: 300 pixels at 96 DPI give 300*2540/96 = 7937.5 hundredths of a millimetre
            // and 300*1440/96 = 4500 twips.
            PSizeHimetricX = _image.Width * 2540 / horz;
            PSizeHimetricY = _image.Height * 2540 / vert;
            PGoalTwipX = _image.Width * 1440 / horz;
            PGoalTwipY = _image.Height * 1440 / vert;
            EkImageFormat imgfmt;
            // The image format carries the size in millimetres, the hundredths divided by 100:
            // 79.375 for the example above.
            imgfmt = new EkImageFormat((ushort)_image.Width, (ushort)_image.Height, PSizeHimetricX / 100, PSizeHimetricY / 100);
            if (FOnImageFormat != null)
            {
                EkImageFormatArgs imgfmtargs;
                imgfmtargs = new EkImageFormatArgs();
                imgfmtargs.FormatIndex = fmt.ImgFmt;
                imgfmtargs.ImageFormat = imgfmt;
                FOnImageFormat(imgfmtargs);
                imgfmt = imgfmtargs.ImageFormat;
            }
            // A border colour index beyond the colour table is replaced by 0 before the table is
            // indexed below.
            if (imgfmt.Border.ColorIndex > ColorCount - 1)
                imgfmt.SetBorderType(imgfmt.Border.BrType, imgfmt.Border.Width, 0);
            // Only a changed, positive size rescales the goal. Setting 40 mm for the 79.375 mm
            // example gives 4500*40/79.375, about 2268 twips.
            if (imgfmt.SizeXmm != PSizeHimetricX / 100 && imgfmt.SizeXmm > 0)
                PGoalTwipX = (PGoalTwipX * imgfmt.SizeXmm) / (PSizeHimetricX / 100);
            if (imgfmt.SizeYmm != PSizeHimetricY / 100 && imgfmt.SizeYmm > 0)
                PGoalTwipY = (PGoalTwipY * imgfmt.SizeYmm) / (PSizeHimetricY / 100);
            if (ImgType == gmWmf)
                tmpS = "\\pict\\wmetafile8";
            else
                tmpS = "\\pict\\emfblip";
            tmpS = "{" + tmpS + "\\picw" + Convert.ToString(Math.Round(PSizeHimetricX)) + "\\pich" + Convert.ToString(Math.Round(PSizeHimetricY)) + "\\picwgoal" + Convert.ToString(Math.Round(PGoalTwipX)) + "\\pichgoal" + Convert.ToString(Math.Round(PGoalTwipY));
            switch (imgfmt.Border.BrType)
            {
                case EkImageBorderType.brSingle:
                    {
                        tmpS = tmpS + "\\brdrs";
                        break;
                    }

                case EkImageBorderType.brDouble:
                    {
                        tmpS = tmpS + "\\brdrdb";
                        break;
                    }

                case EkImageBorderType.brThick:
                    {
                        tmpS = tmpS + "\\brdrth";
                        break;
                    }

                case EkImageBorderType.brShadow:
                    {
                        tmpS = tmpS + "\\brdrsh";
                        break;
                    }

                case EkImageBorderType.brDot:
                    {
                        tmpS = tmpS + "\\brdrdot";
                        break;
                    }

                case EkImageBorderType.brHair:
                    {
                        tmpS = tmpS + "\\brdrhair";
                        break;
                    }
            }
            string tmpS2;
            // The border colour is read from ColorTable and registered in the document colour list
            // with UseColor, whose returned index goes into \brdrcf. This registration happens
            // even when there is no border.
            tmpS2 = "\\red" + Convert.ToString(ColorTable[imgfmt.Border.ColorIndex].r) + "\\green" + Convert.ToString(ColorTable[imgfmt.Border.ColorIndex].g) + "\\blue" + Convert.ToString(ColorTable[imgfmt.Border.ColorIndex].b) + ";";
            int cl;
            cl = RTFColor.UseColor(tmpS2);
            if (imgfmt.Border.BrType != EkImageBorderType.brNone)
                tmpS = tmpS + "\\brdrw" + Convert.ToString(imgfmt.BorderTwips).Trim() + "\\brdrcf" + Convert.ToString(cl).Trim();
            // The trailing space ends the last control word, so the hex data that follows is not
            // read as part of it.
            tmpS = tmpS + " ";
            return tmpS;
        }

        /// <summary>
        /// Expands each byte into two output bytes, high four bits first, each one taken from the
        /// 16-entry table, so n input bytes give 2n output bytes. A null or empty source gives an
        /// empty array: with Mx at 0 the bound Mx - 1 is -1, and the uint index compared with it
        /// never enters the loop.
        /// </summary>
        protected internal byte[] ByteArr2HexArr(byte[] Source)
        {

            byte[] Numbers = new byte[16] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 65, 66, 67, 68, 69, 70 };
            int Mx;
            Mx = Source != null ? Source.Length : 0;
            byte[] tmp;
            tmp = new byte[Mx + Mx];
            for (uint i = 0; i <= Mx - 1; i++)
            {
                byte tby;
                tby = Source[i];
                // 240 & tby keeps the high four bits, shifted down to 0..15; 15 & tby keeps the
                // low four bits.
                tmp[i + i] = Numbers[((240 & tby) >> 4)];
                tmp[i + i + 1] = Numbers[(15 & tby)];
            }
            return tmp;
        }

        /// <summary>
        /// Draws the image into an in-memory enhanced metafile and converts that to Windows
        /// metafile bytes for a \wmetafile8 picture, returned hex-encoded. The reference device
        /// context comes from a Graphics over the image, or over a fresh ARGB bitmap when FromImage
        /// fails, and is released before drawing starts. The finally block disposes whichever
        /// Graphics and bitmap remain.
        /// </summary>
        protected internal unsafe byte[] CreateRtfImageWMF(System.Drawing.Image _image)
        {

            System.Drawing.Graphics gr;
            gr = null;
            System.Drawing.Bitmap newBmp = null;
            try
            {
                try
                {
                    gr = System.Drawing.Graphics.FromImage(_image);
                }
                catch
                {
                    newBmp = new System.Drawing.Bitmap(_image.Width, _image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    newBmp.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
                    gr = System.Drawing.Graphics.FromImage(newBmp);
                }
                IntPtr gdc;
                gdc = gr.GetHdc();
                IntPtr hemfh;
                // Null file name and null bounds: GDI keeps the metafile in memory and sizes it
                // from what is drawn.
                hemfh = CreateEnhMetaFile(gdc, null, null, null);
                gr.ReleaseHdc(gdc);
                gr.Dispose();
                // This Graphics draws into the metafile's device context, so the image is recorded
                // rather than shown.
                gr = System.Drawing.Graphics.FromHdc(hemfh);
                gr.DrawImageUnscaled(_image, 0, 0);
                IntPtr hEmf;
                // Closing ends the recording and returns the handle that the conversion calls
                // below use.
                hEmf = CloseEnhMetaFile(hemfh);
                Byte[] tmp = null;
                uint cBytesReqd;
                // The first call, with a null buffer, returns the required size; the array is then
                // sized and the second call fills it. Both calls pass the same mapping mode and
                // flags.
                cBytesReqd = GdipEmfToWmfBits(hEmf, 0, tmp, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                System.Array.Resize<byte>(ref tmp, (int)(cBytesReqd));
                GdipEmfToWmfBits(hEmf, cBytesReqd, tmp, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                // The metafile handle is freed once its bytes have been copied out.
                DeleteEnhMetaFile(hEmf);

                return ByteArr2HexArr(tmp);
            }
            finally
            {
                if (gr != null)
                    gr.Dispose();
                if (newBmp != null)
                    newBmp.Dispose();
            }
        }

        /// <summary>
        /// Same drawing steps as CreateRtfImageWMF, but the enhanced metafile bytes are taken
        /// directly for an \emfblip picture and returned hex-encoded.
        /// </summary>
        protected internal unsafe byte[] CreateRtfImageEMF(System.Drawing.Image _image)
        {

            System.Drawing.Graphics gr;
            gr = null;
            System.Drawing.Bitmap newBmp = null;
            try
            {
                try
                {
                    gr = System.Drawing.Graphics.FromImage(_image);
                }
                catch
                {
                    newBmp = new System.Drawing.Bitmap(_image.Width, _image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    newBmp.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
                    gr = System.Drawing.Graphics.FromImage(newBmp);
                }
                IntPtr gdc;
                gdc = gr.GetHdc();
                IntPtr hemfh;
                hemfh = CreateEnhMetaFile(gdc, null, null, null);
                gr.ReleaseHdc(gdc);
                gr.Dispose();
                gr = System.Drawing.Graphics.FromHdc(hemfh);
                gr.DrawImageUnscaled(_image, 0, 0);
                IntPtr hEmf;
                hEmf = CloseEnhMetaFile(hemfh);
                Byte[] tmp = null;
                uint cBytesReqd;
                // The cast picks the byte[] overload, and null with size 0 asks only for the
                // length.
                cBytesReqd = GetEnhMetaFileBits(hEmf, 0, (byte[])null);
                System.Array.Resize<byte>(ref tmp, (int)(cBytesReqd));
                GetEnhMetaFileBits(hEmf, cBytesReqd, tmp);
                DeleteEnhMetaFile(hEmf);

                return ByteArr2HexArr(tmp);
            }
            finally
            {
                if (gr != null)
                    gr.Dispose();
                if (newBmp != null)
                    newBmp.Dispose();
            }
        }

        /// <summary>
        /// Writes one WMF picture group: prefix, hex data and closing brace. An image with zero
        /// width or height writes nothing at all.
        /// </summary>
        protected internal void WritePictureWMF(System.Drawing.Image b1, ref EkFieldFormat fmt)
        {

            if (b1.Width == 0 || b1.Height == 0)
                return;
            wr(GetImagePrefix(b1, gmWmf, ref fmt));
            Byte[] b;
            b = CreateRtfImageWMF(b1);
            wrBlock(b, 0, b != null ? b.Length : 0);
            wr("}");
            b = null;
        }

        /// <summary>
        /// Writes one EMF picture group in the same way; a zero-sized image again writes nothing.
        /// </summary>
        protected internal void WritePictureEMF(System.Drawing.Image b1, ref EkFieldFormat fmt)
        {

            if (b1.Width == 0 || b1.Height == 0)
                return;
            wr(GetImagePrefix(b1, gmEmf, ref fmt));
            Byte[] b;
            b = CreateRtfImageEMF(b1);
            wrBlock(b, 0, b != null ? b.Length : 0);
            wr("}");
            b = null;
        }

        /// <summary>
        /// Decodes a byte-array field into an image with Image.FromStream and writes it in the
        /// format chosen by eoGraphicsWmfCompatible. A null or empty value writes no picture, and a
        /// value of another type counts as empty because of the 'as' cast. soutrtf is written in
        /// every case once the picture step is done.
        /// </summary>
        protected internal void WriteGraphicRTF(int DataIndex, int FieldIndex, ref EkFieldFormat fmt, ref string soutrtf)
        {

            System.Drawing.Image img;
            img = null;
            MemoryStream tempStream;
            tempStream = null;
            Byte[] tmp;
            try
            {
                tmp = ReportData[DataIndex].GetItemByIndex(FieldIndex) as Byte[];
                if ((tmp != null ? tmp.Length : 0) > 0)
                {
                    tempStream = new MemoryStream(tmp);
                    img = System.Drawing.Image.FromStream(tempStream);
                    if (eoGraphicsWmfCompatible)
                        WritePictureWMF(img, ref fmt);
                    else
                        WritePictureEMF(img, ref fmt);
                }
            }
            finally
            {
                if (img != null)
                    img.Dispose();
                tmp = null;
                tempStream = null;
            }
            wr(soutrtf);
        }

        /// <summary>
        /// Writes a resolved field's value according to its format number. Format 5 writes a
        /// picture from the field's bytes, 6 a hyperlink from the value text, and 11 inserts the
        /// value as RTF content through EkRtfStream. The listed text formats go through
        /// GetFieldString and txt2rtf behind the language control word. Any other number raises
        /// "Unknown format function".
        /// </summary>
        protected internal void WriteFieldRTF(int DataIndex, int FieldIndex, ref EkFieldFormat fmt, ref string soutrtf)
        {

            string LangNum;
            LangNum = Convert.ToString(Lang);
            if (fmt.FmtNumber == 5)
            {
                WriteGraphicRTF(DataIndex, FieldIndex, ref fmt, ref soutrtf);
                return;
            }
            switch (fmt.FmtNumber)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 7:
                case 8:
                case 9:
                case 10:
                    {
                        wr("\\lang" + LangNum + " " + txt2rtf(GetFieldString(DataIndex, FieldIndex, fmt)) + soutrtf);
                        break;
                    }

                case 6:
                    {
                        // A null value still produces a link, with empty caption and target.
                        if (ReportData[DataIndex].GetItemByIndex(FieldIndex) != null)
                            WriteLink(ReportData[DataIndex].GetItemByIndex(FieldIndex).ToString(), ref soutrtf);
                        else
                            WriteLink("", ref soutrtf);
                        break;
                    }

                case 11:
                    {
                        string value;
                        value = ReportData[DataIndex].GetItemByIndex(FieldIndex).ToString();
                        // eoKeepFrtfPar chooses between the two insert variants; soutrtf is
                        // written after either.
                        if (eoKeepFrtfPar)
                            EkRtfStream.EkRtfStream.InsertRtfMemo(this, Outf, ref value);
                        else
                            EkRtfStream.EkRtfStream.InsertRtfMemoPar(this, Outf, ref value);
                        wr(soutrtf);
                        break;
                    }

                default:
                    throw new System.Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
            }
        }

        /// <summary>
        /// A variable with the picture format holds a file path. A file that Image.FromFile cannot
        /// load is replaced by a visible message in the document, followed by soutrtf, and no
        /// picture is written.
        /// </summary>
        protected internal void WriteGraphicVarRTF(ref string s, ref EkFieldFormat fmt, ref string soutrtf)
        {

            System.Drawing.Image img;
            img = null;
            try
            {
                img = System.Drawing.Image.FromFile(s);
            }
            catch
            {
                s = txt2rtf("#Can''t load file " + s) + soutrtf;
                wr(s);
                if (img != null)
                    img.Dispose();
                return;
            }

            if (eoGraphicsWmfCompatible)
                WritePictureWMF(img, ref fmt);
            else
                WritePictureEMF(img, ref fmt);
            img.Dispose();
            wr(soutrtf);
        }

        /// <summary>
        /// Writes a variable's or constant's text with its format. Float formats come first,
        /// meaning any format whose descriptor is marked IsFloat; then plain text (0), picture from
        /// file (5), hyperlink (6), date with a pattern (9), boolean text (10) and embedded RTF
        /// (11). Any other number raises "Unknown format function".
        /// </summary>
        protected internal void WriteVarRTF(ref string s, ref EkFieldFormat fmt, ref string soutrtf)
        {

            string LangNum;
            LangNum = Convert.ToString(Lang);
            if (FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].IsFloat)
            {
                MakeFloatString(ref s, fmt);
                wr("\\lang" + LangNum + " " + txt2rtf(s) + soutrtf);
                return;
            }
            switch (fmt.FmtNumber)
            {
                case 0:
                    {
                        wr("\\lang" + LangNum + " " + txt2rtf(s) + soutrtf);
                        break;
                    }

                case 5:
                    {
                        WriteGraphicVarRTF(ref s, ref fmt, ref soutrtf);
                        break;
                    }

                case 6:
                    {
                        WriteLink(s, ref soutrtf);
                        break;
                    }

                case 9:
                    {
                        string fmts, fmts2;
                        // The pattern comes from the compiled string pool. A quoted pattern is
                        // used without its quotes, anything else names a variable holding the
                        // pattern, and an empty entry gives the default date text.
                        fmts = CmGetString(fmt.NDtStr).Trim();
                        if (fmts.Length > 0)
                            if (IsQuoted(fmts))
                                fmts2 = EkRtfBase.EkRtfBase.Copy(fmts, 2, fmts.Length - 2);
                            else
                                fmts2 = VarByName(fmts).AsString;
                        else
                            fmts2 = "";
                        // The text must parse as a date under the current culture, otherwise
                        // Convert.ToDateTime throws.
                        s = Convert.ToDateTime(s).ToString(fmts2);
                        wr("\\lang" + LangNum + " " + txt2rtf(s) + soutrtf);
                        break;
                    }

                case 10:
                    {
                        // Text equal to TrueValue, or to "TRUE" in any case, prints TrueValue;
                        // every other text, empty text included, prints FalseValue.
                        if (s == TrueValue || s.ToUpper() == "TRUE")
                            wr("\\lang" + LangNum + " " + txt2rtf(TrueValue) + soutrtf);
                        else
                            wr("\\lang" + LangNum + " " + txt2rtf(FalseValue) + soutrtf);
                        break;
                    }

                case 11:
                    {
                        if (eoKeepFrtfPar)
                            EkRtfStream.EkRtfStream.InsertRtfMemo(this, Outf, ref s);
                        else
                            EkRtfStream.EkRtfStream.InsertRtfMemoPar(this, Outf, ref s);
                        wr(soutrtf);
                        break;
                    }

                default:
                    throw new System.Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
            }

        }

        /// <summary>
        /// Writes the document info group by joining the collected entries with no separator.
        /// </summary>
        protected internal void CreateString()
        {
            wr("{\\info" + string.Concat(RTFDocInfo.ToArray()) + "}");
        }

        /// <summary>
        /// Writes a constant record read from the compiled stream, according to its kind: number,
        /// string, boolean or date.
        /// </summary>
        protected internal void OutConst(int i)
        {
            EkRowContent RSCont;
            RSCont = default(EkRowContent);
            CmReadField(ref RSCont);
            string RSField;
            RSField = RSCont.Field;
            switch (i)
            {
                case rcConstFloat:
                    {
                        EkReportVariable intf;
                        intf = new EkReportVariable(this);
                        intf.Local = true;
                        intf.AsString = RSField;
                        // The constant's text is assigned first and the variable is then typed as
                        // a number, so the AsString read back is the variable's own rendering of
                        // that number.
                        intf.DataType = EkDataType.ekdtNumber;
                        RSField = intf.AsString;
                        intf = null;
                        WriteVarRTF(ref RSField, ref RSCont.fmt, ref RSCont.sout);
                        break;
                    }

                case rcConstStr:
                    {
                        WriteVarRTF(ref RSField, ref RSCont.fmt, ref RSCont.sout);
                        break;
                    }

                case rcConstBool:
                    {
                        // A boolean constant without a format is switched to format 10, so it
                        // prints as TrueValue or FalseValue.
                        if (RSCont.fmt.FmtNumber == 0)
                            RSCont.fmt.FmtNumber = 10;
                        WriteVarRTF(ref RSField, ref RSCont.fmt, ref RSCont.sout);
                        break;
                    }

                case rcConstDate:
                    {
                        string tmpstr;
                        // A date constant is turned into text by DateConstToStr before formatting.
                        tmpstr = DateConstToStr(RSField);
                        WriteVarRTF(ref tmpstr, ref RSCont.fmt, ref RSCont.sout);
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes a field record. An unresolved field writes its original text (stestf) or only
        /// sout, depending on eoClearMissedFields. A dataset at end-of-file writes a space followed
        /// by sout. Otherwise WriteFieldRTF formats the current value.
        /// </summary>
        protected internal void OutField(ref EkRowContent R)
        {

            if (R.DefinedType == EkRcTypes.rcsimple)
            {
                if (!eoClearMissedFields)
                    wr(R.stestf);
                else
                    wr(R.sout);
                return;
            }
            int di;
            // DefinedType rcdata is only set when the alias resolved in DefineFieldNumber, so di
            // is in range here.
            di = this.CtoN(R.Dalias);
            if (ReportData[di].Eof())
            {
                wr(" " + R.sout);
                return;
            }
            WriteFieldRTF(di, R.NField, ref R.fmt, ref R.sout);
        }

        /// <summary>
        /// Resolves a field record the first time it is met and writes the result back into the
        /// compiled stream at CmPos. Later passes of a scan loop then read the column number
        /// directly. Afterwards the field is written.
        /// </summary>
        protected internal void OutAnyField()
        {
            EkRowContent RSContent;
            RSContent = default(EkRowContent);
            CmReadField(ref RSContent);
            if (!RSContent.Defined)
            {
                DefineFieldNumber(ref RSContent);
                RSContent.Defined = true;
                // Rewinds to CmPos so that CmUpdateField overwrites the record just read instead
                // of the one after it.
                CmStream.Position = CmPos;
                CmUpdateField(RSContent.NField, RSContent.DefinedType, RSContent.Defined);
            }
            OutField(ref RSContent);
        }

        /// <summary>
        /// Reformats numeric text for a float format. The text is parsed as a double, formatted
        /// with FloatToStrF using the format's float style, precision and decimals, and optionally
        /// cleared when zero. Formats 7 and 8 additionally swap the decimal separator. Empty or
        /// blank text is left unchanged.
        /// </summary>
        protected internal void MakeFloatString(ref string s, EkFieldFormat fmt)
        {
            if (s.Trim().Length > 0)
            {
                // The first '.' becomes the current decimal separator, so text written with a dot
                // parses under cultures that use a comma.
                if (DecimalSeparator != ".")
                {
                    int mcr;
                    mcr = EkRtfBase.EkRtfBase.Pos(".", s);
                    if (mcr > 0)
                        EkRtfBase.EkRtfBase.StrReplace(ref s, mcr - 1, DecimalSeparator[0]);
                }
                double rr;
                bool flgnm;
                try
                {
                    // Text that does not parse leaves s as it was after the separator change, and
                    // no error is raised.
                    rr = Convert.ToDouble(s);
                    flgnm = true;
                }
                catch
                {
                    flgnm = false;
                    rr = 0.0;
                }
                if (flgnm)
                {
                    s = FloatToStrF(rr, FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].FloatFormat, fmt.Precision, fmt.Decimals).Trim();
                    // With eoNumericFormatClearZero, a formatted zero prints as empty text.
                    if (EkRtfBase.EkRtfBase.ZeroOut(s))
                        if (this.eoNumericFormatClearZero)
                        {
                            s = "";
                            return;
                        }
                    // Formats 7 and 8 mark the decimal point with DecimalRSeparator and replace
                    // all-zero decimals by DecimalRTerminator. Example with separator '.', R
                    // separator ',' and terminator '-': "12.50" becomes "12,50", "12.00" becomes
                    // "12-", and "12" without a separator becomes "12-".
                    if (fmt.FmtNumber == 7 || fmt.FmtNumber == 8)
                    {
                        int tdd;
                        tdd = EkRtfBase.EkRtfBase.Pos(DecimalSeparator, s);
                        if (tdd == 0)
                        {
                            s = s + DecimalRTerminator;
                            return;
                        }
                        EkRtfBase.EkRtfBase.StrReplace(ref s, tdd - 1, DecimalRSeparator);
                        if (tdd < s.Length && Convert.ToInt32(EkRtfBase.EkRtfBase.Copy(s, tdd + 1, s.Length - tdd)) == 0)
                        {
                            s = EkRtfBase.EkRtfBase.Copy(s, 1, tdd);
                            EkRtfBase.EkRtfBase.StrReplace(ref s, tdd - 1, DecimalRTerminator);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a field's current value into text for the text formats. Null gives empty text,
        /// booleans give TrueValue or FalseValue, dates use an optional pattern, and everything
        /// else is trimmed at the end and passed through the float, date or boolean handling of its
        /// format.
        /// </summary>
        protected internal string GetFieldString(int DataIndex, int FieldIndex, EkFieldFormat fmt)
        {

            object TempValue;
            TempValue = ReportData[DataIndex].GetItemByIndex(FieldIndex);
            if (TempValue == null)
                return "";
            string result;
            if (TempValue is bool)
            {
                // Booleans print TrueValue or FalseValue whatever format is set.
                result = !(bool)TempValue ? FalseValue : TrueValue;
                return result;
            }
            if (TempValue is DateTime)
            {
                if (fmt.FmtNumber == 9)
                {
                    string fmts, fmts2;
                    fmts = CmGetString(fmt.NDtStr);
                    if (fmts.Trim().Length > 0)
                        if (IsQuoted(fmts))
                            fmts2 = EkRtfBase.EkRtfBase.Copy(fmts, 2, fmts.Length - 2);
                        else
                            fmts2 = VarByName(fmts).AsString;
                    else
                        fmts2 = "";
                    result = ((DateTime)TempValue).ToString(fmts2);
                }
                else
                {
                    result = TempValue.ToString();
                    int k;
                    // Without a pattern, the default text is cut at its first space when that
                    // space comes after the eighth character, which keeps only the date part of a
                    // typical date-and-time text. A first space at position 8 or earlier keeps the
                    // whole text.
                    k = EkRtfBase.EkRtfBase.Pos(" ", result);
                    if (k > 8)
                        result = EkRtfBase.EkRtfBase.Copy(result, 1, k - 1);
                }
                return result;
            }
            result = TempValue.ToString().TrimEnd(' ');
            if (FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].IsFloat)
                MakeFloatString(ref result, fmt);
            else
                switch (fmt.FmtNumber)
                {
                    case 0:
                        break;
                    case 9:
                        {
                            string fmts, fmts2;
                            fmts = CmGetString(fmt.NDtStr);
                            if (fmts.Trim().Length > 0)
                                if (IsQuoted(fmts))
                                    fmts2 = EkRtfBase.EkRtfBase.Copy(fmts, 2, fmts.Length - 2);
                                else
                                    fmts2 = VarByName(fmts).AsString;
                            else
                                fmts2 = "";
                            // A non-date value under format 9 must parse as a date; otherwise
                            // Convert throws.
                            result = Convert.ToDateTime(result).ToString(fmts2);
                            break;
                        }

                    case 10:
                        {
                            if (result == TrueValue || result.ToUpper() == "TRUE")
                                result = TrueValue;
                            else
                                result = FalseValue;
                            break;
                        }

                    default:
                        throw new System.Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
                }
            return result;
        }

        /// <summary>
        /// Writes a variable record. A variable that VarList gives as null writes sout when missing
        /// fields are cleared and the original text otherwise; a known variable is written through
        /// WriteVarRTF.
        /// </summary>
        protected internal void OutVar()
        {
            EkRowContent RCont;
            RCont = default(EkRowContent);
            CmReadField(ref RCont);
            if (VarList[RCont.Field] == null)
            {
                if (this.eoClearMissedFields)
                    wr(RCont.sout);
                else
                    wr(RCont.stestf);
                return;
            }
            else
            {
                string tmp;
                tmp = VarByName(RCont.Field).AsString;
                WriteVarRTF(ref tmp, ref RCont.fmt, ref RCont.sout);
            }
        }

        /// <summary>
        /// Walks forward through the compiled records of an IIF branch without evaluating them,
        /// until it reads the call record with number endnumber and IIF number iifcommandnumber. It
        /// copies the stack effect of each record so the argument stack keeps the shape that real
        /// evaluation would give: fields and call results push null, variables push their name, and
        /// constants push a blank local variable. Calls still go through InitFunctions, so
        /// accumulators and VAR variables named in a skipped branch are created.
        /// </summary>
        protected internal void SkipIifPart(int endnumber, int iifcommandnumber, ref object[] ArgStack, ref int ArgStackPos, ref int ArgStackCount, ref object[] ArgStackNested, ref UInt16 MyCount, ref object[] MyCreated, ref EkRowContent RCont, ref EkRowContent RContExpr)
        {

            int udfn = 0;
            int iifnumber = 0;
            // At least one record is read, and the loop ends right after the matching marker,
            // which pops one value and pushes null as the skipped branch's value.
            do
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case rcFieldColon:
                    case rcDataField:
                        {
                            CmReadField(ref RCont);
                            ArgStackPos = ArgStackPos + 1;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount = ArgStackCount + 1;
                                System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                            }
                            ArgStack[ArgStackPos] = null;
                            break;
                        }

                    case rcReportVar:
                        {
                            CmReadField(ref RCont);
                            ArgStackPos = ArgStackPos + 1;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount = ArgStackCount + 1;
                                System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                            }
                            ArgStack[ArgStackPos] = RCont.Field;
                            break;
                        }

                    case rcConstFloat:
                    case rcConstStr:
                    case rcConstBool:
                    case rcConstDate:
                        {
                            CmReadField(ref RCont);
                            ArgStackPos = ArgStackPos + 1;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount = ArgStackCount + 1;
                                System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                            }
                            ArgStack[ArgStackPos] = new EkReportVariable(this);
                            ((EkReportVariable)ArgStack[ArgStackPos]).Local = true;
                            MyCount++;
                            System.Array.Resize<object>(ref MyCreated, MyCount);
                            MyCreated[MyCount - 1] = ArgStack[ArgStackPos];
                            break;
                        }

                    case rcExecUDF:
                        {
                            int i, k, m;
                            CmReadExecuteUDFItem(out udfn, out i, out iifnumber, out k, out m);
                            System.Array.Resize<object>(ref ArgStackNested, i);
                            // Copies the top i stack entries into ArgStackNested in their original
                            // order. With i = 2 and ArgStackPos = 5, entries 4 and 5 become [0]
                            // and [1].
                            for (int ii = i - 1; ii >= 0; ii--)
                                ArgStackNested[ii] = ArgStack[ArgStackPos - i + ii + 1];
                            if (udfn < 0)
                                this.InitFunctions(udfn, ArgStackNested, i, ref RContExpr.Field);
                            ArgStackNested = null;
                            // Pops i entries and pushes one: the call's slot replaces its
                            // arguments.
                            ArgStackPos = ArgStackPos - i;
                            ArgStackPos = ArgStackPos + 1;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount = ArgStackCount + 1;
                                System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                            }
                            ArgStack[ArgStackPos] = null;
                            break;
                        }

                    default:
                        {
                            // Any other record is passed over by its stored length.
                            CmStream.Position = CmStream.Position + CmSkip;
                            break;
                        }
                }
            } while (!(udfn == endnumber && iifnumber == iifcommandnumber));
        }

        /// <summary>
        /// Evaluates one compiled expression at run time. The begin record gives the expression
        /// text, the output flag (expr_gbl), the manage flag and the frame to select. Records are
        /// then read in postfix order onto ArgStack until the end record: fields push EkDataField
        /// objects, variables push their names, constants push typed local variables, and each call
        /// record pops its arguments, runs ExecUDF and pushes the result. The last call's value is
        /// written according to its result type and, for conditions, copied to ManageResult.
        /// </summary>
        protected internal void OutUDF()
        {

            bool expr_manage;
            expr_manage = false;
            EkRowContent RSContent, RContExpr;
            RSContent = default(EkRowContent);
            RContExpr = default(EkRowContent);
            object[] MyCreated;
            MyCreated = new object[0];
            object[] ArgStack;
            ArgStack = new object[0];
            object[] ArgStackNested;
            ArgStackNested = new object[0];
            int udfnumber;
            udfnumber = 0;
            int[] IifCommandNumbers;
            IifCommandNumbers = new int[0];
            int ArgStackPos;
            ArgStackPos = -1;
            int ArgStackCount;
            ArgStackCount = 0;
            System.Array.Resize<object>(ref ArgStack, 0);
            System.Array.Resize<object>(ref ArgStackNested, 0);
            UInt16 MyCount;
            MyCount = 0;
            System.Array.Resize<object>(ref MyCreated, 0);
            int IifNumbersNum;
            IifNumbersNum = 0;
            System.Array.Resize<int>(ref IifCommandNumbers, 0);
            object UDFResult;
            UDFResult = null;
            bool expr_gbl;
            expr_gbl = false;
            UInt16 cs;
            cs = 0;
            CmReadExprBeginItem(ref RSContent, ref expr_gbl, ref expr_manage, ref cs);
            // The frame saved with the expression becomes current, so accumulator resets and
            // first-pass checks refer to the right scan.
            Scs.SetCurrentScan(cs);
            try
            {
                do
                {
                    CmReadItemInfo();
                    switch (CmLastId)
                    {
                        case rcFieldColon:
                        case rcDataField:
                            {
                                CmReadField(ref RContExpr);
                                // A field is resolved on first use and the result is written back
                                // into the compiled stream, as in OutAnyField.
                                if (!RContExpr.Defined)
                                {
                                    DefineFieldNumber(ref RContExpr);
                                    RContExpr.Defined = true;
                                    CmStream.Position = CmPos;
                                    CmUpdateField(RContExpr.NField, RContExpr.DefinedType, RContExpr.Defined);
                                }
                                // A field that still does not resolve is an error inside an
                                // expression, unlike a standalone field, which is written back as
                                // text.
                                if (RContExpr.DefinedType == EkRcTypes.rcdata)
                                {
                                    ArgStackPos = ArgStackPos + 1;
                                    // The stack grows one slot at a time: ArgStackCount is its
                                    // allocated length and ArgStackPos the index of the top entry,
                                    // -1 when the stack is empty.
                                    if (ArgStackCount < ArgStackPos + 1)
                                    {
                                        ArgStackCount = ArgStackCount + 1;
                                        System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                    }
                                    ArgStack[ArgStackPos] = new EkDataField();
                                    ((EkDataField)ArgStack[ArgStackPos]).Source = ReportData[CtoN(RContExpr.Dalias)];
                                    ((EkDataField)ArgStack[ArgStackPos]).ColumnIndex = RContExpr.NField;
                                    MyCount = (ushort)(MyCount + 1);
                                    System.Array.Resize<object>(ref MyCreated, MyCount);
                                    MyCreated[MyCount - 1] = ArgStack[ArgStackPos];
                                }
                                else
                                    throw new System.Exception("Illegal function use: " + RSContent.Field + " - dataset field " + RContExpr.Field + " not found");
                                break;
                            }

                        case rcReportVar:
                            {
                                CmReadField(ref RContExpr);
                                ArgStackPos = ArgStackPos + 1;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount = ArgStackCount + 1;
                                    System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                ArgStack[ArgStackPos] = RContExpr.Field;
                                break;
                            }

                        case rcConstFloat:
                        case rcConstStr:
                        case rcConstBool:
                        case rcConstDate:
                            {
                                CmReadField(ref RContExpr);
                                ArgStackPos = ArgStackPos + 1;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount = ArgStackCount + 1;
                                    System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                ArgStack[ArgStackPos] = new EkReportVariable(this);
                                ((EkReportVariable)ArgStack[ArgStackPos]).Local = true;
                                // Date constants are converted from their compiled text with
                                // VarStrToDate; the other kinds store the text and are interpreted
                                // through the DataType set below.
                                if (CmLastId == rcConstDate)
                                    ((EkReportVariable)ArgStack[ArgStackPos]).AsDate = EkRtfBase.EkRtfBase.VarStrToDate(RContExpr.Field);
                                else
                                    ((EkReportVariable)ArgStack[ArgStackPos]).AsString = RContExpr.Field;
                                switch (CmLastId)
                                {
                                    case rcConstFloat:
                                        {
                                            ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtNumber;
                                            break;
                                        }

                                    case rcConstStr:
                                        {
                                            ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtString;
                                            break;
                                        }

                                    case rcConstBool:
                                        {
                                            ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtBoolean;
                                            break;
                                        }

                                    case rcConstDate:
                                        {
                                            ((EkReportVariable)ArgStack[ArgStackPos]).DataType = EkDataType.ekdtDateTime;
                                            break;
                                        }
                                }
                                MyCount = (ushort)(MyCount + 1);
                                System.Array.Resize<object>(ref MyCreated, MyCount);
                                MyCreated[MyCount - 1] = ArgStack[ArgStackPos];
                                break;
                            }

                        case rcExpandEnd:
                            {
                                CmReadExprEndItem();
                                break;
                            }

                        case rcExecUDF:
                            {
                                int udfargscount, iifnumber, mainargnumber, mainudfnumber;
                                CmReadExecuteUDFItem(out udfnumber, out udfargscount, out iifnumber, out mainargnumber, out mainudfnumber);
                                System.Array.Resize<object>(ref ArgStackNested, udfargscount);
                                // Copies the top udfargscount stack entries into the argument
                                // array, keeping their order, so Args[0] is the first argument
                                // saved.
                                for (int j = udfargscount - 1; j >= 0; j--)
                                    ArgStackNested[j] = ArgStack[ArgStackPos - udfargscount + j + 1];
                                UDFResult = null;
                                // The result holder depends on the function's declared result
                                // type: a local variable for value results, a new memory stream
                                // for stream results, and null for nil and image results. An image
                                // function must supply the object itself through UDFResult.
                                switch (GetUDFResultType(udfnumber))
                                {
                                    case EkUDFResultType.udfrNil:
                                        break;

                                    case EkUDFResultType.udfrEkReportVariable:
                                        {
                                            UDFResult = new EkReportVariable(this);
                                            ((EkReportVariable)UDFResult).Local = true;
                                            MyCount = (ushort)(MyCount + 1);
                                            System.Array.Resize<object>(ref MyCreated, MyCount);
                                            MyCreated[MyCount - 1] = UDFResult;
                                            break;
                                        }

                                    case EkUDFResultType.udfrImage:
                                        {
                                            UDFResult = null;
                                            break;
                                        }

                                    case EkUDFResultType.udfrMemoryStream:
                                        {
                                            UDFResult = new MemoryStream();
                                            MyCount = (ushort)(MyCount + 1);
                                            System.Array.Resize<object>(ref MyCreated, MyCount);
                                            MyCreated[MyCount - 1] = UDFResult;
                                            break;
                                        }

                                    default:
                                        throw new System.Exception("Result type defined in function" + UDFList.Functions[udfnumber].FunctionName + " is not supported");
                                }

                                // ExecUDF may replace UDFResult, which is why it is passed by ref;
                                // the expression text goes along for error messages.
                                ExecUDF(udfnumber, ArgStackNested, udfargscount, ref UDFResult, ref RSContent.Field);
                                ArgStackNested = null;
                                // Pops the arguments and pushes the result into the slot where the
                                // first argument was.
                                ArgStackPos = ArgStackPos - udfargscount;
                                ArgStackPos = ArgStackPos + 1;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount = ArgStackCount + 1;
                                    System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                // The IIF markers -67 and -68 leave the branch value in its slot
                                // instead of replacing it with their empty result, so the final
                                // IIF call finds both branch slots filled.
                                if (udfnumber != -67 && udfnumber != -68)
                                    ArgStack[ArgStackPos] = UDFResult;
                                // After the condition marker, a true condition records the IIF
                                // number, so the -67 marker later skips the false branch. A false
                                // condition skips the true branch now, up to the -67 marker.
                                if (udfnumber == -66)
                                {
                                    if (((EkReportVariable)UDFResult).AsBoolean)
                                    {
                                        IifNumbersNum = IifNumbersNum + 1;
                                        System.Array.Resize<int>(ref IifCommandNumbers, IifNumbersNum);
                                        IifCommandNumbers[IifNumbersNum - 1] = iifnumber;
                                    }
                                    else
                                        SkipIifPart(-67, iifnumber, ref ArgStack, ref ArgStackPos, ref ArgStackCount, ref ArgStackNested, ref MyCount, ref MyCreated, ref RContExpr, ref RSContent);
                                }
                                bool test;
                                test = false;
                                if (IifNumbersNum > 0)
                                    if (System.Array.IndexOf(IifCommandNumbers, iifnumber) > -1)
                                        test = true;
                                // When the true branch ran, reaching -67 skips the false branch up
                                // to -68. Example: IIF(c, a, b) compiles to c, -66, a, -67, b,
                                // -68, IIF; with c true, a is evaluated and b skipped, leaving
                                // [true, a, null] for the IIF call.
                                if (udfnumber == -67 && test)
                                    SkipIifPart(-68, iifnumber, ref ArgStack, ref ArgStackPos, ref ArgStackCount, ref ArgStackNested, ref MyCount, ref MyCreated, ref RContExpr, ref RSContent);
                                break;
                            }

                        default:
                            {
                                // Any other record inside an expression means the compiled stream
                                // is malformed.
                                if (CmLastId != rcExpandEnd)
                                    throw new System.Exception("Undefined argument in UDF");
                                break;
                            }
                    }
                } while (CmLastId != rcExpandEnd);
                // Only expressions with the output flag write anything. Conditions and the silent
                // scan expressions stop here.
                if (expr_gbl)
                {
                    switch (GetUDFResultType(udfnumber))
                    {
                        case EkUDFResultType.udfrNil:
                            {
                                wr(RSContent.sout);
                                break;
                            }

                        case EkUDFResultType.udfrEkReportVariable:
                            {
                                string s;
                                s = (UDFResult as EkReportVariable).AsString;
                                WriteVarRTF(ref s, ref RSContent.fmt, ref RSContent.sout);
                                break;
                            }

                        case EkUDFResultType.udfrImage:
                            {
                                // An image result writes a picture followed by sout. A missing or
                                // non-image result writes nothing, not even sout.
                                if (UDFResult != null && UDFResult is System.Drawing.Image)
                                {
                                    if (eoGraphicsWmfCompatible)
                                        WritePictureWMF(UDFResult as System.Drawing.Image, ref RSContent.fmt);
                                    else
                                        WritePictureEMF(UDFResult as System.Drawing.Image, ref RSContent.fmt);
                                    wr(RSContent.sout);
                                }
                                break;
                            }

                        case EkUDFResultType.udfrMemoryStream:
                            {
                                (UDFResult as MemoryStream).Seek(0, SeekOrigin.Begin);
                                // The stream is rewound before the check; an empty stream adds no
                                // content, but sout is still written.
                                if ((UDFResult as MemoryStream).Length > 0)
                                    EkRtfBase.EkRtfBase.CopyStream(UDFResult as MemoryStream, Outf, 0);
                                wr(RSContent.sout);
                                break;
                            }
                    }
                }
                // Manage-flagged expressions must produce a variable, and ManageResult takes its
                // boolean value.
                if (expr_manage)
                    ManageResult = (UDFResult as EkReportVariable).AsBoolean;
            }
            finally
            {
                // Drops the references to everything created during evaluation, whether or not an
                // error occurred.
                for (int i = 0; i <= MyCount - 1; i++)
                    MyCreated[i] = null;
                ArgStack = null;
                ArgStackNested = null;
                MyCreated = null;
                IifCommandNumbers = null;
            }
        }


        /// <summary>
        /// Returns only the braces of st that are not directly preceded by a backslash, in order.
        /// Example: "{\b x}\}" gives "{}".
        /// </summary>
        protected internal string CountStringBalanceEmp(string st)
        {
            string tmpry = "";
            char tch = ' ';
            int n = st.Length;
            for (int i = 1; i <= n; i++)
            {
                char ch = st[i - 1];
                if (ch == '{' && tch != '\\')
                    tmpry = tmpry + '{';
                if (ch == '}' && tch != '\\')
                    tmpry = tmpry + '}';
                tch = ch;
            }
            return tmpry;
        }

        /// <summary>
        /// Byte-range version of CountStringBalanceEmp, used for template blocks read straight from
        /// PFile.
        /// </summary>
        protected internal string CountBlockBalanceEmp(byte[] pnt, int index, int ln)
        {
            string tmpry = "";
            char tch = ' ';
            for (int i = 1; i <= ln; i++)
            {
                char ch = chr(pnt[index + i - 1]);
                if (ch == '{' && tch != '\\')
                    tmpry = tmpry + '{';
                if (ch == '}' && tch != '\\')
                    tmpry = tmpry + '}';
                tch = ch;
            }
            return tmpry;
        }

        /// <summary>
        /// Removes each '{' that is directly followed by '}' and each '}' that directly follows
        /// '{', keeping the rest in order. Example: "{{}}" gives "{}", since only the inner pair
        /// touches; "{}{" gives "{". Only one level of adjacent pairs is removed per call.
        /// </summary>
        protected internal string RemoveEmptyBrackets(string s)
        {
            int n = s.Length;
            string tmpry = "";
            char tch = ' ';
            s = s + ' ';
            for (int i = 1; i <= n; i++)
            {
                char ch = s[i - 1];
                char ch1 = s[i];
                if (ch == '{' && ch1 != '}')
                    tmpry = tmpry + '{';
                if (ch == '}' && tch != '{')
                    tmpry = tmpry + '}';
                tch = ch;
            }
            return tmpry;
        }

        /// <summary>
        /// Reads forward from just after an if record to its matching endif, collecting the
        /// unescaped braces of everything the block can write: literal blocks, field and expression
        /// output texts, raw data and keyword texts. Adjacent empty pairs are then removed and the
        /// result is stored as the frame's EmptyBalance. SkipIfBlock writes this brace string when
        /// the block is skipped, so the document's grouping matches the output of a block that ran.
        /// The outer endif's own texts are not counted because they are written in both cases.
        /// </summary>
        protected internal void CountIfBalanceEmp(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            bool f1, f2;
            f1 = false;
            f2 = false;
            EkRowContent SCont;
            SCont = default(EkRowContent);
            string BalanceStr;
            BalanceStr = CountStringBalanceEmp(MPar);
            int bif;
            bif = 1;
            while (bif > 0)
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case rcBlockBal:
                        {
                            CmReadBlocItem();
                            // CmReadBlocItem advances Pnt; the block is the template bytes from
                            // CmLastPnt - 1 up to Pnt.
                            BalanceStr = BalanceStr + CountBlockBalanceEmp(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                            break;
                        }

                    case rcbScanFooter:
                        {
                            CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcbScanEntry:
                        {
                            CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcbIfEnd:
                        {
                            // Only the outer endif is left out of the count; endifs of nested ifs
                            // add their texts like any other record.
                            if (bif > 1)
                            {
                                CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                                BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                                bif = bif - 1;
                            }
                            else
                            {
                                CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                                bif = bif - 1;
                            }
                            break;
                        }

                    case rcbScanEnd:
                        {
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcbIfBegin:
                        {
                            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            bif = bif + 1;
                            break;
                        }

                    case rcbScanWhileBegin:
                    case rcbScanBegin:
                        {
                            if (CmLastId == rcbScanBegin)
                                CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                            else
                                CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcFieldColon:
                    case rcDataField:
                    case rcReportVar:
                    case rcConstFloat:
                    case rcConstStr:
                    case rcConstBool:
                    case rcConstDate:
                        {
                            CmReadField(ref SCont);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(SCont.sout);
                            break;
                        }

                    case rcExpand:
                        {
                            CmReadExprBeginItem(ref SCont, ref f1, ref f2, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(SCont.sout);
                            // Only the expression's output text counts, so its argument and call
                            // records are passed over.
                            while (CmLastId != rcExpandEnd)
                            {
                                CmReadItemInfo();
                                CmStream.Position = CmStream.Position + CmSkip;
                            }
                            break;
                        }

                    case rcRawdata:
                        {
                            string RawData;
                            RawData = "";
                            CmReadRawItem(ref RawData);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(RawData);
                            break;
                        }

                    default:
                        {
                            CmStream.Position = CmStream.Position + CmSkip;
                            break;
                        }
                }
            }
            Scs.CurrentScanInfo.EmptyBalance = RemoveEmptyBrackets(BalanceStr);
        }

        /// <summary>
        /// Computes the empty-block braces once per frame, then rewinds the compiled stream and the
        /// template pointer to the if record so the caller continues as if nothing had been read.
        /// An if block is not repeated, so its FullBalance is 0, and Balance marks the work as
        /// done.
        /// </summary>
        protected internal void CountIfBalance(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            CountIfBalanceEmp(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            CmReadItemInfo();
            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            Pnt = Scs.ScanPnt;
            Scs.CurrentScanInfo.FullBalance = 0;
            Scs.CurrentScanInfo.Balance = true;
        }

        /// <summary>
        /// Net brace count over a byte range: +1 for each unescaped '{' and -1 for each unescaped
        /// '}'. Example: "{\b {x}" gives +1.
        /// </summary>
        protected internal int CountBlockBalance(byte[] pnt, int index, int ln)
        {
            int tmpry = 0;
            char tch = ' ';
            for (int i = 1; i <= ln; i++)
            {
                char ch = (char)pnt[index + i - 1];
                if (ch == '{' && tch != '\\')
                    tmpry++;
                if (ch == '}' && tch != '\\')
                    tmpry--;
                tch = ch;
            }
            return tmpry;
        }

        /// <summary>
        /// String version of CountBlockBalance; "}}" gives -2 and "\{" gives 0.
        /// </summary>
        protected internal int CountStringBalance(string s)
        {
            int tmpry = 0;
            char tch = ' ';
            int n = s.Length;
            for (int i = 1; i <= n; i++)
            {
                char ch = s[i - 1];
                if (ch == '{' && tch != '\\')
                    tmpry++;
                if (ch == '}' && tch != '\\')
                    tmpry--;
                tch = ch;
            }
            return tmpry;
        }

        /// <summary>
        /// Computes the net brace count of one loop pass, from the restart point to the footer or,
        /// when there is no footer, to endscan. The restart point is the scanentry record if there
        /// is one, otherwise the scan record. PutField writes that many closing braces, or opening
        /// braces when the count is negative, before jumping back, so each repeated pass starts at
        /// the same nesting depth. A nested scan contributes its opening text and the paragraph
        /// text of its own endscan.
        /// </summary>
        protected internal void CountScanBalanceFull(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            bool f1, f2;
            f1 = false;
            f2 = false;
            EkRowContent SCont;
            SCont = default(EkRowContent);
            string RawData;
            RawData = "";
            int bif, balanceend;
            // With a scanentry, everything before it, nested scans included, is passed over, since
            // that part is written only once; counting starts from the entry record's paragraph
            // text.
            if (Scs.CurrentScanInfo.IsEntry)
                while (CmLastId != rcbScanEntry)
                {
                    CmReadItemInfo();
                    if (CmLastId == rcbScanWhileBegin || CmLastId == rcbScanBegin)
                    {
                        if (CmLastId == rcbScanBegin)
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        else
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        bif = 1;
                        while (bif > 0)
                        {
                            CmReadItemInfo();
                            if (CmLastId == rcbScanBegin || CmLastId == rcbScanWhileBegin)
                                bif = bif + 1;
                            if (CmLastId == rcbScanEnd)
                                bif = bif - 1;
                            CmStream.Position = CmStream.Position + CmSkip;
                        }
                        continue;
                    }
                    if (CmLastId == rcbScanEntry)
                    {
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        continue;
                    }
                    CmStream.Position = CmStream.Position + CmSkip;
                }
            int btmr;
            // MPar here is the paragraph text of the record the count starts from: the entry
            // record, or the scan record when there is no entry.
            btmr = CountStringBalance(MPar);
            if (Scs.CurrentScanInfo.IsFooter)
                balanceend = rcbScanFooter;
            else
                balanceend = rcbScanEnd;
            bool p1;
            p1 = false;
            while (!p1)
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case rcBlockBal:
                        {
                            CmReadBlocItem();
                            btmr = btmr + CountBlockBalance(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                            break;
                        }

                    case rcbScanFooter:
                        {
                            CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                            btmr = btmr + CountStringBalance(fldoutstr);
                            if (balanceend == rcbScanFooter)
                                p1 = true;
                            break;
                        }

                    case rcbScanEnd:
                        {
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            btmr = btmr + CountStringBalance(fldoutstr);
                            if (balanceend == rcbScanEnd)
                                p1 = true;
                            break;
                        }

                    case rcbIfEnd:
                        {
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            btmr = btmr + CountStringBalance(fldoutstr + MPar);
                            break;
                        }

                    case rcbIfBegin:
                        {
                            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                            btmr = btmr + CountStringBalance(fldoutstr + MPar);
                            break;
                        }

                    case rcbScanWhileBegin:
                    case rcbScanBegin:
                        {
                            if (CmLastId == rcbScanBegin)
                                CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                            else
                                CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                            btmr = btmr + CountStringBalance(fldoutstr);
                            bif = 1;
                            while (bif > 0)
                            {
                                CmReadItemInfo();
                                if (CmLastId == rcbScanBegin || CmLastId == rcbScanWhileBegin)
                                    bif = bif + 1;
                                if (CmLastId == rcbScanEnd)
                                    bif = bif - 1;
                                if (CmLastId == rcbScanEnd)
                                    CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                                else
                                    CmStream.Position = CmStream.Position + CmSkip;
                            }
                            // MPar now holds the paragraph text of the nested scan's own endscan,
                            // the last record read in the loop above.
                            btmr = btmr + CountStringBalance(MPar);
                            break;
                        }

                    case rcFieldColon:
                    case rcDataField:
                    case rcReportVar:
                    case rcConstFloat:
                    case rcConstStr:
                    case rcConstBool:
                    case rcConstDate:
                        {
                            CmReadField(ref SCont);
                            btmr = btmr + CountStringBalance(SCont.sout);
                            break;
                        }

                    case rcExpand:
                        {
                            CmReadExprBeginItem(ref SCont, ref f1, ref f2, ref Mn);
                            btmr = btmr + CountStringBalance(SCont.sout);
                            while (CmLastId != rcExpandEnd)
                            {
                                CmReadItemInfo();
                                CmStream.Position = CmStream.Position + CmSkip;
                            }
                            break;
                        }

                    case rcRawdata:
                        {
                            RawData = "";
                            CmReadRawItem(ref RawData);
                            btmr = btmr + CountStringBalance(RawData);
                            break;
                        }

                    default:
                        {
                            CmStream.Position = CmStream.Position + CmSkip;
                            break;
                        }

                }
            }
            // Stored in the frame, where the footer or endscan branch of the run loop reads it on
            // every pass.
            Scs.CurrentScanInfo.FullBalance = btmr;
        }

        /// <summary>
        /// Runs both brace counts for a scan the first time it is met. After each count it rewinds
        /// the compiled stream and the template pointer to the scan record, so the caller resumes
        /// right after that record.
        /// </summary>
        protected internal void CountScanBalance(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            CountScanBalanceEmp(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            CmReadItemInfo();
            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
            Pnt = Scs.ScanPnt;
            CountScanBalanceFull(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            Scs.CurrentScanInfo.Balance = true;
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            CmReadItemInfo();
            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
            Pnt = Scs.ScanPnt;
        }

        /// <summary>
        /// Like CountIfBalanceEmp, but nesting is counted over scans: nested scan records raise the
        /// depth, ifs do not, and the outer endscan's texts are left out. The result becomes the
        /// frame's EmptyBalance, which SkipScanBlock writes when the whole scan is skipped.
        /// </summary>
        protected internal void CountScanBalanceEmp(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            bool f1, f2;
            f1 = false;
            f2 = false;
            EkRowContent SCont;
            SCont = default(EkRowContent);
            int bif;
            bif = 0;
            string BalanceStr;
            BalanceStr = "";
            string RawData;
            RawData = "";
            BalanceStr = CountStringBalanceEmp(MPar);
            bif = 1;
            while (bif > 0)
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case rcBlockBal:
                        {
                            CmReadBlocItem();
                            BalanceStr = BalanceStr + CountBlockBalanceEmp(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                            break;
                        }

                    case rcbScanFooter:
                        {
                            CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcbScanEntry:
                        {
                            CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcbIfEnd:
                        {
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcbScanEnd:
                        {
                            if (bif > 1)
                            {
                                CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                                BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                                bif = bif - 1;
                            }
                            else
                            {
                                CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                                bif = bif - 1;
                            }
                            break;
                        }

                    case rcbIfBegin:
                        {
                            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            break;
                        }

                    case rcbScanWhileBegin:
                    case rcbScanBegin:
                        {
                            if (CmLastId == rcbScanBegin)
                                CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                            else
                                CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(fldoutstr + MPar);
                            bif = bif + 1;
                            break;
                        }

                    case rcFieldColon:
                    case rcDataField:
                    case rcReportVar:
                    case rcConstFloat:
                    case rcConstStr:
                    case rcConstBool:
                    case rcConstDate:
                        {
                            CmReadField(ref SCont);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(SCont.sout);
                            break;
                        }

                    case rcExpand:
                        {
                            CmReadExprBeginItem(ref SCont, ref f1, ref f2, ref Mn);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(SCont.sout);
                            while (CmLastId != rcExpandEnd)
                            {
                                CmReadItemInfo();
                                CmStream.Position = CmStream.Position + CmSkip;
                            }
                            break;
                        }

                    case rcRawdata:
                        {
                            RawData = "";
                            CmReadRawItem(ref RawData);
                            BalanceStr = BalanceStr + CountStringBalanceEmp(RawData);
                            break;
                        }

                    default:
                        {
                            CmStream.Position = CmStream.Position + CmSkip;
                            break;
                        }
                }
            }
            Scs.CurrentScanInfo.EmptyBalance = RemoveEmptyBrackets(BalanceStr);
        }

        /// <summary>
        /// Skips a block whose condition did not hold, reading records up to the matching endif
        /// without writing them. Keyword records are read so that Mn follows the frame each belongs
        /// to; each one marks that frame for a fresh first pass and makes it current, so
        /// accumulators inside reset when the code is next entered. Expressions are passed over
        /// without running. At the end the frame's brace string and the closing endif's texts are
        /// written.
        /// </summary>
        protected internal void SkipIfBlock(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            int bif;
            bif = 1;
            while (bif > 0)
            {
                CmReadItemInfo();
                bool indrop = true;
                switch (CmLastId)
                {
                    case rcbScanBegin:
                        {
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbScanWhileBegin:
                        {
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbScanEntry:
                        {
                            CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbScanFooter:
                        {
                            CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcExpand:
                        {
                            // Passes over the expression's begin record and then every record up
                            // to and including its end record.
                            CmStream.Position = CmStream.Position + CmSkip;
                            while (CmLastId != rcExpandEnd)
                            {
                                CmReadItemInfo();
                                CmStream.Position = CmStream.Position + CmSkip;
                            }
                            indrop = false;
                            break;
                        }

                    case rcbScanEnd:
                        {
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbIfEnd:
                        {
                            bif = bif - 1;
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbIfBegin:
                        {
                            bif = bif + 1;
                            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                            break;
                        }

                    default:
                        {
                            CmStream.Position = CmStream.Position + CmSkip;
                            indrop = false;
                            break;
                        }

                }
                // indrop is true only for keyword records. Expressions and other records do not
                // change the current frame.
                if (indrop)
                {
                    Scs.CurrentScanInfo.FirstPass = true;
                    Scs.SetCurrentScan(Mn);
                }
            }
            // The frame is the one made current by the last keyword record read, the matching
            // endif.
            wr(Scs.CurrentScanInfo.EmptyBalance);
            wr(fldoutstr);
            wr(MPar);
        }

        /// <summary>
        /// Walks one compiled expression without evaluating it, using the same placeholder stack as
        /// SkipIifPart, so that InitFunctions still runs for each built-in call. SkipScanBlock uses
        /// it for expressions inside a scan that is skipped because it has nothing to scan, so
        /// accumulators named there are created and reset even though no record is processed.
        /// </summary>
        protected internal void InitSkipUDF()
        {
            bool expr_gbl, expr_manage;
            expr_gbl = false;
            expr_manage = false;
            EkRowContent RSContent, RContExpr;
            RSContent = default(EkRowContent);
            RContExpr = default(EkRowContent);
            object[] MyCreated;
            MyCreated = new object[0];
            int MyCount;
            MyCount = 0;
            UInt16 cs;
            cs = 0;
            object[] ArgStack;
            ArgStack = new object[0];
            object[] ArgStackNested;
            ArgStackNested = new object[0];
            int ArgStackPos, ArgStackCount, i, j, k, iii, udfn, tmpV;
            ArgStackPos = -1;
            ArgStackCount = 0;
            System.Array.Resize<object>(ref ArgStack, 0);
            System.Array.Resize<object>(ref ArgStackNested, 0);
            System.Array.Resize<object>(ref MyCreated, 0);
            CmReadExprBeginItem(ref RSContent, ref expr_gbl, ref expr_manage, ref cs);
            Scs.SetCurrentScan(cs);
            try
            {
                do
                {
                    CmReadItemInfo();
                    switch (CmLastId)
                    {
                        case rcFieldColon:
                        case rcDataField:
                            {
                                CmReadField(ref RContExpr);
                                ArgStackPos = ArgStackPos + 1;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount = ArgStackCount + 1;
                                    System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                ArgStack[ArgStackPos] = null;
                                break;
                            }

                        case rcReportVar:
                            {
                                CmReadField(ref RContExpr);
                                ArgStackPos = ArgStackPos + 1;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount = ArgStackCount + 1;
                                    System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                ArgStack[ArgStackPos] = RContExpr.Field;
                                break;
                            }

                        case rcConstFloat:
                        case rcConstStr:
                        case rcConstBool:
                        case rcConstDate:
                            {
                                CmReadField(ref RContExpr);
                                ArgStackPos = ArgStackPos + 1;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount = ArgStackCount + 1;
                                    System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                ArgStack[ArgStackPos] = new EkReportVariable(this);
                                ((EkReportVariable)ArgStack[ArgStackPos]).Local = true;
                                MyCount = MyCount + 1;
                                System.Array.Resize<object>(ref MyCreated, MyCount);
                                MyCreated[MyCount - 1] = ArgStack[ArgStackPos];
                                break;
                            }

                        case rcExpandEnd:
                            {
                                CmReadExprEndItem();
                                break;
                            }

                        case rcExecUDF:
                            {
                                CmReadExecuteUDFItem(out udfn, out i, out j, out k, out tmpV);
                                System.Array.Resize<object>(ref ArgStackNested, i);
                                for (iii = i - 1; iii >= 0; iii--)
                                    ArgStackNested[iii] = ArgStack[ArgStackPos - i + iii + 1];
                                // Only built-in calls (negative numbers) are prepared; user
                                // functions are passed over.
                                if (udfn < 0)
                                    this.InitFunctions(udfn, ArgStackNested, i, ref RSContent.Field);
                                ArgStackNested = null;
                                ArgStackPos = ArgStackPos - i;
                                ArgStackPos = ArgStackPos + 1;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount = ArgStackCount + 1;
                                    System.Array.Resize<object>(ref ArgStack, ArgStackCount);
                                }
                                ArgStack[ArgStackPos] = null;
                                break;
                            }

                        default:
                            {
                                CmStream.Position = CmStream.Position + CmSkip;
                                break;
                            }
                    }
                } while (CmLastId != rcExpandEnd);
            }
            finally
            {
                for (iii = 0; iii <= MyCount - 1; iii++)
                    MyCreated[iii] = null;
                ArgStack = null;
                ArgStackNested = null;
                MyCreated = null;
            }
        }

        /// <summary>
        /// Skips a whole scan block when the scan is not run, reading records up to its matching
        /// endscan. Nested scans raise the depth, and expressions go through InitSkipUDF so
        /// accumulators are still prepared. Keyword records reset the first pass of their frame and
        /// make it current. At the end the frame's brace string and the closing endscan's texts are
        /// written.
        /// </summary>
        protected internal void SkipScanBlock(ref string fldoutstr, ref string MPar, ref ushort Mn, ref bool MElseFlag)
        {
            int bif;
            bif = 1;
            while (bif > 0)
            {
                CmReadItemInfo();
                bool indrop = true;
                switch (CmLastId)
                {
                    case rcbScanBegin:
                        {
                            bif = bif + 1;
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbScanWhileBegin:
                        {
                            bif = bif + 1;
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbScanEntry:
                        {
                            CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbScanFooter:
                        {
                            CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcExpand:
                        {
                            InitSkipUDF();
                            indrop = false;
                            break;
                        }

                    case rcbScanEnd:
                        {
                            bif = bif - 1;
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbIfEnd:
                        {
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            break;
                        }

                    case rcbIfBegin:
                        {
                            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                            break;
                        }

                    default:
                        {
                            CmStream.Position = CmStream.Position + CmSkip;
                            indrop = false;
                            break;
                        }
                }
                if (indrop)
                {
                    Scs.CurrentScanInfo.FirstPass = true;
                    Scs.SetCurrentScan(Mn);
                }
            }
            wr(Scs.CurrentScanInfo.EmptyBalance);
            wr(fldoutstr);
            wr(MPar);
        }

        /// <summary>
        /// Runs one complete report. It reads and checks the template, compiles it into the record
        /// stream, replays the stream into a temporary output, and finally copies that output, with
        /// regenerated document tables inserted, into the real output. Per-run state is reset at
        /// the start and released in the finally block, whether the run succeeds or fails.
        /// </summary>
        protected internal virtual void PutField()
        {
            DocColorTable = null;
            DocColorCount = 0;

            SetOutfToNil();
            RTFFont = null;
            IsFontTable = false;
            RTFColor = null;
            IsColorTable = false;
            RTFStyle = null;
            IsStyle = false;
            RTFDocInfo = null;
            IsDocInfo = false;
            IsListTable = false;
            IsListOverrideTable = false;
            // LastBoundaryPnt stays -1 until the first if or scan keyword is compiled.
            LastBoundaryPnt = -1;
            KwdPnt = -1;
            OutTab = null;
            ushort ifn;
            ifn = 0;
            string MPar;
            string tstf;
            string fldname;
            string fldoutstr;
            EkFieldFormat fmtvar;
            int RParam;
            int MCMpos;
            bool MElseFlag;
            MPar = "";
            MCMpos = 0;
            MElseFlag = false;
            try
            {
                RTFFont = new EkFontStringList();
                RTFColor = new EkColorStringList();
                RTFStyle = new System.Collections.ArrayList();
                RTFDocInfo = new System.Collections.ArrayList();
                RTFListTable = new EkRTFListTable();
                fldname = "";
                fldoutstr = "";
                PrintRTI("--------- Read template ---------\r\n");
                ReadFileBody();
                // The template must start with the five characters of an RTF header. PFile is
                // released first unless it was loaded beforehand (TmLoaded).
                if (chr(PFile[0]) != '{' || chr(PFile[1]) != '\\' || chr(PFile[2]) != 'r' || chr(PFile[3]) != 't' || chr(PFile[4]) != 'f')
                {
                    if (!TmLoaded)
                        FreePFile();
                    throw new System.Exception("Template is not RTF file.");
                }
                // An existing output file is deleted before compiling, so a failed run does not
                // leave the previous report in place.
                if (System.IO.File.Exists(OutFile))
                    System.IO.File.Delete(OutFile);
                PrintRTI("--------- Compile template ---------\r\n");
                CreateCmStream();
                CmSaveBegin();
                // The Unicode skip count starts at 1 and the uc stack is cleared for each compile,
                // the starting state an RTF reader assumes.
                UnicodeSkipCount = 1;
                UcStack.Clear();
                // Compile pass: each report field found in the template is split into its name and
                // output text, classified by fldnum and saved as one or more records.
                while (!FileEof())
                {
                    tstf = GetNextReportField();
                    PrintRTI("testf=" + tstf);
                    CutRtString(tstf, ref fldname, ref fldoutstr);
                    fmtvar = new EkFieldFormat(0, 0, 0, 0, 0);
                    fmtvar.FmtNumber = 0;
                    // fldnum may shorten fldname to the parsed token and fill fmtvar, so both must
                    // be read after this call.
                    RParam = fldnum(ref fldname, ref fmtvar);
                    PrintRTI("Type = " + RParam + " Field = " + fldname + " Scan level = " + Scs.ScLevel + "\r\n");
                    switch (RParam)
                    {
                        case rcbIfElsif:
                            {
                                ProcessElsIfDefinition(ref fldname, ref fldoutstr, ref MPar, ref MCMpos);
                                break;
                            }

                        case rcbIfElse:
                            {
                                ProcessElseDefinition(ref fldname, ref fldoutstr, ref MPar, ref MCMpos);
                                break;
                            }

                        case rcbIfEnd:
                            {
                                ProcessEndIfDefinition(ref fldname, ref fldoutstr, ref MPar, ref MCMpos);
                                break;
                            }

                        case rcbIfBegin:
                            {
                                ProcessIfDefinition(ref fldname, ref fldoutstr, ref MPar, ref MCMpos);
                                break;
                            }

                        case rcExpand:
                            {
                                ProcessExpression(ref fldname, ref fldoutstr, ref fmtvar);
                                break;
                            }

                        case rcbScanFooter:
                        case rcbScanEntry:
                        case rcbScanEnd:
                        case rcbScanBegin:
                            {
                                ProcessScanDefinition(RParam, ref fldname, ref fldoutstr, ref MPar, ref MCMpos);
                                break;
                            }

                        case rcBlockBal:
                            {
                                CmSaveBlocItem();
                                break;
                            }

                        case rcFieldColon:
                        case rcDataField:
                            {
                                CmSaveField(RParam, ProcessField(RParam, ref fldname, ref fldoutstr, ref tstf, ref fmtvar));
                                break;
                            }

                        case rcReportVar:
                            {
                                CmSaveField(rcReportVar, ProcessVar(ref fldname, ref fldoutstr, ref tstf, ref fmtvar));
                                break;
                            }

                        case rcUDF:
                            {
                                ProcessUDF(ref fldname, ref fldname, ref fldoutstr, ref fmtvar);
                                break;
                            }

                        case rcConstFloat:
                        case rcConstStr:
                        case rcConstBool:
                        case rcConstDate:
                            {
                                CmSaveField(RParam, ProcessConst(RParam, ref fldname, ref fldoutstr, ref tstf, ref fmtvar));
                                break;
                            }
                    }
                }
                CmSaveEnd();
                // Only the top frame is checked, and an open scan and an open if give different
                // messages.
                if (Scs.ScLevel > 0)
                {
                    if (Scs.CurrentTopScanInfo.EkLngId == lcScanBegin || Scs.CurrentTopScanInfo.EkLngId == lcScanEntry || Scs.CurrentTopScanInfo.EkLngId == lcScanFooter)
                        throw new System.Exception("Nesting error - endscan expected, but end of document found");
                    if (Scs.CurrentTopScanInfo.EkLngId == lcIfBegin || Scs.CurrentTopScanInfo.EkLngId == lcIfElse || Scs.CurrentTopScanInfo.EkLngId == lcIfElsIf)
                        throw new System.Exception("Endif expected, but end of document found");
                }
                PrintRTI("--------- Run Report ---------\r\n");
                InTable = false;

                // Run pass: output goes to a temporary stream so that the document tables can be
                // inserted once all fields have been written.
                CreateTmpStream();
                SetOutfToTmp();
                fldname = "";
                fldoutstr = "";
                Pnt = 0;
                SeekToBeginCmStream();
                PrintRTI("Before While Position = " + CmStream.Position + " CmSkip = " + CmSkip + " CmLastID = " + CmLastId + "\r\n");
                // Reads records until the end record, dispatching on CmLastId; records that jump,
                // such as scan loops, move CmStream.Position themselves.
                while (CmLastId != rcEnd)
                {
                    CmReadItemInfo();
                    PrintRTI("Inside while Position = " + CmStream.Position + " CmSkip = " + CmSkip + " CmLastID = " + CmLastId + "\r\n");
                    switch (CmLastId)
                    {
                        // Table records are not written here. SaveToOutTable notes their place in
                        // the temporary output, and the tables are regenerated after the run, once
                        // output such as picture borders has added its colours.
                        case rcListOverrideTable:
                            {
                                CmReadListOverrideTable();
                                SaveToOutTable(rcListOverrideTable);
                                break;
                            }

                        case rcListTable:
                            {
                                CmReadListTable();
                                SaveToOutTable(rcListTable);
                                break;
                            }

                        case rcDocInfo:
                            {
                                this.PrintRTI("-20 DocInfo\r\n");
                                CmReadDocInfo();
                                SaveToOutTable(rcDocInfo);
                                break;
                            }

                        case rcStyleSheet:
                            {
                                this.PrintRTI("-19 StyleSheet\r\n");
                                CmReadStyleSheet();
                                SaveToOutTable(rcStyleSheet);
                                break;
                            }

                        case rcColorTable:
                            {
                                this.PrintRTI("-18 ColorTable\r\n");
                                CmReadColorTable();
                                SaveToOutTable(rcColorTable);
                                break;
                            }

                        case rcFontTable:
                            {
                                this.PrintRTI("-17 FontTable\r\n");
                                CmReadFontTable();
                                SaveToOutTable(rcFontTable);
                                break;
                            }

                        case rcRawdata:
                            {
                                this.PrintRTI("[-16]");
                                OutRaw();
                                break;
                            }

                        case rcExpand:
                            {
                                this.PrintRTI("[-13 UDF]");
                                OutUDF();
                                break;
                            }

                        case rcBalancedBlock:
                            {
                                this.PrintRTI("[-10]");
                                CmReadBalancedBlocItem();
                                // Copies the template bytes between CmLastPnt - 1 and Pnt
                                // unchanged.
                                wrBlock(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                                break;
                            }

                        case rcTableEnd:
                            {
                                this.PrintRTI("[-7 EndTableRow]");
                                CmReadTableEnd();
                                InTable = false;
                                break;
                            }

                        case rcTableBegin:
                            {
                                this.PrintRTI("[-7 BeginTableRow]");
                                CmReadTableBegin();
                                InTable = true;
                                break;
                            }

                        case rcBlockBal:
                            {
                                this.PrintRTI("[-5]");
                                CmReadBlocItem();
                                wrBlock(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                                break;
                            }

                        case rcbScanEntry:
                            {
                                this.PrintRTI("-11 ScanEntry\r\n");
                                CmReadScanEntryItem(ref fldoutstr, ref MPar, ref ifn);
                                wr(fldoutstr);
                                wr(MPar);
                                Scs.SetCurrentScan(ifn);
                                break;
                            }

                        case rcbScanSkip:
                            {
                                this.PrintRTI("-22 Skip scan dataset\r\n");
                                CmReadScanSkipItem(ref ifn);
                                Scs.SetCurrentScan(ifn);
                                // The dataset only advances while records remain. For a while scan
                                // ManageResult is cleared here, and the while condition compiled
                                // right after this record sets it again.
                                if (Scs.NotDataSetEof())
                                    Scs.GoNext();
                                if (Scs.CurrentScanInfo.IsWhile)
                                    ManageResult = false;
                                break;
                            }

                        case rcbIfEnd:
                            {
                                this.PrintRTI("-24 ENDIF\r\n");
                                ifn = 0;
                                CmReadEndIfItem(ref fldoutstr, ref MPar, ref ifn);
                                Scs.SetCurrentScan(ifn);
                                // The if frame leaves its first pass, and its texts are written
                                // once the block has run.
                                Scs.CurrentScanInfo.FirstPass = false;
                                wr(fldoutstr);
                                wr(MPar);
                                Scs.CurrentScanInfo.IsCompleted = true;
                                // Restores the value captured when the if was entered, so a
                                // following else or elsif compares against this if's condition
                                // rather than against anything evaluated inside the block.
                                ManageResult = Scs.CurrentScanInfo.ScanManageResult;
                                break;
                            }

                        case rcbScanFooter:
                        case rcbScanEnd:
                            {
                                this.PrintRTI("-12 -4 ScanFooter or EndScan\r\n");
                                ifn = 0;
                                if (CmLastId == rcbScanEnd)
                                    CmReadEndScanItem(ref fldoutstr, ref MPar, ref ifn);
                                else
                                    CmReadScanFooterItem(ref fldoutstr, ref MPar, ref ifn);
                                Scs.SetCurrentScan(ifn);
                                Scs.CurrentScanInfo.FirstPass = false;
                                wr(fldoutstr);
                                // More records remain and the scan is not finished: the handler is
                                // told about the record just reached, braces undo the pass's net
                                // nesting, the record stream and template pointer jump back to the
                                // restart point, and the paragraph text is written again.
                                if (Scs.NotEof() && !Scs.CurrentScanInfo.IsCompleted)
                                {
                                    if (get_OnScanRecord() != null)
                                    {
                                        this.PrintRTI("Call OnScanRecord\r\n");
                                        get_OnScanRecord()(this.Scs.CurrentScanInfo);
                                    }
                                }
                                if (Scs.NotEof() && !Scs.CurrentScanInfo.IsCompleted)
                                {
                                    PrintRTI("Scs.NotEof\r\n");
                                    int vx;
                                    // Example: FullBalance -1 writes "{" and FullBalance 2 writes
                                    // "}}"; at 0 neither loop writes anything.
                                    for (vx = Scs.CurrentScanInfo.FullBalance; vx <= -1; vx++)
                                        wr("{");
                                    for (vx = 1; vx <= Scs.CurrentScanInfo.FullBalance; vx++)
                                        wr("}");
                                    // The restart position holds a scan, scan-while or scanentry
                                    // record; re-reading it restores MPar and leaves the stream
                                    // right after it.
                                    CmStream.Position = Scs.CurrentScanInfo.EntryCmPosition;
                                    CmReadItemInfo();
                                    if (CmLastId == rcbScanWhileBegin)
                                        CmReadScanWhileItem(ref fldoutstr, ref MPar, ref ifn);
                                    else if (CmLastId == rcbScanEntry)
                                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref ifn);
                                    else if (CmLastId == rcbScanBegin)
                                        CmReadScanItem(ref fldoutstr, ref MPar, ref ifn);
                                    // Pnt follows the jump, so literal blocks after the restart
                                    // point are copied from the right template offset.
                                    Pnt = Scs.ScanEntryPnt;
                                    wr(MPar);
                                    // Scans with the page option start every further pass on a new
                                    // page.
                                    if (Scs.CurrentScanInfo.NewPage)
                                        wr("\\page ");
                                }
                                else
                                {
                                    PrintRTI("Eof in ScanFooter or EndScan\r\n");
                                    wr(MPar);
                                    Scs.CurrentScanInfo.FirstPass = true;
                                    // IsCompleted guards OnScanEof so it fires once per scan run,
                                    // even when a footer and an endscan both reach this branch.
                                    if (!Scs.CurrentScanInfo.IsCompleted)
                                    {
                                        if (get_OnScanEof() != null)
                                            get_OnScanEof()(this.Scs.CurrentScanInfo);
                                        Scs.CurrentScanInfo.IsCompleted = true;
                                    }
                                }
                                break;
                            }

                        case rcbIfBegin:
                            {
                                this.PrintRTI("[-23 IF]");
                                ifn = 0;
                                CmReadIfItem(ref fldoutstr, ref MPar, ref ifn, ref MElseFlag);
                                wr(fldoutstr);
                                bool MFirstPass;
                                MFirstPass = true;
                                // The surrounding frame's FirstPass is carried into the if frame,
                                // so accumulators inside an if reset together with the scan that
                                // contains it.
                                if (Scs.ScLevel > 0)
                                    MFirstPass = Scs.CurrentScanInfo.FirstPass;
                                Scs.SetCurrentScan(ifn);
                                Scs.CurrentScanInfo.FirstPass = MFirstPass;
                                // The brace string for a skipped block is computed on the first
                                // visit only.
                                if (!Scs.CurrentScanInfo.Balance)
                                    CountIfBalance(ref fldoutstr, ref MPar, ref ifn, ref MElseFlag);
                                // The condition value that the expression before this record left
                                // behind is stored in the frame, and endif restores it.
                                Scs.CurrentScanInfo.ScanManageResult = Scs.LastManageResult();
                                // MElseFlag is false for if and elsif and true for else. The block
                                // is therefore skipped when the condition is false, or, for an
                                // else, when the earlier condition was true.
                                if (MElseFlag == Scs.LastManageResult())
                                {
                                    SkipIfBlock(ref fldoutstr, ref MPar, ref ifn, ref MElseFlag);
                                    Scs.CurrentScanInfo.IsCompleted = true;
                                }
                                else
                                {
                                    wr(MPar);
                                    Scs.CurrentScanInfo.IsCompleted = false;
                                }
                                break;
                            }

                        case rcbScanWhileBegin:
                        case rcbScanBegin:
                            {
                                this.PrintRTI("-3 -21 Scan or ScanWhile\r\n");
                                ifn = 0;
                                if (CmLastId == rcbScanBegin)
                                    CmReadScanItem(ref fldoutstr, ref MPar, ref ifn);
                                else
                                    CmReadScanWhileItem(ref fldoutstr, ref MPar, ref ifn);
                                wr(fldoutstr);
                                Scs.SetCurrentScan(ifn);
                                Scs.CurrentScanInfo.FirstPass = true;
                                // Both brace counts are computed on the first visit only; later
                                // runs of the same scan reuse them.
                                if (!Scs.CurrentScanInfo.Balance)
                                    CountScanBalance(ref fldoutstr, ref MPar, ref ifn, ref MElseFlag);
                                if (get_OnScanBefore() != null)
                                    get_OnScanBefore()(this.Scs.CurrentScanInfo);
                                // With noeof and nothing to scan, the whole block is skipped and
                                // OnScanEof fires. Without noeof the block is written once even
                                // when there is nothing to scan.
                                if (Scs.CurrentScanInfo.NoEof && !Scs.NotEof())
                                {
                                    SkipScanBlock(ref fldoutstr, ref MPar, ref ifn, ref MElseFlag);
                                    if (get_OnScanEof() != null)
                                        get_OnScanEof()(this.Scs.CurrentScanInfo);
                                    Scs.CurrentScanInfo.IsCompleted = true;
                                }
                                else
                                {
                                    wr(MPar);
                                    // The dataset is put on its first record before the first
                                    // pass, and OnScanRecord is told about it.
                                    Scs.GoFirst();
                                    Scs.CurrentScanInfo.IsCompleted = false;
                                    if (get_OnScanRecord() != null)
                                        get_OnScanRecord()(this.Scs.CurrentScanInfo);
                                }
                                break;
                            }

                        case rcFieldColon:
                        case rcDataField:
                            {
                                this.PrintRTI("[-2 -1 Field]\r\n");
                                OutAnyField();
                                PrintRTI("After OutAnyField Position = " + CmStream.Position + " CmSkip = " + CmSkip + "\r\n");
                                break;
                            }

                        case rcReportVar:
                            {
                                this.PrintRTI("[0 Var]");
                                OutVar();
                                break;
                            }

                        case rcUDF:
                            {
                                // Function fields are compiled as expression records, so a bare
                                // rcUDF record only produces a trace line.
                                this.PrintRTI("\r\n[1 This is an error]\r\n");
                                break;
                            }

                        case rcConstFloat:
                        case rcConstStr:
                        case rcConstBool:
                        case rcConstDate:
                            {
                                this.PrintRTI("[Const]");
                                OutConst(CmLastId);
                                break;
                            }

                        default:
                            {
                                CmStream.Position = CmStream.Position + CmSkip;
                                break;
                            }
                    }
                }

                this.PrintRTI("[End Template]\r\n");
                // Final table entry, with id 0, marking the end of the temporary output.
                SaveToOutTable(0);
                SetOutf();
                Outf.Seek(0, SeekOrigin.Begin);
                TmpStream.Seek(0, SeekOrigin.Begin);
                // For each entry, n2 - n1 bytes of temporary output are copied and then the table
                // for its id is generated. The final entry, with id 0, only copies the remaining
                // text.
                if (0 < OutTab.Length)
                {
                    foreach (EkOutTabRec x in OutTab)
                    {
                        if (0 < (x.n2 - x.n1))
                            EkRtfBase.EkRtfBase.CopyStream(TmpStream, Outf, x.n2 - x.n1);
                        switch (x.id)
                        {
                            case rcListOverrideTable:
                                OutListOverrideTable();
                                break;
                            case rcListTable:
                                OutListTable();
                                break;
                            case rcDocInfo:
                                CreateString();
                                break;
                            case rcStyleSheet:
                                OutStyle();
                                // With list processing on, list tables the template did not have
                                // are written right after the stylesheet, if any lists were
                                // collected.
                                if (eoProcessLists)
                                {
                                    if (!IsListTable)
                                        if (RTFListTable.ListNew.Count > 0)
                                            OutListTable();
                                    if (!IsListOverrideTable)
                                        if (RTFListTable.ListOverrideNew.Count > 0)
                                            OutListOverrideTable();
                                }
                                break;
                            case rcColorTable:
                                OutColorTable();
                                break;
                            case rcFontTable:
                                OutFontTable();
                                // A template without its own colour table gets one right after the
                                // font table when colours were registered. Without a stylesheet,
                                // missing list tables also follow the font table.
                                if (!IsColorTable)
                                    if (RTFColor.Count > 0)
                                        OutColorTable();
                                if (eoProcessLists)
                                {
                                    if (!IsStyle)
                                        if (!IsListTable)
                                            if (RTFListTable.ListNew.Count > 0)
                                                OutListTable();
                                    if (!IsStyle)
                                        if (!IsListOverrideTable)
                                            if (RTFListTable.ListOverrideNew.Count > 0)
                                                OutListOverrideTable();
                                }
                                break;
                        }
                    }
                }
                else
                    EkRtfBase.EkRtfBase.CopyStream(TmpStream, Outf, 0);
                PrintRTI("[End write to stream]\r\n");
            }
            finally
            {
                // Cleanup runs on success and on failure alike, and releases the colour table,
                // frame stack, streams and collected tables.
                for (int ik = 0; ik <= DocColorCount - 1; ik++)
                {
                    DocColorTable[ik] = null;
                }
                DocColorTable = null;
                DocColorCount = 0;
                if (Scs != null)
                    Scs.Dispose();

                // Errors while releasing the temporary stream are ignored so the remaining cleanup
                // still runs.
                try
                {
                    FreeTmpStream();
                }
                catch
                {

                }
                FreeOutf();
                FreeCmStream();
                // A template loaded beforehand (TmLoaded) is kept for later runs; otherwise its
                // buffer is released.
                if (!TmLoaded)
                    FreePFile();
                if (RTFFont != null)
                {
                    RTFFont = null;
                    IsFontTable = false;
                }
                if (RTFColor != null)
                {
                    RTFColor = null;
                    IsColorTable = false;
                }
                if (RTFStyle != null)
                {
                    RTFStyle = null;
                    IsStyle = false;
                }
                if (RTFDocInfo != null)
                {
                    RTFDocInfo = null;
                    IsDocInfo = false;
                }
                if (RTFListTable != null)
                {
                    RTFListTable.Dispose();
                    RTFListTable = null;
                    IsListTable = false;
                }
                if (OutTab != null)
                    OutTab = null;
                InTable = false;
                IsExecute = false;
                PrintRTI("[Stop RTI]\r\n");
                StopRTInfo();
            }
        }

        /// <summary>
        /// True after a run that ended without an exception; set to false when a run throws.
        /// </summary>
        [Browsable(false)]
        public bool ExecuteSuccessful
        {
            get { return FExecuteSuccessful; }
        }

        /// <summary>
        /// The message of the exception that ended the last run, or "No errors." after a successful
        /// one.
        /// </summary>
        [Browsable(false)]
        public string LastErrMsg
        {
            get { return FLastErrMsg; }
        }

        /// <summary>
        /// Single-slot event: add replaces any previous handler instead of combining, and remove
        /// clears the slot only when the given handler is the one stored.
        /// </summary>
        public event EkOnImageFormat OnImageFormat
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnImageFormat(value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                if (get_OnImageFormat() != value)
                    return;
                set_OnImageFormat(null);
            }
        }

        /// <summary>
        /// MethodImplOptions.Synchronized locks on the instance, so calls to these accessors from
        /// different threads do not interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public EkOnImageFormat get_OnImageFormat()
        {
            return FOnImageFormat;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnImageFormat(EkOnImageFormat Value)
        {
            FOnImageFormat = Value;
        }

        /// <summary>
        /// Single-slot event fired by PutField when a scan starts, before its first record is
        /// processed or the block is skipped.
        /// </summary>
        public event EkOnScanBefore OnScanBefore
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnScanBefore(value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                if (get_OnScanBefore() != value)
                    return;
                set_OnScanBefore(null);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public EkOnScanBefore get_OnScanBefore()
        {
            return FOnScanBefore;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnScanBefore(EkOnScanBefore Value)
        {
            FOnScanBefore = Value;
        }

        /// <summary>
        /// Single-slot event fired for each record a scan reaches: once after the first record is
        /// reached, and again after each advance that leaves records to process.
        /// </summary>
        public event EkOnScanRecord OnScanRecord
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnScanRecord(value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                if (get_OnScanRecord() != value)
                    return;
                set_OnScanRecord(null);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public EkOnScanRecord get_OnScanRecord()
        {
            return FOnScanRecord;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnScanRecord(EkOnScanRecord Value)
        {
            FOnScanRecord = Value;
        }

        /// <summary>
        /// Single-slot event fired once per scan run, when the scan runs out of data or is skipped
        /// under the noeof option.
        /// </summary>
        public event EkOnScanEof OnScanEof
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                set_OnScanEof(value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                if (get_OnScanEof() != value)
                    return;
                set_OnScanEof(null);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public EkOnScanEof get_OnScanEof()
        {
            return FOnScanEof;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnScanEof(EkOnScanEof Value)
        {
            FOnScanEof = Value;
        }

        /// <summary>
        /// Creates the component in a designer container and sets the initial result state.
        /// </summary>
        public EkRtf(System.ComponentModel.IContainer Container) : base(Container)
        {
            CommonCreate();
        }

        /// <summary>
        /// Guarded by Disposed_, so the base cleanup runs at most once.
        /// </summary>
        public override void Destroy()
        {
            if (Disposed_)
                return;
            base.Destroy();
            Disposed_ = true;
        }

        /// <summary>
        /// Writes the report to OutFile. The success flag and "No errors." are set before the run
        /// and replaced by the exception message on failure; the exception is rethrown, so callers
        /// must still catch it. OnFinished is raised only after a successful run.
        /// </summary>
        public virtual void Execute()
        {
            UseStream = false;
            FExecuteSuccessful = true;
            FLastErrMsg = "No errors.";
            try
            {
                ExecReport();
                if ((get_OnFinished() == null))
                    return;
                get_OnFinished().Invoke(this, new EventArgs());
            }
            catch (Exception Ex)
            {
                FExecuteSuccessful = false;
                FLastErrMsg = Ex.Message;
                throw Ex;
            }
        }

        /// <summary>
        /// Generates the report file and then opens it through the shell "open" verb in the given
        /// window style. A shell failure is wrapped in an exception carrying the system message,
        /// and it also marks the run as failed.
        /// </summary>
        public virtual void ExecuteOpen(System.Diagnostics.ProcessWindowStyle ShowCmd)
        {
            UseStream = false;
            FExecuteSuccessful = true;
            FLastErrMsg = "No errors.";
            try
            {
                ExecReport();
                System.Diagnostics.Process proc;
                proc = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo pri;
                pri = proc.StartInfo;
                pri.FileName = OutFile;
                pri.UseShellExecute = true;
                pri.WindowStyle = ShowCmd;
                pri.Verb = "open";
                try
                {
                    proc.Start();
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    throw new System.Exception("Failed to open report results. Error message: " + e.Message);
                }
                proc.Dispose();
                if ((get_OnFinished() == null))
                    return;
                get_OnFinished().Invoke(this, new EventArgs());
            }
            catch (Exception Ex)
            {
                FExecuteSuccessful = false;
                FLastErrMsg = Ex.Message;
                throw Ex;
            }
        }

        /// <summary>
        /// Opens the generated report in a normal window.
        /// </summary>
        public virtual void ExecuteOpen()
        {
            ExecuteOpen(System.Diagnostics.ProcessWindowStyle.Normal);
        }

        /// <summary>
        /// Writes the report to the caller's stream instead of a file. UseStream is cleared again
        /// on success and on failure, so a later Execute writes a file.
        /// </summary>
        public virtual void ExecuteStream(Stream OutStream)
        {
            OutputUserStream = OutStream;
            UseStream = true;
            FExecuteSuccessful = true;
            FLastErrMsg = "No errors.";
            try
            {
                ExecReport();
                UseStream = false;
                if ((get_OnFinished() == null))
                    return;
                get_OnFinished().Invoke(this, new EventArgs());
            }
            catch (Exception Ex)
            {
                UseStream = false;
                FExecuteSuccessful = false;
                FLastErrMsg = Ex.Message;
                throw Ex;
            }
        }
    }

}
