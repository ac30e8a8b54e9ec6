/*
 * Declarations for installing, chaining and removing a Windows hook through user32.dll, with the
 * struct layout for mouse hook data.
 */
using System;
using System.Runtime.InteropServices;

namespace Costom
{
    /// <summary>
    /// 鼠标钩子所用的Windows API.
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// A delegate passed to SetWindowsHookEx must stay referenced while the hook is installed,
        /// or the garbage collector may free it.
        /// </summary>
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MouseHookStruct
        {
            public POINT pt;
            public int hwnd;
            public int wHitTestCode;
            public int dwExtraInfo;
        }

        [DllImport("user32.dll")]
        public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
    }
}
