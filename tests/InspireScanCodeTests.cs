using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonHelper;
using InspireScanCode;
using Xunit;

namespace Tests
{
    public class InspireScanCodeTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, so logs and device files never mix between tests.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "isc" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<string> _output = new List<string>();
        private Process _process;

        public void Dispose()
        {
            // Ends a program a failed test left running.
            if (_process != null && !_process.HasExited) _process.Kill();
        }

        /// <summary>Starts the program as its users do, in the test's folder.</summary>
        private Process Start(string args, string device = null)
        {
            // Runs under mono with the test folder as working directory, which is where the
            // program writes LogFiles.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InspireScanCode.exe") + "\" " + args)
            {
                WorkingDirectory = _dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // ISPDEVICE points the program at a text file that stands in for the scanner.
            if (device != null) info.EnvironmentVariables["ISPDEVICE"] = device;
            _process = Process.Start(info);
            // Output arrives on another thread, hence the lock. Null Data marks the end of the
            // stream.
            _process.OutputDataReceived += (s, e) => { lock (_output) if (e.Data != null) _output.Add(e.Data); };
            _process.BeginOutputReadLine();
            return _process;
        }

        private string Log()
        {
            string folder = Path.Combine(_dir, "LogFiles");
            try
            {
                return Directory.Exists(folder) ? string.Concat(Directory.GetFiles(folder).Select(File.ReadAllText)) : "";
            }
            catch (IOException)
            {
                // A form in this process is still writing the file, and Mono lets no one read it
                // meanwhile; the next poll reads it.
                return "";
            }
        }

        private static bool WaitFor(Func<bool> done, int seconds = 20)
        {
            // DoEvents keeps forms in this process running while waiting. done() is checked once
            // more after the timeout.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end; )
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return done();
        }

        [Fact]
        public void AnyArgumentsButOneNonNegativeIntegerAreLoggedAndEndTheProgram()
        {
            foreach (string args in new[] { "", "1 2", "-5", "abc" })
            {
                Assert.True(Start(args).WaitForExit(20000), args);
            }
            // Each bad set of arguments logs the message once, and splitting yields one more piece
            // than there are matches.
            Assert.Equal(4, Log().Split(new[] { "參數數量有誤!" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ScannedCodesReachTheMainWindowAndTheLog()
        {
            string device = Path.Combine(_dir, "device.txt");
            // The first line is the device type and each further line is a scanned code.
            File.WriteAllText(device, "2\nSHORT123\nABCDEFGHIJKLM\n");
            Start("4242", device);
            Assert.True(WaitFor(() => _output.Count >= 2), string.Join("|", _output));
            // Appended after start, to show the device file keeps being read as it grows.
            File.AppendAllText(device, "扫码0001\n");
            Assert.True(WaitFor(() => _output.Count >= 3), string.Join("|", _output));

            Assert.Equal(new[] { "WM_COPYDATA 4242 0 SHORT123", "WM_COPYDATA 4242 0 ABCDEFGHIJKLM###", "WM_COPYDATA 4242 0 扫码0001" }, _output);
            Assert.True(WaitFor(() => Log().Contains("扫码结果：扫码0001")));
            string log = Log();
            Assert.Contains("扫描枪设备连接成功...", log);
            Assert.Contains("扫码结果：SHORT123", log);
            Assert.Contains("扫码结果：ABCDEFGHIJKLM###", log);
        }

        [Fact]
        public void AnotherDeviceTypeIsNotConnected()
        {
            string device = Path.Combine(_dir, "device.txt");
            // Type 7 is not connected, so no code is forwarded.
            File.WriteAllText(device, "7\nSHORT123\n");
            Start("4242", device);
            Assert.True(WaitFor(() => Log().Contains("未连接扫描枪设备...")));
            Thread.Sleep(500);
            Assert.Empty(_output);
        }

        [Fact]
        public void TrayMenuExitClosesTheFormTheDeviceAndTheIcon()
        {
            string device = Path.Combine(_dir, "device.txt");
            File.WriteAllText(device, "3\n");
            // Form1 runs in this process here, so the variable and the log folder are set in this
            // process.
            Environment.SetEnvironmentVariable("ISPDEVICE", device);
            LogFileHelper.AppStartPath = _dir;
            var form = new Form1 { MainHandle = (IntPtr)4242 };
            form.Show();
            Assert.True(WaitFor(() => Log().Contains("扫描枪设备连接成功...")));
            // The menu item and the tray icon are private fields, read through reflection.
            var item = (ToolStripMenuItem)typeof(Form1).GetField("MinIcoMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            var icon = (NotifyIcon)typeof(Form1).GetField("notify_statue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Assert.Same(item, icon.ContextMenuStrip.Items[0]);
            Assert.Equal("退出", item.Text);

            item.PerformClick();
            Assert.True(form.IsDisposed);
            Assert.Null(icon.Icon);
            File.AppendAllText(device, "AFTER_EXIT\n");
            // After exit the device is no longer read, so the appended code never reaches the log
            // within 2 s.
            Assert.False(WaitFor(() => Log().Contains("AFTER_EXIT"), 2));
        }

        [Fact]
        public void SendKeyAndReleaseKeyPressAndReleaseEachKey()
        {
            short a = WinAPI.GetKeyState('A'), b = WinAPI.GetKeyState('B');
            SmallHelper.SendKey((byte)'A');
            // The low bit of GetKeyState is the toggle state. Both sides are masked to 16 bits so
            // that sign extension of the short does not affect the comparison.
            Assert.Equal((a ^ 1) & 0xFFFF, WinAPI.GetKeyState('A') & 0xFFFF);
            SmallHelper.ReleaseKey("AB");
            Assert.Equal(a & 0xFFFF, WinAPI.GetKeyState('A') & 0xFFFF);
            Assert.Equal((b ^ 1) & 0xFFFF, WinAPI.GetKeyState('B') & 0xFFFF);
        }
    }
}
