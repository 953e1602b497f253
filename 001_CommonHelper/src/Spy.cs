/*
 * Captures details of on-screen windows, such as class name, handle, title text and DPI-scaled
 * bounds, either under a given screen point or from a known handle, and checks whether a
 * previously captured control is still in place. GetCurrentWindowInfo and GetParentWindowInfo
 * record the point they were queried with, and GetText(WindowInfo, WindowInfo) later re-queries at
 * those stored points and compares the results. Title reading goes through GetText(IntPtr), whose
 * read order depends on a global setting.
 */
using GlobalParams;
using System;
using System.Drawing;
using System.Windows.Forms;


namespace CommonHelper
{
    public static class Spy
    {
        /// <summary>
        /// A snapshot of one window. Point holds the screen point used to find the window, or the
        /// cursor position for GetWindowInfo, so the same spot can be queried again later.
        /// </summary>
        public class WindowInfo
        {
            public string Class { get; set; }//类名
            public IntPtr Handle { get; set; }//句柄
            public string Text { get; set; }//窗口标题
            public Rectangle Bounds { get; set; }//窗口坐标
            public WinAPI.POINT Point { get; set; }//光标位置
            public WindowInfo()
            {
            }

            public WindowInfo(string className, IntPtr handle, string text, Rectangle bounds, WinAPI.POINT point)
            {
                Class = className;
                Handle = handle;
                Text = text;
                Bounds = bounds;
                Point = point;

            }
        }

        /// <summary>
        /// Looks up the window under the point. It tries the raw title first and falls back to the
        /// setting-driven GetText only when that title is null, empty or whitespace.
        /// </summary>
        public static WindowInfo GetCurrentWindowInfo(WinAPI.POINT point)
        {
            var ptr = WinAPI.WindowFromPoint(point);
            string text = WinAPI.GetWindowTextRaw(ptr);
            if (string.IsNullOrWhiteSpace(text))
            {
                text = GetText(ptr);
            }

            string cls = GetClassName(ptr);
            Rectangle bounds = GetWindowBounds(ptr);

            return new WindowInfo(cls, ptr, text, bounds, point);

        }

        /// <summary>
        /// Describes the parent of the window under the point. If there is no parent (a zero
        /// handle), it returns an empty class and text, a zero handle and an empty rectangle, but
        /// it still keeps the point.
        /// </summary>
        public static WindowInfo GetParentWindowInfo(WinAPI.POINT point)
        {
            IntPtr ptr = WinAPI.GetParent(WinAPI.WindowFromPoint(point));
            string cls = string.Empty;
            IntPtr handle = IntPtr.Zero;
            string text = string.Empty;
            Rectangle bounds = new Rectangle();
            if (ptr != IntPtr.Zero)
            {
                handle = ptr;
                text = GetText(ptr);
                cls = GetClassName(ptr);
                bounds = GetWindowBounds(ptr);
            }
            return new WindowInfo(cls, handle, text, bounds, point);
        }

        /// <summary>
        /// Returns the live text of the control only if the control and its parent still match
        /// their snapshots. The class and the X/Y of the bounds must be equal, and the parent's
        /// current title must contain the saved title. Any mismatch returns an empty string; width
        /// and height are not compared.
        /// </summary>
        public static string GetText(WindowInfo control, WindowInfo controlParent)
        {
            // Re-queries the same screen point, so this depends on Point having been set by
            // GetCurrentWindowInfo.
            WindowInfo current = GetCurrentWindowInfo(control.Point);
            if (control.Class != current.Class)
            {
                return "";
            }
            Rectangle bounds = current.Bounds;
            if (control.Bounds.X != bounds.X || control.Bounds.Y != bounds.Y)
            {
                return "";
            }

            WindowInfo parent = GetParentWindowInfo(controlParent.Point);
            if (parent.Class != controlParent.Class)
            {
                return "";
            }
            bounds = parent.Bounds;
            if (bounds.X != controlParent.Bounds.X || bounds.Y != controlParent.Bounds.Y)
            {
                return "";
            }
            if (!parent.Text.Contains(controlParent.Text))
            {
                return "";
            }
            return current.Text;
        }
        /// <summary>
        /// 获取窗口信息
        /// </summary>
        /// <param name="handle">句柄</param>
        /// <returns>窗口信息对象</returns>
        public static WindowInfo GetWindowInfo(IntPtr handle)
        {
            WinAPI.POINT pt = new WinAPI.POINT();
            pt.X = Cursor.Position.X;
            pt.Y = Cursor.Position.Y;
            string text = GetText(handle);
            if (string.IsNullOrWhiteSpace(text))
            {
                text = WinAPI.GetWindowTextRaw(handle);
            }
            string cls = GetClassName(handle);
            Rectangle bounds = GetWindowBounds(handle);
            return new WindowInfo(cls, handle, text, bounds, pt);
        }

        /// <summary>
        /// 通过句柄获取窗口标题，读取方式由全局设置决定。
        /// </summary>
        /// <param name="hWnd">窗口句柄。</param>
        /// <returns>窗口标题。</returns>
        private static string GetText(IntPtr hWnd)
        {
            // When FormReginzeMoneyExt is 1, the raw text is tried first; any other value puts
            // GetWindowText first.
            return GetText(hWnd, GlobalStatic.Ins.FormReginzeMoneyExt == 1);
        }

        /// <summary>
        /// 通过句柄获取窗口标题。
        /// </summary>
        /// <param name="hWnd">窗口句柄。</param>
        /// <returns>窗口标题。</returns>
        private static string GetText(IntPtr hWnd, bool rawFirst)
        {
            string text;
            if (rawFirst)
            {
                text = WinAPI.GetWindowTextRaw(hWnd);
                if (string.IsNullOrEmpty(text))
                {
                    text = WinAPI.GetWindowText(hWnd);
                }
            }
            else
            {
                text = WinAPI.GetWindowText(hWnd);
                if (string.IsNullOrEmpty(text))
                {
                    text = WinAPI.GetWindowTextRaw(hWnd);
                }
            }
            return text;
        }

        /// <summary>
        /// 通过句柄获取类名。
        /// </summary>
        private static string GetClassName(IntPtr hWnd)
        {
            return WinAPI.GetClassName(hWnd);
        }

        /// <summary>
        /// 通过句柄获取窗口坐标。
        /// </summary>
        /// <param name="hWnd">窗口句柄。</param>
        private static Rectangle GetWindowBounds(IntPtr hWnd)
        {
            WinAPI.RECT rect = new WinAPI.RECT();
            WinAPI.GetWindowRect(hWnd, out rect);
            // Defaults to 96 DPI, which gives a scale of 1, if the screen graphics cannot be
            // created or read, because the exception is swallowed.
            float dpiX = 96f;
            try
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                try
                {

                    dpiX = g.DpiX;
                }
                finally
                {
                    if (g != null)
                    {
                        g.Dispose();
                    }
                }
            }
            catch { }
            // Scales the window rectangle by the horizontal DPI, applied to both axes. For
            // example, at 144 DPI the scale is 1.5, so a Left of 100 becomes 150 and a Width of
            // 201 becomes 301.5, which Convert.ToInt32 rounds to the even value 302.
            float scale = Convert.ToSingle(dpiX) / 96f;


            return new Rectangle(Convert.ToInt32(rect.Left * scale), Convert.ToInt32(rect.Top * scale),
                Convert.ToInt32(rect.Width * scale), Convert.ToInt32(rect.Height * scale));
        }
    }
}
