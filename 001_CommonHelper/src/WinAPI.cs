using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace CommonHelper
{
    /// <summary>
    /// user32.dll 与 gdi32.dll 的平台调用声明。
    /// P/Invoke declarations into user32.dll and gdi32.dll.
    /// </summary>
    public static class WinAPI
    {
        public const int WmCopyData = 0x004A;
        public const int MSGFLT_ADD = 1;
        /// <summary>
        /// GWL_WNDPROC
        /// </summary>
        public const int WndProcCode = -4;
        public const float DEFAULT_FONT_SIZE = 9F;
        private const int WM_GETTEXT = 0x000D;
        private const int WM_GETTEXTLENGTH = 0x000E;

        /// <summary>
        /// Sequential layout keeps the fields in the native order (left, top, right, bottom) for
        /// the out and ref calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Derived from the edges and not marshalled, because properties have no storage. For
            /// example, Left 10 and Right 110 give Width 100.
            /// </summary>
            public int Width { get { return Right - Left; } }
            public int Height { get { return Bottom - Top; } }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(POINT point);
        /// <summary>
        /// System.Drawing.Point is two ints, X then Y, so it marshals by value in the same way as
        /// POINT.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point point);
        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);
        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        [DllImport("user32.dll", EntryPoint = "GetClassName")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, StringBuilder lParam);

        [DllImport("gdi32.dll")]
        public static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);
        [DllImport("gdi32.dll")]
        public static extern int GetClipBox(IntPtr hdc, ref RECT lprc);
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("gdi32.dll")]
        public static extern bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, int dwRop);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateSolidBrush(int crColor);

        /// <summary>
        /// 窗口标题（GetWindowText）
        /// Window title read with GetWindowText.
        /// </summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            // GetWindowText writes at most nMaxCount - 1 characters plus the terminator, so longer
            // titles are cut at 511 characters.
            StringBuilder sb = new StringBuilder(512);
            GetWindowText(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// 窗口类名
        /// Window class name.
        /// </summary>
        public static string GetClassName(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            // Class names longer than the buffer are cut to Capacity - 1 characters.
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// 通过 WM_GETTEXTLENGTH 与 WM_GETTEXT 读取窗口文本
        /// Window text read through WM_GETTEXTLENGTH and WM_GETTEXT.
        /// </summary>
        public static string GetWindowTextRaw(IntPtr hWnd)
        {
            // WM_GETTEXT also reaches controls owned by other processes, which GetWindowText does
            // not read. The length it reports leaves out the terminator, hence the + 1: "12.50"
            // gives 5, so the buffer holds 6.
            int length = SendMessage(hWnd, WM_GETTEXTLENGTH, IntPtr.Zero, null).ToInt32();
            StringBuilder sb = new StringBuilder(length + 1);
            // wParam is the buffer size in characters, terminator included.
            SendMessage(hWnd, WM_GETTEXT, (IntPtr)sb.Capacity, sb);
            return sb.ToString();
        }
    }
}
