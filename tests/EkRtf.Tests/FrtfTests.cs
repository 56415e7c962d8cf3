using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EkRtf.Tests
{
	// FRTF: an RTF text from a field inserted with its fonts and colours merged into the report's tables
	public class FrtfTests
	{
		const string Memo = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\nouicompat\\deflang1033{\\fonttbl{\\f0\\fnil\\fcharset0 Calibri;}"
			+ "{\\f1\\froman\\fcharset0 Times New Roman;}}\r\n{\\colortbl ;\\red255\\green0\\blue0;}\r\n"
			+ "{\\*\\generator Riched20 10.0.19041}\\viewkind4\\uc1 \r\n\\pard\\cf1\\f0\\fs22 First\\par\r\n\\f1 Second\\par\r\n}\r\n";

		/// <summary>
		/// One row of table "M" per memo; keepPar goes to eoKeepFrtfPar, which decides whether the
		/// inserted text keeps its last \par.
		/// </summary>
		static EkRtfReport.EkRtf WithMemos(bool keepPar, params string[] memos)
		{
			var t = new DataTable("M");
			t.Columns.Add("Memo", typeof(string));
			foreach (string m in memos)
				t.Rows.Add(m);
			var rep = TestReport.New();
			rep.eoKeepFrtfPar = keepPar;
			rep.ReportData.Add(t, "M");
			return rep;
		}

		// number of a font or colour in the output's table
		static int FontNumber(string rtf, string font)
		{
			// Number of the first font group that names the font; int.Parse throws when the font
			// is absent, since the group is then empty.
			return int.Parse(Regex.Match(rtf, @"\{\\f(\d+)[^{}]*" + font + ";}").Groups[1].Value);
		}

		static int ColorNumber(string rtf, string color)
		{
			// Entry 0 is the empty default before the first ';', so the first real colour is 1;
			// IndexOf gives -1 when the colour is absent.
			string tbl = Regex.Match(rtf, @"\{\\colortbl([^}]*)\}").Groups[1].Value;
			return tbl.Split(';').Select(c => c.Trim()).ToList().IndexOf(color);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TextIsInsertedWithItsFontsAndColoursMappedIntoTheReportsTables(bool keepPar)
		{
			// The template has Times as \f0 and blue as colour 1, and the same memo goes into two
			// rows.
			string rtf = TestReport.Run(WithMemos(keepPar, Memo, Memo), "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\froman\\fcharset0 Times New Roman;}}"
				+ "{\\colortbl;\\red0\\green0\\blue255;}\r\n\\pard \\\\scan(M)\\\\[\\\\FRTF(M:Memo)\\\\]\\\\endscan\\\\\\par}");

			int calibri = FontNumber(rtf, "Calibri");
			int red = ColorNumber(rtf, "\\red255\\green0\\blue0");
			// Calibri is new to the report, so it cannot take the template's number 0; red is
			// appended after blue, so its index is above 1.
			Assert.NotEqual(0, calibri);
			Assert.True(red > 1);
			// Times New Roman is in both tables, so the memo's \f1 is mapped onto the template's
			// \f0 rather than added.
			Assert.Equal(0, FontNumber(rtf, "Times New Roman"));
			// Though the memo is inserted twice, each font and colour it adds is written once.
			Assert.Equal(1, Regex.Matches(rtf, "Calibri").Count);
			Assert.Equal(1, Regex.Matches(rtf, @"\\red255\\green0\\blue0").Count);
			Assert.Equal(1, ColorNumber(rtf, "\\red0\\green0\\blue255"));
			// the text's header stays out of the body
			Assert.DoesNotContain("Riched20", rtf);
			// Only the template's \rtf1, \fonttbl and \colortbl; the memo's \ansicpg is dropped
			// with the rest of its header.
			Assert.Equal(3, Regex.Matches(rtf, @"\\rtf1|\\fonttbl|\\colortbl|\\ansicpg").Count);
			// in each row: the text's last paragraph mark only with eoKeepFrtfPar
			string body = "[{\\uc1 \\pard\\cf" + red + "\\f" + calibri + "\\fs22 First\\par\\f0 Second" + (keepPar ? "\\par}]" : "}]");
			// CRLF is removed because the memo's own line breaks can fall inside the body; \f1
			// became \f0 and \cf1 became red's new number, once per row.
			Assert.Equal(2, Regex.Matches(rtf.Replace("\r\n", ""), Regex.Escape(body)).Count);
		}

		[Fact]
		public void TextInATableRowKeepsToTheReportsCell()
		{
			const string table = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss Arial;}}\\uc1 ";
			// A two-cell row followed by a plain paragraph, inserted into a one-cell report row.
			string memo = table + "\\trowd\\trgaph108\\cellx2000\\clcbpat1\\cellx4000\\pard\\intbl A\\cell B\\cell\\row\\pard C\\par}";
			string rtf = TestReport.Run(WithMemos(true, memo), table + "\\trowd\\cellx5000\\pard\\intbl <\\\\FRTF(M:Memo)\\\\>\\cell\\row\\pard\\par}");
			// the text's row becomes lines of the report's cell; its paragraphs stay in the cell
			Assert.Contains("<{\\uc1 \\pard\\intbl\\intbl AB\\line\\pard\\intbl C\\par}>\\cell\\row", rtf.Replace("\r", "").Replace("\n", ""));
		}

		const string ListHead = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss Arial;}{\\f1\\fnil\\fcharset2 Symbol;}}\r\n";
		const string Lists = "{\\*\\listtable{\\list\\listtemplateid1\\listhybrid{\\listlevel\\levelnfc23\\levelstartat1{\\leveltext\\'01\\'b7;}"
			+ "{\\levelnumbers;}\\f1\\fi-360\\li720 }{\\listname ;}\\listid100}}\r\n{\\*\\listoverridetable{\\listoverride\\listid100\\listoverridecount0\\ls1}}\r\n";

		// eoProcessLists: the text's list is found in the template's list table, or, with eoUniqueLists, added as one of its own
		[Theory]
		[InlineData(true, false, 1)]
		[InlineData(true, true, 2)]
		[InlineData(false, false, 1)]
		public void ListsOfTheTextAreMergedIntoTheReportsListTable(bool templateHasList, bool unique, int ls)
		{
			var rep = TestReport.New();
			rep.eoProcessLists = true;
			rep.eoUniqueLists = unique;
			// The memo's list uses listid 100 and override \ls1, the same as the template's list.
			rep.CreateVar("memo", ListHead + Lists + "\\pard\\ls1 alpha\\par\r\n\\pard\\ls1 beta\\par\r\n}");
			// With the list in the template and no eoUniqueLists, the memo reuses \ls1;
			// eoUniqueLists adds a copy as \ls2; with no list in the template, the memo's list is
			// added as \ls1.
			string rtf = TestReport.Run(rep, ListHead + (templateHasList ? Lists + "\\pard\\ls1 gamma\\par\r\n" : "") + "\\pard \\\\FRTF(memo)\\\\\\par}");
			// each list and override a group of its own in the report's tables
			Assert.Equal(ls, Regex.Matches(rtf, @"\{\\list\\listtemplateid\d+\\listhybrid\{").Count);
			Assert.Equal(ls, Regex.Matches(rtf, @"\\list\\listtemplateid").Count);
			Assert.Equal(ls, Regex.Matches(rtf, @"\{\\listoverride\\listid\d+\\listoverridecount0\\ls\d+\}").Count);
			Assert.Equal(ls, Regex.Matches(rtf, @"\\listoverride\\").Count);
			Assert.Contains("\\ls" + ls + " alpha\\par", rtf);
			Assert.Contains("\\ls" + ls + " beta", rtf);
		}

		// a cut-off text whose font table or picture group has no end ends the insert, and the report goes on
		[Theory]
		[InlineData("{\\rtf1\\ansi A{\\fonttbl{\\f0 Arial;}")]
		[InlineData("{\\rtf1\\ansi A{\\pict\\pngblip 89")]
		public void TextWithAnUnendedGroupIsInsertedUpToIt(string memo)
		{
			// On a task with a 20 s limit, a parser that loops on the unended group fails the test
			// instead of hanging it.
			var run = System.Threading.Tasks.Task.Run(() => TestReport.Run(WithMemos(true, memo), TestReport.Head + "<\\\\FRTF(M:Memo)\\\\>\\par}"));
			Assert.True(run.Wait(20000));
			// The "A" before the unended group is kept, and the template's closing ">" and \par
			// still follow.
			Assert.Equal("<A>\n", TestReport.Text(run.Result));
		}
	}
}
