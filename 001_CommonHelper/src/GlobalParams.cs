namespace GlobalParams
{
    /// <summary>
    /// 全局设置
    /// Global settings.
    /// </summary>
    public class GlobalStatic
    {
        public static readonly GlobalStatic Ins = new GlobalStatic();

        /// <summary>
        /// 1：先以 WM_GETTEXT 读取窗口文本；默认 0。
        /// 1: read a window's text through WM_GETTEXT first; 0 until set.
        /// </summary>
        public int FormReginzeMoneyExt { get; set; }
    }

    /// <summary>
    /// 字符串资源
    /// String resources.
    /// </summary>
    public static class SR
    {
        /// <summary>
        /// 版本文件夹名，如 1.2.0.15
        /// A revision folder name such as 1.2.0.15.
        /// </summary>
        public const string SR_0051_Config_VersionReg = @"^\d+\.\d+\.\d+\.\d+$";
        /// <summary>
        /// 启动程序的程序集名
        /// Assembly name of the start program.
        /// </summary>
        public const string SR_0051_Config_FilePath = "WelbenoChajian";
    }
}
