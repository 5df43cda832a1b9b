/*
 * Declares the user32 calls for sending window messages, loading images and reading window-class
 * values. GetClassLong picks the 32-bit or 64-bit class-value entry point based on the process's
 * pointer size.
 */
using System;
using System.Runtime.InteropServices;

namespace VallaZa.Wpf.Common
{
    static class NativeMethods
    {

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        private static extern uint GetClassLong32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetClassLongPtr")]
        private static extern IntPtr GetClassLong64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr LoadImage(IntPtr hinst, IntPtr lpszName, uint uType,
           int cxDesired, int cyDesired, uint fuLoad);

        internal static IntPtr GetClassLong(IntPtr hWnd, int nIndex)
        {
            // A 4-byte IntPtr means a 32-bit process, where user32 exports only GetClassLong. Its
            // uint result is widened into an IntPtr, and 64-bit processes call GetClassLongPtr.
            if (IntPtr.Size == 4)
                return new IntPtr(GetClassLong32(hWnd, nIndex));
            else
                return GetClassLong64(hWnd, nIndex);
        }
    }
}
