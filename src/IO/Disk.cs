using System;
using System.IO;
using System.Reflection;

namespace DNA.IO
{
    public static class Disk
    {
        /// <summary>
        /// With relativeToBinary the path is resolved against the running binary's folder,
        /// otherwise against the current directory.
        /// </summary>
        public static string MapPath(string path, bool relativeToBinary)
        {
            if (relativeToBinary)
                path = Path.Combine(TryGetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", path);
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// The folder of path, or null where there is none.
        /// </summary>
        public static string TryGetDirectoryName(string path)
        {
            try
            {
                var directory = Path.GetDirectoryName(path);
                return string.IsNullOrEmpty(directory) ? null : directory;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
