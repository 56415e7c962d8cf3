/*
 * Checks scan blocks, which repeat their content for each row of a source, and if/elsif/else
 * blocks, by comparing the plain text Text extracts from the output. Rows builds a named table of
 * Name/Qty pairs, and WithRows adds the three-row table T. Cases cover entry and footer parts with
 * a sum, aggregate options and NORESET, and nested scans filtered from OnScanRecord. They also
 * cover scans inside table rows, noeof with event order, while-scans, branch choice, brace balance
 * in skipped blocks, and the messages for misplaced commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using EkRtfReport;
using Xunit;
using static EkRtf.Tests.TestReport;

namespace EkRtf.Tests
{
    // Scans and conditions
    public class ScanTests
    {
        static DataTable Rows(string name, params object[] values)
        {
            DataTable t = new DataTable(name);
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Qty", typeof(int));
            // values must come as Name, Qty pairs.
            for (int i = 0; i < values.Length; i += 2)
                t.Rows.Add(values[i], values[i + 1]);
            return t;
        }

        static EkRtfReport.EkRtf WithRows()
        {
            EkRtfReport.EkRtf r = New();
            r.ReportData.Add(Rows("T", "Ann", 1, "Bob", 2, "Cid", 3), "T");
            return r;
        }

        [Fact]
        public void ScanRepeatsItsBlockWithEntryFooterAndSum()
        {
            // Text before scanentry prints once, the part up to scanfooter repeats for each row,
            // and the footer prints once after the rows. SUM fills the named variable: 1+2+3 = 6.
            string tpl = Head + @"\pard \\scan(T)\\\par
\pard Header\par
\pard \\scanentry\\\par
\pard \\T:Name\\=\\T:Qty\\\par
\pard \\scanfooter, SUM(T:Qty, total)\\\par
\pard Total \\total\\\par
\pard \\endscan\\\par
After\par}";
            Assert.Equal("Header\nAnn=1\nBob=2\nCid=3\nTotal 6\nAfter\n", Text(Run(WithRows(), tpl)));
        }

        [Fact]
        public void AggregatesCountAndSumAndNoResetKeepsTheTotal()
        {
            EkRtfReport.EkRtf r = New();
            r.ReportData.Add(Rows("T", "Ann", 1, "Bob", 0, "", 3), "T");
            // With Qty 1, 0, 3 and one empty Name, the first scan gives t = 4 and c = s = 2. The
            // second scan, with NORESET, adds to t again for 8, and v stays empty.
            string tpl = Head + @"\\scan(T), SUM(T:Qty, t), CTN(T:Qty, c), CTS(T:Name, s), VAR(v)\\\\endscan\\\\scan(T), SUM(T:Qty, t, NORESET)\\\\endscan\\\\t\\ \\c\\ \\s\\ [\\v\\]\par}";
            Assert.Equal("8 2 2 []\n", Text(Run(r, tpl)));
        }

        [Fact]
        public void NestedScanOverDetailRowsOfEachMaster()
        {
            EkRtfReport.EkRtf r = New();
            DataTable m = Rows("M", "A", 1, "B", 2);
            DataTable d = Rows("D", "a1", 1, "a2", 1, "b1", 2);
            DataView dv = new DataView(d);
            r.ReportData.Add(m, "M");
            r.ReportData.Add(dv, "D");
            int row = 0;
            // For each record of the outer scan (level 1), the detail view is narrowed to rows
            // with that master's Qty before the inner scan runs; row walks the masters in order.
            r.OnScanRecord += info => { if (info.ScanLevel == 1) dv.RowFilter = "Qty = " + m.Rows[row++]["Qty"]; };
            string tpl = Head + @"\\scan(M)\\[\\M:Name\\:\\scan(D)\\ \\D:Name\\\\endscan\\]\\endscan\\\par}";
            Assert.Equal("[A: a1 a2][B: b1]\n", Text(Run(r, tpl)));
        }

        [Fact]
        public void ScanInsideTableRowRepeatsTheRow()
        {
            string tpl = Head + @"\trowd\cellx2000\cellx4000\pard\intbl \\scan(T)\\\\T:Name\\\cell \\T:Qty\\\\endscan\\\cell\row\pard After\par}";
            string rtf = Run(WithRows(), tpl);
            Assert.Equal("Ann|1|\nBob|2|\nCid|3|\nAfter\n", Text(rtf));
            // The row markup is copied once per record, and no command delimiters are left behind.
            Assert.Equal(3, Regex.Matches(rtf, @"\\trowd").Count);
            Assert.Equal(3, Regex.Matches(rtf, @"\\row\b").Count);
            Assert.DoesNotContain("\\\\", rtf);
        }

        [Fact]
        public void NoEofSkipsTheBlockOfAnEmptySourceAndEventsComeInOrder()
        {
            EkRtfReport.EkRtf r = WithRows();
            r.ReportData.Add(Rows("E"), "E");
            List<string> calls = new List<string>();
            r.OnScanBefore += i => calls.Add("before");
            r.OnScanRecord += i => calls.Add("record");
            r.OnScanEof += i => calls.Add("eof");
            // With noeof, an empty source prints nothing of its block and raises before and eof,
            // but never record.
            Assert.Equal("[]\n", Text(Run(r, Head + @"[\\scan(E), noeof\\x\\endscan\\]\par}")));
            Assert.Equal(new[] { "before", "eof" }, calls);
            calls.Clear();
            Text(Run(r, Head + @"\\scan(T)\\x\\endscan\\\par}"));
            // One record event per row of T, between before and eof.
            Assert.Equal(new[] { "before", "record", "record", "record", "eof" }, calls);
        }

        [Fact]
        public void WhileScanRunsWhileItsConditionHolds()
        {
            EkRtfReport.EkRtf r = New();
            r.CreateVar("n", 0.0);
            // With no source, the block repeats while the condition holds. The assignment prints
            // nothing, and after n reaches 3 the test fails and the loop ends.
            Assert.Equal("[1][2][3]\n", Text(Run(r, Head + @"\\scan(), while(n < 3)\\\\n := n + 1\\[\\n\\]\\endscan\\\par}")));
        }

        [Theory]
        [InlineData(1, "one")]
        [InlineData(2, "two")]
        [InlineData(3, "other")]
        public void IfElsifElseChoosesOneBranch(double n, string expected)
        {
            EkRtfReport.EkRtf r = New();
            r.CreateVar("n", n);
            // Only the first branch whose condition holds prints.
            Assert.Equal(expected + "\n", Text(Run(r, Head + @"\\if(n = 1)\\one\\elsif(n = 2)\\two\\else\\other\\endif\\\par}")));
        }

        // a skipped block closes the groups it closed, past the nested blocks inside it
        [Theory]
        [InlineData(@"\\if(1 = 2)\\B\\if(1 = 1)\\C\\endif\\D}E\\endif\\")]
        [InlineData(@"\\scan(E), noeof\\B\\scan(T)\\C\\endscan\\D}E\\endscan\\")]
        public void SkippedBlockWithANestedBlockKeepsTheGroupsBalanced(string block)
        {
            EkRtfReport.EkRtf r = WithRows();
            r.ReportData.Add(Rows("E"), "E");
            // The block's own } closes the bold group, so skipping the block must still emit that
            // brace; equal split counts prove the braces balance.
            string rtf = Run(r, Head + @"{\b A" + block + @"F\par}");
            Assert.Equal("AF\n", Text(rtf));
            Assert.Equal(rtf.Split('{').Length, rtf.Split('}').Length);
        }

        [Fact]
        public void IfInsideScanIsTestedForEachRow()
        {
            // The condition is tested per row; only Bob has Qty 2, so only he gets the else
            // branch's space.
            Assert.Equal("Ann!Bob Cid!\n", Text(Run(WithRows(), Head + @"\\scan(T)\\\\T:Name\\\\if(T:Qty <> 2)\\!\\else\\ \\endif\\\\endscan\\\par}")));
        }

        [Theory]
        [InlineData(@"x\\endscan\\", "Error: Endscan must be after scan: endscan")]
        [InlineData(@"\\else\\", "Error: \"else\" must be after \"if\": else")]
        [InlineData(@"\\scan(T)\\x", "Nesting error - endscan expected, but end of document found")]
        [InlineData(@"\\if(1 = 1)\\\\endscan\\", "Error: Endscan is not expected: endscan")]
        public void MisplacedCommandsAreRefused(string body, string message)
        {
            EkRtfReport.EkRtf r = WithRows();
            // The thrown message and LastErrMsg must carry the same text.
            Exception e = Assert.ThrowsAny<Exception>(() => Run(r, Head + body + @"\par}"));
            Assert.Equal(message, e.Message);
            Assert.Equal(message, r.LastErrMsg);
        }
    }
}
