using System;
using System.Drawing;

namespace CommonHelper
{
    public static partial class GdiHelper
    {
        /// <summary>
        /// 创建高亮显示的GDI实心画刷
        /// Creates the GDI solid brush of the highlight.
        /// </summary>
        private static IntPtr CreateHighlightBrush()
        {
            return WinAPI.CreateSolidBrush(ColorTranslator.ToWin32(Color.Red));
        }
    }
}
