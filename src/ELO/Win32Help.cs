/*
 * Imports two user32 functions that act on a window handle: SetForegroundWindow brings the window
 * to the front, and ShowWindow changes its show state using a Win32 SW_ command value.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace velneVo.ELO
{
    class Win32Help
    {
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetForegroundWindow(IntPtr handle);
        
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr handle, Int32 nCmd);
    }
}
