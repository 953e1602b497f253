using System;
using System.Runtime.InteropServices;

namespace InspireScanCode
{
    /// <summary>
    /// 扫描枪设备库 ISPDevice.dll 的平台调用声明。
    /// P/Invoke declarations into the scanner library ISPDevice.dll.
    /// </summary>
    public class Dll_Camera
    {
        /// <summary>
        /// 扫码结果回调，参数为 UTF-16 字符串指针。
        /// Callback of a scanned code, given a pointer to a UTF-16 string.
        /// </summary>
        public delegate bool ISPCallBack(IntPtr data);

        [DllImport("ISPDevice.dll")]
        public static extern byte IsISPDevice();
        [DllImport("ISPDevice.dll")]
        public static extern bool ISPOpenDevice(IntPtr hWnd);
        [DllImport("ISPDevice.dll")]
        public static extern void ISPClose();
        [DllImport("ISPDevice.dll")]
        public static extern void ISPHandleMessage(int msg, IntPtr wParam, IntPtr lParam, ISPCallBack callBack);
    }
}
