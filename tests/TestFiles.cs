/*
 * Helpers shared by all the tests: unique temp paths, writable copies of samples beside the test
 * binaries, reports written inline, loading with a fixed login, text export, waiting for printed
 * PDFs, running command-line tools and catching error messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using B1CRBridge;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace B1CRBridge.Tests
{
    /// <summary>
    /// Report files and outputs for the tests: copies of the samples, small reports written inline.
    /// </summary>
    internal static class TestFiles
    {
        internal static string NewPath(string extension)
        {
            // The GUID in "N" form gives 32 hex digits without hyphens, so paths from different
            // calls don't collide.
            return Path.Combine(Path.GetTempPath(), "b1crtest-" + Guid.NewGuid().ToString("N") + extension);
        }

        internal static string Sample(string name)
        {
            // Tests rewrite or save over reports, so each test works on its own copy rather than
            // the sample itself.
            string copy = NewPath(".rpt");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), copy);
            return copy;
        }

        /// <summary>
        /// A report with one connection whose attributes and logon properties are given as XML, its
        /// tables, and any other elements.
        /// </summary>
        internal static string Report(string connection, string content, string server = "designsrv")
        {
            string file = NewPath(".rpt");
            // The report is A4 portrait with format version 14.2. Its one connection, c0, carries
            // design-time server, database and user values, and only the server can be chosen per
            // call.
            File.WriteAllText(file, "<report title='Test' major='14' minor='2'><print orientation='Portrait' paperSize='9' contentWidth='11000' contentHeight='15000' />"
                + "<connection id='c0' server='" + server + "' database='DesignDB' user='sa'>" + connection + "</connection>" + content + "</report>");
            return file;
        }

        internal static Report Load(string file)
        {
            Report report = new Report();
            // The login is set before Load, and exports of loaded samples then show dbhost,
            // SBODemoUS and manager.
            report.SetLoginInfo("dbhost", "SBODemoUS", "manager", "secret", "SQL Server Native Client 11.0", false);
            report.Load(file);
            return report;
        }

        internal static string Export(Report report)
        {
            string output = NewPath(".txt");
            report.ExportToTXT(output);
            return File.ReadAllText(output);
        }

        /// <summary>
        /// Runs a print and returns the PDF file that the default cups-pdf queue makes of it.
        /// </summary>
        internal static string Printed(Action print)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(folder);
            // Tests run one at a time because of the assembly attribute above, which matters here
            // because a new PDF is detected by counting the files in one shared folder.
            int before = Directory.GetFiles(folder).Length;
            print();
            // Waits up to 300 times 100 ms, which is 30 seconds, for the file count to grow, then
            // takes the newest file by write time.
            for (int i = 0; i < 300 && Directory.GetFiles(folder).Length == before; i++)
            {
                Thread.Sleep(100);
            }
            string pdf = Directory.GetFiles(folder).OrderBy(f => File.GetLastWriteTime(f)).Last();
            // size starts at -1, so the loop runs at least once. It ends when two readings 300 ms
            // apart agree, so the queue has stopped growing the file.
            for (long size = -1; size != new FileInfo(pdf).Length; Thread.Sleep(300))
            {
                size = new FileInfo(pdf).Length;
            }
            return pdf;
        }

        internal static string Run(string program, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe can't leave
            // the tool blocked.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        internal static string PdfText(string pdf)
        {
            // With "-" as the output file, pdftotext writes the text to standard output, where Run
            // collects it.
            return Run("pdftotext", "-layout \"" + pdf + "\" -");
        }

        internal static string Error(Action action)
        {
            // Any exception type passes, and the tests compare only its message.
            return Assert.ThrowsAny<Exception>(action).Message;
        }
    }
}
