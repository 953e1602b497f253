using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using CommonHelper;
using CommonHelper.SingleClass;
using InspireScanCode;
using Xunit;

namespace Tests
{
    /// <summary>A form shown at a known place on the X display.</summary>
    public sealed class ShownForm : IDisposable
    {
        public readonly Form Form;

        public ShownForm(string text, int x, int y)
        {
            // A manual start position is needed for Location to be honoured. The white background
            // lets the highlight tests tell untouched pixels from red ones.
            Form = new Form { Text = text, StartPosition = FormStartPosition.Manual, Location = new Point(x, y), Size = new Size(200, 150), BackColor = Color.White };
            Form.Show();
            // Gives the form time to be mapped and painted before the screen is queried.
            Pump(500);
        }

        /// <summary>Where the form's own X window (Form.Handle) lies: with no window manager, at the form's bounds.</summary>
        public Rectangle Client { get { return Form.Bounds; } }

        public static void Pump(int milliseconds)
        {
            // Processes pending window messages every 20 ms until the time is up.
            for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(20)) Application.DoEvents();
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    public class SpyTests
    {
        [Fact]
        public void SpyReadsTheControlAtAPointItsHolderAndRechecksARecordedControl()
        {
            using (var shown = new ShownForm("Spy target", 300, 200))
            {
                var label = new System.Windows.Forms.Label { Text = "12.50", Location = new Point(40, 30), Size = new Size(80, 20) };
                shown.Form.Controls.Add(label);
                ShownForm.Pump(300);
                Rectangle labelBounds = shown.Form.RectangleToScreen(label.Bounds);
                // Five pixels inside the label, so the window at the point is the label and not
                // the form.
                var point = new WinAPI.POINT { X = labelBounds.X + 5, Y = labelBounds.Y + 5 };
                Spy.WindowInfo control = Spy.GetCurrentWindowInfo(point);
                Spy.WindowInfo parent = Spy.GetParentWindowInfo(point);
                Assert.Equal(label.Handle, control.Handle);
                Assert.Equal("12.50", control.Text);
                Assert.Equal(labelBounds, control.Bounds);
                Assert.Equal(shown.Form.Handle, parent.Handle);
                Assert.Equal("Spy target", parent.Text);
                Assert.Equal(label.Handle, Spy.GetWindowInfo(label.Handle).Handle);
                Assert.Equal("12.50", Spy.GetWindowInfo(label.Handle).Text);

                // GetText only returns the text when the class, the bounds and the holder's title
                // all still match what was recorded. A change in any one of them gives "".
                Assert.Equal("12.50", Spy.GetText(control, parent));
                Assert.Equal("", Spy.GetText(new Spy.WindowInfo("other", control.Handle, "", control.Bounds, point), parent));
                Assert.Equal("", Spy.GetText(new Spy.WindowInfo(control.Class, control.Handle, "", new Rectangle(1, 1, 5, 5), point), parent));
                Assert.Equal("", Spy.GetText(control, new Spy.WindowInfo(parent.Class, parent.Handle, "another title", parent.Bounds, point)));

                // Over the form itself: its text is its title, and it has no parent.
                var formPoint = new WinAPI.POINT { X = shown.Client.X + 5, Y = shown.Client.Y + 5 };
                Assert.Equal("Spy target", Spy.GetCurrentWindowInfo(formPoint).Text);
                Assert.Equal(IntPtr.Zero, Spy.GetParentWindowInfo(formPoint).Handle);
            }
            // Nothing but the root window is left at the point: it has no parent.
            Assert.Equal(IntPtr.Zero, Spy.GetParentWindowInfo(new WinAPI.POINT { X = 5, Y = 5 }).Handle);
        }
    }

    public class NotifyIconRectangleTests
    {
        [Fact]
        public void IconInfoIsTheWindowUnderTheCursor()
        {
            using (var shown = new ShownForm("Tray", 300, 200))
            {
                // The cursor lies inside the form, so GetIconInfo reads the form's window.
                Cursor.Position = new Point(shown.Client.X + 30, shown.Client.Y + 40);
                var tray = new NotifyIconRectangle();
                tray.GetIconInfo();
                Assert.Equal(shown.Form.Handle, tray.MyIcon.hWnd);
                Assert.Equal(shown.Client.Size, new Size(tray.MyIcon.Width, tray.MyIcon.Height));
                Assert.Equal(shown.Client.Location, new Point(tray.MyIcon.X, tray.MyIcon.Y));
            }
        }
    }

    public class GetSendMessageTests
    {
        [Fact]
        public void HookedWindowReceivesCopyDataUntilStopped()
        {
            using (var shown = new ShownForm("Receiver", 300, 200))
            {
                var received = new List<string>();
                var messages = new GetSendMessage(shown.Form.Handle);
                messages.GetMessage += e => received.Add(e.WParam + ":" + e.Data);
                // The format arguments are applied before sending, so 1.5 arrives formatted. Only
                // the message sent before Stop reaches the handler.
                messages.SendMessage(shown.Form.Handle, "扫码 {0}", 1.5);
                messages.Stop();
                messages.SendMessage(shown.Form.Handle, "after stop");
                Assert.Equal(new[] { "1280:扫码 1.5" }, received);
            }
        }
    }

    public class KeysHelpTests
    {
        [Fact]
        public void KeysMapToTextAndStatusReadsDownOrToggled()
        {
            Assert.Equal("5", KeysHelp.KeyToString(Keys.NumPad5));
            Assert.Equal(".", KeysHelp.KeyToString(Keys.OemPeriod));
            // A key that carries modifier bits maps to "", even when the base key would have text.
            Assert.Equal("", KeysHelp.KeyToString(Keys.Control));
            Assert.Equal("", KeysHelp.KeyToString(Keys.Control | Keys.NumPad5));

            // Flag 0 presses the key and flag 2 (KEYEVENTF_KEYUP) releases it.
            SmallHelper.keybd_event((byte)Keys.ControlKey, 0, 0, 0);
            Assert.True(KeysHelp.KeyStatus(Keys.Control | Keys.ControlKey));
            SmallHelper.keybd_event((byte)Keys.ControlKey, 0, 2, 0);
            Assert.False(KeysHelp.KeyStatus(Keys.ControlKey));

            // Caps Lock may already be on, so the test compares against the state it read and does
            // not expect a fixed value.
            bool caps = KeysHelp.KeyStatus(Keys.Capital);
            SmallHelper.SendKey((byte)Keys.Capital);
            Assert.NotEqual(caps, KeysHelp.KeyStatus(Keys.Capital));
        }
    }

    public class GdiHelperTests
    {
        [Fact]
        public void RectangleRegionIsAFrameOnlyWhenThickAndRoomy()
        {
            // IsVisible takes a Graphics here. A 1x1 bitmap is enough.
            using (var g = Graphics.FromImage(new Bitmap(1, 1)))
            {
                // A frame 5 pixels thick: (2,2) lies on the border, while the centre (50,25) is in
                // the hole.
                Region frame = GdiHelper.CreateRectangleRegion(new Rectangle(0, 0, 100, 50), 5);
                Assert.True(frame.IsVisible(2, 2, g));
                Assert.False(frame.IsVisible(50, 25, g));
                // Thickness 0 leaves no hole, so the whole rectangle is filled.
                Assert.True(GdiHelper.CreateRectangleRegion(new Rectangle(0, 0, 100, 50), 0).IsVisible(50, 25, g));
                // A height of 8 is less than 2 × 5, so no hole fits and the rectangle stays solid.
                Assert.True(GdiHelper.CreateRectangleRegion(new Rectangle(0, 0, 100, 8), 5).IsVisible(50, 4, g));
            }
            Assert.True(GdiHelper.BoldFont.Bold && GdiHelper.UnderlineFont.Underline);
        }

        private static Color ScreenPixel(int x, int y)
        {
            using (var bitmap = new Bitmap(1, 1))
            {
                using (var g = Graphics.FromImage(bitmap)) g.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
                return bitmap.GetPixel(0, 0);
            }
        }

        [Fact]
        public void DrawRegionHighlightsOnTheScreenLeavingTheWindowOutEveryOtherCall()
        {
            using (var shown = new ShownForm("Highlight", 300, 200))
            {
                Rectangle client = shown.Client;
                Color red = Color.FromArgb(255, 0, 0);
                // First call: the frame around the window, which is left out of it.
                GdiHelper.DrawRegion(Rectangle.Inflate(client, 20, 20), shown.Form.Handle);
                // Nineteen pixels left of the window lies inside the 20-pixel inflation, outside
                // the excluded window.
                Assert.Equal(red.ToArgb(), ScreenPixel(client.X - 19, client.Y + 50).ToArgb());
                // Second call: the window is not left out.
                GdiHelper.DrawRegion(new Region(new Rectangle(client.X + 10, client.Y + 10, 20, 20)), shown.Form.Handle);
                Assert.Equal(red.ToArgb(), ScreenPixel(client.X + 15, client.Y + 15).ToArgb());
                // Third call: left out again.
                GdiHelper.DrawRegion(new Region(new Rectangle(client.X + 50, client.Y + 50, 20, 20)), shown.Form.Handle);
                // The third call leaves the window out again, so its white background shows.
                Assert.Equal(Color.White.ToArgb(), ScreenPixel(client.X + 55, client.Y + 55).ToArgb());
            }
        }
    }

    public class ThreadHelperBaseTests
    {
        /// <summary>
        /// Internal_Start runs again and again while the worker runs. The count is updated with
        /// Interlocked because the worker thread writes it while the test thread reads it.
        /// </summary>
        public class Worker : ThreadHelperBase<Worker>
        {
            public int Passes;

            protected override void Internal_Start()
            {
                Interlocked.Increment(ref Passes);
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void InstanceStartsStopsAndStartsAgain()
        {
            Worker worker = Worker.Instance;
            Assert.Same(worker, Worker.Instance);
            worker.Start();
            worker.Start();
            Thread.Sleep(200);
            Assert.True(worker.Passes > 0);
            worker.Stop();
            // Lets a pass already under way finish before the baseline is taken.
            Thread.Sleep(100);
            int stopped = worker.Passes;
            Thread.Sleep(200);
            Assert.Equal(stopped, worker.Passes);
            worker.Start();
            Thread.Sleep(200);
            Assert.True(worker.Passes > stopped);
            worker.Stop();
        }
    }

    public class UtilitySingleTests
    {
        [Fact]
        public void VersionsCompareNumberByNumberUpToTheShorter()
        {
            // Parts compare as numbers, so 10 beats 9.
            Assert.True(UtilitySingle.CompareVersion("1.2.10", "1.2.9"));
            Assert.False(UtilitySingle.CompareVersion("1.2.9", "1.2.10"));
            // Only as many parts as the shorter version has are compared, so "1.2.1" against "1.2"
            // is not greater. Equal versions are not greater either.
            Assert.False(UtilitySingle.CompareVersion("1.2.1", "1.2"));
            Assert.False(UtilitySingle.CompareVersion("1.2", "1.2"));
            Assert.True(UtilitySingle.CompareVersion("1.3", "1.x.5"));
            Assert.False(UtilitySingle.CompareVersion(null, "1.0"));
            // 3000000000 does not fit in an int, so the default is returned.
            Assert.Equal(-1, UtilitySingle.ToInt("3000000000", -1));
        }

        private static void Emit(string dir, string assemblyName, string fileName)
        {
            // Save writes a real assembly file to disk, so GetStartExe can read its assembly name.
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(assemblyName), AssemblyBuilderAccess.Save, dir);
            assembly.DefineDynamicModule(assemblyName, fileName);
            assembly.Save(fileName);
        }

        [Fact]
        public void RevisionFoldersAndTheStartExeAreFound()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rev" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (string name in new[] { "1.2.0.15", "1.2", "latest" }) Directory.CreateDirectory(Path.Combine(dir, name));
            // Only the four-part numeric folder name counts as a revision.
            Assert.Equal(new[] { "1.2.0.15" }, UtilitySingle.GetRevisionList(dir));

            string found = null;
            // A file that is not an assembly is skipped without throwing.
            File.WriteAllText(Path.Combine(dir, "NotAnAssembly.exe"), "text");
            Emit(dir, "Other", "Other.exe");
            Assert.False(UtilitySingle.GetStartExe(ref found, dir));
            // The start executable is recognised by its assembly name and not by its file name.
            Emit(dir, "WelbenoChajian", "Start.exe");
            Assert.True(UtilitySingle.GetStartExe(ref found, dir));
            Assert.Equal(Path.Combine(dir, "Start.exe"), found);
            Assert.True(UtilitySingle.GetHardDiskSpace(dir));
        }

        [Fact]
        public void DisposeControlsDetachesAndDisposesTheChildren()
        {
            var panel = new Panel();
            var button = new Button();
            panel.Controls.Add(button);
            panel.Controls.Add(new TextBox());
            UtilitySingle.DisposeControls(panel);
            Assert.Empty(panel.Controls);
            Assert.True(button.IsDisposed);
            Assert.False(panel.IsDisposed);
            // A null container is accepted.
            UtilitySingle.DisposeControls(null);
        }
    }
}
