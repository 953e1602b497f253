using System;

namespace CommonHelper
{
    public partial class GetSendMessage
    {
        /// <summary>
        /// 窗口过程
        /// Window procedure.
        /// </summary>
        private delegate int NewProc(IntPtr hWnd, int msg, int wParam, IntPtr lParam);
    }

    /// <summary>
    /// 消息接收参数
    /// Arguments of a received message.
    /// </summary>
    public class GetMessageEventArgs : EventArgs
    {
        public int WParam { get; private set; }
        public string Data { get; private set; }

        public GetMessageEventArgs(int wParam, string data)
        {
            WParam = wParam;
            Data = data;
        }
    }
}
