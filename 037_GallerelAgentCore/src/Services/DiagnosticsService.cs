/*
 * Builds a zip in memory with a short Diagnostics.txt and a copy of each distinct log file that
 * exists, then returns its bytes as a Transfer. The type argument is used only for the assembly
 * name and version.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using log4net.Appender;
using VALRITO.Models.Generic.File;

namespace Gallerel.Agent.Core.Services
{
    /// <summary>
    /// Collects the files of every log4net file appender into one zip for troubleshooting.
    /// </summary>
    public class DiagnosticsService : IDiagnosticsService
    {
        public Task<Transfer> GetDiagnosticFile(Type type)
        {
            var assemblyName = type.Assembly.GetName();
            using var stream = new MemoryStream();

            // leaveOpen is true so the MemoryStream survives the archive's disposal, which writes
            // the zip's central directory. For that reason the bytes are taken only after this
            // block.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // Disposing the writer closes the entry. In Create mode only one entry may be open
                // at a time, so this must happen before the log entries are created.
                using (var writer = new StreamWriter(zip.CreateEntry("Diagnostics.txt").Open()))
                {
                    writer.WriteLine($"Assembly: {assemblyName.Name} {assemblyName.Version}");
                    writer.WriteLine($"Machine: {Environment.MachineName}");
                    writer.WriteLine($"Created: {DateTimeOffset.Now:o}");
                }

                // Paths are de-duplicated, so several appenders on one file add it only once.
                // Configured files that do not exist yet are skipped.
                var logFiles = LogManager.GetAllRepositories().SelectMany(r => r.GetAppenders()).OfType<FileAppender>()
                    .Select(a => a.File).Where(File.Exists).Distinct();
                foreach (var logFile in logFiles)
                {
                    // The appender keeps its file open, so it is read with shared access.
                    using var source = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // Entries are named by file name only. Each entry closes at the end of its
                    // loop pass, before the next one is created.
                    using var target = zip.CreateEntry(Path.GetFileName(logFile)).Open();
                    source.CopyTo(target);
                }
            }

            var content = stream.ToArray();
            return Task.FromResult(new Transfer
            {
                Name = $"{assemblyName.Name}.Diagnostics.zip",
                ContentType = "application/zip",
                Size = content.Length,
                Content = content,
                Format = FileFormat.ZIP
            });
        }
    }
}
