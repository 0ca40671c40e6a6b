/*
 * Runs HostExample.exe under mono as a separate process, with USERPROFILE pointing to a fresh
 * folder, then checks its output file and the bridge's log beneath that profile. The log settings
 * come from a current-user registry key, which the first test writes and deletes in finally. The
 * second test runs without that key and expects only non-Info lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace B1CRBridge.Tests
{
    public class HostExampleTests
    {
        private const string LOG_KEY = @"Software\SAP\SAP Business One\CRBridge\Log";

        internal static string RunHost(string profile, params string[] args)
        {
            // Only the executable path is quoted; the remaining arguments are joined with single
            // spaces.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostExample.exe") + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // The log folder is derived from this profile, so every test gets a log of its own.
            start.EnvironmentVariables["USERPROFILE"] = profile;
            using (Process host = Process.Start(start))
            {
                // Reads all the output before WaitForExit, so a full stdout pipe cannot stall the
                // child. A non-zero exit fails the test.
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
                return output;
            }
        }

        [Fact]
        public void HostExportsPldDataAndLogsUnderUserProfileAtTheRegistryLevel()
        {
            string profile = TestFiles.NewPath("");
            Directory.CreateDirectory(profile);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LOG_KEY))
            {
                // Level Info makes Info lines appear. MaxFileSize 1 and MaxFileNumber 3 are
                // expected to make the second run below roll the log over into B1CRBridgeLog0.txt.
                key.SetValue("Level", "Info");
                key.SetValue("MaxFileSize", 1);
                key.SetValue("MaxFileNumber", 3);
            }
            try
            {
                string output = TestFiles.NewPath(".pdf");
                string report = TestFiles.Sample("PldInvoice.rpt");
                Assert.Contains("PLD layout: PLD Invoice", RunHost(profile, report, output));
                Assert.Contains("row _Section=RAD1; _Line=2; _Page=1; _Order=3; F_1=line 2 item 1", File.ReadAllText(output));
                RunHost(profile, report, output);

                string logFolder = Path.Combine(profile, "local settings/application data/sap/sap business one/log/businessone");
                // The log is read as UTF-16 (Encoding.Unicode) and is expected to begin with a
                // tab-separated header.
                string log = File.ReadAllText(Path.Combine(logFolder, "B1CRBridgeLog.txt"), Encoding.Unicode);
                Assert.StartsWith("Time\t\tLevel\tDescription", log);
                Assert.Contains("\tInfo\tReport:Load(" + report + ")", log);
                Assert.True(File.Exists(Path.Combine(logFolder, "B1CRBridgeLog0.txt")));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(LOG_KEY);
            }
        }

        [Fact]
        public void WithoutRegistrySettingsOnlyErrorsAreLogged()
        {
            string profile = TestFiles.NewPath("");
            Directory.CreateDirectory(profile);
            RunHost(profile, TestFiles.Sample("Invoice.rpt"), TestFiles.NewPath(".txt"), "--doc", "7", "17", "manager");
            string log = File.ReadAllText(Path.Combine(profile, "local settings/application data/sap/sap business one/log/businessone/B1CRBridgeLog.txt"), Encoding.Unicode);
            // Without the registry key, no line at Info level is expected.
            Assert.DoesNotContain("\tInfo\t", log);
        }
    }
}
