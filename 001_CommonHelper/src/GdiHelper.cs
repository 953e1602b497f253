/*
 * Supplies lazily created, shared drawing objects and draws highlighted rectangle outlines
 * straight onto the screen. Each property builds its object on first read and returns that same
 * instance afterwards. DrawRegion(Rectangle) turns a rectangle into a three-pixel frame through
 * CreateRectangleRegion. DrawRegion(Region) then paints the region with the highlight brush over
 * the whole-screen device context, clipped to that region. A static toggle changes the painted
 * shape on alternate calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CommonHelper
{
    /// <summary>
    /// gdi帮助
    /// </summary>
    public static partial class GdiHelper
    {
        /// <summary>
        /// 高亮显示的Brush
        /// </summary>
        public static IntPtr HighlightBrush
        {
            get
            {
                // The brush handle is created once, on first read, and cached; every later read,
                // including each DrawRegion call, reuses that same handle.
                if (_highlightBrush == IntPtr.Zero)
                {
                    _highlightBrush = CreateHighlightBrush();
                }
                return _highlightBrush;
            }
        }

        private static IntPtr _highlightBrush = IntPtr.Zero;

        private static Pen _dashedPen;
        /// <summary>
        /// 虚线笔
        /// </summary>
        public static Pen DashedPen
        {
            get
            {
                if (_dashedPen == null)
                {
                    _dashedPen = new Pen(Color.DarkGray) { DashStyle = DashStyle.Dot };
                }
                return _dashedPen;
            }
        }

        private static Font _boldFont;
        /// <summary>
        /// 粗体
        /// </summary>
        public static Font BoldFont
        {
            get
            {
                if (_boldFont == null)
                {
                    _boldFont = new Font(Constants.DefaultFontFamilyName, WinAPI.DEFAULT_FONT_SIZE, FontStyle.Bold,
                        GraphicsUnit.Point);
                }
                return _boldFont;
            }
        }

        private static Font _underlineFont;
        /// <summary>
        /// 下划线
        /// </summary>
        public static Font UnderlineFont
        {
            get
            {
                if (_underlineFont == null)
                {
                    _underlineFont = new Font(Constants.DefaultFontFamilyName, WinAPI.DEFAULT_FONT_SIZE, FontStyle.Underline,
                        GraphicsUnit.Point);
                }
                return _underlineFont;
            }
        }

        /// <summary>
        /// Flipped on every DrawRegion(Region) call. When it becomes true, the target window's
        /// rectangle is cut out of the region before painting, so consecutive calls alternate
        /// between the full frame and the frame minus the window area.
        /// </summary>
        private static bool _rectFlicker;


        private static StringFormat _centerFormat;

        /// <summary>
        /// 对齐方式
        /// </summary>
        public static StringFormat CenterFormat
        {
            get
            {
                if (_centerFormat == null)
                {
                    // Text is kept on one line, left-aligned horizontally, and centred only
                    // vertically.
                    _centerFormat = new StringFormat(StringFormatFlags.NoWrap)
                    {
                        Alignment = StringAlignment.Near,
                        LineAlignment = StringAlignment.Center
                    };
                }
                return _centerFormat;
            }
        }

        /// <summary>
        /// 创建矩形框（一般作为窗体）
        /// </summary>
        /// <param name="rect"><see cref="Rectangle"/></param>
        /// <param name="thickness"></param>
        /// <returns></returns>
        public static Region CreateRectangleRegion(Rectangle rect, int thickness)
        {
            Region region;
            // A zero or negative thickness yields a solid region covering the whole rectangle.
            if (thickness <= 0)
            {
                region = new Region(rect);
                return region;
            }

            region = new Region(rect);
            // The inner part is cut out only when the rectangle is wider and taller than two
            // borders. For example, (0,0,100,50) with thickness 3 gives the inner rectangle
            // (3,3,94,44), and Xor leaves a 3-pixel frame. A 6-pixel-wide rectangle with thickness
            // 3 fails the test and stays solid.
            if (rect.Width > 2 * thickness && rect.Height > 2 * thickness)
            {
                // rect is a value-type parameter, so shrinking it here leaves the caller's
                // rectangle unchanged.
                rect.X += thickness;
                rect.Y += thickness;
                rect.Width -= 2 * thickness;
                rect.Height -= 2 * thickness;
                region.Xor(rect);
            }
            return region;
        }

        /// <summary>
        /// 重绘
        /// </summary>
        /// <param name="rct"></param>
        /// <param name="handle"></param>
        public static void DrawRegion(Rectangle rct, IntPtr handle)
        {
            // Uses a fixed 3-pixel border, and a new Region is built on each call.
            DrawRegion(CreateRectangleRegion(rct, 3), handle);
        }

        /// <summary>
        /// 重绘
        /// </summary>
        /// <param name="region"></param>
        /// <param name="handle"></param>
        public static void DrawRegion(Region region, IntPtr handle)
        {
            if (region == null)
                return;

            _rectFlicker = !_rectFlicker;
            if (_rectFlicker)
            {
                WinAPI.RECT rct = new WinAPI.RECT();
                // GetWindowRect gives the window's position in screen coordinates, which matches
                // the screen device context used below.
                WinAPI.GetWindowRect(handle, out rct);
                Rectangle windowRect = new Rectangle(rct.Left, rct.Top, rct.Width, rct.Height);
                // Exclude modifies the caller's Region object itself, so a region passed in again
                // keeps the window area removed.
                region.Exclude(windowRect);
            }

            // A device context for the whole screen is used, so the region is read in screen
            // coordinates and painting is not limited to any single window.
            IntPtr hdc = WinAPI.GetDC(IntPtr.Zero);
            Graphics g = Graphics.FromHdc(hdc);
            // The native region handle is needed for GDI clipping; it is handed back with
            // ReleaseHrgn only after the clip region has been reset.
            IntPtr rgn = region.GetHrgn(g);
            WinAPI.SelectClipRgn(hdc, rgn);

            WinAPI.RECT rect = new WinAPI.RECT();
            // The clip box is the bounding rectangle of the clipped area. PatBlt therefore covers
            // all of it, while the clip region limits the pixels actually changed to the frame.
            WinAPI.GetClipBox(hdc, ref rect);
            IntPtr oldBrush = WinAPI.SelectObject(hdc, HighlightBrush);
            // PATINVERT
            WinAPI.PatBlt(hdc, rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top,
                0x005A0049);
            // Restoring the old brush, and then clearing the clip region, leaves the shared screen
            // device context as it was found before it is released.
            WinAPI.SelectObject(hdc, oldBrush);

            WinAPI.SelectClipRgn(hdc, IntPtr.Zero);
            region.ReleaseHrgn(rgn);
            g.Dispose();
            WinAPI.ReleaseDC(IntPtr.Zero, hdc);
        }
    }
}
