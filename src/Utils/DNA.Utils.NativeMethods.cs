/*
 * Declares Windows shell and user32 functions for extracting icons and querying file information,
 * along with the SHFILEINFO struct that SHGetFileInfo fills in. Icon handles obtained from these
 * functions are released with DestroyIcon.
 */
using System;
using System.Runtime.InteropServices;

namespace DNA.Utils {
    class NativeMethods {
        public struct SHFILEINFO {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// Fixed-length inline strings mirror the native struct's character arrays of 260 and
            /// 80 characters; the layout must match exactly, because the struct is passed by
            /// reference.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
 
        [DllImport("user32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
 
        /// <summary>
        /// With best-fit mapping off and ThrowOnUnmappableChar set, a path character with no ANSI
        /// equivalent throws instead of being silently replaced when the string is marshalled as
        /// ANSI.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);
 
        [DllImport("Shell32.dll", BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SHGetFileInfo(
                        string pszPath, int dwFileAttributes,
                        ref SHFILEINFO psfi, int cbFileInfo,
                        SHGFI_Flag uFlags);
 
        /// <summary>
        /// This overload passes a raw pointer instead of a path string, such as an item ID list
        /// when the flags call for one.
        /// </summary>
        [DllImport("Shell32.dll")]
        public static extern int SHGetFileInfo(
            IntPtr pszPath, uint dwFileAttributes,
            ref SHFILEINFO psfi, int cbFileInfo,
            SHGFI_Flag uFlags);
    }
}
