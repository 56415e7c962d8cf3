/*
 * Runs small templates through the TestReport helpers and compares the text that comes out.
 * WithData builds a report with a one-row table P and four typed variables. The tests cover
 * fields, variables, constants and a date format, and the dot-as-colon and clear-missing options.
 * They also check that ExecuteStream matches Execute byte for byte, that a non-RTF template fails
 * with its message, that Cyrillic text is escaped yet readable, and that ExecuteOpen writes the
 * file before opening it.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using EkRtfReport;
using Xunit;
using static EkRtf.Tests.TestReport;

namespace EkRtf.Tests
{
    // A report to a file, to a stream and opened; fields, variables and constants
    public class ReportTests
    {
        static EkRtfReport.EkRtf WithData()
        {
            EkRtfReport.EkRtf r = New();
            DataTable t = new DataTable();
            t.Columns.Add("Name", typeof(string));
            t.Rows.Add("Ann");
            r.ReportData.Add(t, "P");
            r.CreateVar("Title", "Report");
            r.CreateVar("Sum", 12.5);
            r.CreateVar("Day", new DateTime(2026, 12, 10));
            r.CreateVar("Paid", true);
            // A true boolean prints as TrueValue, so Paid gives yes.
            r.TrueValue = "yes";
            return r;
        }

        [Fact]
        public void ExecuteFillsFieldsVariablesAndConstantsAndKeepsHeaderTables()
        {
            EkRtfReport.EkRtf r = WithData();
            bool finished = false;
            r.OnFinished += (s, e) => finished = true;
            // A quoted name prints as a constant. Without eoDotAsColon, P.Name is not read as a
            // field and stays as written, backslashes included.
            string rtf = Run(r, Head + @"\\Title\\ \\P:Name\\ \\Sum\\ \\Paid\\ \\FDTM(Day, ""yyyy-MM-dd"")\\ \\""const""\\ \\P.Name\\\par}");
            Assert.Equal("Report Ann 12.5 yes 2026-12-10 const \\P.Name\\\n", Text(rtf));
            // The template's font, colour and info groups are copied unchanged.
            Assert.Contains(@"{\fonttbl{\f0\froman Times;}{\f1\fswiss Arial;}}", rtf);
            Assert.Contains(@"{\colortbl;\red255\green0\blue0;}", rtf);
            Assert.Contains(@"{\info{\title Tpl}}", rtf);
            Assert.True(r.ExecuteSuccessful);
            // OnFinished is raised before Execute returns.
            Assert.True(finished);
            Assert.Equal(new DateTime(2026, 12, 10), r.VarByName("Day").AsDate);
        }

        [Fact]
        public void DotAsColonAndClearMissedFields()
        {
            EkRtfReport.EkRtf r = WithData();
            // With eoDotAsColon, P.Name reads the P:Name field. eoClearMissedFields makes an
            // unknown variable and an unknown column print nothing.
            r.eoDotAsColon = true;
            r.eoClearMissedFields = true;
            Assert.Equal("Ann [] []\n", Text(Run(r, Head + @"\\P.Name\\ [\\Missing\\] [\\P.None\\]\par}")));
        }

        [Fact]
        public void ExecuteStreamWritesTheSameDocument()
        {
            string tpl = Head + @"\\Title\\ \\P:Name\\\par}";
            string file = Run(WithData(), tpl);
            EkRtfReport.EkRtf r = WithData();
            // ExecuteStream still reads the template from InFile; only the output goes to the
            // stream.
            string inFile = Path.GetTempFileName();
            File.WriteAllText(inFile, tpl);
            r.InFile = inFile;
            MemoryStream ms = new MemoryStream();
            r.ExecuteStream(ms);
            File.Delete(inFile);
            // Code page 28591 is ISO-8859-1, one char per byte, so this compares bytes with the
            // file Run read the same way.
            Assert.Equal(file, Encoding.GetEncoding(28591).GetString(ms.ToArray()));
        }

        [Fact]
        public void TemplateThatIsNotRtfIsRefused()
        {
            EkRtfReport.EkRtf r = New();
            // The same message is thrown and kept in LastErrMsg, and ExecuteSuccessful is false.
            Exception e = Assert.ThrowsAny<Exception>(() => Run(r, "plain text"));
            Assert.Equal("Template is not RTF file.", e.Message);
            Assert.False(r.ExecuteSuccessful);
            Assert.Equal("Template is not RTF file.", r.LastErrMsg);
        }

        [Fact]
        public void CyrillicDataTextStaysReadable()
        {
            EkRtfReport.EkRtf r = New();
            r.CreateVar("Name", "Привет {мир}\\");
            string rtf = Run(r, Head + @"\\Name\\\par}");
            Assert.DoesNotContain("Привет", rtf);
            Assert.Equal("Привет {мир}\\\n", Text(rtf));
        }

        [Fact]
        public void CommandWithMarkupInsideKeepsTheMarkup()
        {
            string rtf = Run(WithData(), Head + @"\\{\b P:Name}\\\par}");
            // The field value is put before the markup group, which keeps its \b but loses the
            // field name.
            Assert.Contains(@"Ann{\b }", rtf);
        }

        [Fact]
        public void ExecuteOpenWritesTheReportThenOpensIt()
        {
            EkRtfReport.EkRtf r = WithData();
            string inFile = Path.GetTempFileName(), outFile = Path.GetTempFileName() + ".rtf";
            File.WriteAllText(inFile, Head + @"\\Title\\\par}");
            r.InFile = inFile;
            r.OutFile = outFile;
            // Opening may fail where nothing can open the file; that error is accepted, but the
            // file must already be written.
            try
            {
                r.ExecuteOpen();
            }
            catch (Exception e)
            {
                Assert.StartsWith("Failed to open report results", e.Message);
            }
            Assert.Contains("Report", File.ReadAllText(outFile));
            File.Delete(inFile);
            File.Delete(outFile);
        }
    }
}
