/*
 * P/Invoke declarations for the version.dll file-version API. VerQueryValue has two overloads: the
 * IntPtr one reads a string value, the short* one reads the language and code-page pair from the
 * translation table.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EnvChecker
{
    unsafe class Win32Imports
    {
        [DllImport("version.dll")]
        public static extern bool GetFileVersionInfo(string sFileName, int handle, int size, byte[] infoBuffer);
        
        [DllImport("version.dll")]
        public static extern int GetFileVersionInfoSize(string sFileName, out int handle);

        [DllImport("version.dll")]
        public static extern bool VerQueryValue(byte[] pBlock, string pSubBlock, out IntPtr pValue, out uint len);

        [DllImport("version.dll")]
        public unsafe static extern bool VerQueryValue(byte[] pBlock, string pSubBlock, out short* pValue, out uint len);
    }

}
