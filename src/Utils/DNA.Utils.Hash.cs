/*
 * Hashing helpers: a fast 64-bit string hash and a hex SHA-256 digest of a file's contents.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace DNA.Utils {
    public class Hash {
        public static ulong KnuthHash(params string[] read) {
            // Null parts count as empty, so ("ab", null, "c") hashes the same as "abc".
            return KnuthHash(string.Join("", read.Select(o=>o??"")));
        }
        public static ulong KnuthHash(string read) {
            ulong hashedValue = 3074457345618258791ul;
            for (int i = 0; i < read.Length; i++) {
                hashedValue += read[i];
                hashedValue *= 3074457345618258799ul;
            }
            return hashedValue;
        }

        /// <summary>
        /// Streams the file through SHA-256 and returns 64 lowercase hex digits, after removing the
        /// dashes that BitConverter inserts.
        /// </summary>
        public static string GetHashSha256(string filename) {
            using (var sha256 = SHA256.Create()) {
                using (var stream = File.OpenRead(filename)) {
                    return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }
}
