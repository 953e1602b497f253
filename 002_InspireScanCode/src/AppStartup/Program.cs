using System;
using System.Windows.Forms;
using InspireScanCode;

namespace AppStartup
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [STAThread]
        static void Main(string[] args)
        {
            int mainHandle;
            // Exactly one non-negative integer argument is accepted as the target window handle;
            // anything else only writes a log line and exits.
            if (args != null && args.Length == 1 && int.TryParse(args[0], out mainHandle) && mainHandle >= 0)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // The parsed number is cast straight to a handle; it is not checked to be a live
                // window.
                Application.Run(new Form1() {MainHandle = (System.IntPtr)mainHandle });
            }
            else
            {
                LogFileHelper.WriteLog("參數數量有誤!");
            }


        }

    }
}
