/*
 * Declares kernel32 console functions so the application can create, attach to, release or locate
 * a console window.
 */
namespace VallaZa.SQLStudio
{
    using System;
    using System.Runtime.InteropServices;


    internal static class NativeMethods
    {
        /// <summary>
        /// Passed to AttachConsole to attach to the parent process's console instead of the console
        /// of a given process id.
        /// </summary>
        internal const Int32 ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Int32 AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Int32 FreeConsole();

        [DllImport("kernel32.dll")]
        internal static extern bool AttachConsole(Int32 dwProcessId);

        [DllImportAttribute("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();
    }
}
