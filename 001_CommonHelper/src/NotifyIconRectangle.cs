/*
 * Finds the screen rectangle of the tray button under the mouse cursor. GetIconInfo takes the
 * window at the cursor, asks it for its button size, and snaps the cursor position to that button
 * grid, storing everything in MyIcon.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CommonHelper
{
	public class NotifyIconRectangle
	{
		/// <summary>
		/// 托盘图标信息
		/// </summary>
		public IconInfo MyIcon;

		private int BarOffset;

		[DllImport("user32.dll", CharSet = CharSet.None, ExactSpelling = false)]
		public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

		public NotifyIconRectangle()
		{
			OperatingSystem oSVersion = Environment.OSVersion;
			if (oSVersion.Platform == PlatformID.Win32NT && oSVersion.Version.Major >= 6)
			{
				// On NT version 6 or later, the button grid starts two pixels in from the window
				// edge. On other systems the offset stays zero.
				BarOffset = 2;
			}
			MyIcon = new IconInfo();
		}
		/// <summary>
		/// 获取图标矩形坐标
		/// </summary>
		public void GetIconInfo()
		{
			Point position = Cursor.Position;
			MyIcon.hWnd = WinAPI.WindowFromPoint(position);
			int buttonSize = SendMessage(MyIcon.hWnd, 1082, IntPtr.Zero, IntPtr.Zero);
			// The reply's high word is the height and its low word is the width.
			MyIcon.Height = ((buttonSize / 65536) & 0xFFFF);
			MyIcon.Width = (buttonSize & 0xFFFF);
			WinAPI.RECT rc;
			if (WinAPI.GetWindowRect(MyIcon.hWnd, out rc))
			{
				if (MyIcon.Width != 0)
				{
					// Integer division snaps the cursor to the button's left edge. With cursor X
					// 1030, Left 1000, offset 2 and width 16, 28/16=1, so X = 1018.
					MyIcon.X = (position.X - rc.Left - BarOffset) / MyIcon.Width * MyIcon.Width + rc.Left + BarOffset;
				}
				if (MyIcon.Height != 0)
				{
					MyIcon.Y = (position.Y - rc.Top - BarOffset) / MyIcon.Height * MyIcon.Height + rc.Top + BarOffset;
				}
			}
		}
	}
}
