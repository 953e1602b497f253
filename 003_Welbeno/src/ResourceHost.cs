// The code's hidden string table. Its strings are not decoded here and no plain text stands in
// for them: every id gives an empty string.
namespace ResourceHost
{
    /// <summary>
    /// 隐藏的字符串表：每个编号都返回空字符串。
    /// Hidden string table: every id returns an empty string.
    /// </summary>
    public static class ResourceStrings
    {
        public static string EaKoS1Mhs(int id)
        {
            return "";
        }
    }
}
