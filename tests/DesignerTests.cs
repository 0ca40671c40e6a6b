using System;
using System.IO;
using System.Threading;
using CrystalDecisions.CrystalReports.Engine;
using Microsoft.Win32;
using Xunit;

namespace B1CRBridge.Tests
{
    public class DesignerTests
    {
        private const string SUITE_KEY = @"SOFTWARE\SAP BusinessObjects";
        /// <summary>
        /// Ensures exactly one trailing slash, so that FOLDER + "crw32.exe" forms a path.
        /// </summary>
        private static readonly string FOLDER = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        private static readonly string LOG = FOLDER + "crw32.log";

        private static string DesignerOutput()
        {
            // Polls up to 200 × 50 ms = 10 s for the designer to create its log, then waits 200 ms
            // more for the write to finish. Deleting the log means the next call waits for a fresh
            // one.
            for (int i = 0; i < 200 && !File.Exists(LOG); i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(200);
            string output = File.ReadAllText(LOG);
            File.Delete(LOG);
            return output;
        }

        [Fact]
        public void NewAndEditStartTheRegisteredDesigner()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SUITE_KEY + @"\Suite XI 4.0\Crystal Reports"))
            {
                key.SetValue("CommonFiles", FOLDER);
            }
            try
            {
                File.Delete(LOG);
                Assert.Equal(FOLDER + "crw32.exe", Designer.GetDesignerPathName(false));
                // With the second argument false, only the folder is expected, without the program
                // name.
                Assert.Equal(FOLDER, Designer.GetDesignerPathName(false, false));
                Designer designer = new Designer();
                designer.SetEnvironment("B1_DESIGNER_TEST", "42");
                designer.NewReport();
                string output = DesignerOutput();
                Assert.Contains("crw32 opening: (new report)", output);
                Assert.Contains("env B1_DESIGNER_TEST=42", output);

                string file = TestFiles.Report("<attribute name='QE_DatabaseType' value='ODBC (RDO)' />", "<table name='OINV' location='OINV' connection='c0' />");
                // EditReport is expected to write the new logon into the report file itself, which
                // the ReportDocument load below checks.
                new Designer().EditReport(file, "newsrv", "NewDB", "newuser", "newpw", "", false);
                Assert.Contains("crw32 opening: " + file, DesignerOutput());
                ReportDocument edited = new ReportDocument();
                edited.Load(file);
                Assert.Equal("newsrv", edited.DataSourceConnections[0].ServerName);
                Assert.Equal("NewDB", edited.DataSourceConnections[0].DatabaseName);
                Assert.Equal("newuser", edited.DataSourceConnections[0].UserID);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(SUITE_KEY);
            }
        }

        [Fact]
        public void WithoutDesignerNoDesignerError()
        {
            // With no key registered, passing false gives an empty path and passing true raises
            // the not-installed error. NewReport is expected to raise that error too.
            Assert.Equal("", Designer.GetDesignerPathName(false));
            Assert.Equal("The report designer is not installed.", TestFiles.Error(() => Designer.GetDesignerPathName(true)));
            Assert.Equal("The report designer is not installed.", TestFiles.Error(() => new Designer().NewReport()));
        }
    }
}
