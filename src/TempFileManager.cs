/*
 * Hands out one GUID-named XML path in the TEMP folder per instance and deletes that file on
 * Close; every call is logged at Info level.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace B1CRBridge
{
    [ComVisible(false)]
    public class TempFileManager
    {
        String pldXmlFile = null;

        public TempFileManager()
        {
            Logger.LogInfo("Constructor TempFileManager()");
        }

        public String GetTempFolder()
        {
            Logger.LogInfo("TempFileManager:GetTempFolder()");
            string tempFolder = Environment.GetEnvironmentVariable("TEMP");
            // Guarantees a trailing backslash so file names can be appended directly.
            if (!tempFolder.EndsWith("\\")) tempFolder += "\\";
            return tempFolder;
        }

        public String GetPldXmlFile()
        {
            Logger.LogInfo("TempFileManager:GetPldXmlFile()");
            // The path is built once and reused; only the name is made here, the file itself is
            // not written.
            if (pldXmlFile != null)
            {
                return pldXmlFile;
            }
            else
            {
                pldXmlFile = GetTempFolder() + System.Guid.NewGuid().ToString() + ".xml";
                return pldXmlFile;
            }
        }

        private void DeleteFile(String filename)
        {
            Logger.LogInfo("TempFileManager:DeleteFile({0})", filename);
            try
            {
                if (filename != null)
                {
                    File.Delete(filename);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(string.Format("TempFileManager:DeleteFile({0}), failed to delete file", filename), e);
            }
        }

        /// <summary>
        /// Deleting a missing file or a null path does nothing; other failures are logged, not
        /// thrown, and the stored path is kept afterwards.
        /// </summary>
        public void Close()
        {
            Logger.LogInfo("TempFileManager:Close()");
            DeleteFile(pldXmlFile);
        }
    }
}
