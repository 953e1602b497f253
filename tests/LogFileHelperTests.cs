using System;
using System.IO;
using System.Reflection;
using InspireScanCode;
using Xunit;

namespace Tests
{
    public class LogFileHelperTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "log" + Guid.NewGuid().ToString("N"))).FullName;

        public LogFileHelperTests()
        {
            // Sends this test's log files into its own folder.
            LogFileHelper.AppStartPath = _dir;
            // Pruning runs once an hour in a process: let this test's first write prune.
            typeof(LogFileHelper).GetField("_LastCreateDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string HourFile(DateTime time)
        {
            // One file per hour, named by date and hour.
            return Path.Combine(_dir, "LogFiles", time.ToString("yyyyMMdd_HH") + ".txt");
        }

        [Fact]
        public void EachCallAppendsOneLineToTheHourFile()
        {
            LogFileHelper.WriteLog("first");
            LogFileHelper.WriteLog("second", new InvalidOperationException("boom"));
            string[] lines = File.ReadAllLines(HourFile(DateTime.Now));
            Assert.Equal(2, lines.Length);
            // Verbatim strings: each field separator in the file is exactly the characters shown,
            // not a tab.
            Assert.EndsWith(@"\\\t\\\t\\first", lines[0]);
            Assert.Contains(@"\\\t\\\t\\second\\\t\\\t\\boom", lines[1]);
        }

        [Fact]
        public void FilesOlderThanSevenDaysArePrunedOnceAnHour()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "LogFiles"));
            // Files older than seven days are pruned. Eight days old goes, six days old stays.
            string old = HourFile(DateTime.Now.AddDays(-8)), recent = HourFile(DateTime.Now.AddDays(-6));
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");
            LogFileHelper.WriteLog("now");
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));

            // Within the hour no second pass runs.
            File.WriteAllText(old, "old");
            LogFileHelper.WriteLog("now");
            Assert.True(File.Exists(old));
        }
    }
}
