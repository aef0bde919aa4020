/*
 * Screenshot and image-encoding helpers for Windows. CaptureApplication reads the screen rectangle
 * of the current process's main window through the User32 interop, copies that area of the screen
 * into a bitmap, and returns it as PNG bytes via ImageToByteMS. ImageToByte is a separate encoder
 * that uses ImageConverter.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace DNA.Utils {
    public class Drawing {

        public static byte[] CaptureApplication() {
            var proc = System.Diagnostics.Process.GetCurrentProcess();
            User32.Rect rect = new User32.Rect();
            User32.GetWindowRect(proc.MainWindowHandle, ref rect);

            // Size comes from the window's screen coordinates; for example, left 100 and right 900
            // give a width of 800 pixels.
            int width = rect.right - rect.left;
            int height = rect.bottom - rect.top;

            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (Graphics graphics = Graphics.FromImage(bmp)) {
                // CopyFromScreen grabs whatever is visible on screen at that rectangle, so windows
                // covering the application appear in the capture.
                graphics.CopyFromScreen(rect.left, rect.top, 0, 0, new Size(width, height), CopyPixelOperation.SourceCopy);
                return ImageToByteMS(bmp);
            }
        }
        public static byte[] ImageToByte(Image img) {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
        public static byte[] ImageToByteMS(Image img) {
            using (var ms = new MemoryStream()) {
                img.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
    public class User32 {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr GetWindowRect(IntPtr hWnd, ref Rect rect);
        /// <summary>
        /// Field order follows the native RECT layout of left, top, right and bottom, which
        /// GetWindowRect fills in place.
        /// </summary>
        public struct Rect {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
    }
}
