using System;
using System.Text;
using System.IO;
using Welbeno;

namespace InspireScanCode
{
    /// <summary>
    /// Static logger that appends one timestamped line per call to an hourly file under LogFiles
    /// and prunes files older than seven days.
    /// </summary>
    public class LogFileHelper
    {
        /// <summary>
        /// Empty by default, so LogFiles is created relative to the current working directory until
        /// a caller sets this.
        /// </summary>
        public static string AppStartPath = "";
        /// <summary>
        /// 定义委托
        /// </summary>
        /// <param name="Path"></param>
        private delegate void PathHandler(string Path);

        /// <summary>
        /// 声明委托变量
        /// </summary>
        private event PathHandler CreateLogEvent;

        /// <summary>
        /// 最后建立 Log 目录时間(最快1小時才會建1次)
        /// </summary>
        private static DateTime _LastCreateDir = DateTime.MinValue;

        /// <summary>
        /// Log 鎖定釋放資源用
        /// </summary>
        private static object _logIO;

        private LogFileHelper()
        {
            CreateLogEvent += new PathHandler(CreateLog);
        }

        private void CreateLog(string path)
        {
            File.Create(path);
        }

        /// <summary>
        /// Every failure is swallowed, so logging never throws to the caller; a failed directory,
        /// prune or write just drops the line.
        /// </summary>
        public static void WriteLog(string content)
        {
            try
            {
                string fileFullPath = Path.Combine(AppStartPath, "LogFiles");

                if (!Directory.Exists(fileFullPath))
                {
                    Directory.CreateDirectory(fileFullPath);
                }

                //刪除過期 Log
                if (_LastCreateDir < DateTime.Now)
                {
                    // Pruning runs at most once per hour: the next allowed time is set only after
                    // a full pass, so an exception retries on the next call.
                    try
                    {
                        //設定為整數，每小時跑一次就好
                        string[] files = Directory.GetFiles(fileFullPath);

                        if (files != null && files.Length > 0)
                        {
                            for (int i = 0; i < files.Length; i++)
                            {
                                string fileName = files[i];

                                FileInfo fileInfo = new FileInfo(fileName);
                                // File names are expected to parse as the hour stamp written
                                // below; a name that fails to parse aborts the whole pruning pass.
                                DateTime fileHour = Path.GetFileNameWithoutExtension(fileName).ToDateTime();

                                TimeSpan age = DateTime.Now - fileHour;

                                // Strictly more than seven days, so a file from exactly a week ago
                                // survives until the next hourly pass.
                                if (age.TotalDays > 7)
                                {
                                    fileInfo.Delete();
                                }
                            }
                        }

                        _LastCreateDir = DateTime.Now.AddHours(1);
                    }
                    catch { }
                }

                //获得当前时间
                DateTime now = DateTime.Now;
                // One file per hour, e.g. 14:05 on 3 March 2024 writes to 20240303_14.txt.
                String hourStamp = now.ToString(@"yyyyMMdd_HH");
                //创建文件名称 fileName+今天日期
                var writeFileFullPath = @"{0}.txt";

                // Both branches open for writing, then the seek below appends at the end of the
                // existing content.
                writeFileFullPath = string.Format(writeFileFullPath, hourStamp);

                writeFileFullPath = Path.Combine(fileFullPath, writeFileFullPath);

                try
                {
                    FileStream fs = null;

                    //判断指定的文件是否存在
                    if (System.IO.File.Exists(writeFileFullPath))
                    {
                        //创建一个FileStream，用于写入文本到指定的文件中
                        fs = new System.IO.FileStream(writeFileFullPath, FileMode.OpenOrCreate, FileAccess.Write);
                    }
                    else
                    {
                        //创建一个FileStream，用于写入文本到指定的文件中
                        fs = new FileStream(writeFileFullPath, FileMode.CreateNew, FileAccess.Write);
                    }
                    //创建一个StreamWriter的对象，用于实际将文本写入文件中
                    StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("UTF-8"));
                    using (sw)
                    {
                        //指定要开始写入字符的位置（这里为：将内容写在原始内容之后）
                        sw.BaseStream.Seek(0, System.IO.SeekOrigin.End);
                        // Round-trip "o" format keeps full precision and offset, so lines sort and
                        // compare exactly.
                        sw.Write(DateTime.Now.ToString("o"));
                        // The verbatim string writes literal backslashes and the letter t, not tab
                        // characters.
                        sw.WriteLine(@"\\\t\\\t\\" + content);
                    }

                    // Disposing the writer already closes the stream; this second close has no
                    // further effect.
                    fs.Close();
                }
                catch (Exception)
                {
                }
            }
            catch
            {
            }
        }

        public static void WriteLog(string content, Exception ex)
        {
            // Only the message and stack trace are logged; inner exceptions are not included.
            WriteLog(content + @"\\\t\\\t\\" + ex.Message + "\\t\\\t" + ex.StackTrace);
        }

        static LogFileHelper()
        {
            _logIO = new object();

            _LastCreateDir = DateTime.MinValue;
        }

    }
}
