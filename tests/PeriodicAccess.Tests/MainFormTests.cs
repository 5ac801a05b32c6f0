/*
 * Drives MainForm in-process through its private fields, which it reaches by reflection, and
 * through its menu items' PerformClick. The tests check how the form loads its interval, write and
 * drive settings from AppConfig and saves changes to PeriodicAccess.ini in the working folder.
 * They also check that each tick reads or writes the root of each chosen drive, and how the form
 * ends. Start stores the three settings before it constructs the form, which picks them up at
 * construction. One test runs the built program as a separate mono process to see the defaults it
 * writes. RootWatch uses Linux inotify to observe what a tick does to "/".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

// The form tests share AppConfig.Instance, its file and the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeriodicAccess.Tests
{
    public class MainFormTests : IDisposable
    {
        private MainForm form;

        public void Dispose()
        {
            if (form != null)
            {
                // Stops the form's timer before disposing of it. This method is also called
                // partway through a test to replace the form between runs.
                Field<Timer>("timer").Stop();
                form.Dispose();
            }
        }

        private void Start(string drives, string interval, string write)
        {
            AppConfig.Instance.SetValue(AppConfig.DriveSetting, drives);
            AppConfig.Instance.SetValue(AppConfig.AccessInterval, interval);
            AppConfig.Instance.SetValue(AppConfig.WriteAccess, write);
            form = new MainForm();
        }

        private T Field<T>(string name)
        {
            // GetField returns null for an unknown name, so a misspelled field name surfaces as a
            // NullReferenceException here.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private ToolStripMenuItem Item(string name)
        {
            return Field<ToolStripMenuItem>(name);
        }

        private static string[] Ini()
        {
            // The path is relative, so this reads the file the form saved in the current working
            // folder.
            return File.ReadAllLines("PeriodicAccess.ini");
        }

        /// <summary>
        /// Shows the tray menu as a right click on the icon does, which raises its Opened event.
        /// </summary>
        private ToolStripItemCollection OpenDriveMenu()
        {
            ContextMenuStrip menu = Field<ContextMenuStrip>("contextMenuStripTaskTray");
            // The drive submenu is read only after the menu has been shown and closed, because the
            // submenu gets its items when the menu opens.
            menu.Show(Cursor.Position);
            menu.Close();
            return Item("ToolStripMenuItemDrive").DropDownItems;
        }

        [Fact]
        public void StartWithoutIniWritesDefaultsAndRunsTheTimerEveryMinute()
        {
            // A fresh empty folder serves as the working directory, so the program starts with no
            // ini file.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string ini = Path.Combine(dir, "PeriodicAccess.ini");
            Directory.CreateDirectory(dir);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PeriodicAccess.exe") + "\"");
            start.WorkingDirectory = dir;
            start.UseShellExecute = false;
            Process program = Process.Start(start);
            try
            {
                // Polls every 100 ms for up to 300 tries, about 30 s, until the ini holds the last
                // default key.
                for (int i = 0; i < 300 && !(File.Exists(ini) && File.ReadAllText(ini).Contains("WriteAccess")); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(new[] { "DriveSetting=", "AccessInterval=60", "WriteAccess=false" }, File.ReadAllLines(ini));
                // The program is still running after 2 s, which shows that it stays in its message
                // loop rather than exiting.
                Assert.False(program.WaitForExit(2000));
            }
            finally
            {
                if (!program.HasExited)
                {
                    Process.GetProcessById(program.Id).Kill();
                }
                // Waits for the process to end before the folder is deleted.
                program.WaitForExit();
                Directory.Delete(dir, true);
            }

            // With all three keys removed, the in-process form must fall back to a 60 s interval
            // and start the timer.
            AppConfig.Instance.RemoveKey(AppConfig.DriveSetting);
            AppConfig.Instance.RemoveKey(AppConfig.AccessInterval);
            AppConfig.Instance.RemoveKey(AppConfig.WriteAccess);
            form = new MainForm();
            Assert.NotNull(Field<NotifyIcon>("notifyIconTaskTray").Icon);
            Assert.True(Item("ToolStripMenuItemInterval60").Checked);
            Assert.True(Field<Timer>("timer").Enabled);
            Assert.Equal(60000, Field<Timer>("timer").Interval);

            // A value that is not a number and a value too large for an int both fall back to 60
            // s.
            foreach (string stored in new[] { "x", "99999999999" })
            {
                Dispose();
                Start("", stored, "false");
                Assert.True(Item("ToolStripMenuItemInterval60").Checked);
                Assert.Equal(60000, Field<Timer>("timer").Interval);
            }
        }

        [Fact]
        public void SavedSettingsComeBackAtStart()
        {
            // Drives are stored as names that are each followed by '*'. Here only "/" is chosen,
            // with a 300 s interval and writing on.
            Start("/*", "300", "True");
            Assert.True(Item("ToolStripMenuItemInterval300").Checked);
            Assert.Equal(300000, Field<Timer>("timer").Interval);
            ToolStripItemCollection drives = OpenDriveMenu();
            Assert.True(Item("ToolStripMenuItemWriteAccess").Checked);
            // Drive items are keyed by drive name, so "/" finds the root's item.
            Assert.True(((ToolStripMenuItem)drives["/"]).Checked);
        }

        [Fact]
        public void TickReadsTheRootOfEachSelectedReadyDriveAndSkipsAbsentOnes()
        {
            // Z:\ does not exist on Linux, so the tick must skip it and still read "/".
            Start("/*Z:\\*", "60", "False");
            using (RootWatch watch = new RootWatch())
            {
                form.AccessTimer(null, EventArgs.Empty);
                // An access event with an empty name is a listing of "/" itself.
                Assert.Contains(watch.Read(), e => e.Key == "" && (e.Value & RootWatch.Access) != 0);
            }
        }

        [Fact]
        public void TickWithWritingCreatesWritesAndDeletesAFileInTheRoot()
        {
            Start("/*", "60", "True");
            // The root listing is taken before the tick and compared afterwards, so the written
            // file must be gone.
            string[] entries = Directory.GetFileSystemEntries("/");
            using (RootWatch watch = new RootWatch())
            {
                form.AccessTimer(null, EventArgs.Empty);
                List<KeyValuePair<string, uint>> events = watch.Read();
                // The first created name is taken as the tick's file, and that file must also be
                // modified and deleted.
                string name = events.First(e => (e.Value & RootWatch.Create) != 0).Key;
                Assert.Contains(events, e => e.Key == name && (e.Value & RootWatch.Modify) != 0);
                Assert.Contains(events, e => e.Key == name && (e.Value & RootWatch.Delete) != 0);
            }
            Assert.Equal(entries, Directory.GetFileSystemEntries("/"));
        }

        [Fact]
        public void DriveMenuListsReadyDrivesAndSavesTheChosenOnes()
        {
            Start("", "60", "False");
            // The test expects "/" to be the only ready drive, so the menu holds one item,
            // unchecked because no drive is saved.
            ToolStripMenuItem drive = (ToolStripMenuItem)Assert.Single(OpenDriveMenu());
            Assert.Equal("/ /", drive.Text);
            Assert.False(drive.Checked);
            drive.PerformClick();
            Assert.True(drive.Checked);
            Assert.Contains("DriveSetting=/*", Ini());
            drive.PerformClick();
            Assert.False(drive.Checked);
            Assert.Contains("DriveSetting=", Ini());
        }

        [Fact]
        public void WriteToggleSavesWriteAccess()
        {
            Start("", "60", "False");
            Item("ToolStripMenuItemWriteAccess").PerformClick();
            Assert.Contains("WriteAccess=True", Ini());
            Item("ToolStripMenuItemWriteAccess").PerformClick();
            Assert.Contains("WriteAccess=False", Ini());
        }

        [Fact]
        public void IntervalMenuChecksOneItemSetsTheTimerAndSaves()
        {
            Start("", "60", "False");
            int[] seconds = { 10, 30, 60, 300, 600, 1800 };
            // 1800 is clicked a second time to show that clicking the item already checked keeps
            // it checked.
            foreach (int chosen in seconds.Concat(new[] { 1800 }))
            {
                Item("ToolStripMenuItemInterval" + chosen).PerformClick();
                foreach (int other in seconds)
                {
                    // After each click exactly one interval item is checked.
                    Assert.Equal(other == chosen, Item("ToolStripMenuItemInterval" + other).Checked);
                }
                Assert.Equal(chosen * 1000, Field<Timer>("timer").Interval);
                Assert.Contains("AccessInterval=" + chosen, Ini());
            }
        }

        [Fact]
        public void VersionShowsNameVersionAndCopyright()
        {
            Start("", "60", "False");
            string shown = null;
            // The message box is modal, so PerformClick blocks. This timer still ticks inside the
            // box's message loop, reads the box's text and closes it, which lets the click return.
            Timer close = new Timer();
            close.Interval = 100;
            close.Tick += delegate
            {
                // OpenForms is copied first because closing a box changes it.
                foreach (Form box in new ArrayList(Application.OpenForms))
                {
                    // Mono's message box keeps its text in this field.
                    shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                }
            };
            close.Start();
            Item("toolStripMenuItemVersion").PerformClick();
            close.Dispose();
            Version version = typeof(MainForm).Assembly.GetName().Version;
            Assert.Contains("Periodic Access 定期アクセッサー", shown);
            // The version is shown in three parts: major, minor and build.
            Assert.Contains(version.Major + "." + version.Minor + "." + version.Build, shown);
            Assert.Contains("Copyright (C) 2011 Lanvavel", shown);
        }

        [Fact]
        public void ExitHidesTheIconAndEndsTheMessageLoop()
        {
            Start("", "60", "False");
            bool stuck = false;
            // click ends the app 100 ms into the loop. guard exits after 10 s and marks the run
            // stuck if the End item has not ended the loop.
            Timer click = new Timer(), guard = new Timer();
            click.Interval = 100;
            guard.Interval = 10000;
            click.Tick += delegate { click.Stop(); Item("ToolStripMenuItemEnd").PerformClick(); };
            guard.Tick += delegate { stuck = true; Application.ExitThread(); };
            click.Start();
            guard.Start();
            // Application.Run with no form returns only when the message loop ends.
            Application.Run();
            guard.Dispose();
            Assert.False(stuck);
            // Ending the app must also hide the tray icon.
            Assert.False(Field<NotifyIcon>("notifyIconTaskTray").Visible);
        }
    }

    /// <summary>
    /// Watches "/" through Linux inotify, which reports each listing of it and each file made,
    /// written or deleted in it, by name ("" for the folder itself).
    /// </summary>
    internal sealed class RootWatch : IDisposable
    {
        /// <summary>
        /// The standard inotify event masks for access, modify, create and delete.
        /// </summary>
        public const uint Access = 0x1, Modify = 0x2, Create = 0x100, Delete = 0x200;

        [DllImport("libc")]
        private static extern int inotify_init1(int flags);
        [DllImport("libc")]
        private static extern int inotify_add_watch(int fd, string path, uint mask);
        [DllImport("libc")]
        private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")]
        private static extern int close(int fd);

        /// <summary>
        /// The flag makes the descriptor non-blocking, so once no events are queued read returns -1
        /// instead of waiting.
        /// </summary>
        private readonly int fd = inotify_init1(0x800);

        public RootWatch()
        {
            // A negative watch descriptor means the watch could not be added.
            Assert.True(inotify_add_watch(fd, "/", Access | Modify | Create | Delete) >= 0);
        }

        public List<KeyValuePair<string, uint>> Read()
        {
            List<KeyValuePair<string, uint>> events = new List<KeyValuePair<string, uint>>();
            byte[] buffer = new byte[65536];
            int length;
            // Drains the event queue, with each read returning whole events, and stops when read
            // reports that none are left.
            while ((length = (int)read(fd, buffer, (IntPtr)buffer.Length)) > 0)
            {
                // Each event is a 16-byte header followed by its name, with the mask at offset 4
                // and the name length at offset 12. The next event therefore starts 16 + length
                // bytes on.
                for (int i = 0; i < length; i += 16 + BitConverter.ToInt32(buffer, i + 12))
                {
                    string name = Encoding.UTF8.GetString(buffer, i + 16, BitConverter.ToInt32(buffer, i + 12));
                    // The trailing NUL padding is trimmed from the name, and events on "/" itself
                    // carry no name, so they give "".
                    events.Add(new KeyValuePair<string, uint>(name.TrimEnd('\0'), BitConverter.ToUInt32(buffer, i + 4)));
                }
            }
            return events;
        }

        public void Dispose()
        {
            // Closing the descriptor also removes its watch.
            close(fd);
        }
    }
}
