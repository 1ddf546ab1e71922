/*
 * Writes profile data into cache files under the program folder, and works out where that folder
 * is. The two static loaders follow the same flow and differ only in subfolder and extension:
 * Success files get .spcs and Failed files get .spcf. Each loader builds its path from
 * ExecutionPath, creates any missing folders, wraps the text in a TV element and returns the full
 * path. Any exception is turned into null. The constructor only stores its three values.
 */
using System;
using System.Reflection;
using System.Data.SqlClient;
using System.IO;
using DDEngine;

namespace SharePointOTF
{
    /// <summary>
    /// DB Manager class for SharePoint.
    /// </summary>
    public class SPDbManager
    {
        #region Constructor

        public SPDbManager(string centralizedSqlConnectionString, string computerUserName, string computerPassword)
        {
            _centralizedConnectionString = centralizedSqlConnectionString;
            _computerUserName = computerUserName;
            _computerPassword = computerPassword;
        }

        #endregion Constructor

        #region Properties
        private string _centralizedConnectionString { get; set; }
        private string _computerUserName { get; set; }
        private string _computerPassword { get; set; }
        #endregion Properties

        #region Methods Collcetion

        // Writes the content into a new file in the profile's success cache folder and returns its path, or null on failure.
        public static string LoadSPDataSuccessIntoFile(string interimFileContent, string strProfileName, string extension = ".dag")
        {
            // The extension parameter is replaced before use, so every success file ends in .spcs
            // whatever the caller passes.
            extension = ".spcs";
            // GetRandomFileName gives a name such as abcdefgh.xyz; dropping the dot leaves an
            // 11-character stem, and .spcs is appended to it.
            string datafile = System.IO.Path.GetRandomFileName().Replace(".", "") + extension;
            string strCacheDir;
            try
            {


                // ExecutionPath is read inside the try, so a failure there also yields null.
                // Example: executable folder C:\App and profile P give
                // C:\App\DDCModule\SPCache\P\Success\.
                strCacheDir = ExecutionPath + @"\DDCModule\SPCache\" + strProfileName + @"\Success\";
                if (!Directory.Exists(strCacheDir))
                {
                    Directory.CreateDirectory(strCacheDir);
                }
                // The content goes unescaped between <TV> and </TV>, and a file of the same name
                // would be overwritten.
                System.IO.File.WriteAllText(strCacheDir + datafile, "<TV>" + interimFileContent + "</TV>");
                return strCacheDir + datafile;
            }
            catch
            {
                // Every exception, from building the path to writing the file, ends here, so
                // callers must treat null as failure.
                return null;
            }


        }

        // Writes the content into a new file in the profile's failed cache folder and returns its path, or null on failure.
        public static string LoadSPDataFailedIntoFile(string interimFileContent, string strProfileName, string extension = ".dag")
        {
            // Same flow as the success loader, but the extension is forced to .spcf and the folder
            // is Failed.
            extension = ".spcf";
            string datafile = System.IO.Path.GetRandomFileName().Replace(".", "") + extension;
            string strCacheDir;
            try
            {
                strCacheDir = ExecutionPath + @"\DDCModule\SPCache\" + strProfileName + @"\Failed\";

                if (!Directory.Exists(strCacheDir))
                {
                    Directory.CreateDirectory(strCacheDir);
                }
                System.IO.File.WriteAllText(strCacheDir + datafile, "<TV>" + interimFileContent + "</TV>");
                return strCacheDir + datafile;
            }
            catch
            {
                return null;
            }
        }

        public static string ExecutionPath
        {
            get
            {

                string strAssemblyLocation = Assembly.GetEntryAssembly().Location;

                // Location is a file path, so trimming trailing backslashes normally leaves it
                // unchanged.
                string parentPath = strAssemblyLocation.TrimEnd(new char[] { '\\' });
                // Adding a backslash makes GetParent treat the executable itself as a folder:
                // C:\App\Tool.exe\ gives C:\App\Tool.exe, so Parent below is C:\App, the folder
                // that holds the executable.
                DirectoryInfo parentDir = Directory.GetParent((parentPath.EndsWith(@"\") ? parentPath : (parentPath + @"\")));

                string parentDirPath = parentDir.Parent.FullName;
                return parentDirPath;

            }

        }
        #endregion
    }
}
