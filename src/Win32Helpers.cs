/*
 * Declares the shell32 call that sets the process's explicit AppUserModelID, returning an HRESULT.
 */
using System.Runtime.InteropServices;

namespace Win32Helpers
{
    public static class Shell
    {
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern int SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
