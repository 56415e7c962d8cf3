/*
 * Builds a three-row fruit price table and a title variable, and passes them to an EkRtf report
 * that reads the Fruit.rtf template from beside the executable and writes to the path given as the
 * only argument.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using EkRtfReport;

namespace EkRtfExample
{
    // Fills Fruit.rtf with a small table and writes the report to the file given on the command line
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Any argument count other than one prints the usage line and exits with code 1.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: EkRtfExample <output.rtf>");
                return 1;
            }
            Container container = new Container();
            EkRtf report = new EkRtf(container);

            DataTable fruit = new DataTable("Fruit");
            fruit.Columns.Add("Name", typeof(string));
            fruit.Columns.Add("Price", typeof(double));
            fruit.Rows.Add("Apples", 2.5);
            fruit.Rows.Add("Pears", 3.25);
            fruit.Rows.Add("Plums", 4);
            report.ReportData.Add(fruit, "FRUIT");
            report.CreateVar("Title", "Fruit prices");

            // The template path is resolved against the application's base directory, not the
            // current working directory.
            report.InFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fruit.rtf");
            report.OutFile = Path.GetFullPath(args[0]);
            report.Execute();
            Console.WriteLine("Report written to " + report.OutFile);
            container.Dispose();
            return 0;
        }
    }
}
