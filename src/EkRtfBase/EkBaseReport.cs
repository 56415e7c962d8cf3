/*
 * Holds everything a report run needs: template and output file names, data sources,
 * case-insensitive variables, formatting options, the raw template bytes and a compiled template
 * kept in a memory stream. The template is read whole into a byte array with a 1-based cursor,
 * Pnt. Compiling writes records through CmSaveItem; each record has a 12-byte header (id, template
 * position, content size) followed by its content. Running rewinds with SeekToBeginCmStream, reads
 * a header with CmReadItemInfo, then calls the CmRead method that matches the id, reading values
 * in the order they were saved. CreateCmStream has to run before any CmSave or CmRead call, since
 * the stream, reader and string list are null until then.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using EkRtfCons;
using EkFunc;

namespace EkRtfBase
{
    /// <summary>
    /// Report-neutral engine: data sources, variables, options, the template body
    /// and the compiled template stream (CmStream) with its records.
    /// </summary>
    [ToolboxItem(false)]
    public partial class EkBaseReport : Component
    {
        // Compiled template record identifiers (the same values EkRtf reads)
        private const int rcEnd = -10000;
        /// <summary>
        /// Each id is written as the first int of a record header; the reader dispatches on it.
        /// rcBegin and rcEnd mark the first and last records, written by CmSaveBegin and CmSaveEnd.
        /// </summary>
        private const int rcbIfBegin = -23;
        private const int rcbIfEnd = -24;
        private const int rcbScanSkip = -22;
        private const int rcbScanWhileBegin = -21;
        private const int rcRawdata = -16;
        private const int rcExecUDF = -15;
        private const int rcExpandEnd = -14;
        private const int rcExpand = -13;
        private const int rcbScanFooter = -12;
        private const int rcbScanEntry = -11;
        private const int rcBlockBal = -5;
        private const int rcbScanEnd = -4;
        private const int rcbScanBegin = -3;
        private const int rcBegin = -10001;

        internal string FInFile;
        internal string FOutFile;
        internal EkReportDataCollection FReportData;
        /// <summary>
        /// Keys are compared case-insensitively, and NewVar and VarByName trim names, so " Total"
        /// and "TOTAL" reach the same variable.
        /// </summary>
        internal Hashtable FVarList;
        internal EkUDFList FUDFList;
        internal string FTrueValue;
        internal string FFalseValue;
        /// <summary>
        /// Initialised from the culture current when the component is built; a later change of
        /// culture is not picked up unless this is set again.
        /// </summary>
        internal string FDecimalSeparator;
        internal char FDecimalRSeparator;
        internal char FDecimalRTerminator;
        internal EventHandler FOnFinished;
        internal bool FIsExecute;

        internal bool FeoClearMissedFields;
        internal bool FeoDotAsColon;
        internal bool FeoGraphicsWmfCompatible;
        internal bool FeoKeepFrtfPar;
        internal bool FeoNumericFormatClearZero;
        internal bool FeoProcessLists;
        internal bool FeoUniqueLists;

        // template body
        internal byte[] FPFile;
        /// <summary>
        /// 1-based: ReadFileBody sets it to 1, and FileEof reports the end once it passes
        /// PFile.Length.
        /// </summary>
        internal int FPnt;
        internal bool FTmLoaded;

        // compiled template
        internal MemoryStream FCmStream;
        /// <summary>
        /// Uses UTF-8, the encoding of the writers in CmSaveItem and CmUpdateField, so
        /// length-prefixed strings read back unchanged.
        /// </summary>
        internal BinaryReader FCmReader;
        internal int FCmPos;
        /// <summary>
        /// Content size taken from the last header read by CmReadItemInfo.
        /// </summary>
        internal int FCmSkip;
        internal int FCmLastId;
        internal int FCmLastPnt;
        /// <summary>
        /// Absolute stream position just past the content of the last record whose header was read;
        /// CmUpdateField jumps there.
        /// </summary>
        internal int FCmRecordEnd;
        /// <summary>
        /// Strings stored beside the stream rather than inside it; records hold only their index,
        /// as NDtStr does.
        /// </summary>
        internal ArrayList FCmStrings;

        protected internal bool Disposed_;

        internal readonly EkFormats FEkFormats = new EkFormats();
        internal readonly EkRules FEkRules = new EkRules();

        public EkBaseReport() : base()
        {
            FReportData = new EkReportDataCollection();
            FVarList = new Hashtable(StringComparer.OrdinalIgnoreCase);
            FTrueValue = "True";
            FFalseValue = "False";
            FDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            FDecimalRSeparator = '-';
            FDecimalRTerminator = '=';
            FInFile = "";
            FOutFile = "";
        }

        public EkBaseReport(IContainer Container) : this()
        {
            // Registering with the container lets it dispose this component, which reaches Destroy
            // through Dispose(true).
            Container.Add(this);
        }

        protected override void Dispose(bool Disposing)
        {
            // Destroy runs only for an explicit dispose, not from a finalizer path, because it
            // touches other managed objects.
            if (Disposing)
                Destroy();
            base.Dispose(Disposing);
        }

        /// <summary>
        /// Frees the compiled stream, drops the template bytes and empties the variables;
        /// ReportData is left as it is.
        /// </summary>
        public virtual void Destroy()
        {
            FreeCmStream();
            FPFile = null;
            FVarList.Clear();
        }

        #region Properties
        /// <summary>
        /// RTF template file name
        /// </summary>
        public string InFile
        {
            get { return FInFile; }
            set { FInFile = value; }
        }

        /// <summary>
        /// Output report file name
        /// </summary>
        public string OutFile
        {
            get { return FOutFile; }
            set { FOutFile = value; }
        }

        [Browsable(false)]
        public EkReportDataCollection ReportData
        {
            get { return FReportData; }
        }

        /// <summary>
        /// Report variables by name
        /// </summary>
        [Browsable(false)]
        public Hashtable VarList
        {
            get { return FVarList; }
        }

        public EkUDFList UDFList
        {
            get { return FUDFList; }
            set { FUDFList = value; }
        }

        public string TrueValue
        {
            get { return FTrueValue; }
            set { FTrueValue = value; }
        }

        public string FalseValue
        {
            get { return FFalseValue; }
            set { FFalseValue = value; }
        }

        /// <summary>
        /// Decimal separator of numbers in data and formats
        /// </summary>
        public string DecimalSeparator
        {
            get { return FDecimalSeparator; }
            set { FDecimalSeparator = value; }
        }

        /// <summary>
        /// Decimal separator of FFIXR and FNUMR formats
        /// </summary>
        public char DecimalRSeparator
        {
            get { return FDecimalRSeparator; }
            set { FDecimalRSeparator = value; }
        }

        /// <summary>
        /// Terminator of FFIXR and FNUMR formats written instead of zero decimals
        /// </summary>
        public char DecimalRTerminator
        {
            get { return FDecimalRTerminator; }
            set { FDecimalRTerminator = value; }
        }

        public bool eoClearMissedFields { get { return FeoClearMissedFields; } set { FeoClearMissedFields = value; } }
        public bool eoDotAsColon { get { return FeoDotAsColon; } set { FeoDotAsColon = value; } }
        public bool eoGraphicsWmfCompatible { get { return FeoGraphicsWmfCompatible; } set { FeoGraphicsWmfCompatible = value; } }
        public bool eoKeepFrtfPar { get { return FeoKeepFrtfPar; } set { FeoKeepFrtfPar = value; } }
        public bool eoNumericFormatClearZero { get { return FeoNumericFormatClearZero; } set { FeoNumericFormatClearZero = value; } }
        public bool eoProcessLists { get { return FeoProcessLists; } set { FeoProcessLists = value; } }
        public bool eoUniqueLists { get { return FeoUniqueLists; } set { FeoUniqueLists = value; } }

        [Browsable(false)]
        public bool IsExecute
        {
            get { return FIsExecute; }
            protected internal set { FIsExecute = value; }
        }

        public event EventHandler OnFinished
        {
            // Synchronized locks on this instance, so add, remove and the accessor methods cannot
            // interleave.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { set_OnFinished(value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                // Remove clears the handler only when it is the one passed in; any other delegate
                // leaves it unchanged.
                if (get_OnFinished() != value)
                    return;
                set_OnFinished(null);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public EventHandler get_OnFinished()
        {
            return FOnFinished;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void set_OnFinished(EventHandler Value)
        {
            FOnFinished = Value;
        }
        #endregion

        #region Variables and data
        protected internal EkReportVariable NewVar(string Name)
        {
            EkReportVariable v = new EkReportVariable(this);
            // Trimming makes " Qty " and "Qty" the same variable; a null name throws here.
            Name = Name.Trim();
            v.Name = Name;
            v.Local = false;
            // The indexer overwrites an existing entry of the same name instead of throwing, so
            // creating a variable twice replaces the first one.
            FVarList[Name] = v;
            return v;
        }

        public EkReportVariable CreateVar(string Name, string Value)
        {
            EkReportVariable v = NewVar(Name);
            // The variable is registered before its value is set, so each CreateVar overload
            // differs only in which typed setter it calls.
            v.AsString = Value;
            return v;
        }

        public EkReportVariable CreateVar(string Name, double Value)
        {
            EkReportVariable v = NewVar(Name);
            v.AsFloat = Value;
            return v;
        }

        public EkReportVariable CreateVar(string Name, DateTime Value)
        {
            EkReportVariable v = NewVar(Name);
            v.AsDateTime = Value;
            return v;
        }

        public EkReportVariable CreateVar(string Name, bool Value)
        {
            EkReportVariable v = NewVar(Name);
            v.AsBoolean = Value;
            return v;
        }

        /// <summary>
        /// Returns the report variable, or null when there is none of that name
        /// </summary>
        public EkReportVariable VarByName(string Name)
        {
            // The Hashtable indexer yields null for a missing key, and "as" yields null for an
            // entry that is not a variable.
            return FVarList[Name.Trim()] as EkReportVariable;
        }

        /// <summary>
        /// Index of a data alias in ReportData, -1 when missing
        /// </summary>
        public int CtoN(string Alias)
        {
            return FReportData.FindAlias(Alias);
        }
        #endregion

        #region Template body
        [Browsable(false)]
        public byte[] PFile
        {
            get { return FPFile; }
        }

        /// <summary>
        /// 1-based position of the next unread template byte
        /// </summary>
        [Browsable(false)]
        public int Pnt
        {
            get { return FPnt; }
            set { FPnt = value; }
        }

        [Browsable(false)]
        public bool TmLoaded
        {
            get { return FTmLoaded; }
        }

        protected internal static char chr(byte b)
        {
            return (char)b;
        }

        protected internal void ReadFileBody()
        {
            // Loads the whole template into memory; file errors from File.ReadAllBytes propagate
            // to the caller.
            FPFile = File.ReadAllBytes(FInFile);
            FPnt = 1;
        }

        protected internal void FreePFile()
        {
            FPFile = null;
        }

        protected internal bool FileEof()
        {
            // A body that was never loaded or was freed counts as end of file; an empty file is at
            // its end right away, since 1 > 0.
            return FPFile == null || FPnt > FPFile.Length;
        }
        #endregion

        #region Compiled template
        [Browsable(false)]
        public Stream CmStream
        {
            get { return FCmStream; }
        }

        /// <summary>
        /// Position of the next record while compiling; of the last field read while running
        /// </summary>
        protected internal int CmPos
        {
            get { return FCmPos; }
        }

        protected internal int CmSkip
        {
            get { return FCmSkip; }
        }

        protected internal int CmLastId
        {
            get { return FCmLastId; }
        }

        protected internal int CmLastPnt
        {
            get { return FCmLastPnt; }
        }

        protected internal void CreateCmStream()
        {
            // Disposes any previous stream first; the string list is replaced as well, so indexes
            // from an earlier compile no longer resolve.
            FreeCmStream();
            FCmStream = new MemoryStream();
            FCmReader = new BinaryReader(FCmStream, Encoding.UTF8);
            FCmStrings = new ArrayList();
            FCmPos = 0;
            FCmLastId = 0;
        }

        protected internal void FreeCmStream()
        {
            // The reader is only dropped, not disposed; disposing the stream releases what it
            // used.
            FCmReader = null;
            if (FCmStream != null)
                FCmStream.Dispose();
            FCmStream = null;
        }

        protected internal void SeekToBeginCmStream()
        {
            // Rewinds for a new run but keeps FCmStrings, so string indexes saved in records stay
            // valid.
            FCmStream.Position = 0;
            FCmLastId = 0;
        }

        /// <summary>
        /// Writes a record: its id, template position, content size and content
        /// </summary>
        protected internal void CmSaveItem(int Id, int Pnt, params object[] Values)
        {
            // The content goes to a scratch stream first so its length is known before the header
            // is written.
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            foreach (object v in Values)
            {
                // An int takes 4 bytes and a bool 1 byte; every other value, enums included, is
                // written as a length-prefixed string of its ToString(), and null as "". This is
                // why callers cast enum members to int before passing them.
                if (v is int) w.Write((int)v);
                else if (v is bool) w.Write((bool)v);
                else w.Write(v == null ? "" : v.ToString());
            }
            w.Flush();
            // The writer is never disposed, because disposing a BinaryWriter closes the stream
            // beneath it.
            BinaryWriter cw = new BinaryWriter(FCmStream, Encoding.UTF8);
            // Header layout: id, template position, content size. A record with no values, such as
            // rcEnd, is exactly 12 bytes with size 0.
            cw.Write(Id);
            cw.Write(Pnt);
            cw.Write((int)ms.Length);
            ms.WriteTo(FCmStream);
            // After the write this is the end of the record just added, the place where the next
            // one starts.
            FCmPos = (int)FCmStream.Position;
        }

        /// <summary>
        /// Reads the id, template position and content size of the next record
        /// </summary>
        protected internal void CmReadItemInfo()
        {
            // The stream has to be at a record header; after this the content starts at the
            // current position.
            FCmLastId = FCmReader.ReadInt32();
            FCmLastPnt = FCmReader.ReadInt32();
            FCmSkip = FCmReader.ReadInt32();
            // Example: a header at 0 with size 20 puts the content at 12..31 and FCmRecordEnd at
            // 32, the next header.
            FCmRecordEnd = (int)FCmStream.Position + FCmSkip;
        }

        protected internal int CmReadInt() { return FCmReader.ReadInt32(); }
        protected internal bool CmReadBool() { return FCmReader.ReadBoolean(); }
        protected internal string CmReadStr() { return FCmReader.ReadString(); }

        /// <summary>
        /// Returns a string kept with the compiled template (FDTM format strings)
        /// </summary>
        protected internal string CmGetString(int n)
        {
            // An index outside the list gives "" instead of throwing.
            if (n < 0 || n >= FCmStrings.Count)
                return "";
            return (string)FCmStrings[n];
        }

        protected internal int CmAddString(string s)
        {
            // ArrayList.Add returns the index of the new item, which is the number stored in the
            // record.
            return FCmStrings.Add(s);
        }

        protected internal void CmSaveBegin()
        {
            // The begin record carries template position 0 and no content.
            CmSaveItem(rcBegin, 0);
        }

        protected internal void CmSaveEnd()
        {
            CmSaveItem(rcEnd, FPnt);
        }

        protected internal void CmSaveRawItem(ref string s)
        {
            // The raw RTF text is stored as one length-prefixed string, read back by
            // CmReadRawItem.
            CmSaveItem(rcRawdata, FPnt, s);
        }

        protected internal void CmReadRawItem(ref string s)
        {
            s = CmReadStr();
        }

        protected internal void CmSaveField(int Id, EkRowContent R)
        {
            // The order here must match CmReadField exactly. The first three values (NField,
            // DefinedType as int, Defined) have fixed sizes, 4+4+1 bytes, which CmUpdateField
            // relies on when it rewrites them.
            CmSaveItem(Id, FPnt, R.NField, (int)R.DefinedType, R.Defined, (int)R.ftype,
                R.fmt.FmtNumber, R.fmt.Precision, R.fmt.Decimals, R.fmt.ImgFmt, R.fmt.NDtStr,
                R.Dalias, R.Field, R.stestf, R.sout);
        }

        protected internal void CmReadField(ref EkRowContent R)
        {
            // Keeps the content start of this field record in CmPos.
            FCmPos = (int)FCmStream.Position;
            R.NField = CmReadInt();
            R.DefinedType = (EkRcTypes)CmReadInt();
            R.Defined = CmReadBool();
            R.ftype = (EkRcTypes)CmReadInt();
            // The five format values are read in the order CmSaveField writes them: FmtNumber,
            // Precision, Decimals, ImgFmt, NDtStr.
            R.fmt = new EkFieldFormat(CmReadInt(), CmReadInt(), CmReadInt(), CmReadInt(), CmReadInt());
            R.Dalias = CmReadStr();
            R.Field = CmReadStr();
            R.stestf = CmReadStr();
            R.sout = CmReadStr();
        }

        /// <summary>
        /// Rewrites the field number of the field just read (at CmPos), then moves past its record
        /// </summary>
        protected internal void CmUpdateField(int NField, EkRcTypes DefinedType, bool Defined)
        {
            // Not disposed, so FCmStream stays open; because all three values have fixed sizes,
            // the rewrite overwrites bytes without changing the record's length.
            BinaryWriter w = new BinaryWriter(FCmStream, Encoding.UTF8);
            w.Write(NField);
            w.Write((int)DefinedType);
            w.Write(Defined);
            // Jumping to the record end leaves the stream at the next header, whatever was read or
            // written before.
            FCmStream.Position = FCmRecordEnd;
        }

        protected internal void CmSaveExprBeginItem(EkRowContent R, bool Gbl, bool Manage, int ScanNum)
        {
            CmSaveItem(rcExpand, FPnt, R.NField, R.fmt.FmtNumber, R.fmt.Precision, R.fmt.Decimals,
                R.fmt.ImgFmt, R.fmt.NDtStr, R.Field, R.sout, Gbl, Manage, ScanNum);
        }

        protected internal void CmReadExprBeginItem(ref EkRowContent R, ref bool Gbl, ref bool Manage, ref ushort ScanNum)
        {
            R.NField = CmReadInt();
            R.fmt = new EkFieldFormat(CmReadInt(), CmReadInt(), CmReadInt(), CmReadInt(), CmReadInt());
            R.Field = CmReadStr();
            R.sout = CmReadStr();
            // The expression record does not store these members, so they get fixed values: empty
            // alias and test text, data type, defined.
            R.Dalias = "";
            R.stestf = "";
            R.ftype = EkRcTypes.rcdata;
            R.DefinedType = EkRcTypes.rcdata;
            R.Defined = true;
            Gbl = CmReadBool();
            Manage = CmReadBool();
            // Saved as an int and narrowed here; a value above 65535 would wrap.
            ScanNum = (ushort)CmReadInt();
        }

        protected internal void CmSaveExprEndItem()
        {
            CmSaveItem(rcExpandEnd, FPnt);
        }

        /// <summary>
        /// The expression end record has no content, so there is nothing to read.
        /// </summary>
        protected internal void CmReadExprEndItem()
        {
        }

        protected internal void CmSaveExecuteUDFItem(int UdfNumber, int ArgCount, int IifNumber, int MainArgNumber, int MainUdfNumber)
        {
            // Five ints, read back in the same order by CmReadExecuteUDFItem.
            CmSaveItem(rcExecUDF, FPnt, UdfNumber, ArgCount, IifNumber, MainArgNumber, MainUdfNumber);
        }

        protected internal void CmReadExecuteUDFItem(out int UdfNumber, out int ArgCount, out int IifNumber, out int MainArgNumber, out int MainUdfNumber)
        {
            UdfNumber = CmReadInt();
            ArgCount = CmReadInt();
            IifNumber = CmReadInt();
            MainArgNumber = CmReadInt();
            MainUdfNumber = CmReadInt();
        }

        // Scan and condition records: the RTF kept around the command, the text after it and the scan number
        protected internal void CmSaveScanItem(ref string fldoutstr, ref string MPar, int n) { CmSaveItem(rcbScanBegin, FPnt, fldoutstr, MPar, n); }
        /// <summary>
        /// Every scan and end-if record shares one content layout: string, string, int. The if
        /// record adds a bool after them.
        /// </summary>
        protected internal void CmSaveScanWhileItem(ref string fldoutstr, ref string MPar, int n) { CmSaveItem(rcbScanWhileBegin, FPnt, fldoutstr, MPar, n); }
        protected internal void CmSaveScanEntryItem(ref string fldoutstr, ref string MPar, int n) { CmSaveItem(rcbScanEntry, FPnt, fldoutstr, MPar, n); }
        protected internal void CmSaveScanFooterItem(ref string fldoutstr, ref string MPar, int n) { CmSaveItem(rcbScanFooter, FPnt, fldoutstr, MPar, n); }
        protected internal void CmSaveEndScanItem(ref string fldoutstr, ref string MPar, int n) { CmSaveItem(rcbScanEnd, FPnt, fldoutstr, MPar, n); }
        protected internal void CmSaveEndIfItem(ref string fldoutstr, ref string MPar, int n) { CmSaveItem(rcbIfEnd, FPnt, fldoutstr, MPar, n); }
        protected internal void CmSaveIfItem(ref string fldoutstr, ref string MPar, int n, bool ElseFlag) { CmSaveItem(rcbIfBegin, FPnt, fldoutstr, MPar, n, ElseFlag); }
        protected internal void CmSaveScanSkipItem(int n) { CmSaveItem(rcbScanSkip, FPnt, n); }

        /// <summary>
        /// Reads a scan, entry, footer, end or end-if record and moves Pnt to the template after its command
        /// </summary>
        protected internal void CmReadScanItem(ref string fldoutstr, ref string MPar, ref ushort n)
        {
            // Read in the order the CmSaveScan methods write them: the kept RTF, the text after
            // the command, the scan number.
            fldoutstr = CmReadStr();
            MPar = CmReadStr();
            n = (ushort)CmReadInt();
            // Moves the template cursor to the position saved in this record's header, so output
            // resumes from the template at that point.
            FPnt = FCmLastPnt;
        }

        /// <summary>
        /// These records share the layout of CmReadScanItem, so each reader forwards to it.
        /// </summary>
        protected internal void CmReadScanWhileItem(ref string fldoutstr, ref string MPar, ref ushort n) { CmReadScanItem(ref fldoutstr, ref MPar, ref n); }
        protected internal void CmReadScanEntryItem(ref string fldoutstr, ref string MPar, ref ushort n) { CmReadScanItem(ref fldoutstr, ref MPar, ref n); }
        protected internal void CmReadScanFooterItem(ref string fldoutstr, ref string MPar, ref ushort n) { CmReadScanItem(ref fldoutstr, ref MPar, ref n); }
        protected internal void CmReadEndScanItem(ref string fldoutstr, ref string MPar, ref ushort n) { CmReadScanItem(ref fldoutstr, ref MPar, ref n); }
        protected internal void CmReadEndIfItem(ref string fldoutstr, ref string MPar, ref ushort n) { CmReadScanItem(ref fldoutstr, ref MPar, ref n); }

        protected internal void CmReadIfItem(ref string fldoutstr, ref string MPar, ref ushort n, ref bool ElseFlag)
        {
            CmReadScanItem(ref fldoutstr, ref MPar, ref n);
            // ElseFlag is the last value of an if record, written after the shared three.
            ElseFlag = CmReadBool();
        }

        protected internal void CmReadScanSkipItem(ref ushort n)
        {
            // A skip record holds only the scan number, written as an int and narrowed here.
            n = (ushort)CmReadInt();
        }
        #endregion

        #region Run-time trace
        /// <summary>
        /// Writes a line of the run-time trace to the trace listeners
        /// </summary>
        protected internal void PrintRTI(string s)
        {
            // Trace.Write appends no line break, so s has to carry its own.
            System.Diagnostics.Trace.Write(s);
        }

        /// <summary>
        /// Ends the run-time trace of a report
        /// </summary>
        protected internal void StopRTInfo()
        {
            // Flushes every trace listener so buffered trace output is written out.
            System.Diagnostics.Trace.Flush();
        }
        #endregion
    }
}
