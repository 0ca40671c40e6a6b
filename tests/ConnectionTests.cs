/*
 * Checks how Report applies database logons to the connections of a loaded report file. It covers
 * login info given before Load, per-connection overrides, the getters for stored connection
 * fields, comparisons against another server or database, HANA connection strings, and parameters
 * filled from subreport schema relations. Each test builds a report through the TestFiles helpers
 * and then reads either the getters or the text that TestFiles.Export produces. Wherever a test
 * sets logon values, it does so before Load.
 */
using Xunit;

namespace B1CRBridge.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Database-type attribute that marks the report's connection as ODBC (RDO).
        /// </summary>
        private const string ODBC = "<attribute name='QE_DatabaseType' value='ODBC (RDO)' />";
        /// <summary>
        /// A single table, OINV, bound to connection c0.
        /// </summary>
        private const string TABLE = "<table name='OINV' location='OINV' connection='c0' />";
        /// <summary>
        /// An HDB connection whose connection string does not begin with the driver.
        /// </summary>
        private const string HDB = ODBC + "<logon name='Connection String' value='SERVERNODE=hana:30015;DRIVER={HDBODBC};DATABASE=SBO' />";

        [Fact]
        public void LoginTrustedAndNot()
        {
            // With no login info set, the export is expected to show the connection stored in the
            // file, with integrated security off.
            Report report = TestFiles.Load(TestFiles.Report(ODBC, TABLE));
            Assert.Contains("server=dbhost database=SBODemoUS user=manager integrated=False", TestFiles.Export(report));

            report = new Report();
            // The last argument asks for a trusted login: the export is expected to blank the
            // user, turn integrated security on and turn the "SQL Native Client" provider into
            // Provider=sqlncli.
            report.SetLoginInfo("dbhost", "SBODemoUS", "manager", "secret", "SQL Native Client", true);
            report.Load(TestFiles.Report(ODBC, TABLE));
            string text = TestFiles.Export(report);
            Assert.Contains("server=dbhost database=SBODemoUS user= integrated=True", text);
            Assert.Contains("logon Provider=sqlncli", text);
        }

        [Fact]
        public void ConnectionInfoAndCounts()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // The sample Invoice.rpt is expected to report one connection, and the PLD sample
            // none.
            Assert.Equal(1, report.GetMultiConnectionCount2());
            Assert.Equal(1, report.GetMultiConnectionCount(0));
            Assert.Equal(0, TestFiles.Load(TestFiles.Sample("PldInvoice.rpt")).GetMultiConnectionCount2());
            Assert.Equal("dbhost", report.GetConnInfoServerName(0));
            Assert.Equal("SBODemoUS", report.GetConnInfoDBName(0));
            Assert.Equal("manager", report.GetConnInfoUserName(0));
            // Index 1 still yields a stored server, designsrv, while index 2 is expected to give
            // an empty string rather than throw.
            Assert.Equal("designsrv", report.GetConnInfoServerName(1));
            Assert.Equal("", report.GetConnInfoServerName(2));
        }

        [Fact]
        public void AnotherServerOrConnection()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // Three cases: no login at all; the same server (designsrv) with another database,
            // which counts only as another connection; and the same server and database, which
            // counts as neither.
            Assert.True(report.HasAnotherDBServer());
            Assert.True(report.HasAnotherDBConnection());

            report = new Report();
            report.SetLoginInfo("designsrv", "OtherDB", "manager", "secret", "", false);
            report.Load(TestFiles.Sample("Invoice.rpt"));
            Assert.False(report.HasAnotherDBServer());
            Assert.True(report.HasAnotherDBConnection());

            report = new Report();
            report.SetLoginInfo("designsrv", "SBODemoUS", "manager", "secret", "", false);
            report.Load(TestFiles.Sample("Invoice.rpt"));
            Assert.False(report.HasAnotherDBConnection());
        }

        [Fact]
        public void PerConnectionLogonsAtOutput()
        {
            Report report = new Report();
            report.SetDBConnection(0, "srvA", "dbA", "userA", "pwA", false);
            report.SetDBConnection2(1, "srvB", "dbB", "userB", "pwB");
            // This later SetDBConnection for index 1 is expected to leave no trace, so index 1
            // keeps the values from SetDBConnection2. The indented INV1 line belongs to a
            // subreport table.
            report.SetDBConnection(1, "ignored", "ignored", "ignored", "ignored", true);
            report.Load(TestFiles.Sample("Invoice.rpt"));
            string text = TestFiles.Export(report);
            Assert.Contains("Table OINV location=OINV\n  connection type=OLE DB (ADO) server=srvA database=dbA user=userA", text);
            Assert.Contains("  Table INV1 location=INV1\n    connection type=OLE DB (ADO) server=srvB database=dbB user=userB", text);
            Assert.DoesNotContain("ignored", text);
        }

        [Fact]
        public void HdbConnectionFoundWhereverTheDriverStands()
        {
            Report report = new Report();
            report.SetIMCELoginInfo("hana2:30015", "SBO2", "SYSTEM", "hanapw", false);
            // The getters are expected to return the server and database stored in the file, not
            // the SetIMCELoginInfo values. The export instead uses the login values, rebuilds the
            // connection string with DRIVER first and UID/PWD next, and masks the password as ***.
            report.Load(TestFiles.Report(HDB, TABLE, "DRIVER={HDBODBC32};SERVERNODE=hana:30015"));
            Assert.True(report.IsIMCEDataBasedRpt());
            Assert.Equal("hana:30015", report.GetConnInfoServerName(0));
            Assert.Equal("SBO", report.GetConnInfoDBName(0));
            Assert.Equal("SYSTEM", report.GetConnInfoUserName(0));

            string text = TestFiles.Export(report);
            Assert.Contains("server=hana2:30015 database=SBO2 user=SYSTEM", text);
            Assert.Contains("logon Connection String=DRIVER={HDBODBC32};UID=SYSTEM;PWD=***;SERVERNODE=hana2:30015;DATABASE=SBO2", text);
            Assert.DoesNotContain("hanapw", text);
            Assert.False(TestFiles.Load(TestFiles.Sample("Invoice.rpt")).IsIMCEDataBasedRpt());
        }

        [Fact]
        public void HdbReportWithTwoCompanySchemasHasAnotherConnection()
        {
            // The two parameter names differ in the case of MultiCompany, and both are expected to
            // count. The Replace adds inUse='false' to each parameter, and then no other
            // connection is expected.
            string parameters = "<parameter name='Schema1@MultiCompany' /><parameter name='Schema2@multicompany' />";
            Assert.True(TestFiles.Load(TestFiles.Report(HDB, TABLE + parameters)).HasAnotherDBConnection());
            Assert.False(TestFiles.Load(TestFiles.Report(HDB, TABLE + parameters.Replace("' />", "' inUse='false' />"))).HasAnotherDBConnection());
        }

        [Fact]
        public void ApplyDataSourceWithoutCompanyDatabaseGives13()
        {
            Report report = new Report();
            report.SetLoginInfo("dbhost", null, "manager", "secret", "", false);
            report.Load(TestFiles.Report(ODBC, TABLE));
            // A null company database is expected to make ApplyDataSource fail with the message
            // @13.
            Assert.Equal("@13", TestFiles.Error(() => report.ApplyDataSource(1)));
        }

        [Fact]
        public void SchemaAndPackageFromSubreportRelations()
        {
            Report report = TestFiles.Load(TestFiles.Sample("Invoice.rpt"));
            // Relations map the subreport Lines to SBO_DEMO and the main report to MAIN_SCHEMA.
            // Parameter 0 is then expected to read SBO_DEMO, parameter 1 (package) mainschema, and
            // parameter 2 MAIN_SCHEMA.
            report.AddSubreportSchemaRelation("Lines", "SBO_DEMO");
            report.AddSubreportSchemaRelation("[Default_Main_Report]", "MAIN_SCHEMA");
            report.SetSchemaForParam(0);
            report.SetPackageForParam(1);
            report.SetSchemaForParam(2);
            string text = TestFiles.Export(report);
            Assert.Contains("Parameter DocKey@ = SBO_DEMO", text);
            Assert.Contains("Parameter ObjectId@ = mainschema", text);
            Assert.Contains("Parameter UserCode@ = MAIN_SCHEMA", text);
        }
    }
}
