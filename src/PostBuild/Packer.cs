using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using DNA.Utils;

namespace DNA.PostBuild
{
    /// <summary>
    /// Packs the files a host needs beside its executable into one zip, the kind SimpleUpdater
    /// downloads and installs.
    /// </summary>
    public static class Packer
    {
        /// <summary>
        /// The files in the running program's folder, less its own executable and earlier packs.
        /// </summary>
        public static List<string> FindPackableFiles()
        {
            var exe = Assembly.GetEntryAssembly().Location;
            return Directory.GetFiles(Path.GetDirectoryName(exe))
                .Where(f => f != exe && Path.GetExtension(f) != ".zip")
                .ToList();
        }

        /// <summary>
        /// Writes exe and files to the root of a zip beside exe, named after it.
        /// </summary>
        public static void ZipFiles(List<string> files, string exe)
        {
            exe = Path.GetFullPath(exe);
            var zip = Path.ChangeExtension(exe, ".zip");
            File.Delete(zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                foreach (var file in files.Prepend(exe).Distinct())
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
        }

        public static void CleanupFiles(List<string> files)
        {
            foreach (var file in files)
                TryCatch.Try(() => File.Delete(file));
        }
    }
}
