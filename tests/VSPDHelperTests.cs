using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CommonHelper;
using M_Model;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class VSPDHelperTests : IDisposable
    {
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private readonly VSPDHelper _helper = new VSPDHelper();
        private readonly BlockingCollection<string> _pairs = new BlockingCollection<string>();

        public VSPDHelperTests()
        {
            // Deleting every pair first keeps ports left by earlier runs from clashing with the
            // names used here.
            _helper.DeleteAll();
            // The result arrives through the event, so it is queued for the test thread to wait
            // on.
            _helper.CreatePairEvent += (sender, succeed, port1, port2) => _pairs.Add(succeed + " " + port1 + " " + port2);
        }

        public void Dispose()
        {
            _helper.DeleteAll();
            // false means no exception when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\com0com", false);
        }

        private string CreatePair(string port1, string port2)
        {
            _helper.CreatePair(port1, port2);
            string result;
            Assert.True(_pairs.TryTake(out result, 10000));
            return result;
        }

        [Fact]
        public void InstallRunsTheInstallerUnlessAnEntryIsThere()
        {
            // Windows always has the Uninstall key; here the test makes it.
            using (RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(Uninstall))
            {
                uninstall.DeleteSubKeyTree("vspd-test", false);
                var results = new BlockingCollection<bool>();
                _helper.InstallVSPDEvent += (sender, result) => results.Add(result);
                bool installed;
                Assert.False(_helper.InstalledVSPD);

                // The result of the install is reported through InstallVSPDEvent, up to 30 s
                // later.
                _helper.InstallVSPD(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vspd-setup"));
                Assert.True(results.TryTake(out installed, 30000));
                Assert.True(installed);
                // Killed: none is left running (an unreaped one is a zombie, state Z).
                System.Threading.Thread.Sleep(200);
                // The state field follows ") " in /proc/<pid>/stat. Matching ") Z " avoids
                // matching inside the process name.
                Assert.DoesNotContain(Process.GetProcessesByName("dproxy"), p => !File.ReadAllText("/proc/" + p.Id + "/stat").Contains(") Z "));
                // An installer that cannot start is told as false.
                _helper.InstallVSPD("/no/such/installer");
                Assert.True(results.TryTake(out installed, 10000));
                Assert.False(installed);

                using (RegistryKey entry = uninstall.CreateSubKey("vspd-test"))
                {
                    // An entry with this display name counts as installed. InstallVSPD then
                    // reports true without starting the installer, even with a path that does not
                    // exist.
                    entry.SetValue("DisplayName", @"Null-modem emulator \com0com vsp0com.exe");
                }
                Assert.True(_helper.InstalledVSPD);
                _helper.InstallVSPD("/no/such/installer");
                Assert.True(results.TryTake(out installed, 10000));
                Assert.True(installed);

                // Another com0com install counts as installed too, and the uninstaller it registered is started.
                string script = Path.Combine(Path.GetTempPath(), "vspd-uninstall.sh");
                File.Delete(script + ".ran");
                File.WriteAllText(script, "#!/bin/sh\ntouch \"$0.ran\"\n");
                // The script must be executable before the helper can start it.
                Process.Start("chmod", "+x " + script).WaitForExit();
                using (RegistryKey entry = uninstall.CreateSubKey("vspd-test"))
                {
                    entry.SetValue("DisplayName", @"Null-modem emulator \com0com 2.2");
                    entry.SetValue("UninstallString", script);
                }
                Assert.True(_helper.InstalledVSPD);
                // Polls for up to 5 s (50 × 100 ms).
                for (int i = 0; i < 50 && !File.Exists(script + ".ran"); i++) System.Threading.Thread.Sleep(100);
                Assert.True(File.Exists(script + ".ran"));
                uninstall.DeleteSubKeyTree("vspd-test");
            }
        }

        [Fact]
        public void CreatePairRecordsThePairAndRefusesAPortInUse()
        {
            Assert.Equal("True COM21 COM22", CreatePair("COM21", "COM22"));
            // COM22 already belongs to a pair, so the request fails with False.
            Assert.Equal("False COM22 COM23", CreatePair("COM22", "COM23"));
            // GetVirtualPort lists only the first port of each pair. Case is ignored in the
            // comparison.
            Assert.Equal(new[] { "com21" }, _helper.GetVirtualPort.Select(p => p.ToLowerInvariant()));
        }

        [Fact]
        public void QueryBusReadsBackWhatWasSet()
        {
            CreatePair("COM31", "COM32");
            Assert.True(_helper.SetBreak("COM31", true));
            Assert.True(_helper.SetStrictBaudrate("COM31", true));
            Assert.True(_helper.SetWiring("COM31", new Wiring { DTR = 1, RTS = 2, OUT1 = 3, OUT2 = 4 }));
            // Two entries need more than the first 1024-byte buffer.
            Assert.True(_helper.SetAccessList("COM31", new List<ProgramAccess>
            {
                new ProgramAccess { Mask = "app.exe", AccessState = 1 },
                new ProgramAccess { Mask = "扫码*.exe", AccessState = 2 }
            }));

            vspdInfo info = _helper.QueryBus("COM31");
            Assert.Equal("COM31", info.name);
            // No program has opened the port.
            Assert.Null(info.applicationName);
            Assert.True(info.state.Break && info.state.StrictBaudrate && !info.state.Opened);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { info.wiring.DTR, info.wiring.RTS, info.wiring.OUT1, info.wiring.OUT2 });
            Assert.Equal(new[] { "app.exe:1", "扫码*.exe:2" }, info.accessList.Select(a => a.Mask + ":" + a.AccessState));

            List<vspdInfo> all = _helper.QueryBus();
            // The query without a name returns both ports of the pair in order, and the second
            // port keeps its default settings.
            Assert.Equal(new[] { "COM31", "COM32" }, all.Select(i => i.name));
            Assert.False(all[1].state.Break || all[1].state.StrictBaudrate);
            Assert.Empty(all[1].accessList);

            // An unknown port gives null from the query and false from the setters.
            Assert.Null(_helper.QueryBus("COM99"));
            Assert.False(_helper.SetBreak("COM99", true));
            Assert.False(_helper.SetWiring("COM99", new Wiring()));
        }

        [Fact]
        public void DeletePairRemovesBothPortsAndDeleteAllEveryPair()
        {
            CreatePair("COM41", "COM42");
            CreatePair("COM43", "COM44");
            // Deleting either port removes the whole pair. A second delete finds nothing and gives
            // false.
            Assert.True(_helper.DeletePair("COM42"));
            Assert.False(_helper.DeletePair("COM42"));
            Assert.Equal(new[] { "COM43", "COM44" }, _helper.QueryBus().Select(i => i.name));
            Assert.True(_helper.DeleteAll());
            Assert.Empty(_helper.QueryBus());
        }

        [Fact]
        public void SettersRefuseMissingArguments()
        {
            var list = new List<ProgramAccess> { new ProgramAccess { Mask = "a", AccessState = 1 } };
            // A null or empty port name, or a null or empty list, gives false.
            Assert.False(_helper.SetAccessList(null, list));
            Assert.False(_helper.SetAccessList("", list));
            Assert.False(_helper.SetAccessList("COM1", null));
            Assert.False(_helper.SetAccessList("COM1", new List<ProgramAccess>()));
            Assert.False(_helper.SetWiring("", new Wiring()));
            Assert.False(_helper.SetWiring("COM1", null));
        }
    }
}
