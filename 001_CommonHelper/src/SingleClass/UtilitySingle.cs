/*
 * Static helpers with no shared state: integer parsing with a fallback, comparing dotted version
 * strings, emptying a control's children, listing subfolders whose names match a configured
 * pattern, finding an executable by its assembly name, and a free-space check. CompareVersion
 * parses each part through ToInt, so a part that is not a number counts as zero.
 */
using System;
using System.Collections.Generic;
using GlobalParams;
using System.Text.RegularExpressions;
using System.Management;
using System.IO;
using System.Windows.Forms;

namespace CommonHelper.SingleClass
{
    /// <summary>
    /// 工具类
    /// </summary>
    public class UtilitySingle
    {
        /// <summary>
        /// 将字符串转换为int数值
        /// </summary>
        /// <param name="str">字符串的值</param>
        /// <param name="_default">字符串转换不成功后返回的默认数值，可空</param>
        /// <returns></returns>
        public static int ToInt(string str, int _default = 0)
        {
            int _value;
            // TryParse fails on null, empty, non-numeric or out-of-range text, and the default is
            // returned instead, e.g. "abc" gives 0.
            if (int.TryParse(str, out _value))
            {
                return _value;
            }
            return _default;
        }

        /// <summary>
        /// 比较版本
        /// </summary>
        /// <param name="ver1"></param>
        /// <param name="ver2"></param>
        /// <returns></returns>
        public static bool CompareVersion(string ver1, string ver2)
        {
            // True only when, at the first position where the parts differ, ver1's part is larger,
            // e.g. ver1 "1.2.10" against ver2 "1.2.9" gives true because 10 > 9.
            bool _isupdate = false;
            try
            {
                String[] ver = ver1.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                String[] currVer = ver2.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                // The loop runs over ver2's parts and stops once ver1 runs out, so "1.2" against
                // "1.2.1", "1.2.1" against "1.2" and equal versions all give false.
                for (int i = 0; i < currVer.Length; i++)
                {
                    if (ver.Length > i)
                    {
                        if (ToInt(currVer[i]) > ToInt(ver[i]))
                        {
                            break;
                        }
                        else if (ToInt(currVer[i]) < ToInt(ver[i]))
                        {
                            _isupdate = true;
                            break;
                        }
                    }
                    else
                        break;
                }
            }
            catch { }
            return _isupdate;
        }



        /// <summary>
        /// 卸载Control方法（不仅包括Control 还包括本类继承的方法 若是直接继承的Component的话 会遇到错误）
        /// </summary>
        /// <param name="ctrl">要卸载的Control方法</param>
        public static void DisposeControls(Control ctrl)
        {
            if (ctrl == null || ctrl.IsDisposed)
            {
                return;
            }
            // The children are copied first, so Clear and Dispose do not change the collection
            // while it is being enumerated.
            List<Control> lst = new List<Control>();
            System.Collections.IEnumerator d = ctrl.Controls.GetEnumerator();
            while (d.MoveNext())
            {
                lst.Add((Control)d.Current);
            }
            ctrl.Controls.Clear();
            // Only the direct children are disposed here; ctrl itself stays alive.
            foreach (Control item in lst)
            {
                item.Dispose();
            }           
        }

        /// <summary>
        /// 获得Revision列表
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static List<string> GetRevisionList(string path)
        {
            string[] folders = Directory.GetDirectories(path);
            string folderName = null;
            List<string> revisions = new List<string>();
            for (int i = 0; i < folders.Length; i++)
            {
                // Keeps the text after the last separator, e.g. the folder name "1.0.3" from a
                // path ending in a separator and "1.0.3".
                folderName = folders[i].Substring(folders[i].LastIndexOf(Path.DirectorySeparatorChar) + 1);
                if (Regex.IsMatch(folderName, SR.SR_0051_Config_VersionReg))
                {
                    revisions.Add(folderName);
                }
            }
            return revisions;
        }

        /// <summary>
        /// 获取启动文件
        /// </summary>
        /// <param name="filePathWelbenoChajian">文件路径</param>
        /// <param name="folder">路径</param>
        /// <returns></returns>
        public static bool GetStartExe(ref  string filePathWelbenoChajian, string folder)
        {
            bool found = false;
            // Only the folder itself is searched, not its subfolders. Files that fail to load as
            // assemblies throw and are skipped. The first match is written to the ref argument,
            // which stays unchanged when nothing matches.
            string[] paths = Directory.GetFiles(folder, "*.exe");
            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                if (!File.Exists(path))
                    continue;

                try
                {
                    if (string.Equals(SR.SR_0051_Config_FilePath, System.Reflection.Assembly.LoadFile(path).GetName().Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true;
                        filePathWelbenoChajian = path;
                        break;
                    }
                }
                catch
                { }
            }
           
            return found;
        }

        /// <summary>
        /// 获取硬盘剩余大小
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool GetHardDiskSpace(string path)
        {
            DriveInfo info = new DriveInfo(path);
            // Two integer divisions give whole megabytes, truncated, e.g. 3,000,000 bytes is 2 MB,
            // so the result is false; more than 2 MB must be free.
            return  info.TotalFreeSpace / 1024 / 1024 > 2;
        }
    }
}
