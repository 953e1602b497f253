namespace CommonHelper
{
    /// <summary>
    /// 常量
    /// Constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// 默认字体
        /// Default font family.
        /// </summary>
        public const string DefaultFontFamilyName = "Microsoft YaHei";
    }
}
