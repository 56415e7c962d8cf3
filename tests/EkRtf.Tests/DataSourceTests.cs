/*
 * Checks that a report scans data given as a table, a view, row arrays, single rows or a data
 * reader, that an alias already in use is refused, and that variables and constants are written in
 * the current culture's formats. Each test builds a report with TestReport.New, runs a template
 * and compares the plain text that TestReport.Text extracts.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace EkRtf.Tests
{
	public class DataSourceTests
	{
		/// <summary>
		/// Two rows, so a single-row source can be told apart from a full scan by its output.
		/// </summary>
		static DataTable People()
		{
			var t = new DataTable("People");
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Qty", typeof(int));
			t.Rows.Add("Ann", 1);
			t.Rows.Add("Bob", 2);
			return t;
		}

		[Theory]
		[InlineData("DataTable", "[Ann=1][Bob=2]")]
		[InlineData("DataView", "[Ann=1][Bob=2]")]
		[InlineData("DataRow[]", "[Ann=1][Bob=2]")]
		[InlineData("DataRowView[]", "[Ann=1][Bob=2]")]
		[InlineData("DataRow", "[Ann=1]")]
		[InlineData("DataRowView", "[Ann=1]")]
		[InlineData("IDataReader", "[Ann=1][Bob=2]")]
		public void ScanWritesEveryRowOfEachSourceKind(string kind, string expected)
		{
			var t = People();
			var rep = TestReport.New();
			switch (kind)
			{
				// The alias is registered as "p" while the template writes P and qty, so alias and
				// column names are matched regardless of case.
				case "DataTable": rep.ReportData.Add(t, "p"); break;
				case "DataView": rep.ReportData.Add(t.DefaultView, "p"); break;
				case "DataRow[]": rep.ReportData.Add(t.Select(), "p"); break;
				case "DataRowView[]": rep.ReportData.Add(t.DefaultView.Cast<DataRowView>().ToArray(), "p"); break;
				case "DataRow": rep.ReportData.Add(t.Rows[0], "p"); break;
				case "DataRowView": rep.ReportData.Add(t.DefaultView[0], "p"); break;
				case "IDataReader": rep.ReportData.Add(t.CreateDataReader(), "p"); break;
			}
			// a second scan starts again from the first row, but a reader only goes forward
			string scan = @"\\scan(P)\\[\\P:Name\\=\\p:qty\\]\\endscan\\";
			string text = TestReport.Text(TestReport.Run(rep, TestReport.Head + scan + "|" + scan + ".}"));
			// Two scans are joined by "|"; for the reader the second one yields a single row with
			// empty fields, written as "[ = ]".
			Assert.Equal(expected + "|" + (kind == "IDataReader" ? "[ = ]" : expected) + ".", text.Trim());
		}

		[Fact]
		public void SecondSourceUnderUsedAliasIsRefused()
		{
			var rep = TestReport.New();
			rep.ReportData.Add(People(), "People");
			// The new alias is trimmed and compared in upper case, so " people " clashes with
			// "People", and the first source stays the only one.
			var ex = Assert.Throws<Exception>(() => rep.ReportData.Add(People().DefaultView, " people "));
			Assert.Equal("Data alias with name PEOPLE already exists", ex.Message);
			Assert.Equal(1, rep.ReportData.Count);
		}

		[Fact]
		public void VariablesConvertBetweenTypesInTheReportsFormats()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// de-DE gives the comma decimal separator and the dd.MM.yyyy dates checked below; the
			// old culture is put back in finally.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				var rep = TestReport.New();
				rep.TrueValue = "Ja";
				rep.CreateVar("Ok", true);
				// a boolean is written as TrueValue; the constant 1.5 is read as a number and the sum written
				// with the decimal separator; DATE() keeps no time, so none is written
				string text = TestReport.Text(TestReport.Run(rep, TestReport.Head + @"\\Ok\\|\\1.5 + 1\\|\\DATE()\\|\\DAY(#2020-05-17#)\\.}"));
				Assert.Equal("Ja|2,5|" + DateTime.Today.ToString("dd.MM.yyyy") + "|17.", text.Trim());
			}
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
		}
	}
}
