using System;
using Microsoft.Win32;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.CrystalReports.Engine;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace B1CRBridge
{
    /// <summary>
    /// Designer is for creating and editing a Crystal Report file through the Crystal Reports designer.
    /// </summary>
    [ComVisible(false)]
    public class Designer
    {
        /// <summary>
        /// A single Process is kept so that variables set through SetEnvironment apply when the
        /// designer is started.
        /// </summary>
        private System.Diagnostics.Process process = new Process();

        /// <summary>
        /// Creates a new instance of Designer class
        /// </summary>
        public Designer()
        {
        }

        /// <summary>
        /// Create a blank report.
        /// This method starts a process to run Crystal Report Designer.
        /// </summary>
        public void NewReport()
        {
            //no report file creates a blank report.
            CreateProcess(null);
        }

        /// <summary>
        /// Edits an existing report.
        /// The report's connection info is changed first, then a process to run Crystal Report Designer is started.
        /// </summary>
        /// <param name="reportFile">full path + filename of .rpt file</param>
        /// <param name="DBServerName">database server name</param>
        /// <param name="CompanyDBName">company database name</param>
        /// <param name="DBUserName">database user name</param>
        /// <param name="DBPassword">database password</param>
        /// <param name="DBDriver">database driver</param>
        /// <param name="UseTrusted">whether to use a trusted connection</param>
        public void EditReport(string reportFile, string DBServerName, string CompanyDBName, string DBUserName, string DBPassword, string DBDriver, bool UseTrusted)
        {
            // Connection info is written into the file before the designer opens it, so the
            // designer sees the new login.
            ChangeConnectionInfo( reportFile, DBServerName, CompanyDBName, DBUserName, DBPassword, DBDriver, UseTrusted );

            CreateProcess(reportFile);
        }

        /// <summary>
        /// Must be called before NewReport or EditReport to affect the started designer.
        /// </summary>
        public void SetEnvironment(string var, string str)
        {
            process.StartInfo.EnvironmentVariables[var] = str;
        }

        /// <summary>
        /// call GetDesignerPathName( bCheckCR2008, true );
        /// </summary>
        /// <param name="bCheckCR2008">if true, check CR2008 when check designer CR XI 4.0 fail.</param>
        /// <returns>crw32.exe full path + file name</returns>
        public static string GetDesignerPathName(bool bCheckCR2008)
        {
            return GetDesignerPathName(bCheckCR2008, true);
        }

        /// <summary>
        /// Get designer executable file
        /// The detailed logic is as below:
        /// 1. Try to find out the installation path of Crystal Reports (SAP BusinessObjects Suite XI 4.0).
		/// 2. If not found, check whether CR2008 is installed if the paramter bCheckCR2008 is set as true
        /// 3. The path is the value of "CommonFiles" under the "Crystal Reports" key of the suite;
        ///    crw32.exe is appended if isGetEXE is true.
        /// </summary>
        /// <param name="bCheckCR2008">if true, check CR2008 when check designer CR XI 4.0 fail.</param>
        /// <param name="isGetEXE">is get exe file or only the installation path</param>
        /// <returns>crw32.exe full path + file name</returns>
        public static string GetDesignerPathName(bool bCheckCR2008, bool isGetEXE)
        {
            string key1 = @"SOFTWARE\SAP BusinessObjects";  
            string key2 = "Suite XI 4.0";   

            // first, try to find CR XI 4.0 from registry
            string commonFilesPathName = GetCRInstalledPath(key1, key2, isGetEXE);

			// if designer not found, try to find from registry of CR2008
			if (string.IsNullOrEmpty(commonFilesPathName) && bCheckCR2008)
			{
                key1 = @"SOFTWARE\Business Objects";
                key2 = "Suite 12.0";

                commonFilesPathName = GetCRInstalledPath(key1, key2, isGetEXE);
				if (string.IsNullOrEmpty( commonFilesPathName ))
				{
                    throw new Exception(Errors.CRViewer_NoDesigner);
				}
			}			

            return commonFilesPathName;
        }

        private static string GetCRInstalledPath(string subKey, string regKey, bool isGetEXE)
        {
            string valueStr = string.Empty;
            RegistryKey softKey = Registry.LocalMachine.OpenSubKey(subKey);
            if (softKey != null)
            {
                string[] subKeys = softKey.GetSubKeyNames();
                foreach (string key in subKeys)
                {
                    if (string.Equals(key, regKey, StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // A missing "Crystal Reports" subkey throws NullReferenceException
                            // here, which is logged and leaves valueStr as it was.
                            valueStr = softKey.OpenSubKey(key + "\\Crystal Reports").GetValue("CommonFiles") + "";
                            if (isGetEXE)
	                        {
                                // The executable name is appended directly, so CommonFiles is
                                // expected to end with a path separator.
                                valueStr += "crw32.exe";
	                        }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException("", ex);
                        }
                    }
                }
                softKey.Close();
            }
            return valueStr;
        }

        /// <summary>
        /// create a new process
        /// </summary>
        /// <param name="arguments">paramteter string</param>
        private void CreateProcess(string arguments)
        {
            string pathname = GetDesignerPathName( true );
            
            process.StartInfo.FileName = pathname;
            // Quoting keeps a path with spaces as one argument; for a null argument this passes an
            // empty quoted string.
            process.StartInfo.Arguments = "\"" + arguments + "\"";
            process.StartInfo.UseShellExecute = false;

            if( !process.Start() )
            {
                throw new Exception( Errors.CRViewer_Launch  );
            }
        }

        private void ChangeConnectionInfo(string reportFile, string DBServerName, string CompanyDBName, string DBUserName, string DBPassword, string DBDriver, bool UseTrusted)
        {
            // Login info must be set before Load so it is used when the data source is applied.
            Report report = new Report();
            report.SetLoginInfo(DBServerName, CompanyDBName, DBUserName, DBPassword, DBDriver, UseTrusted);
            report.Load(reportFile);
            // Reports that use another database connection keep their own data source.
            if (!report.HasAnotherDBConnection())
            {
                report.ApplyDataSource((int)RptLoadTime.crDesignTime);
            }
            // The file is overwritten in place with the new connection info.
            report.SaveAs(reportFile);
        }
    }
}
