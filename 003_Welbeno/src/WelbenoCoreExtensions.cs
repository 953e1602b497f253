using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Globalization;

namespace Welbeno
{
    public static class WelbenoCoreExtensions
    {
        /// <summary>
        /// 字符串转 double
        /// Text to a double.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="_default"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ToDouble(this object obj, double _default = double.MinValue)
        {
            // A null object and text that does not parse both return _default, which is
            // double.MinValue unless the caller passes one.
            if (null == obj) return _default;
            double v;
            // Parsing uses the current culture, so "1,5" and "1.5" can give different results on
            // different machines.
            if (double.TryParse(obj.ToString(), out v)) return v;
            return _default;
        }


        /// <summary>
        /// 字符串转 decimal
        /// Text to a decimal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static decimal ToDecimal(this object obj, decimal _default = 0)
        {
            if (null == obj) return _default;
            decimal v;
            if (decimal.TryParse(obj.ToString(), out v)) return v;
            return _default;
        }

        /// <summary>
        /// 字符串转 int
        /// Text to an int.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ToInt(this object obj, int _default = 0)
        {
            if (null == obj) return _default;
            int r;
            // Values outside the int range, like "3000000000", fail TryParse and return _default,
            // the same as non-numeric text.
            if (int.TryParse(obj.ToString(), out r)) return r;
            return _default;
        }


        /// <summary>
        /// 对象转字符串，null 为空字符串
        /// An object's text, "" for null.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToStringNew(this object obj)
        {
            if (null == obj) return "";
            return obj.ToString();
        }


        /// <summary>
        /// 日期转 yyyyMMdd 字符串
        /// A date as yyyyMMdd text.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToDateFormat(this DateTime dt)
        {
            return dt.ToString("yyyyMMdd");
        }

        /// <summary>
        /// 字符串转 DateTime：解析 yyyyMMdd_HH 的小时戳（如 20240303_14），其他文本抛出异常。
        /// Parses an hour stamp yyyyMMdd_HH (e.g. 20240303_14); any other text throws.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime ToDateTime(this string str)
        {
            return DateTime.ParseExact(str, "yyyyMMdd_HH", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 日期转 yyyyMMdd HH:mm:ss 字符串
        /// A date and time as yyyyMMdd HH:mm:ss text.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToDateTimeFormat(this DateTime dt)
        {
            return dt.ToString("yyyyMMdd HH:mm:ss");
        }

        /// <summary>
        /// 当天的开始时间 00:00:00
        /// The start of the day, 00:00:00.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetStartTime(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
        }

        /// <summary>
        /// 当天的结束时间 23:59:59
        /// The end of the day, 23:59:59.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetEndTime(this DateTime dt)
        {
            // The result has no milliseconds, so a time like 23:59:59.500 on the same day is later
            // than this end.
            return new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
        }


        /// <summary>
        /// 检查字符串是否为 IP 地址
        /// Whether the text is an IP address.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckIPValidate(this string str)
        {
            if (string.IsNullOrWhiteSpace(str)) { return false; }

            // Empty pieces are kept, so "1..2.3.4" splits to five parts and fails the four-part
            // count, and an empty octet fails below as a non-number.
            String[] strs = str.Split(new String[] { @"." }, StringSplitOptions.None);
            if (4 != strs.Length) { return false; }

            // ToInt maps a non-numeric first octet to 0, rejected via "<= 0", and a non-numeric
            // later octet to -1, rejected via "< 0".
            int one = ToInt(strs[0], 0);
            if (one > 255 || one <= 0) { return false; }
            int two = ToInt(strs[1], -1);
            if (two > 255 || two < 0) { return false; }
            int thr = ToInt(strs[2], -1);
            if (thr > 255 || thr < 0) { return false; }
            int four = ToInt(strs[3], -1);
            if (four > 255 || four < 0) { return false; }

            return true;
        }


        /// <summary>
        /// 字节数组转十六进制字符串，以 | 分隔
        /// Bytes as hex text separated by |.
        /// </summary>
        /// <param name="bsArray"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ByteToString(this byte[] bsArray)
        {
            string str = "";
            for (int i = 0; i < bsArray.Length; i++)
            {
                // The separator goes before every byte except the first, so { 0x0A, 0xFF } gives
                // "0A|FF"; a null array throws at the Length read.
                if (string.IsNullOrWhiteSpace(str)) { str = ""; }
                else
                {
                    str += "|";
                }
                str += bsArray[i].ToString("X2");
            }
            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] StructToBytes(this object structObj)
        {
            int intSize;
            IntPtr intPtr = IntPtr.Zero;
            // SizeOf throws for a reference type without a defined layout, so the caller must pass
            // a struct or formatted class.
            intSize = Marshal.SizeOf(structObj);
            intPtr = Marshal.AllocHGlobal(intSize);
            try
            {
                // false means no earlier contents are freed before writing, which fits because the
                // block was just allocated.
                Marshal.StructureToPtr(structObj, intPtr, false);
                byte[] bt = new byte[intSize];
                Marshal.Copy(intPtr, bt, 0, intSize);
                return bt;
            }
            finally
            {
                // The unmanaged block is freed on both the success path and the exception path;
                // the managed copy in bt stays valid after.
                Marshal.FreeHGlobal(intPtr);
            }
        }

        /// <param name="bytes">bytes</param>
        /// <param name="structType">structType</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object BytesToStruct(this byte[] bytes, System.Type structType)
        {
            int intSize;
            IntPtr intPtr = IntPtr.Zero;
            intSize = Marshal.SizeOf(structType);
            intPtr = Marshal.AllocHGlobal(intSize);
            try
            {
                // bytes must hold at least SizeOf(structType) bytes or Copy throws; any extra
                // bytes are ignored.
                Marshal.Copy(bytes, 0, intPtr, intSize);
                return Marshal.PtrToStructure(intPtr, structType);
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }


        /// <summary>
        /// 字符串转 RGB 颜色
        /// Text to an RGB colour.
        /// </summary>
        /// <param name="_str"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Color? ToColor(this string _str)
        {
            if (string.IsNullOrWhiteSpace(_str)) return null;
            // Comma, semicolon and pipe can be mixed, so "255;0|128" gives three parts.
            string[] ss = _str.Split(new string[] { @",", ";", @"|" }, StringSplitOptions.RemoveEmptyEntries);
            if (3 != ss.Length) return null;
            int[] values = new int[3];
            // A component outside 0-255 gives null, not a wrapped byte.
            for (int i = 0; i < ss.Length; i++)
            {
                values[i] = ss[i].ToInt(0);
                if (values[i] < 0 || values[i] > 255) return null;
            }
            return Color.FromArgb(values[0], values[1], values[2]);
        }


        /// <summary>
        /// 字符串转 Point (x,y)
        /// Text to a Point (x,y).
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Point ToPoint(this string value)
        {
            Point p = Point.Empty;
            // A null value throws here; any part count other than 2 returns Point.Empty, and
            // non-numeric parts become 0.
            string[] a = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (2 == a.Length)
            {
                p.X = ToInt(a[0], 0);
                p.Y = ToInt(a[1], 0);
            }
            return p;
        }

        /// <summary>
        /// 字符串转 Rectangle (x,y,width,height)
        /// Text to a Rectangle (x,y,width,height).
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Rectangle ToRectangle(this string value)
        {
            Rectangle r = Rectangle.Empty;
            // Any part count other than 4 returns Rectangle.Empty; negative width or height is
            // stored as given.
            string[] a = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (4 == a.Length)
            {
                r.X = ToInt(a[0], 0);
                r.Y = ToInt(a[1], 0);
                r.Width = ToInt(a[2], 0);
                r.Height = ToInt(a[3], 0);
            }
            return r;
        }
    }
}
