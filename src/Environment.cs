using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace DNA
{
    public static class Environment
    {
        /// <summary>
        /// The link time written in the assembly's PE header, in the given zone, local when null.
        /// </summary>
        public static DateTime GetLinkerTime(Assembly assembly, TimeZoneInfo target = null)
        {
            var buffer = new byte[2048];
            using (var stream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, buffer.Length);
            // The PE header's offset stands at 0x3C; the link time, seconds since 1970 UTC, 8 bytes into it.
            var header = BitConverter.ToInt32(buffer, 0x3C);
            var seconds = BitConverter.ToInt32(buffer, header + 8);
            var linkTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds);
            return TimeZoneInfo.ConvertTimeFromUtc(linkTime, target ?? TimeZoneInfo.Local);
        }

        /// <summary>
        /// ReflectionContext first came with .NET 4.5.
        /// </summary>
        public static bool IsNet45OrNewer()
        {
            return Type.GetType("System.Reflection.ReflectionContext", false) != null;
        }

        public static bool IsAdministrator()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
