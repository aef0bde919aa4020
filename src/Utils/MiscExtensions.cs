/*
 * Small general-purpose extension helpers. They cover first-letter capitalisation, a quoted
 * process command line, a chain of boolean attempts, PEM text for a certificate, a timing wrapper
 * that logs elapsed time, and an indexed loop.
 */
using DefLogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace DNA.Utils
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string input)
        {
            // Null or empty input throws instead of returning the input unchanged.
            if (String.IsNullOrEmpty(input))
                throw new ArgumentException("ARGH!");
            // Only the first character changes, so "hello world" becomes "Hello world".
            return input.First().ToString().ToUpper() + input.Substring(1);
        }
    }
    public static class Misc
    {
        public static string GetCMD(this Process p)
        {
            // The arguments are wrapped in one pair of quotes as a single string, so "a.exe" with
            // "x y" gives "a.exe" "x y".
            return $"\"{p.StartInfo.FileName}\" \"{p.StartInfo.Arguments}\"";
        }

        /// <summary>
        /// Returns true as soon as b or any delegate yields true, and no later delegate runs. A
        /// delegate that throws counts as false, and the chain goes on. For example,
        /// false.TryMany(throwing, () =&gt; true, third) returns true without calling third. If b
        /// is already true, no delegate runs.
        /// </summary>
        public static Boolean TryMany(this bool b, params Func<bool>[] a)
        {
            bool ret = b;
            for (int i = 0; i < a.Length; i++)
            {
                try
                {
                    if (ret)
                        break;
                    ret = a[i]();
                }
                catch (Exception)
                { }
            }
            return ret;
        }

        public static string ExportToPEM(this System.Security.Cryptography.X509Certificates.X509Certificate cert)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            // The DER bytes are Base64-encoded with line breaks inserted every 76 characters,
            // between the PEM header and footer.
            builder.AppendLine(
                Convert.ToBase64String(cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert),
                Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");

            return builder.ToString();
        }


        /// <summary>
        /// Runs act once and logs details followed by the elapsed milliseconds, tagged with the
        /// caller's file, member and line. If act throws, nothing is logged.
        /// </summary>
        public static T Bench<T>(this Func<T> act, string details = null, [CallerFilePath]string file = "", [CallerMemberName]  string member = "", [CallerLineNumber] int line = 0)
        {
            Stopwatch sw = Stopwatch.StartNew();
            T ret = act();
            Log.O($"{details} {sw.ElapsedMilliseconds}", file, member, line);

            return ret;
        }

        /// <summary>
        /// The delegate gets a zero-based index and the item, and its return value is ignored. The
        /// result is the number of items visited.
        /// </summary>
        public static int For<T>(this IEnumerable<T> list, Func<int, T, T> act)
        {
            int i = 0;
            foreach (T t in list)
            {
                act(i, t);
                i++;
            }
            return i;
        }

    }
}
