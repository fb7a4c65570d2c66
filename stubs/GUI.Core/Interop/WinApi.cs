// Stand-in for the maker's GUI.Core Win32 calls.
using System;
using System.Runtime.InteropServices;

namespace Torritix.GUI.Core.Interop
{
    public static class WinApi
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
