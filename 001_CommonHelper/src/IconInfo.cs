using System;

namespace CommonHelper
{
    /// <summary>
    /// 托盘图标信息
    /// Tray icon information.
    /// </summary>
    public class IconInfo
    {
        public IntPtr hWnd;
        public int Width;
        public int Height;
        public int X;
        public int Y;
    }
}
