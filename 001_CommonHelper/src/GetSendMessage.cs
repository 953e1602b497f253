/*
 * Subclasses a window so it can receive strings sent through the copy-data message, and sends such
 * strings to other windows. The constructor swaps the window's procedure for NewWndProc.
 * NewWndProc decodes incoming copy-data payloads, raises GetMessage, and then passes every message
 * on to the saved previous procedure. Stop puts the previous procedure back. The SendMessage
 * overloads pack a string into CopyDataStruct and deliver it synchronously to a target handle.
 */
using System;
using System.Runtime.InteropServices;

namespace CommonHelper
{
    /// <summary>
    /// 发送消息
    /// </summary>
    public partial class GetSendMessage
    {
        /// <summary>
        /// Holds the address of the window procedure replaced in the constructor. It is zero if the
        /// replacement failed, in which case Stop does not restore it.
        /// </summary>
        private readonly int _prevProc;
        /// <summary>
        /// 消息句柄
        /// </summary>
        private readonly IntPtr _handle;
        /// <summary>
        /// Keeping the delegate in a field keeps it reachable for the garbage collector while
        /// native code may still call it through the installed pointer.
        /// </summary>
        private readonly NewProc _procDele;

        [DllImport("user32")]
        private static extern bool ChangeWindowMessageFilter(uint msg, int flags);
        [DllImport("user32.dll")]
        private static extern int SetWindowLongA(IntPtr hWnd, int nIndex, NewProc wndProc);
        [DllImport("user32.dll")]
        private static extern int SetWindowLongA(IntPtr hWnd, int nIndex, int newVal);
        [DllImport("user32.dll")]
        private static extern int CallWindowProc(int wndProc, IntPtr hWnd, int msg, int wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// 消息构造
        /// </summary>
        /// <param name="handle"><see cref="Form"/> 或 <see cref="Panel"/> 相同的Handle</param>
        public GetSendMessage(IntPtr handle)
        {
            // On OS versions with a major number above 5, the copy-data message is added to the
            // window message filter so it is allowed through; earlier versions skip this call.
            if (Environment.OSVersion.Version.Major > 5)
                ChangeWindowMessageFilter(WinAPI.WmCopyData, WinAPI.MSGFLT_ADD);
            _handle = handle;
            _procDele = NewWndProc;
            // From here on, every message to the window goes through NewWndProc. The returned
            // previous procedure is used both for forwarding and for Stop.
            _prevProc = SetWindowLongA(_handle, WinAPI.WndProcCode, _procDele);
        }

        /// <summary>
        /// 停止消息
        /// </summary>
        public void Stop()
        {
            if (_prevProc != 0 && _handle != IntPtr.Zero)
            {
                SetWindowLongA(_handle, WinAPI.WndProcCode, _prevProc);
            }
            if (Environment.OSVersion.Version.Major > 5)
            {
                // MSGFLT_REMOVE
                ChangeWindowMessageFilter(WinAPI.WmCopyData, 2);
            }
        }

        /// <summary>
        /// 消息接收事件
        /// </summary>
        public event Action<GetMessageEventArgs> GetMessage;

        private int NewWndProc(IntPtr hWnd, int msg, int wParam, IntPtr lParam)
        {
            // Only the copy-data message is decoded. lParam points to a block laid out like
            // CopyDataStruct, and its string field is read as an ANSI string; the event receives
            // the raw wParam together with that string.
            if (WinAPI.WmCopyData == msg)
            {
                CopyDataStruct copyData = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                if (GetMessage != null)
                    GetMessage(new GetMessageEventArgs(wParam, copyData.DataVal));
            }
            // Every message, including handled copy-data ones, is forwarded, so the window keeps
            // its normal behaviour.
            return CallWindowProc(_prevProc, hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ptr">消息接收句柄</param>
        /// <param name="format">格式</param>
        /// <param name="args">参数</param>
        public void SendMessage(IntPtr ptr, string format, params object[] args)
        {
            // Formatting uses the invariant culture, so format "{0}" with 1.5 gives "1.5" whatever
            // the thread culture is.
            SendMessage(ptr, string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ptr">消息接收句柄</param>
        /// <param name="mess">消息</param>
        public void SendMessage(IntPtr ptr, string mess)
        {
            CopyDataStruct copyData = new CopyDataStruct();
            copyData.DataVal = mess;
            copyData.DwData = IntPtr.Zero;
            // The byte count in the system default encoding, plus one for the terminating null,
            // matches the LPStr marshalling; "abc" gives 3 + 1 = 4.
            copyData.CbData = 1 + System.Text.Encoding.Default.GetBytes(mess).Length;
            // SendMessage blocks until the target window has processed the message, so the
            // marshalled string stays valid for the whole call.
            SendMessage(ptr, WinAPI.WmCopyData, 1280, ref copyData);
        }

        /// <summary>
        /// Field order and types follow the native copy-data structure, so that
        /// Marshal.PtrToStructure and SendMessage marshalling lay it out to match.
        /// </summary>
        private struct CopyDataStruct
        {
            public IntPtr DwData;        //自定义信息值
            public int CbData;        //字符串长度
            [MarshalAs(UnmanagedType.LPStr)]
            public String DataVal;      //Param
        }
    }
}
