/*
 * Compiles a template's RTF into saved records and writes the report's RTF. GetNextReportField
 * walks the template bytes (PFile) with NextToken. It saves plain stretches through SaveBlock,
 * header groups as table records and table rows as begin and end marks, and returns each command's
 * text. CutRtString then splits that text into the command name and its formatting RTF, and
 * KillPar may swallow the paragraph mark that follows. When a row holds a SCAN command and its
 * ENDSCAN, RowScanCommand records their positions so GetNextReportField returns them around the
 * whole row. The CmRead methods read header records back into the font, colour, style, info and
 * list lists, and the Out methods write those lists and data text to Outf.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace EkRtfBase
{
    /// <summary>
    /// RTF side of the report engine: reads the template's RTF, finds the commands typed
    /// between \\ and \\, keeps the header tables and writes the RTF of the report.
    /// </summary>
    [ToolboxItem(false)]
    public class EkBaseRTFReport : EkBaseReport
    {
        /// <summary>
        /// Record ids saved through CmSaveItem: HeaderGroupId returns the six header ids, SaveBlock
        /// chooses between the two block ids, and GetNextReportField saves the table bounds.
        /// </summary>
        private const int rcListOverrideTable = -29;
        private const int rcListTable = -28;
        private const int rcDocInfo = -20;
        private const int rcStyleSheet = -19;
        private const int rcColorTable = -18;
        private const int rcFontTable = -17;
        private const int rcBalancedBlock = -10;
        private const int rcTableEnd = -7;
        private const int rcTableBegin = -6;
        private const int rcBlockBal = -5;

        // RTF token kinds
        private const int tkText = 0;
        /// <summary>
        /// Token kinds returned by NextToken; tkDelimiter is the doubled backslash that opens and
        /// closes a command.
        /// </summary>
        private const int tkOpen = 1;
        private const int tkClose = 2;
        private const int tkWord = 3;
        private const int tkSymbol = 4;
        private const int tkDelimiter = 5;
        private const int tkHex = 6;
        private const int tkLineBreak = 7;

        /// <summary>
        /// Current destination of wr and wrBlock; it is switched between the temporary stream, the
        /// final destination and null.
        /// </summary>
        internal Stream FOutf;
        internal MemoryStream FTmpStream;
        internal Stream FFileStream;
        internal bool FUseStream;
        internal Stream FOutputUserStream;
        /// <summary>
        /// Latin-1 maps each byte to exactly one char and back, so indexes in TemplateText strings
        /// match byte offsets in PFile, and wr writes one byte per char.
        /// </summary>
        internal Encoding FWriteEncoding = Encoding.GetEncoding(28591);
        /// <summary>
        /// FOutTab grows by one record per SaveToOutTable call; FOutTabPos is the temporary stream
        /// position where the previous record ended.
        /// </summary>
        internal EkOutTabRec[] FOutTab;
        internal long FOutTabPos;
        internal int FLang = EkRtfCons.EkLangID.wdEnglishUS;
        internal int FRTFStyleMode;
        internal Stack<int> FUcStack = new Stack<int>();
        internal int FUnicodeSkipCount = 1;

        internal EkFontStringList FRTFFont;
        internal EkColorStringList FRTFColor;
        internal ArrayList FRTFStyle;
        internal ArrayList FRTFDocInfo;
        internal EkRTFListTable FRTFListTable;
        /// <summary>
        /// Set once the matching header table has been read back from the compiled template.
        /// </summary>
        internal bool FIsFontTable, FIsColorTable, FIsStyle, FIsDocInfo, FIsListTable, FIsListOverrideTable;
        internal EkColor[] FDocColorTable;
        internal int FDocColorCount;
        internal bool FInTable;

        /// <summary>
        /// 0-based end of the header group last read by CmReadGroupEntries; CmReadFontTable uses it
        /// when the font table has no subgroups.
        /// </summary>
        internal int FGroupEnd;
        // text (or a command) stands on the line since its last paragraph mark; and before the command just read
        internal bool FLineText, FCommandAfterText;
        /// <summary>
        /// While this is -1, GetNextReportField treats matching groups as header tables.
        /// </summary>
        internal int FLastBoundaryPnt = -1;
        /// <summary>
        /// 1-based position of the opening delimiter of the command just returned.
        /// </summary>
        internal int FKwdPnt = -1;
        // a scan command moved to the start of its table row, and an endscan moved past the row's end
        internal int FMovedScanFrom = -1, FMovedScanTo = -1;
        /// <summary>
        /// FMovedEndRowEnd is the position just after the row's \row, where the endscan is
        /// returned; all of these are -1 while nothing is pending.
        /// </summary>
        internal int FMovedEndFrom = -1, FMovedEndTo = -1, FMovedEndRowEnd = -1;

        public EkBaseRTFReport(IContainer Container) : base(Container)
        {
        }

        #region Properties
        /// <summary>
        /// Language id written with the data (\lang)
        /// </summary>
        public int Lang
        {
            get { return FLang; }
            set { FLang = value; }
        }

        /// <summary>
        /// 1 - styles of inserted RTF with the name of a report style take that style
        /// </summary>
        public int RTFStyleMode
        {
            get { return FRTFStyleMode; }
            set { FRTFStyleMode = value; }
        }

        [Browsable(false)] public Stream Outf { get { return FOutf; } }
        [Browsable(false)] public MemoryStream TmpStream { get { return FTmpStream; } }
        protected internal bool UseStream { get { return FUseStream; } set { FUseStream = value; } }
        protected internal Stream OutputUserStream { get { return FOutputUserStream; } set { FOutputUserStream = value; } }
        /// <summary>
        /// Setting a new table restarts the position, so the first record saved afterwards begins
        /// at 0.
        /// </summary>
        protected internal EkOutTabRec[] OutTab { get { return FOutTab; } set { FOutTab = value; FOutTabPos = 0; } }
        protected internal Stack<int> UcStack { get { return FUcStack; } }
        protected internal int UnicodeSkipCount { get { return FUnicodeSkipCount; } set { FUnicodeSkipCount = value; } }

        [Browsable(false)] public EkFontStringList RTFFont { get { return FRTFFont; } set { FRTFFont = value; } }
        [Browsable(false)] public EkColorStringList RTFColor { get { return FRTFColor; } set { FRTFColor = value; } }
        [Browsable(false)] public ArrayList RTFStyle { get { return FRTFStyle; } set { FRTFStyle = value; } }
        [Browsable(false)] public ArrayList RTFDocInfo { get { return FRTFDocInfo; } set { FRTFDocInfo = value; } }
        [Browsable(false)] public EkRTFListTable RTFListTable { get { return FRTFListTable; } set { FRTFListTable = value; } }
        protected internal bool IsFontTable { get { return FIsFontTable; } set { FIsFontTable = value; } }
        protected internal bool IsColorTable { get { return FIsColorTable; } set { FIsColorTable = value; } }
        protected internal bool IsStyle { get { return FIsStyle; } set { FIsStyle = value; } }
        protected internal bool IsDocInfo { get { return FIsDocInfo; } set { FIsDocInfo = value; } }
        protected internal bool IsListTable { get { return FIsListTable; } set { FIsListTable = value; } }
        protected internal bool IsListOverrideTable { get { return FIsListOverrideTable; } set { FIsListOverrideTable = value; } }
        protected internal EkColor[] DocColorTable { get { return FDocColorTable; } set { FDocColorTable = value; } }
        protected internal int DocColorCount { get { return FDocColorCount; } set { FDocColorCount = value; } }

        /// <summary>
        /// Colours of the template's colour table (black when it has none)
        /// </summary>
        [Browsable(false)]
        public EkColor[] ColorTable
        {
            get { return FDocColorCount > 0 ? FDocColorTable : new EkColor[] { new EkColor() }; }
        }

        [Browsable(false)]
        public int ColorCount
        {
            // Matches the length of ColorTable, which holds one entry when the template has no
            // colours.
            get { return FDocColorCount > 0 ? FDocColorCount : 1; }
        }

        [Browsable(false)]
        public bool InTable { get { return FInTable; } set { FInTable = value; } }

        protected internal int LastBoundaryPnt { get { return FLastBoundaryPnt; } set { FLastBoundaryPnt = value; } }
        protected internal int KwdPnt { get { return FKwdPnt; } set { FKwdPnt = value; } }
        #endregion

        #region Output
        protected internal void CreateTmpStream()
        {
            FTmpStream = new MemoryStream();
        }

        protected internal void FreeTmpStream()
        {
            if (FTmpStream != null)
                FTmpStream.Dispose();
            FTmpStream = null;
        }

        protected internal void SetOutfToNil()
        {
            FOutf = null;
        }

        protected internal void SetOutfToTmp()
        {
            FOutf = FTmpStream;
        }

        /// <summary>
        /// Points Outf at the report's destination: the caller's stream or OutFile
        /// </summary>
        protected internal void SetOutf()
        {
            if (FUseStream)
                FOutf = FOutputUserStream;
            else
            {
                // FileMode.Create overwrites an existing OutFile.
                FFileStream = new FileStream(OutFile, FileMode.Create, FileAccess.ReadWrite);
                FOutf = FFileStream;
            }
        }

        protected internal void FreeOutf()
        {
            // Only the file opened by SetOutf is disposed; a stream supplied through
            // OutputUserStream is left open.
            if (FFileStream != null)
                FFileStream.Dispose();
            FFileStream = null;
            FOutf = null;
        }

        protected internal void wr(string s)
        {
            // A null or empty string writes nothing.
            if (string.IsNullOrEmpty(s))
                return;
            byte[] b = FWriteEncoding.GetBytes(s);
            FOutf.Write(b, 0, b.Length);
        }

        protected internal void wrBlock(byte[] b, int Index, int Count)
        {
            if (Count > 0)
                FOutf.Write(b, Index, Count);
        }

        /// <summary>
        /// Turns data text into RTF text
        /// </summary>
        protected internal string txt2rtf(string s)
        {
            if (s == null)
                return "";
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' || c == '{' || c == '}')
                    sb.Append('\\').Append(c);
                else if (c == '\r')
                {
                    // A CR LF pair becomes a single \line, not two.
                    if (i + 1 < s.Length && s[i + 1] == '\n')
                        i++;
                    sb.Append("\\line ");
                }
                else if (c == '\n')
                    sb.Append("\\line ");
                else if (c == '\t')
                    sb.Append("\\tab ");
                else if (c > 127)
                    sb.Append("\\u").Append(((short)c).ToString()).Append('?', FUnicodeSkipCount).Append(FUnicodeSkipCount == 0 ? " " : "");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Notes where, in the report body, a header table of the template goes
        /// </summary>
        protected internal void SaveToOutTable(int Id)
        {
            // Each record spans the temporary output written since the previous call: at positions
            // 120 and then 300, records go 0..120 and then 120..300.
            EkOutTabRec r;
            r.n1 = FOutTabPos;
            r.n2 = FTmpStream.Position;
            r.id = Id;
            FOutTabPos = r.n2;
            int n = FOutTab != null ? FOutTab.Length : 0;
            Array.Resize(ref FOutTab, n + 1);
            FOutTab[n] = r;
        }

        protected internal void OutRaw()
        {
            string s = "";
            CmReadRawItem(ref s);
            wr(s);
        }

        protected internal void OutFontTable()
        {
            // Font entries keep their own braces from CmReadGroupEntries, so they are concatenated
            // as they are.
            wr("{\\fonttbl" + string.Concat(FRTFFont.ToArray()) + "}");
        }

        protected internal void OutColorTable()
        {
            wr("{\\colortbl" + string.Concat(FRTFColor.ToArray()) + "}");
        }

        protected internal void OutStyle()
        {
            wr("{\\stylesheet" + string.Concat(FRTFStyle.ToArray()) + "}");
        }

        /// <summary>
        /// The entries of a list table, kept without their braces as EkStream keeps them, each as a group
        /// </summary>
        protected internal static string Groups(List<string> l, List<string> lnew)
        {
            // Existing entries come first, then new ones: l ["a"] and lnew ["b"] give "{a}{b}".
            string s = "";
            foreach (string e in l)
                s += "{" + e + "}";
            foreach (string e in lnew)
                s += "{" + e + "}";
            return s;
        }

        protected internal void OutListTable()
        {
            string s = "{\\*\\listtable";
            // The \listpicture subgroup is written only when there is at least one picture.
            if (FRTFListTable.PictList.Count + FRTFListTable.PictListNew.Count > 0)
                s += "{\\*\\listpicture" + Groups(FRTFListTable.PictList, FRTFListTable.PictListNew) + "}";
            wr(s + Groups(FRTFListTable.List, FRTFListTable.ListNew) + "}");
        }

        protected internal void OutListOverrideTable()
        {
            wr("{\\*\\listoverridetable" + Groups(FRTFListTable.ListOverride, FRTFListTable.ListOverrideNew) + "}");
        }
        #endregion

        #region Template scanning
        /// <summary>
        /// Finds the end (0-based, exclusive) and kind of the RTF token at p
        /// </summary>
        protected internal int NextToken(int p, out int Kind)
        {
            byte[] f = PFile;
            int n = f.Length;
            char c = chr(f[p]);
            if (c == '{') { Kind = tkOpen; return p + 1; }
            if (c == '}') { Kind = tkClose; return p + 1; }
            if (c == '\r' || c == '\n') { Kind = tkLineBreak; return p + 1; }
            // A backslash that is the last byte counts as plain text.
            if (c != '\\' || p + 1 >= n) { Kind = tkText; return p + 1; }
            char c1 = chr(f[p + 1]);
            if (c1 == '\\') { Kind = tkDelimiter; return p + 2; }
            // A \'hh escape spans four bytes, clipped at the end of the file.
            if (c1 == '\'') { Kind = tkHex; return Math.Min(p + 4, n); }
            if (!EkRtfBase.Letter(c1)) { Kind = tkSymbol; return p + 2; }
            // Letters, an optional minus, digits and one optional space: "\fs24 x" ends just
            // before the x.
            Kind = tkWord;
            int q = p + 1;
            while (q < n && EkRtfBase.Letter(chr(f[q]))) q++;
            if (q < n && chr(f[q]) == '-') q++;
            while (q < n && EkRtfBase.Digit(chr(f[q]))) q++;
            if (q < n && chr(f[q]) == ' ') q++;
            return q;
        }

        /// <summary>
        /// Template text from p (0-based) to e (exclusive)
        /// </summary>
        protected internal string TemplateText(int p, int e)
        {
            return FWriteEncoding.GetString(PFile, p, e - p);
        }

        /// <summary>
        /// Control word at p without its parameter and delimiter
        /// </summary>
        protected internal string WordAt(int p, int e)
        {
            int q = p + 1;
            while (q < e && EkRtfBase.Letter(chr(PFile[q]))) q++;
            return TemplateText(p, q);
        }

        /// <summary>
        /// End (exclusive) of the group opening at p
        /// </summary>
        protected internal int GroupEnd(int p)
        {
            // Tracks nesting depth and returns just past the matching '}'; an unbalanced group
            // runs to the end of the file.
            int level = 0, kind;
            while (p < PFile.Length)
            {
                p = NextToken(p, out kind);
                if (kind == tkOpen) level++;
                if (kind == tkClose && --level == 0) break;
            }
            return p;
        }

        /// <summary>
        /// End (exclusive) of the command starting with the \\ at p, -1 when it isn't closed
        /// </summary>
        protected internal int CommandEnd(int p)
        {
            int kind;
            // Skips the opening delimiter so it is not taken as the closing one.
            p += 2;
            while (p < PFile.Length)
            {
                int e = NextToken(p, out kind);
                if (kind == tkDelimiter) return e;
                p = e;
            }
            // -1 lets callers treat an unclosed \\ as ordinary text.
            return -1;
        }

        /// <summary>
        /// Saves the RTF from Start (1-based) to End (0-based, exclusive) as a balanced or unbalanced block
        /// </summary>
        protected internal void SaveBlock(int Start, int End)
        {
            if (End < Start)
                return;
            // Start-1 is the 0-based start; Start 5 with End 4 is empty and returned early above.
            int b = 0, kind, p = Start - 1;
            while (p < End)
            {
                p = NextToken(p, out kind);
                if (kind == tkOpen) b++;
                if (kind == tkClose) b--;
            }
            // End+1 turns the 0-based exclusive end back into 1-based; a block with extra opening
            // or closing braces is saved as rcBlockBal.
            CmSaveItem(b == 0 ? rcBalancedBlock : rcBlockBal, Start, End + 1);
        }

        /// <summary>
        /// Header table record id of the group opening at p, 0 when it is none
        /// </summary>
        protected internal int HeaderGroupId(int p)
        {
            // 24 characters cover the longest prefix, "{\*\listoverridetable" (21).
            string s = TemplateText(p, Math.Min(p + 24, PFile.Length));
            if (s.StartsWith("{\\fonttbl")) return rcFontTable;
            if (s.StartsWith("{\\colortbl")) return rcColorTable;
            if (s.StartsWith("{\\stylesheet")) return rcStyleSheet;
            if (s.StartsWith("{\\info")) return rcDocInfo;
            if (s.StartsWith("{\\*\\listtable")) return rcListTable;
            if (s.StartsWith("{\\*\\listoverridetable")) return rcListOverrideTable;
            return 0;
        }

        /// <summary>
        /// Finds a scan command and its endscan within one table row starting at p, and moves them
        /// to the row's start and end so that the scan repeats the whole row
        /// </summary>
        protected internal string RowScanCommand(int p)
        {
            int kind, e = p, scanFrom = -1, scanTo = -1;
            string scan = "";
            while (e < PFile.Length)
            {
                int q = NextToken(e, out kind);
                // A row that reaches \row without a SCAN and ENDSCAN pair returns "".
                if (kind == tkWord && WordAt(e, q) == "\\row")
                    break;
                if (kind == tkDelimiter)
                {
                    int ce = CommandEnd(e);
                    if (ce < 0) return "";
                    // ce-2 and e+2 drop both delimiters from the command text.
                    string raw = TemplateText(e + 2, ce - 2), name = "", outstr = "";
                    CutRtString(raw, ref name, ref outstr);
                    string u = name.Trim().ToUpper();
                    // Only the first SCAN( in the row is taken.
                    if (u.StartsWith("SCAN(") && scanFrom < 0)
                    {
                        scanFrom = e; scanTo = ce; scan = raw;
                    }
                    else if (u.StartsWith("ENDSCAN") && scanFrom >= 0)
                    {
                        int rowEnd = e;
                        // Extends rowEnd to just past the \row that ends the row.
                        while (rowEnd < PFile.Length)
                        {
                            int r = NextToken(rowEnd, out kind);
                            if (kind == tkWord && WordAt(rowEnd, r) == "\\row") { rowEnd = r; break; }
                            rowEnd = r;
                        }
                        // GetNextReportField later skips both commands where they stand and
                        // returns the endscan at FMovedEndRowEnd.
                        FMovedScanFrom = scanFrom; FMovedScanTo = scanTo;
                        FMovedEndFrom = e; FMovedEndTo = ce; FMovedEndRowEnd = rowEnd;
                        return scan;
                    }
                    q = ce;
                }
                e = q;
            }
            return "";
        }

        /// <summary>
        /// Saves the template's RTF up to the next command as blocks, header tables and table rows,
        /// and returns the command's text (with the RTF typed inside it); empty at the end of the template
        /// </summary>
        protected internal string GetNextReportField()
        {
            int n = PFile.Length, kind;
            // Pnt is 1-based, so p is the 0-based index of the same byte.
            int start = Pnt;
            int p = Pnt - 1;
            // At the template's start, no text stands on the current line yet.
            if (p == 0)
                FLineText = false;
            while (p < n)
            {
                // The moved scan was already returned at \trowd, so its text is left out of the
                // blocks.
                if (p == FMovedScanFrom)
                {
                    SaveBlock(start, p);
                    p = FMovedScanTo; start = p + 1;
                    FMovedScanFrom = -1;
                    continue;
                }
                // FMovedEndFrom is not cleared here because the row-end branch still reads the
                // command's text from it.
                if (p == FMovedEndFrom)
                {
                    SaveBlock(start, p);
                    p = FMovedEndTo; start = p + 1;
                    continue;
                }
                if (p == FMovedEndRowEnd)
                {
                    SaveBlock(start, p);
                    // Marks the table end after the row, then returns the endscan as if it stood
                    // there, with KwdPnt at its original position.
                    CmSaveItem(rcTableEnd, p + 1);
                    string raw = TemplateText(FMovedEndFrom + 2, FMovedEndTo - 2);
                    KwdPnt = FMovedEndFrom + 1;
                    FMovedEndFrom = FMovedEndRowEnd = -1;
                    FCommandAfterText = true;
                    Pnt = p + 1;
                    return raw;
                }
                int e = NextToken(p, out kind);
                switch (kind)
                {
                    case tkOpen:
                        {
                            // Header tables are recognised only while LastBoundaryPnt is -1.
                            int id = LastBoundaryPnt == -1 ? HeaderGroupId(p) : 0;
                            if (id != 0)
                            {
                                SaveBlock(start, p);
                                int ge = GroupEnd(p);
                                CmSaveItem(id, p + 1, ge + 1);
                                p = ge; start = p + 1;
                                continue;
                            }
                            // An ignorable {\* group is skipped whole but stays in the current
                            // block because start does not move; its braces never reach UcStack.
                            if (TemplateText(p, Math.Min(p + 3, n)) == "{\\*")
                            {
                                p = GroupEnd(p);
                                continue;
                            }
                            UcStack.Push(UnicodeSkipCount);
                            break;
                        }
                    case tkClose:
                        if (UcStack.Count > 0)
                            UnicodeSkipCount = UcStack.Pop();
                        break;
                    case tkWord:
                        {
                            string w = WordAt(p, e);
                            if (w == "\\par" || w == "\\cell" || w == "\\row" || w == "\\sect" || w == "\\page")
                                FLineText = false;
                            if (w == "\\uc")
                                UnicodeSkipCount = Convert.ToInt32(TemplateText(p + 3, e).Trim());
                            else if (w == "\\trowd")
                            {
                                // After returning the scan, the next call restarts at this \trowd
                                // (Pnt = p+1); FMovedScanFrom is then set, so it saves
                                // rcTableBegin instead of searching again.
                                string scan = FMovedScanFrom < 0 && FMovedEndFrom < 0 ? RowScanCommand(e) : "";
                                if (scan.Length > 0)
                                {
                                    SaveBlock(start, p);
                                    KwdPnt = FMovedScanFrom + 1;
                                    Pnt = p + 1;
                                    FCommandAfterText = true;
                                    return scan;
                                }
                                SaveBlock(start, e);
                                CmSaveItem(rcTableBegin, e + 1);
                                p = e; start = p + 1;
                                continue;
                            }
                            else if (w == "\\row" && FMovedEndRowEnd != e)
                            {
                                SaveBlock(start, e);
                                CmSaveItem(rcTableEnd, e + 1);
                                p = e; start = p + 1;
                                continue;
                            }
                            break;
                        }
                    case tkText:
                    case tkHex:
                        // Spaces do not count as text on the line.
                        if (chr(PFile[p]) != ' ')
                            FLineText = true;
                        break;
                    case tkDelimiter:
                        {
                            int ce = CommandEnd(p);
                            // An unclosed command is passed over as ordinary RTF.
                            if (ce < 0)
                                break;
                            // Captured before FLineText is set, so it tells whether text preceded
                            // this command on its line.
                            FCommandAfterText = FLineText;
                            FLineText = true;
                            SaveBlock(start, p);
                            KwdPnt = p + 1;
                            // The next call resumes just after the closing delimiter.
                            Pnt = ce + 1;
                            return TemplateText(p + 2, ce - 2);
                        }
                }
                p = e;
            }
            // The remainder is saved, and Pnt points past the end so that later calls find
            // nothing.
            SaveBlock(start, n);
            Pnt = n + 1;
            KwdPnt = Pnt;
            return "";
        }

        /// <summary>
        /// Splits a command's text into the command (fldname) and the RTF typed inside it (fldoutstr)
        /// </summary>
        protected internal void CutRtString(string s, ref string fldname, ref string fldoutstr)
        {
            // "\b SUM(x)\b0" gives name "SUM(x)" and RTF "\b \b0 ".
            StringBuilder name = new StringBuilder(), rtf = new StringBuilder();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '{' || c == '}') { rtf.Append(c); i++; }
                else if (c == '\r' || c == '\n') i++;
                else if (c != '\\' || i + 1 >= s.Length) { name.Append(c); i++; }
                else if (s[i + 1] == '\'' && i + 3 < s.Length)
                {
                    // \'e9 becomes the char with code 233.
                    name.Append((char)Convert.ToByte(s.Substring(i + 2, 2), 16));
                    i += 4;
                }
                else if (!EkRtfBase.Letter(s[i + 1]))
                {
                    char c1 = s[i + 1];
                    // Escaped braces and backslashes become literal name characters and \~ becomes
                    // a space; other symbols go to the RTF.
                    if (c1 == '{' || c1 == '}' || c1 == '\\') name.Append(c1);
                    else if (c1 == '~') name.Append(' ');
                    else rtf.Append(c).Append(c1);
                    i += 2;
                }
                else
                {
                    int q = i + 1;
                    while (q < s.Length && EkRtfBase.Letter(s[q])) q++;
                    string w = s.Substring(i, q - i);
                    if (q < s.Length && s[q] == '-') q++;
                    while (q < s.Length && EkRtfBase.Digit(s[q])) q++;
                    if (q < s.Length && s[q] == ' ') q++;
                    // Typographic quote words become plain quote characters in the name; other
                    // words, with their parameters, go to the RTF.
                    if (w == "\\ldblquote" || w == "\\rdblquote") name.Append('"');
                    else if (w == "\\lquote" || w == "\\rquote") name.Append('\'');
                    else if (w == "\\tab") name.Append(' ');
                    else rtf.Append(s, i, q - i);
                    i = q;
                }
            }
            fldname = name.ToString();
            fldoutstr = rtf.ToString();
            // The trailing space keeps text written after this RTF from joining its last control
            // word, as in "\b0" followed by "x".
            if (fldoutstr.Length > 0 && fldoutstr[fldoutstr.Length - 1] != '}' && fldoutstr[fldoutstr.Length - 1] != ' ')
                fldoutstr += " ";
        }

        /// <summary>
        /// Drops the paragraph mark that ends the line of a scan or condition command, when the command
        /// stands alone on its line; returns the RTF between them
        /// </summary>
        protected internal string KillPar()
        {
            // When text preceded the command on its line, the paragraph mark is kept.
            if (FCommandAfterText)
                return "";
            int kind, p = Pnt - 1;
            StringBuilder kept = new StringBuilder();
            while (p < PFile.Length)
            {
                int e = NextToken(p, out kind);
                // Any visible content before \par means the command does not stand alone, so
                // nothing is dropped and Pnt stays.
                if (kind == tkText || kind == tkDelimiter || kind == tkHex)
                    return "";
                if (kind == tkWord)
                {
                    string w = WordAt(p, e);
                    if (w == "\\par")
                    {
                        // Moves Pnt past \par and returns the formatting seen before it, so the
                        // caller can keep that formatting.
                        Pnt = e + 1;
                        FLineText = false;
                        return kept.ToString();
                    }
                    if (w == "\\cell" || w == "\\row" || w == "\\trowd" || w == "\\sect" || w == "\\page" || w == "\\line" || w == "\\tab")
                        return "";
                }
                // A \* symbol is allowed; any other symbol counts as content.
                if (kind == tkSymbol && chr(PFile[p + 1]) != '*')
                    return "";
                if (kind != tkLineBreak)
                    kept.Append(TemplateText(p, e));
                p = e;
            }
            return "";
        }
        #endregion

        #region Compiled template records of the RTF
        /// <summary>
        /// Saves the command just read, as it stands in the template
        /// </summary>
        protected internal void CmSaveBlocItem()
        {
            // Writes nothing when the command range is empty.
            if (Pnt > KwdPnt)
                CmSaveItem(rcBlockBal, KwdPnt, Pnt);
        }

        protected internal void CmReadBlocItem()
        {
            Pnt = CmReadInt();
        }

        protected internal void CmReadBalancedBlocItem()
        {
            Pnt = CmReadInt();
        }

        protected internal void CmReadTableBegin()
        {
        }

        protected internal void CmReadTableEnd()
        {
        }

        /// <summary>
        /// Entries (subgroups) of the header group that a table record points at
        /// </summary>
        protected internal List<string> CmReadGroupEntries()
        {
            // The record's 1-based end becomes 0-based, and CmLastPnt-1 is taken as the group's
            // opening brace.
            int end = CmReadInt() - 1, kind;
            FGroupEnd = end;
            int p = CmLastPnt - 1;
            // Skips the header group's own opening brace.
            p = NextToken(p, out kind);
            List<string> l = new List<string>();
            // Stops before the group's closing brace; tokens outside subgroups are ignored.
            while (p < end - 1)
            {
                int e = NextToken(p, out kind);
                if (kind == tkOpen)
                {
                    e = GroupEnd(p);
                    l.Add(TemplateText(p, e));
                }
                p = e;
            }
            return l;
        }

        protected internal void CmReadFontTable()
        {
            List<string> l = CmReadGroupEntries();
            if (l.Count == 0)
            {
                // a single font written without its own group
                string s = TemplateText(CmLastPnt - 1, FGroupEnd);
                // In "{\fonttbl\f0\fswiss Arial;}" this captures "\f0\fswiss Arial;", which is
                // wrapped in braces like a grouped entry.
                foreach (Match m in Regex.Matches(s, @"(\\f\d+[^;{}]*;)"))
                    l.Add("{" + m.Groups[1].Value + "}");
            }
            foreach (string s in l)
                RTFFont.Add(Regex.Replace(s, "[\r\n]", ""));
            IsFontTable = true;
        }

        protected internal void CmReadColorTable()
        {
            int end = CmReadInt() - 1;
            string s = Regex.Replace(TemplateText(CmLastPnt - 1, end), "[\r\n ]", "");
            // "{\colortbl" is 10 characters and the final "}" is one more:
            // "{\colortbl;\red255\green0\blue0;}" leaves ";\red255\green0\blue0;".
            s = s.Substring(10, s.Length - 11);
            string[] a = s.Split(';');
            // Splitting that on ';' gives "", "\red255\green0\blue0" and "", and the last piece is
            // dropped, leaving two colours, the first with no components.
            DocColorTable = new EkColor[a.Length - 1];
            for (int i = 0; i < a.Length - 1; i++)
            {
                RTFColor.Add(a[i] + ";");
                EkColor c = new EkColor();
                Match m;
                // A component that the entry omits keeps EkColor's default value.
                if ((m = Regex.Match(a[i], @"\\red(\d+)")).Success) c.r = Convert.ToByte(m.Groups[1].Value);
                if ((m = Regex.Match(a[i], @"\\green(\d+)")).Success) c.g = Convert.ToByte(m.Groups[1].Value);
                if ((m = Regex.Match(a[i], @"\\blue(\d+)")).Success) c.b = Convert.ToByte(m.Groups[1].Value);
                DocColorTable[i] = c;
            }
            DocColorCount = a.Length - 1;
            IsColorTable = true;
        }

        protected internal void CmReadStyleSheet()
        {
            foreach (string s in CmReadGroupEntries())
                RTFStyle.Add(s);
            IsStyle = true;
        }

        protected internal void CmReadDocInfo()
        {
            foreach (string s in CmReadGroupEntries())
                RTFDocInfo.Add(s);
            IsDocInfo = true;
        }

        protected internal void CmReadListTable()
        {
            foreach (string e in CmReadGroupEntries())
            {
                // an entry as EkStream gives it: no line breaks, without its group's braces
                string s = Regex.Replace(e, @"^\{|\}$|[\r\n]", "");
                if (s.StartsWith("\\*\\listpicture"))
                {
                    // The balancing group matches each {\*\shppict ...} group together with its
                    // nested braces and keeps the part inside the outer braces.
                    foreach (Match m in Regex.Matches(s, @"\{(\\\*\\shppict(?>[^{}]+|\{(?<d>)|\}(?<-d>))*(?(d)(?!)))\}"))
                        RTFListTable.PictList.Add(m.Groups[1].Value);
                    continue;
                }
                // A missing \listid, \listtemplateid or \listname yields "".
                string id = Regex.Match(s, @"\\listid(-?\d+)").Groups[1].Value;
                string tid = Regex.Match(s, @"\\listtemplateid(-?\d+)").Groups[1].Value;
                string name = Regex.Match(s, @"\\listname ([^;}]*)").Groups[1].Value;
                // The last argument is the entry with its id words removed: "\listtemplateid5
                // \listid7 \list..." keeps only "\list...".
                RTFListTable.AddListString(false, s, tid, id, name, Regex.Replace(s, @"\\list(template)?id-?\d+ ?", ""));
            }
            IsListTable = true;
        }

        protected internal void CmReadListOverrideTable()
        {
            foreach (string e in CmReadGroupEntries())
            {
                string s = Regex.Replace(e, @"^\{|\}$|[\r\n]", "");
                string id = Regex.Match(s, @"\\listid(-?\d+)").Groups[1].Value;
                string ls = Regex.Match(s, @"\\ls(-?\d+)").Groups[1].Value;
                // As with list entries, the last argument is the entry without its \listid and \ls
                // words.
                RTFListTable.AddListOverrideString(false, s, id, ls, Regex.Replace(s, @"\\(listid|ls)-?\d+ ?", ""));
            }
            IsListOverrideTable = true;
        }
        #endregion
    }
}
