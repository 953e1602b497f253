using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text.RegularExpressions;     //包含命名空间
using System.Timers;
using System.Threading;

namespace InspireScanCode
{
    /// <summary>
    /// various help functions
    /// </summary>
    public class SmallHelper
    {

        // Window Message
        public const int WM_GETTEXT = 0x000D;
        /// <summary>
        /// Win32 message and virtual-key codes used with SendMessage and keybd_event.
        /// </summary>
        public const int WM_SETTEXT = 0x000C;
        public const int WM_GETTEXTLENGTH = 0x000E;
        public const int WM_KEYDOWN = 0x0100;
        public const int VK_RETURN = 0x0D;
        public const int WM_COPYDATA = 0x004A;

        /*
         * Description: 加按鍵事件(以鍵盤代碼為參數)，透過 keybd_event 來實做模擬鍵盤按鍵
         *              按下後馬上放開
         */
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        public static extern bool keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);


        //COPYDATASTRUCT
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;

            public Int32 cbData;

            /// <summary>
            /// Marshalled as an ANSI string, so cbData must count ANSI bytes including the
            /// terminator for the receiver to read it fully.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public String lpData;

        }

        //SendMessage
        [DllImport("user32.dll", EntryPoint = "SendMessage")]

        public static extern IntPtr SendMessage(IntPtr hwnd, Int32 wMsg, Int32 wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// 放開按鍵
        /// </summary>
        /// <param name="keys"></param>
        public static void ReleaseKey(string keys)
        {
            // Each character's code is sent as a virtual-key code, so only characters whose code
            // matches a key, such as uppercase letters and digits, press the intended key.
            for (int i = 0; i < keys.Length; i++)
            {
                ReleaseKey((int)keys[i]);
            }
        }

        /// <summary>
        /// 放開按鍵
        /// </summary>
        /// <param name="key">The read Key event</param>
        public static void ReleaseKey(int key)
        {
            // Values above 255 are truncated to their low byte.
            ReleaseKey((byte)key);
        }

        /// <summary>
        /// 放開按鍵
        /// </summary>
        /// <param name="key">Event</param>
        public static void ReleaseKey(byte key)
        {
            SendKey(key, 1);
        }

        /// <summary>
        /// 發送鍵盤訊息，對應有公布於 microsoft msdn 官網 Virtual-Key Codes 網頁
        /// </summary>
        /// <param name="bVk">指定鍵盤代碼（keyCode）</param>
        /// <param name="sleepTime">可設定 keybd_event 參數事件，預設 0 最小單位：千分之一秒</param> 
        public static void SendKey(byte bVk, int sleepTime = 0)
        {
            // Flag 0 presses the key and flag 2 releases it, so every call leaves the key up; the
            // optional sleep holds it down in milliseconds.
            keybd_event(bVk, 0, 0, 0); if (sleepTime > 0) { Thread.Sleep(sleepTime); }  //附帶一個參數暫離延遲離開 時間最小單位千分之一秒                           
            keybd_event(bVk, 0, 2, 0);
        }
    }
}
