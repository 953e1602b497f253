/*
 * Runs a hidden tray-icon window that polls a scanner device through Dll_Camera and forwards each
 * scanned code to another window. A background thread checks the device type, opens the device
 * against this window's handle, and sets showmsg while the device is online. While showmsg is set,
 * WndProc passes every window message to the DLL with ShowMsg as the callback. ShowMsg sends the
 * code to MainHandle as WM_COPYDATA. Each distinct status message is logged only once per process,
 * because the logs list is never cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace InspireScanCode
{
    public class Form1 : Form
    {
        /// <summary>
        /// Target window for the WM_COPYDATA messages that ShowMsg sends; it is set from outside
        /// through MainHandle.
        /// </summary>
        private IntPtr mainHandle = new IntPtr(0);
        List<string> logs = null;
        bool isonline = false;
        bool controlHidden = false;
        /// <summary>
        /// Set by the polling thread and read by WndProc and Form1_FormClosed; it gates whether
        /// messages reach the DLL.
        /// </summary>
        bool showmsg = false;
        private IContainer components = null;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem MinIcoMenuItem;
        private NotifyIcon notify_statue;
        public IntPtr MainHandle { get => mainHandle; set => mainHandle = value; }

        public Form1()
        {
            logs = new List<string>();
            InitializeComponent();
            // The polling thread reads this form's members and Handle from off the UI thread, so
            // the cross-thread check is switched off.
            CheckForIllegalCrossThreadCalls = false;
            // The window is created here, on the UI thread, so that the polling thread's Handle
            // read never creates it on a thread that runs no message loop.
            this.CreateHandle();
            Thread taskThread = new Thread(() =>
            {
                int timeSleep = 1000;
                string lastLog = "";
                while (true)
                {
                    try
                    {
                        this.HideOrShowControl();
                        byte deviceType = Dll_Camera.IsISPDevice();
                        bool isScanner = false;
                        // Only device types 1, 2 and 3 count as a scanner; any other value marks
                        // the device offline and closes it.
                        if (deviceType == 3 ||
                            deviceType == 1 ||
                            deviceType == 2)
                        {
                            /*说明当前连接的为ISP工具*/
                            isScanner = true;
                        }
                        else
                        {
                            this.isonline = false;
                            Dll_Camera.ISPClose();
                        }
                        if (isScanner && !this.isonline)
                        {
                            // The device is opened only on an offline-to-online transition, bound
                            // to this window's handle.
                            this.isonline = Dll_Camera.ISPOpenDevice(this.Handle);
                        }
                        if (isScanner && this.isonline)
                        {
                            this.showmsg = true;
                            lastLog = "扫描枪设备连接成功...";
                            if (!logs.Contains(lastLog))
                            {
                                LogFileHelper.WriteLog(lastLog);
                                logs.Add(lastLog);
                            }
                            timeSleep = 5000;
                            // The finally block sleeps again, so an online pass waits timeSleep
                            // twice: 5000 + 5000 = 10 s between checks.
                            Thread.Sleep(timeSleep);
                        }
                        else
                        {
                            this.showmsg = false;
                            lastLog = "未连接扫描枪设备...";
                            if (!logs.Contains(lastLog))
                            {
                                LogFileHelper.WriteLog(lastLog);
                                logs.Add(lastLog);
                            }
                            //调整延迟
                            if (timeSleep < 20000)
                            {
                                timeSleep = timeSleep + 100;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lastLog = "未连接扫描枪设备...";
                        if (!logs.Contains(lastLog))
                        {
                            LogFileHelper.WriteLog(lastLog, ex);
                            logs.Add(lastLog);
                        }
                    }
                    finally
                    {
                        Thread.Sleep(timeSleep);
                    }
                }
            });
            // As a background thread it does not keep the process alive once the form closes.
            taskThread.IsBackground = true;
            taskThread.Start();
        }

        /// <summary>
        /// Only the first call sets controlHidden; every later call returns at once.
        /// </summary>
        private void HideOrShowControl()
        {
            try
            {
                if (controlHidden)
                {
                    return;
                }
                controlHidden = true;
            }
            catch (Exception)
            {
            }
        }

        public bool ShowMsg(IntPtr data)
        {
            bool sent = true;
            string code = "";
            try
            {
                code = Marshal.PtrToStringUni(data);
                if (!string.IsNullOrWhiteSpace(code))
                {
                    string suffix = "###";
                    // Codes longer than 12 characters get "###" appended once, unless they already
                    // end with it. A 13-character code becomes 16 characters. Codes of 12 or fewer
                    // characters are sent unchanged.
                    while (code.Length > 12)
                    {
                        if (code.EndsWith(suffix))
                            break;
                        code = code + suffix;
                    }
                    SmallHelper.COPYDATASTRUCT cdata = default(SmallHelper.COPYDATASTRUCT);
                    cdata.dwData = IntPtr.Zero;
                    cdata.lpData = code;
                    // The byte count is taken in the system default encoding, plus one byte for a
                    // terminating null.
                    cdata.cbData = Encoding.Default.GetBytes(code).Length + 1;
                    SmallHelper.SendMessage(MainHandle, SmallHelper.WM_COPYDATA, 0, ref cdata);
                }
            }
            catch (Exception)
            {
                sent = false;
            }
            if (sent)
            {
                LogFileHelper.WriteLog("扫码结果：" + code);
            }
            // The callback always reports true, whether or not sending succeeded.
            return true;
        }

        protected override void WndProc(ref Message m)
        {
            try
            {
                if (this.showmsg)
                {
                    Dll_Camera.ISPHandleMessage(m.Msg, m.WParam, m.LParam, this.ShowMsg);
                }
            }
            catch
            {
                //错误
            }
            // Base processing runs for every message, even if the DLL call throws.
            base.WndProc(ref m);
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing showmsg first stops WndProc from forwarding messages to a device that is
            // being closed.
            this.showmsg = false;
            Dll_Camera.ISPClose();
            // Disposing the tray icon removes it from the notification area at once.
            this.notify_statue.Dispose();
        }

        private void MinIcoMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Queued to run after loading finishes; the window is shrunk to 1×1 and made almost
            // transparent, so only the tray icon remains visible.
            this.BeginInvoke(new Action(() =>
            {
                try
                {
                    this.Size = new System.Drawing.Size(1, 1);
                    this.Opacity = 0.01;
                }
                catch
                {
                }
            }));
            this.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MinIcoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notify_statue = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MinIcoMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(153, 48);
            // 
            // MinIcoMenuItem
            // 
            this.MinIcoMenuItem.Name = "MinIcoMenuItem";
            this.MinIcoMenuItem.Size = new System.Drawing.Size(152, 22);
            this.MinIcoMenuItem.Text = "退出";
            this.MinIcoMenuItem.Click += new System.EventHandler(this.MinIcoMenuItem_Click);
            // 
            // notify_statue
            // 
            this.notify_statue.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notify_statue.BalloonTipText = "InspireScanCode";
            this.notify_statue.BalloonTipTitle = "InspireScanCode";
            this.notify_statue.ContextMenuStrip = this.contextMenuStrip;
            this.notify_statue.Icon = ((System.Drawing.Icon)(resources.GetObject("notify_statue.Icon")));
            this.notify_statue.Text = "InspireScanCode";
            this.notify_statue.Visible = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "InspireScanCode";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
