/*
 * Manages virtual serial port pairs through a native control library, the Windows registry and
 * helper processes. Pairs are created natively and then recorded under a version-specific registry
 * path, and that path is also where the recorded pair names are read back. Port status is queried
 * by passing hand-built request buffers to the library and reading the reply at byte offsets taken
 * from the private layout classes below; access lists and wiring are written with the same
 * layouts. Installation checks scan the uninstall registry entries, and installation itself runs a
 * given installer and polls for a helper process. Long-running work is done on pool threads, and
 * its results come back only through the two events, raised on those threads.
 */
using LogHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using M_Model;

namespace CommonHelper
{
    public partial class VSPDHelper
    {
        /// <summary>
        /// Shared by every instance and read each time a registry path is built, so it must be set
        /// before pairs are created or listed.
        /// </summary>
        public static string version = "";

        public VSPDHelper()
        {
        }


        #region VSPD DLL
        /// <summary>
        /// The native entry points are private and take StringBuilder; the public methods of the
        /// same name take string, so overload resolution sends each wrapper call to its native
        /// counterpart.
        /// </summary>
        [DllImport("vspdctl.dll", SetLastError = true, CharSet = CharSet.Ansi)] private static extern bool CreatePair(StringBuilder p1, StringBuilder p2);
        [DllImport("vspdctl.dll", SetLastError = true, CharSet = CharSet.Ansi)] private static extern bool DeletePair(StringBuilder DevicePath);
        [DllImport("vspdctl.dll", EntryPoint = "DeleteAll", SetLastError = true)] private static extern bool DeleteAllPairs();
        [DllImport("vspdctl.dll", SetLastError = true, CharSet = CharSet.Ansi)] private static extern bool SetStrictBaudrate(StringBuilder Device, bool bSetStrictBaudrate);
        [DllImport("vspdctl.dll", SetLastError = true, CharSet = CharSet.Ansi)] private static extern bool SetBreak(StringBuilder Device, bool bBreak);
        [DllImport("vspdctl.dll", SetLastError = true, CharSet = CharSet.Ansi)] private static extern bool SetAccessList(StringBuilder Device, IntPtr vspdProgAccessList, int AclSize);
        [DllImport("vspdctl.dll", SetLastError = true, CharSet = CharSet.Ansi)] private static extern bool SetWiring(StringBuilder Device, IntPtr vspdWiring, int size);
        [DllImport("vspdctl.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool QueryBus(IntPtr PortStruct, uint Size, IntPtr PortListBuff, uint BufferSize);


        #region swig_definitions
        /// <summary>
        /// These classes are never passed to native code directly; QueryBus, SetAccessList and
        /// SetWiring use only their Marshal.OffsetOf and Marshal.SizeOf values to place reads and
        /// writes in raw buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class AccessEntryList
        {
            public uint Count;
            public AccessEntry[] Items;

            public AccessEntryList()
            {
            }
        };

        [StructLayout(LayoutKind.Sequential)]
        private class PortStatusBlock
        {
            public uint Size;
            public uint ApplicationNameOffset;
            public uint RxCount;
            public uint TxCount;
            public uint ConnectedInstance;
            public ulong Token;
            public uint Reserved;
            public uint Capacity;
            public BaudrateBlock Baudrate;
            public LineControlBlock LineControl;
            public WiringBlock Wiring;
            public HandFlowBlock HandFlow;
            public StateBlock State;
            public AccessEntryList AccessList;

            public PortStatusBlock()
            {
            }
        };

        /// <summary>
        /// The mask is a fixed 512-byte inline field followed by AccessState, so one entry's size
        /// is fixed no matter how long the mask string is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class AccessEntry
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string Mask;
            public int AccessState;

            public AccessEntry()
            {
            }
        };

        [StructLayout(LayoutKind.Sequential)]
        private class BaudrateBlock
        {
            public uint Value;

            public BaudrateBlock()
            {
            }
        };

        [StructLayout(LayoutKind.Sequential)]
        private class HandFlowBlock
        {
            public uint ControlHandShake;
            public uint FlowReplace;
            public int XoffLimit;
            public int XonLimit;

            public HandFlowBlock()
            {
            }
        };

        [StructLayout(LayoutKind.Sequential)]
        private class LineControlBlock
        {
            public byte StopBits;
            public byte Parity;
            public byte WordLength;

            public LineControlBlock()
            {
            }
        };

        /// <summary>
        /// QueryBus reads this as a bit mask: bit 1 is Opened, bit 2 StrictBaudrate, bit 4 Break.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class StateBlock
        {
            public uint Value;

            public StateBlock()
            {
            }
        };

        [StructLayout(LayoutKind.Sequential)]
        private class WiringBlock
        {
            public byte DTR;
            public byte RTS;
            public byte OUT1;
            public byte OUT2;

            public WiringBlock()
            {
            }
        };
        #endregion

        #endregion


        #region Property
        /// <summary>
        /// Reading this property can start the matched product's uninstaller, because
        /// SearchInstallKey does that when the display name lacks the second string. It returns
        /// true whenever some uninstall entry's name contains the product string, and any
        /// exception, such as a missing Uninstall key, gives false.
        /// </summary>
        public bool InstalledVSPD
        {
            get
            {
                try
                {
                    bool b = false;
                    return SearchInstallKey("\\com0com", @"vsp0com.exe", ref b);
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Raised with this instance and a success flag, from a pool thread, once per InstallVSPD
        /// call that reaches its task.
        /// </summary>
        public event InstallVSPDHandle InstallVSPDEvent;
        /// <summary>
        /// Raised with this instance, the success flag and both port names, or with false and two
        /// empty names when an exception occurs.
        /// </summary>
        public event CreatePairHnadle CreatePairEvent;
        #endregion

        #region Func

        /// <summary>
        /// 查找安装的程序
        /// </summary>
        /// <param name="ProductName">安装的DisplayName必须包含的字符串</param>
        /// <param name="InstalledName">DisplayName同时包含该字符串时Result置为true，否则启动登记的程序</param>
        /// <returns></returns>
        private bool SearchInstallKey(string ProductName, string InstalledName, ref bool Result)
        {
            // Only the first uninstall entry whose DisplayName contains ProductName is used, and
            // finding it returns true. Result is set only when that name also contains
            // InstalledName. Otherwise the uninstaller registered in that entry is started, and
            // the method still returns true.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            // If the Uninstall key cannot be opened, key is null and this throws; callers catch
            // it.
            string[] keyNames = key.GetSubKeyNames();
            for (int i = 0; i < keyNames.Length; i++)
            {
                RegistryKey subKey = key.OpenSubKey(keyNames[i]);
                object displayName = subKey.GetValue("DisplayName");

                if (displayName == null) { subKey.Close(); continue; }
                // Comparison is case-insensitive because both sides are lowercased.
                if (!displayName.ToString().ToLower().Contains(ProductName.ToLower()))
                {
                    subKey.Close();
                    continue;
                }
                if (displayName.ToString().ToLower().Contains(InstalledName.ToLower()))
                {
                    Result = true;
                }
                else
                {
                    object programPath = subKey.GetValue("UninstallString");
                    if (programPath != null)
                    {
                        Process process = new Process();
                        process.StartInfo.FileName = programPath.ToString();
                        process.Start();
                    }
                }
                subKey.Close();
                // Both keys are closed before the early return so no handle stays open.
                key.Close();
                return true;
            }
            key.Close();

            // On a 32-bit OS the default view was the only one, so no match there means false.
            if (!Environment.Is64BitOperatingSystem) return false;

            // The second pass reads the 64-bit view explicitly; for a 64-bit process this is the
            // same view as the first pass, so a miss is simply repeated.
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            keyNames = key.GetSubKeyNames();
            for (int i = 0; i < keyNames.Length; i++)
            {
                RegistryKey subKey = key.OpenSubKey(keyNames[i]);
                object displayName = subKey.GetValue("DisplayName");

                if (displayName == null) { subKey.Close(); continue; }
                if (!displayName.ToString().ToLower().Contains(ProductName.ToLower()))
                {
                    subKey.Close();
                    continue;
                }
                if (displayName.ToString().ToLower().Contains(InstalledName.ToLower()))
                {
                    Result = true;
                }
                else
                {
                    object programPath = subKey.GetValue("UninstallString");
                    if (programPath != null)
                    {
                        Process process = new Process();
                        process.StartInfo.FileName = programPath.ToString();
                        process.Start();
                    }
                }
                subKey.Close();
                baseKey.Close();
                key.Close();
                return true;
            }
            baseKey.Close();
            key.Close();

            return false;
        }

        public void InstallVSPD(string exePath)
        {
            try
            {
                // The work runs on a pool thread, so the catch here only sees failures in starting
                // the task; a failure inside it is logged and raised as false by the continuation.
                // The outcome comes only through InstallVSPDEvent, raised on that thread.
                Task.Factory.StartNew(() =>
                {
                    bool installed = false;
                    // Any matching entry counts as already installed and skips the installer, even
                    // when the search started an uninstaller instead of setting installed.
                    if (SearchInstallKey("\\com0com", @"vsp0com.exe", ref installed))//找到了安装的程序
                    {
                        if (InstallVSPDEvent != null) InstallVSPDEvent(this, true);
                        return;
                    }

                    Process process = new Process();
                    process.StartInfo.FileName = exePath;
                    // UseShellExecute is false, so exePath must name an executable file directly.
                    process.StartInfo.Arguments = "/diagnose /dbglevel=5";
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    // The polling below only starts after the installer process has fully exited.
                    process.WaitForExit();//等待安装程序退出

                    int CheckTime = 0;
                    // Up to 2501 polls with a 300 ms sleep between them, about 750 seconds, plus
                    // one second per process killed inside KillDproxyProcess.
                    while (CheckTime <= 2500)
                    {
                        // Finding and killing at least one dproxy process is treated as a
                        // completed install, and the event is raised with true.
                        if (KillDproxyProcess())
                        {
                            if (InstallVSPDEvent != null) InstallVSPDEvent(this, true);
                            return;
                        }

                        Thread.Sleep(300);
                        CheckTime++;
                    }

                    // Reached only when no dproxy process appeared; the event then reports whether
                    // a matching uninstall entry now exists.
                    bool result = SearchInstallKey("\\com0com", @"vsp0com.exe", ref installed);
                    if (InstallVSPDEvent != null) InstallVSPDEvent(this, result);
                }).ContinueWith(task =>
                {
                    // Runs only when the task faults; the inner exception is logged and the event
                    // still fires with false.
                    LogHelper.Log.Error("XieZai", task.Exception.InnerException);
                    if (InstallVSPDEvent != null) InstallVSPDEvent(this, false);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                LogHelper.Log.Error("XieZai", e);
                if (InstallVSPDEvent != null) InstallVSPDEvent(this, false);
            }
        }

        /// <summary>
        /// Returns true only when at least one dproxy process was found and every one was killed.
        /// Each kill is preceded by a one-second sleep, so three processes take about three
        /// seconds. If any Kill throws, the error is logged and false is returned, while processes
        /// already killed stay killed.
        /// </summary>
        private bool KillDproxyProcess()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("dproxy");
                if (processes != null)
                {
                    if (processes.Length > 0)
                    {
                        for (int i = 0; i < processes.Length; i++)
                        {
                            Thread.Sleep(1000);
                            processes[i].Kill();
                            processes[i].Dispose();
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("GuanBi", ex);
                return false;
            }
            return false;
        }

        public List<string> GetVirtualPort
        {
            get
            {
                List<string> virtualPorts = new List<string>();
                try
                {
                    // The registry path depends on the static version. The CNC key is opened for
                    // reading, and its subkey names are the recorded pair ports. If the key is
                    // missing or cannot be opened, the result is an empty list.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\com0com\" + version + @"\CNC");
                    string[] ports = key.GetSubKeyNames();
                    if (ports.Length > 0) virtualPorts.AddRange(ports);
                    key.Close();
                }
                catch
                {

                }
                return virtualPorts;
            }
        }

        /// <summary>
        /// Writes the pair under version\CNC\p1\p2: for example ports COM3 and COM4 give a
        /// CNC\COM3\COM4 subkey whose portname is COM3 and portparameters is COM4. The key is
        /// opened writable, created when absent, and any exception closes it, logs and returns
        /// false.
        /// </summary>
        private static bool SetupPair(object p1, object p2)
        {
            bool succ = false;
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(string.Format(@"Software\com0com\{0}\CNC\{1}\{2}", version, p1, p2), true);
                if (key == null)
                {
                    key = Registry.LocalMachine.CreateSubKey(string.Format(@"Software\com0com\{0}\CNC\{1}\{2}", version, p1, p2));
                }
                key.SetValue("portname", p1);
                key.SetValue("portparameters", p2);
                key.Close();
                succ = true;
            }
            catch (Exception ex)
            {
                if (key != null) key.Close();
                LogHelper.Log.Error("GengXin", ex);
            }
            return succ;
        }
        #region CreatePair
        /// <summary>
        /// Returns at once; the native creation, the registry record and the event all happen on a
        /// separately started task.
        /// </summary>
        public void CreatePair(string Port1, string Port2)
        {
            new Task(() =>
            {
                try
                {
                    bool succ = CreatePair(new StringBuilder(Port1), new StringBuilder(Port2));
                    // The registry record is written only if the native call succeeded, so a
                    // failed native creation never leaves a registry entry.
                    succ = succ ? SetupPair(Port1, Port2) : false;
                    Thread.Sleep(500);
                    // The event carries the caller's port names, not names read back from the
                    // driver.
                    if (CreatePairEvent != null) CreatePairEvent(this, succ, Port1, Port2);
                }
                catch (Exception ex)
                {
                    if (CreatePairEvent != null) CreatePairEvent(this, false, "", "");
                    LogHelper.Log.Error("CreatePair", ex);
                }
            }).Start();
        }

        public bool DeleteAll()
        {
            // Passes the native result through; the registry entries written by SetupPair are not
            // touched here.
            return DeleteAllPairs();
        }



        /// <summary>
        /// 删除vspd指定编号的通道
        /// </summary>
        /// <param name="Port">被删除的端口名字</param>
        /// <returns></returns>
        public bool DeletePair(string Port)
        {
            // The type-qualified call with a StringBuilder selects the private native DeletePair,
            // not this instance method.
            bool succ = VSPDHelper.DeletePair(new StringBuilder(Port));
            Thread.Sleep(500);
            return succ;
        }

        /// <summary>
        /// Returns null when the native query fails with any error other than 122; otherwise fills
        /// a vspdInfo from the reply.
        /// </summary>
        public vspdInfo QueryBus(string port)
        {
            vspdInfo info = new vspdInfo();
            uint ListSize = 1024;

            // The request is 264 bytes: its own size at offset 0, the value 2 at offset 4, then
            // the port name as UTF-16 from offset 8.
            IntPtr request = Marshal.AllocHGlobal(264);
            Marshal.WriteInt32(request, 0, 264);
            Marshal.WriteInt32(request, 4, 2);
            byte[] portBytes = Encoding.Unicode.GetBytes(port);
            Marshal.Copy(portBytes, 0, IntPtr.Add(request, 8), portBytes.Length);
            // The two zero bytes end the UTF-16 name for the native reader.
            Marshal.WriteInt16(request, 8 + portBytes.Length, 0);

            IntPtr portStruct = Marshal.AllocHGlobal((int)ListSize);
            // On error 122 the reply buffer is freed and replaced by one twice as large, 1024 then
            // 2048 then 4096 bytes, and the query is retried until it succeeds or fails another
            // way.
            while (!QueryBus(request, 264, portStruct, ListSize))
            {
                // Both unmanaged buffers are freed before returning null so the failure path
                // releases everything it allocated.
                if (Marshal.GetLastWin32Error() != 122L)
                {
                    Marshal.FreeHGlobal(portStruct);
                    Marshal.FreeHGlobal(request);
                    return null;
                }
                Marshal.FreeHGlobal(portStruct);
                ListSize *= 2;
                portStruct = Marshal.AllocHGlobal((int)ListSize);
            }
            Marshal.FreeHGlobal(request);

            info.name = port;
            // The declared fields of PortStatusBlock are used here only to compute byte offsets
            // into the returned buffer. Reordering or retyping any field shifts every later read.
            int nameOffset = Marshal.ReadInt32(portStruct, (int)Marshal.OffsetOf(typeof(PortStatusBlock), "ApplicationNameOffset"));
            // The name offset is relative to the start of the reply buffer, and zero means no
            // application name, leaving applicationName unset.
            if (nameOffset != 0)
            {
                // PtrToStringAuto reads a UTF-16 string up to its first null character on Windows.
                info.applicationName = Marshal.PtrToStringAuto(IntPtr.Add(portStruct, nameOffset));
            }
            info.RxCount = (uint)Marshal.ReadInt32(portStruct, (int)Marshal.OffsetOf(typeof(PortStatusBlock), "RxCount"));
            info.TxCount = (uint)Marshal.ReadInt32(portStruct, (int)Marshal.OffsetOf(typeof(PortStatusBlock), "TxCount"));
            info.ConnectedInstance = (uint)Marshal.ReadInt32(portStruct, (int)Marshal.OffsetOf(typeof(PortStatusBlock), "ConnectedInstance"));
            // Baudrate is read as the first 32-bit value at that block's offset.
            info.baudrate = (uint)Marshal.ReadInt32(portStruct, (int)Marshal.OffsetOf(typeof(PortStatusBlock), "Baudrate"));

            int lineControlOffset = (int)Marshal.OffsetOf(typeof(PortStatusBlock), "LineControl");
            info.lineControl = new LineControl();
            info.lineControl.stopBits = Marshal.ReadByte(portStruct, lineControlOffset + (int)Marshal.OffsetOf(typeof(LineControlBlock), "StopBits"));
            info.lineControl.parity = Marshal.ReadByte(portStruct, lineControlOffset + (int)Marshal.OffsetOf(typeof(LineControlBlock), "Parity"));
            info.lineControl.wordLength = Marshal.ReadByte(portStruct, lineControlOffset + (int)Marshal.OffsetOf(typeof(LineControlBlock), "WordLength"));

            int wiringOffset = (int)Marshal.OffsetOf(typeof(PortStatusBlock), "Wiring");
            info.wiring = new Wiring();
            info.wiring.DTR = Marshal.ReadByte(portStruct, wiringOffset + (int)Marshal.OffsetOf(typeof(WiringBlock), "DTR"));
            info.wiring.RTS = Marshal.ReadByte(portStruct, wiringOffset + (int)Marshal.OffsetOf(typeof(WiringBlock), "RTS"));
            info.wiring.OUT1 = Marshal.ReadByte(portStruct, wiringOffset + (int)Marshal.OffsetOf(typeof(WiringBlock), "OUT1"));
            info.wiring.OUT2 = Marshal.ReadByte(portStruct, wiringOffset + (int)Marshal.OffsetOf(typeof(WiringBlock), "OUT2"));

            int handFlowOffset = (int)Marshal.OffsetOf(typeof(PortStatusBlock), "HandFlow");
            info.handFlow = new HandFlow();
            info.handFlow.controlHandShake = Marshal.ReadInt32(portStruct, handFlowOffset + (int)Marshal.OffsetOf(typeof(HandFlowBlock), "ControlHandShake"));
            info.handFlow.flowReplace = Marshal.ReadInt32(portStruct, handFlowOffset + (int)Marshal.OffsetOf(typeof(HandFlowBlock), "FlowReplace"));
            // The two limits are read as signed ints and cast to uint, so a negative value becomes
            // a large unsigned number.
            info.handFlow.XoffLimit = (uint)Marshal.ReadInt32(portStruct, handFlowOffset + (int)Marshal.OffsetOf(typeof(HandFlowBlock), "XoffLimit"));
            info.handFlow.XonLimit = (uint)Marshal.ReadInt32(portStruct, handFlowOffset + (int)Marshal.OffsetOf(typeof(HandFlowBlock), "XonLimit"));

            info.state = new State();
            uint byMaskBits = (uint)Marshal.ReadInt32(portStruct, (int)Marshal.OffsetOf(typeof(PortStatusBlock), "State"));
            // Each flag tests one bit: a mask of 5 gives Opened and Break true and StrictBaudrate
            // false.
            info.state.Opened = (byMaskBits & 1u) == 1u;
            info.state.StrictBaudrate = (byMaskBits & 2u) == 2u;
            info.state.Break = (byMaskBits & 4u) == 4u;

            info.accessList = new List<ProgramAccess>();
            int entriesOffset = (int)Marshal.OffsetOf(typeof(PortStatusBlock), "AccessList");
            // The first int of the access list area is the entry count, and the entries follow it,
            // which is why every entry read below adds 4.
            int entryCount = Marshal.ReadInt32(portStruct, entriesOffset);
            // AccessEntry takes a 512-byte inline mask followed by an int. Entry i therefore starts
            // at entriesOffset + 4 + i * entrySize. With a size of 516 bytes, entry 2 starts 1032
            // bytes past the count.
            int entrySize = Marshal.SizeOf(typeof(AccessEntry));
            for (int listIndex = 0; listIndex < entryCount; listIndex++)
            {
                ProgramAccess item = new ProgramAccess();
                // AccessState of entry i sits at its fixed offset within the entry, shifted by i
                // whole entry sizes.
                item.AccessState = Marshal.ReadInt32(portStruct, entriesOffset + 4 + (int)Marshal.OffsetOf(typeof(AccessEntry), "AccessState") + entrySize * listIndex);
                item.Mask = Marshal.PtrToStringAuto(IntPtr.Add(portStruct, entriesOffset + 4 + (int)Marshal.OffsetOf(typeof(AccessEntry), "Mask") + entrySize * listIndex));
                info.accessList.Add(item);
            }

            // The reply buffer is freed only after every read, since all strings are copied out of
            // it first.
            Marshal.FreeHGlobal(portStruct);
            return info;
        }
        /// <summary>
        /// 查询所有总线打开或绑定状态及信息
        /// </summary>
        /// <returns></returns>
        public List<vspdInfo> QueryBus()
        {
            List<vspdInfo> list = new List<vspdInfo>();
            uint ListSize = 1024;

            IntPtr request = Marshal.AllocHGlobal(8);
            Marshal.WriteInt32(request, 0, 8);
            // The request holds only its size and the value 1, unlike the 264-byte single-port
            // request.
            Marshal.WriteInt32(request, 4, 1);

            IntPtr portStruct = Marshal.AllocHGlobal((int)ListSize);
            // The same grow-and-retry loop as the single-port query: 1024 bytes doubled on each
            // error 122.
            while (!QueryBus(request, 8, portStruct, ListSize))
            {
                if (Marshal.GetLastWin32Error() != 122L)
                {
                    Marshal.FreeHGlobal(portStruct);
                    Marshal.FreeHGlobal(request);
                    return null;
                }
                Marshal.FreeHGlobal(portStruct);
                ListSize *= 2;
                portStruct = Marshal.AllocHGlobal((int)ListSize);
            }
            Marshal.FreeHGlobal(request);

            IntPtr current = portStruct;
            // Each record starts with its byte length; a zero length marks the end of the list.
            int recordLength = Marshal.ReadInt32(current, 0);
            while (recordLength != 0)
            {
                // The name offset here is relative to the current record, not to the buffer start.
                int nameOffset = Marshal.ReadInt32(current, 4);
                if (nameOffset != 0)
                {
                    string port = Marshal.PtrToStringAuto(IntPtr.Add(current, nameOffset));
                    // Ports whose detailed query returns null are left out of the list.
                    vspdInfo vspdInfo = QueryBus(port);
                    if (vspdInfo != null)
                    {
                        list.Add(vspdInfo);
                    }
                }

                // The next record lies exactly recordLength bytes after the current one.
                current = IntPtr.Add(current, recordLength);
                recordLength = Marshal.ReadInt32(current, 0);
            }
            Marshal.FreeHGlobal(portStruct);

            return list;
        }

        /// <summary>
        /// 设置指定端口的访问说明
        /// </summary>
        /// <param name="Port">指定端口</param>
        /// <param name="accessList">权限列表</param>
        /// <returns>返回是否设置成功</returns>
        public bool SetAccessList(string Port, List<ProgramAccess> accessList)
        {
            // A null or empty port, or a null or empty list, returns false without calling the
            // library.
            if (Port == null || Port == "" || accessList == null || accessList.Count == 0)
            {
                return false;
            }

            // The buffer holds one AccessEntry-sized slot per item, laid out the same way QueryBus
            // reads them. The UTF-16 mask comes first with a two-byte terminator, and the
            // AccessState int follows it.
            int vspdProgAccessSize = Marshal.SizeOf(typeof(AccessEntry)) * accessList.Count;
            IntPtr vspdProgAccessList = Marshal.AllocHGlobal(vspdProgAccessSize);
            for (int i = 0; i < accessList.Count; i++)
            {
                Marshal.WriteInt32(vspdProgAccessList, Marshal.OffsetOf(typeof(AccessEntry), "AccessState").ToInt32() + Marshal.SizeOf(typeof(AccessEntry)) * i, accessList[i].AccessState);
                // A null Mask throws here from Encoding.GetBytes.
                byte[] maskBytes = Encoding.Unicode.GetBytes(accessList[i].Mask);
                // The mask is copied to the start of slot i, where the AccessEntry layout puts its
                // inline mask field.
                Marshal.Copy(maskBytes, 0, IntPtr.Add(vspdProgAccessList, Marshal.SizeOf(typeof(AccessEntry)) * i), maskBytes.Length);
                Marshal.WriteInt16(vspdProgAccessList, Marshal.SizeOf(typeof(AccessEntry)) * i + maskBytes.Length, 0);
            }

            // The size passed is the full buffer, entry size times item count, with no leading
            // count field.
            bool succ = SetAccessList(new StringBuilder(Port), vspdProgAccessList, vspdProgAccessSize);
            Marshal.FreeHGlobal(vspdProgAccessList);
            return succ;
        }

        /// <summary>
        /// 设置虚拟端口Break状态
        /// </summary>
        /// <param name="Port">端口名称</param>
        /// <param name="bBreak">Break状态</param>
        /// <returns>返回设置是否成功</returns>
        public bool SetBreak(string Port, bool bBreak)
        {
            // Passes the StringBuilder, so overload resolution calls the native SetBreak.
            return SetBreak(new StringBuilder(Port), bBreak);
        }

        /// <summary>
        /// 设置指定端口的波特率是不是严格按照程序设置的波特率
        /// </summary>
        /// <param name="Port">端口名称</param>
        /// <param name="StrictBaudrate">true: 严格遵循 false: 普通模式</param>
        /// <returns>返回设置是否成功</returns>
        public bool SetStrictBaudrate(string Port, bool StrictBaudrate)
        {
            // Type-qualified so the call reaches the native static function with the StringBuilder
            // argument.
            return VSPDHelper.SetStrictBaudrate(new StringBuilder(Port), StrictBaudrate);
        }

        /// <summary>
        /// 为指定端口配置引脚布线
        /// </summary>
        /// <param name="Port">端口名称</param>
        /// <param name="wr">布线引脚</param>
        /// <returns>返回是否设置成功</returns>
        public bool SetWiring(string Port, Wiring wr)
        {
            // Invalid input returns false before any unmanaged memory is allocated.
            if (Port == null || Port == "")
            {
                return false;
            }
            if (wr == null)
            {
                return false;
            }
            // The same layout QueryBus uses to read the wiring back. The order of the writes does
            // not matter.
            int wrStructSize = Marshal.SizeOf(typeof(WiringBlock));
            IntPtr ptr = Marshal.AllocHGlobal(wrStructSize);
            Marshal.WriteByte(ptr, Marshal.OffsetOf(typeof(WiringBlock), "RTS").ToInt32(), wr.RTS);
            Marshal.WriteByte(ptr, Marshal.OffsetOf(typeof(WiringBlock), "DTR").ToInt32(), wr.DTR);
            Marshal.WriteByte(ptr, Marshal.OffsetOf(typeof(WiringBlock), "OUT2").ToInt32(), wr.OUT2);
            Marshal.WriteByte(ptr, Marshal.OffsetOf(typeof(WiringBlock), "OUT1").ToInt32(), wr.OUT1);
            // The buffer is freed right after the call whatever its result, so the library must
            // not keep the pointer.
            bool succ = SetWiring(new StringBuilder(Port), ptr, wrStructSize);
            Marshal.FreeHGlobal(ptr);
            return succ;
        }
        #endregion

        #endregion
    }
}
