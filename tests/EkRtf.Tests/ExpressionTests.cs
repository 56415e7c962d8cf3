/*
 * Drives the expression language through whole template runs: each test builds a fresh report with
 * a two-row table T and fixed variables, places commands in the template and compares either the
 * extracted text or the error the run records.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using EkFunc;
using EkRtfBase;
using Xunit;
using static EkRtf.Tests.TestReport;

namespace EkRtf.Tests
{
    // Expressions and built-in functions, format functions, user functions
    public class ExpressionTests
    {
        /// <summary>
        /// Sets the thread culture to invariant and DecimalSeparator to "." so decimal results use
        /// a point, e.g. 2.500 from FFIX(T:Price, 3); the variables give fixed inputs such as n =
        /// 5, a = 1 and b = 0.
        /// </summary>
        static EkRtfReport.EkRtf Report()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            EkRtfReport.EkRtf r = New();
            r.DecimalSeparator = ".";
            DataTable t = new DataTable();
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Price", typeof(double));
            t.Columns.Add("Qty", typeof(int));
            t.Rows.Add("Ann", 2.5, 2);
            t.Rows.Add("Bob", 1.5, 4);
            r.ReportData.Add(t, "T");
            r.CreateVar("n", 5.0);
            r.CreateVar("s", "  ab ");
            r.CreateVar("d", new DateTime(2024, 3, 5));
            r.CreateVar("f", "yyyy-MM");
            r.CreateVar("u", "http://x.org");
            r.CreateVar("yes", true);
            r.CreateVar("a", 1.0);
            r.CreateVar("b", 0.0);
            return r;
        }

        // the text the template gives, its commands written as \\...\\ between brackets
        static string Eval(EkRtfReport.EkRtf r, string commands)
        {
            // Doubling each backslash turns \x\ in the cases into the template's \\x\\ command
            // form; trailing line feeds are trimmed so expectations need none.
            return Text(Run(r, Head + commands.Replace("\\", "\\\\") + @"\par}")).TrimEnd('\n');
        }

        /// <summary>
        /// Worked cases: 10 - 4 - 3 is (10 - 4) - 3 = 3, 20 / 4 / 5 = 1, and -2 * 3 + 7 % 4 = -6 +
        /// 3 = -3, so evaluation runs left to right and % binds tighter than +.
        /// </summary>
        [Theory]
        // precedence, brackets, left to right, unary operators
        [InlineData(@"[\2 + 3 * 4\][\(2 + 3) * 4\][\10 - 4 - 3\][\20 / 4 / 5\][\-2 * 3 + 7 % 4\][\-(n - 8)\]", "[14][20][3][1][-3][3]")]
        // comparison and logic on numbers, strings, dates and booleans
        [InlineData(@"[\n * 2 > 9 && ""abc"" < ""abd""\][\n <= 4 || ""b"" <> ""b""\][\#2024-03-05# + 1 = #2024-03-06#\][\d >= #2024-03-06#\][\!(yes = FALSE)\][\n != 5\]",
            "[True][False][True][False][True][False]")]
        // data fields with ':' in expressions
        [InlineData(@"\scan(T)\[\T:Price * T:Qty\]\endscan\", "[5][6]")]
        // string functions
        [InlineData(@"[\UPPER(TRIM(s))\][\MID(""abcdef"", 2, 3)\][\COPY(""abcdef"", 4)\][\POS(""cd"", ""abcdef"")\][\LOWER(""AB"" + ""C"")\]", "[AB][bcd][def][3][abc]")]
        // number functions
        [InlineData(@"[\ROUND(2.345, 2)\][\INT(7.9)\][\STR(3.14159, 6, 2)\][\VAL(""2.5"") * 2\][\INTPOWER(2, 10)\][\FORMATFLOAT(""#,##0.00"", 1234.5)\]",
            "[2.35][7][  3.14][5][1024][1,234.50]")]
        // date functions
        [InlineData(@"[\DTOS(d)\][\YEAR(d)\][\SMONTH(d)\][\DAY(STOD(""20240229""))\]", "[20240305][2024][03][29]")]
        // data-set functions
        [InlineData(@"[\EOF(T)\][\NEXT(T)\][\T:Name\][\NEXT(T)\][\EOF(T)\][\FIRST(T)\][\T:Name\]", "[False][][Bob][][True][][Ann]")]
        public void ExpressionsAndFunctions(string commands, string expected)
        {
            // In the data-set case NEXT and FIRST move the current row of T and write nothing:
            // after two NEXT calls EOF(T) is True and FIRST goes back to Ann.
            Assert.Equal(expected, Eval(Report(), commands));
        }

        [Fact]
        public void DotAsColonDataFieldsInExpressions()
        {
            EkRtfReport.EkRtf r = Report();
            // With eoDotAsColon, T.Name is read as T:Name; T.Price * (T.Qty + 1) is 2.5 * 3 = 7.5
            // for the first row.
            r.eoDotAsColon = true;
            Assert.Equal("[Ann!][7.5]", Eval(r, @"[\T.Name + ""!""\][\T.Price * (T.Qty + 1)\]"));
        }

        [Fact]
        public void IifEvaluatesOnlyItsChosenBranch()
        {
            EkRtfReport.EkRtf r = Report();
            // A 1 / 0 in the branch not taken raises no error; the third IIF runs only a := 2, so
            // a becomes 2 while b keeps 0, and the assignment writes nothing.
            Assert.Equal("[pos][neg][][2,0]",
                Eval(r, @"[\IIF(n > 0, ""pos"", 1 / 0)\][\IIF(n < 0, 1 / 0, ""neg"")\][\IIF(yes, a := 2, b := 3)\][\a\,\b\]"));
        }

        [Fact]
        public void SetAndAssignmentChangeAVariableUsedLater()
        {
            EkRtfReport.EkRtf r = Report();
            // Commands outside brackets write nothing but change a: 1 + 1 = 2, then SET gives 2 *
            // 10 = 20; b, numeric at first, then holds a string.
            Assert.Equal("[2][20][x]", Eval(r, @"\a := a + 1\[\a\]\SET(a, a * 10)\[\a\]\b := ""x""\[\b\]"));
            Assert.Equal(20.0, r.VarByName("a").AsFloat);
        }

        [Theory]
        [InlineData(@"\""a"" + 1\", "Operator/operand type mismatch. Operation \"+\", expression \"a\" + 1")]
        [InlineData(@"\n / (n - 5)\", "Division by zero. Operation \"/\", expression n / (n - 5)")]
        [InlineData(@"\UPPER(n)\", "Operand of string type expected. Function \"UPPER\", expression UPPER(n)")]
        public void TypeMismatchAndDivisionByZeroEndTheRun(string command, string message)
        {
            EkRtfReport.EkRtf r = Report();
            // The failing command makes the run throw, and the report keeps the failure in
            // ExecuteSuccessful and LastErrMsg, which quotes the operation and the expression as
            // written.
            Assert.ThrowsAny<Exception>(() => Eval(r, command));
            Assert.False(r.ExecuteSuccessful);
            Assert.Equal(message, r.LastErrMsg);
        }

        /// <summary>
        /// Assert.Contains only finds the value inside the output, so padding to the given width is
        /// not checked; e.g. FFIX(n * 246.9, 15.2) with n = 5 is 1234.5 shown with 2 decimals.
        /// </summary>
        [Theory]
        [InlineData(@"\FEXP(1234.5, 4.2)\", "1.235E+03")]
        [InlineData(@"\FFIX(n * 246.9, 15.2)\", "1234.50")]
        [InlineData(@"\FFIX(123.456, 4.2)\", "123.50")]
        [InlineData(@"\FFIX(T:Price, 3)\", "2.500")]
        [InlineData(@"\FNUM(1234567.891, 15.1)\", "1,234,567.9")]
        [InlineData(@"\FCUR(-1234.5)\", "1,234.50")]
        [InlineData(@"\FFIXR(12.5, 10.2)\|\FFIXR(12, 10.2)\", "12-50|12=")]
        [InlineData(@"\FNUMR(1234, 15.2)\", "1,234=")]
        [InlineData(@"\FDTM(d, ""dd.MM.yyyy"")\|\FDTM(d + 1, f)\|\FDTM(#2024-12-31#, ""d MMM"")\", "05.03.2024|2024-03|31 Dec")]
        [InlineData(@"\FBOOL(yes)\|\FBOOL(1 > 2)\|\FBOOL(TRUE)\", "Ja|Nein|Ja")]
        public void FormatFunctions(string command, string expected)
        {
            EkRtfReport.EkRtf r = Report();
            r.TrueValue = "Ja";
            r.FalseValue = "Nein";
            // FBOOL uses the TrueValue and FalseValue set here; the R variants write 12.5 as 12-50
            // and a whole 12 as 12=.
            Assert.Contains(expected, Eval(r, command));
        }

        [Fact]
        public void FlnkWritesAHyperlinkField()
        {
            EkRtfReport.EkRtf r = Report();
            // FLNK writes a HYPERLINK field; when the value holds "|", the part before it becomes
            // the shown result and the part after it the link target.
            string rtf = Run(r, Head + @"\\FLNK(u)\\\par}");
            Assert.Contains(@"{\field{\*\fldinst {\lang", rtf);
            Assert.Contains(@" HYPERLINK ""http://x.org"" }}", rtf);
            r = Report();
            r.CreateVar("u", "Site|http://y.org");
            rtf = Run(r, Head + @"\\FLNK(u)\\\par}");
            Assert.Contains(@" HYPERLINK ""http://y.org"" }}", rtf);
            Assert.Matches(@"\{\\fldrslt \\lang\d+ Site\}\}", rtf);
        }

        [Fact]
        public void UserFunctionIsCalledWithItsArgumentsAndTooFewAreRefused()
        {
            EkRtfReport.EkRtf r = Report();
            EkUDFList list = new EkUDFList();
            EkUDF udf = new EkUDF();
            udf.FunctionName = "AddUp";
            udf.ArgMinCount = 2;
            udf.ArgMaxCount = 3;
            int count = 0;
            // The handler reads arguments and sets the result through EkReportVariable; count
            // keeps the argument count of the last call.
            udf.OnCalculate += (sender, e) =>
            {
                count = e.ArgCount;
                double sum = 0;
                for (int i = 0; i < e.ArgCount; i++)
                    sum += ((EkReportVariable)e.Args[i]).AsFloat;
                ((EkReportVariable)e.UDFResult).AsFloat = sum;
            };
            list.Functions.Add(udf);
            r.UDFList = list;
            // The name matches regardless of case; 1 + 5 + 6 = 12 and AddUp(a, n) + 1 = 1 + 5 + 1
            // = 7, the second call setting count to 2.
            Assert.Equal("[12][7]", Eval(r, @"[\addup(1, n, 2 * 3)\][\AddUp(a, n) + 1\]"));
            Assert.Equal(2, count);

            // One argument is below ArgMinCount 2, so the run fails and the message names the
            // minimum.
            Assert.ThrowsAny<Exception>(() => Eval(r, @"\AddUp(1)\"));
            Assert.Equal("Too few arguments of function AddUp (at least 2 expected): AddUp(1)", r.LastErrMsg);
        }
    }
}
