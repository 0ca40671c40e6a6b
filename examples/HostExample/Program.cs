/*
 * Runs one report from the command line through the bridge's Report. It sets a SQL Server login,
 * loads the report file, applies an optional document layout and any parameter values, and feeds
 * sample lines when the layout has a PLD data source. It then previews, prints or exports by file
 * extension, and closes the report. Options are matched by exact text anywhere in args, and each
 * takes a fixed number of values after it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using B1CRBridge;
using B1CRBridge.PLD.MetaData;

namespace HostExample
{
    /// <summary>
    /// Does the host client's part: login, load, document layout and parameters, PLD lines, then
    /// export, preview or print.
    /// Usage: HostExample report output [--login server db user password] [--doc key type user]
    ///        [--param name=value]... [--preview] [--print]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Report report = new Report();
            // Without --login the four values fall back to a local demo login; with it, the next
            // four arguments are server, database, user and password, in that order.
            string[] login = Option(args, "--login", 4) ?? new string[] { "localhost", "SBODemoUS", "manager", "secret" };
            report.SetLoginInfo(login[0], login[1], login[2], login[3], "SQL Server Native Client 11.0", false);
            // The report path is args[0] and is read without a check, so an empty command line
            // throws IndexOutOfRangeException here.
            report.Load(args[0]);

            string[] doc = Option(args, "--doc", 3);
            if (doc != null)
            {
                report.SetDocumentLayoutParams(doc[0], doc[1], doc[2], false);
            }
            // The loop stops one short of the end so args[i + 1] always exists; a trailing
            // "--param" is ignored. Splitting into at most two parts keeps later '=' in the value:
            // "a=b=c" gives name "a" and value "b=c". An argument with no '=' yields one part, and
            // pair[1] throws.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--param")
                {
                    string[] pair = args[i + 1].Split(new char[] { '=' }, 2);
                    report.SetParameterValue(pair[0], pair[1]);
                }
            }

            // Sends one page-header line (slave 0) and two repeat-area detail lines (slave 1)
            // between PldStart and PldEnd.
            if (report.IsContainPldDataSource())
            {
                Console.WriteLine("PLD layout: " + report.PldGetReportHeader().DocName);
                report.PldStart();
                FeedLine(report, PLDSection.pageHeader, 0, "header");
                FeedLine(report, PLDSection.repeatAreaDetail, 1, "line 1");
                FeedLine(report, PLDSection.repeatAreaDetail, 1, "line 2");
                report.PldEnd();
            }

            if (Array.IndexOf(args, "--preview") >= 0)
            {
                report.PrintPreview();
                report.ShowViewer();
                // Application.Run blocks until the viewer window closes, so Close below runs only
                // after that.
                Application.Run(report.GetViewerWindow());
            }
            else if (Array.IndexOf(args, "--print") >= 0)
            {
                report.Print();
            }
            else
            {
                // The output path args[1] is read only on this branch, so preview and print runs
                // need no second argument.
                Export(report, args[1]);
            }
            report.Close();
        }

        static void FeedLine(Report report, int section, int slave, string text)
        {
            report.PldLineStart(section, slave, 1);
            for (int i = 0; i < report.PldGetItemCount(); i++)
            {
                IRitm item = report.PldGetItem(i);
                report.PldLineData(item.ApplID, text + " item " + item.ApplID, 0, 0, "", 0);
            }
            report.PldLineEnd();
        }

        /// <summary>
        /// The extension is compared case-insensitively, so "out.DOC" exports DOC; an unknown or
        /// missing extension, as in "out", gives PDF.
        /// </summary>
        static void Export(Report report, string output)
        {
            switch (Path.GetExtension(output).ToLowerInvariant())
            {
                case ".doc": report.ExportToDOC(output); break;
                case ".xls": report.ExportToXLS(output); break;
                case ".xml": report.ExportToXML(output); break;
                case ".txt": report.ExportToTXT(output); break;
                default: report.ExportToPDF(output); break;
            }
        }

        /// <summary>
        /// Returns the count values after the first occurrence of name, or null when it is absent;
        /// fewer than count following values make Array.Copy throw ArgumentException.
        /// </summary>
        static string[] Option(string[] args, string name, int count)
        {
            int at = Array.IndexOf(args, name);
            if (at < 0)
            {
                return null;
            }
            string[] values = new string[count];
            Array.Copy(args, at + 1, values, 0, count);
            return values;
        }
    }
}
