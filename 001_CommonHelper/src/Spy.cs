using GlobalParams;
using System;
using System.Drawing;
using System.Windows.Forms;


namespace CommonHelper
{
    public static class Spy
    {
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

            public WindowInfo(string className, IntPtr handle, string text, Rectangle bounds, WinAPI.POINT _Point)
            {
                Class = className;
                Handle = handle;
                Text = text;
                Bounds = bounds;
                Point = _Point;

            }
        }

        public static WindowInfo GetCurrentWindowInfo(WinAPI.POINT _POINT)
        {
            var ptr = WinAPI.WindowFromPoint(_POINT);
            // The raw read goes first here. The setting-driven read is a fallback for a blank or
            // whitespace title.
            string s = WinAPI.GetWindowTextRaw(ptr);
            if (string.IsNullOrWhiteSpace(s))
            {
                s = GetText(ptr);
            }

            string cls = GetClassName(ptr);
            Rectangle bounds = GetWindowBounds(ptr);

            return new WindowInfo(cls, ptr, s, bounds, _POINT);

        }

        public static WindowInfo GetParentWindowInfo(WinAPI.POINT _POINT)
        {
            // When the window under the point has no parent, the result has an empty class, a zero
            // handle and an empty rectangle.
            IntPtr ptr = WinAPI.GetParent(WinAPI.WindowFromPoint(_POINT));
            string s = string.Empty;
            IntPtr value = IntPtr.Zero;
            string text = string.Empty;
            Rectangle r = new Rectangle();
            if (ptr != IntPtr.Zero)
            {
                value = ptr;
                text = GetText(ptr);
                s = GetClassName(ptr);
                r = GetWindowBounds(ptr);
            }
            var windowInfo = new WindowInfo(s, value, text, r, _POINT);
            return windowInfo;
        }

        /// <summary>
        /// Returns an empty string when any check fails. Otherwise it returns the text of the
        /// window now under the control's recorded point.
        /// </summary>
        public static string GetText(WindowInfo _control, WindowInfo _controlParent)
        {
            WindowInfo GetLocationInfo = GetCurrentWindowInfo(_control.Point);
            if (_control.Class != GetLocationInfo.Class)
            {
                return "";
            }
            Rectangle LocationInfo = GetLocationInfo.Bounds;
            // Only the top-left corner is compared, so a control that was resized but not moved
            // still counts as the same one.
            if (_control.Bounds.X != LocationInfo.X || _control.Bounds.Y != LocationInfo.Y)
            {
                return "";
            }

            // The parent is found again from the point recorded with it. Its class, corner and
            // title must all match before the control's text is returned.
            WindowInfo hwnd = GetParentWindowInfo(_controlParent.Point);
            if (hwnd.Class != _controlParent.Class)
            {
                return "";
            }
            LocationInfo = hwnd.Bounds;
            if (LocationInfo.X != _controlParent.Bounds.X || LocationInfo.Y != _controlParent.Bounds.Y)
            {
                return "";
            }
            // The recorded parent title only has to appear inside the current title, so extra text
            // around it still matches. A recorded empty title always passes.
            if (!hwnd.Text.Contains(_controlParent.Text))
            {
                return "";
            }
            return GetLocationInfo.Text;
        }
        /// <summary>
        /// 获取窗口信息
        /// </summary>
        /// <param name="_handle">句柄</param>
        /// <returns>窗口信息对象</returns>
        public static WindowInfo GetWindowInfo(IntPtr _handle)
        {
            WinAPI.POINT pt = new WinAPI.POINT();
            pt.X = Cursor.Position.X;
            pt.Y = Cursor.Position.Y;
            // The read order is the reverse of GetCurrentWindowInfo. The recorded point is the
            // cursor's position at call time, not a point inside the window.
            string str = GetText(_handle);
            if (string.IsNullOrWhiteSpace(str))
            {
                str = WinAPI.GetWindowTextRaw(_handle);
            }
            string cls = GetClassName(_handle);
            Rectangle bounds = GetWindowBounds(_handle);
            return new WindowInfo(cls, _handle, str, bounds, pt);
        }

        /// <summary>
        /// 通过句柄获取窗口标题，读取方式由全局设置决定。
        /// </summary>
        /// <param name="o">窗口句柄。</param>
        /// <returns>窗口标题。</returns>
        private static string GetText(IntPtr o)
        {
            // The global setting chooses which text read is tried first. The other read is used
            // only when the first gives null or empty.
            return GetText(o, GlobalStatic.Ins.FormReginzeMoneyExt == 1);
        }

        /// <summary>
        /// 通过句柄获取窗口标题。
        /// </summary>
        /// <param name="o">窗口句柄。</param>
        /// <returns>窗口标题。</returns>
        private static string GetText(IntPtr o, bool _isSuper)
        {
            string s;
            if (_isSuper)
            {
                s = WinAPI.GetWindowTextRaw(o);
                if (string.IsNullOrEmpty(s))
                {
                    s = WinAPI.GetWindowText(o);
                }
            }
            else
            {
                s = WinAPI.GetWindowText(o);
                if (string.IsNullOrEmpty(s))
                {
                    s = WinAPI.GetWindowTextRaw(o);
                }
            }
            return s;
        }

        /// <summary>
        /// 通过句柄获取类名。
        /// </summary>
        private static string GetClassName(IntPtr o)
        {
            return WinAPI.GetClassName(o);
        }

        /// <summary>
        /// 通过句柄获取窗口坐标。
        /// </summary>
        /// <param name="o">窗口句柄。</param>
        private static Rectangle GetWindowBounds(IntPtr o)
        {
            WinAPI.RECT rect = new WinAPI.RECT();
            WinAPI.GetWindowRect(o, out rect);
            float dpiX = 96f;
            try
            {
                // A handle of zero gives a Graphics for the whole screen, so the DPI is the
                // screen's and not the target window's.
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
            // Physical pixels are multiplied by DpiX/96; at 144 DPI the scale is 1.5, so a Left of
            // 100 becomes 150. If the DPI read fails, the scale stays 1.
            float scale = Convert.ToSingle(dpiX) / 96f;


            // Convert.ToInt32 rounds half to even, so a scaled 150.5 becomes 150 and 151.5 becomes
            // 152.
            return new Rectangle(Convert.ToInt32(rect.Left * scale), Convert.ToInt32(rect.Top * scale),
                Convert.ToInt32(rect.Width * scale), Convert.ToInt32(rect.Height * scale));
        }
    }
}
