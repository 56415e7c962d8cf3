using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EkRtfReport;

namespace EkRtf.Tests
{
    // Runs templates through EkRtf as a caller does and reads back what it wrote
    internal static class TestReport
    {
        public static EkRtfReport.EkRtf New()
        {
            // A Container is the owner, as a designer would give.
            return new EkRtfReport.EkRtf(new Container());
        }

        // Executes the template into a file and returns the RTF written
        public static string Run(EkRtfReport.EkRtf report, string template)
        {
            // The files are deleted even when Execute throws.
            string inFile = Path.GetTempFileName(), outFile = Path.GetTempFileName();
            try
            {
                // Latin-1 maps bytes 0–255 to chars one for one, so the template and the output
                // round-trip byte for byte.
                File.WriteAllText(inFile, template, Encoding.GetEncoding(28591));
                report.InFile = inFile;
                report.OutFile = outFile;
                report.Execute();
                return File.ReadAllText(outFile, Encoding.GetEncoding(28591));
            }
            finally
            {
                File.Delete(inFile);
                File.Delete(outFile);
            }
        }

        // The text of an RTF document: control words, groups and line breaks removed, \uN decoded
        public static string Text(string rtf)
        {
            rtf = Regex.Replace(rtf, "[\r\n]", "");
            // Drops {\* ...} groups without nested groups, and the table and info groups with one
            // level of nesting.
            rtf = Regex.Replace(rtf, @"\{\\\*[^{}]*\}|\{\\(fonttbl|colortbl|stylesheet|info)(\{[^{}]*\}|[^{}])*\}", "");
            rtf = Regex.Replace(rtf, @"\\u(-?\d+)\??", m => ((char)short.Parse(m.Groups[1].Value)).ToString());
            rtf = Regex.Replace(rtf, @"\\(par|line|row)\b ?", "\n");
            rtf = Regex.Replace(rtf, @"\\cell\b ?", "|");
            // An escaped {, } or \ gives the character; other control words, with their parameter
            // and one space, and bare braces give nothing; \' escapes are not decoded.
            return Regex.Replace(rtf, @"\\([{}\\])|\\[a-z]+-?\d* ?|[{}]", m => m.Groups[1].Value);
        }

        public const string Head = @"{\rtf1\ansi\deff0{\fonttbl{\f0\froman Times;}{\f1\fswiss Arial;}}{\colortbl;\red255\green0\blue0;}{\info{\title Tpl}}\f0 ";
    }
}
