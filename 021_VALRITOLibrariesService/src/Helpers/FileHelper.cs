/*
 * Reads HTML templates from a Templates folder beside the running executable, and packs files
 * whose names match a log pattern, plus an info text, into an in-memory ZIP. GenerateZipAsStream
 * gets its files from GetLogFiles, copies each into an archive entry, adds info.txt, then rewinds
 * the stream for the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace VALRITO.Libraries.Service.Helpers
{
    /// <summary>
    /// Defines shortcuts to commonly used file related methods & actions
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Returns empty for a null or empty name; otherwise reads, for example, "Welcome" from
        /// &lt;exe dir&gt;\Templates\Welcome.html.
        /// </summary>
        internal static string LoadTemplate(string templateName)
        {
            if (String.IsNullOrEmpty(templateName))
            {
                return String.Empty;
            }

            var templatePath = Path.Combine(
                Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName),
                "Templates",
                $"{templateName}.html");

            if (!File.Exists(templatePath))
            {
                throw new FileNotFoundException($"Template {templatePath} could not be found.");
            }

            return File.ReadAllText(templatePath);
        }

        private static List<FileInfo> GetLogFiles(string folderPath, string regExFilter)
        {
            var returnValue = new List<FileInfo>();
            var d = new DirectoryInfo(folderPath);
            FileInfo[] Files = d.GetFiles();
            foreach (FileInfo file in Files)
            {
                // Only top-level file names are tested, case-insensitively; subfolders are not
                // searched.
                if (System.Text.RegularExpressions.Regex.IsMatch(file.Name, regExFilter, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace))
                {
                    returnValue.Add(file);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Creates a ZIP archive in memory based on Log files from the specified folder path.
        /// </summary>
        public static Stream GenerateZipAsStream(string folderPath, string infoText)
        {
            MemoryStream msZip = new MemoryStream();

            // leaveOpen is true so msZip stays usable after the archive is disposed and has
            // written its central directory.
            using (ZipArchive zip = new ZipArchive(msZip, ZipArchiveMode.Create, true))
            {

                // Matches diagnostic.log.json and one-digit copies such as diagnostic.log.json.3,
                // but not diagnostic.log.json.10.
                string regExFilter = @"^diagnostic\.log\.json(\.[0-9])?$";
                foreach (var currentFile in GetLogFiles(folderPath, regExFilter))
                {
                    var zipItem = zip.CreateEntry(currentFile.Name);

                    // FileShare.ReadWrite allows reading while another process still holds the
                    // file open for writing.
                    using (FileStream file = new FileStream(currentFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (Stream zipFileStream = zipItem.Open())
                        file.CopyTo(zipFileStream);
                }

                var readmeItem = zip.CreateEntry("info.txt");
                using (StreamWriter streamWriter = new StreamWriter(readmeItem.Open()))
                {
                    streamWriter.Write(infoText);
                }
            }

            // Rewinds so the caller reads from the start; the caller must dispose the stream.
            msZip.Position = 0;
            return msZip;
        }
    }
}
