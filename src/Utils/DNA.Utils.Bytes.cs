/*
 * Byte-array helpers: Combine concatenates any number of arrays into one new buffer,
 * AppendByteArray puts its receiver in front and defers to Combine, and the string conversions
 * default to UTF-8 or take an encoding name.
 */
using System;
using System.Linq;
using System.Text;

namespace DNA.Utils {
    public static class Bytes {
        public static byte[] Combine(params byte[][] arrays) {
            // Sizing the result from the summed lengths lets each array be block-copied at a
            // running offset; for lengths 2 and 3, the second copy starts at offset 2 in a 5-byte
            // result. A null element throws here.
            byte[] rv = new byte[arrays.Sum(a => a.Length)];
            int offset = 0;
            foreach (byte[] array in arrays) {
                Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                offset += array.Length;
            }
            return rv;
        }
        public static byte[] AppendByteArray(this byte[] input, params byte[][] arrays) {
            var list = arrays.ToList();
            list.Insert(0,input);
            return Combine(list.ToArray());
        }
        public static byte[] ToBytes(this string input) {
            return Encoding.UTF8.GetBytes(input);
        }
        public static byte[] ToBytes(this string input,string Encoding) {
            // GetEncoding throws for a name it does not recognise.
            var e = System.Text.Encoding.GetEncoding(Encoding);
            return e.GetBytes(input);
        }
        public static string ToString(this byte[] input) {
            return Encoding.UTF8.GetString(input);
        }
        public static string ToString(this byte[] input, string Encoding) {
            var e = System.Text.Encoding.GetEncoding(Encoding);
            return e.GetString(input);
        }
    }
}
