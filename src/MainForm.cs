/*
 * Runs as a tray icon with a hidden form: a Windows Forms timer periodically lists the root of
 * each selected ready drive and, if enabled, writes then deletes a randomly named file there.
 * Settings come from AppConfig at construction: selected drives as "*"-separated roots, the
 * interval in seconds, and the write flag. Opening the tray menu rebuilds the drive list from the
 * drives ready at that moment, adding new ones unselected. Each menu change updates the fields and
 * calls SaveSettings, which writes all three keys back. The timer and menu handlers share
 * driveSetting and run on the UI thread.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

namespace PeriodicAccess
{
    public class MainForm : Form
    {
        /// <summary>
        /// Drive roots are joined with this character, e.g. "C:\*D:\*" for drives "C:\" and "D:\".
        /// </summary>
        private const char driveDataDelimiter = '*';
        private System.ComponentModel.IContainer components;
        private NotifyIcon notifyIconTaskTray;
        private ContextMenuStrip contextMenuStripTaskTray;
        private ToolStripMenuItem ToolStripMenuItemEnd;
        private ToolStripMenuItem ToolStripMenuItemDrive;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem aToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem ToolStripMenuItemWriteAccess;
        private ToolStripMenuItem toolStripMenuItemVersion;
        private ToolStripMenuItem toolStripMenuItemInterval;
        private ToolStripMenuItem ToolStripMenuItemInterval10;
        private ToolStripMenuItem ToolStripMenuItemInterval30;
        private ToolStripMenuItem ToolStripMenuItemInterval60;
        private ToolStripMenuItem ToolStripMenuItemInterval300;
        private ToolStripMenuItem ToolStripMenuItemInterval600;
        private ToolStripMenuItem ToolStripMenuItemInterval1800;

        /// <summary>
        /// In seconds; the timer gets it multiplied by 1000.
        /// </summary>
        private int interval;
        /// <summary>
        /// Keys are upper-case drive roots as DriveInfo.Name gives them; the value tells whether
        /// the drive is selected.
        /// </summary>
        private Dictionary<string,bool> driveSetting;
        private bool writeAccess;

        /// <summary>
        /// Refilled on each tick with the roots of drives that are ready.
        /// </summary>
        private List<string> aliveDrive;

        private Timer timer;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The two drive submenu items built here are removed when the menu first opens and
        /// replaced by one item per ready drive.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIconTaskTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStripTaskTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ToolStripMenuItemWriteAccess = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemDrive = new System.Windows.Forms.ToolStripMenuItem();
            this.aToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemInterval = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemInterval10 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemInterval30 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemInterval60 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemInterval300 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemInterval600 = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemInterval1800 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemEnd = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripTaskTray.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIconTaskTray
            // 
            this.notifyIconTaskTray.ContextMenuStrip = this.contextMenuStripTaskTray;
            this.notifyIconTaskTray.Text = "定期アクセス";
            this.notifyIconTaskTray.Visible = true;
            // 
            // contextMenuStripTaskTray
            // 
            this.contextMenuStripTaskTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemWriteAccess,
            this.ToolStripMenuItemDrive,
            this.toolStripMenuItemInterval,
            this.toolStripMenuItemVersion,
            this.toolStripSeparator1,
            this.ToolStripMenuItemEnd});
            this.contextMenuStripTaskTray.Name = "contextMenuStripTaskTray";
            this.contextMenuStripTaskTray.Size = new System.Drawing.Size(179, 120);
            this.contextMenuStripTaskTray.Opened += new System.EventHandler(this.contextMenuStripTaskTray_Opened);
            // 
            // ToolStripMenuItemWriteAccess
            // 
            this.ToolStripMenuItemWriteAccess.CheckOnClick = true;
            this.ToolStripMenuItemWriteAccess.Name = "ToolStripMenuItemWriteAccess";
            this.ToolStripMenuItemWriteAccess.Size = new System.Drawing.Size(178, 22);
            this.ToolStripMenuItemWriteAccess.Text = "書き込みする";
            this.ToolStripMenuItemWriteAccess.Click += new System.EventHandler(this.ToolStripMenuItemWriteAccess_Click);
            // 
            // ToolStripMenuItemDrive
            // 
            this.ToolStripMenuItemDrive.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aToolStripMenuItem,
            this.toolStripMenuItem1});
            this.ToolStripMenuItemDrive.Name = "ToolStripMenuItemDrive";
            this.ToolStripMenuItemDrive.Size = new System.Drawing.Size(178, 22);
            this.ToolStripMenuItemDrive.Text = "ドライブ";
            // 
            // aToolStripMenuItem
            // 
            this.aToolStripMenuItem.Name = "aToolStripMenuItem";
            this.aToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
            this.aToolStripMenuItem.Text = "a";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.CheckOnClick = true;
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(193, 22);
            this.toolStripMenuItem1.Text = "toolStripMenuItem1";
            // 
            // toolStripMenuItemInterval
            // 
            this.toolStripMenuItemInterval.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemInterval10,
            this.ToolStripMenuItemInterval30,
            this.ToolStripMenuItemInterval60,
            this.ToolStripMenuItemInterval300,
            this.ToolStripMenuItemInterval600,
            this.ToolStripMenuItemInterval1800});
            this.toolStripMenuItemInterval.Name = "toolStripMenuItemInterval";
            this.toolStripMenuItemInterval.Size = new System.Drawing.Size(178, 22);
            this.toolStripMenuItemInterval.Text = "アクセス間隔";
            // 
            // ToolStripMenuItemInterval10
            // 
            this.ToolStripMenuItemInterval10.CheckOnClick = true;
            this.ToolStripMenuItemInterval10.Name = "ToolStripMenuItemInterval10";
            this.ToolStripMenuItemInterval10.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItemInterval10.Text = "10秒";
            this.ToolStripMenuItemInterval10.Click += new System.EventHandler(this.ToolStripMenuItemInterval_Click);
            // 
            // ToolStripMenuItemInterval30
            // 
            this.ToolStripMenuItemInterval30.CheckOnClick = true;
            this.ToolStripMenuItemInterval30.Name = "ToolStripMenuItemInterval30";
            this.ToolStripMenuItemInterval30.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItemInterval30.Text = "30秒";
            this.ToolStripMenuItemInterval30.Click += new System.EventHandler(this.ToolStripMenuItemInterval_Click);
            // 
            // ToolStripMenuItemInterval60
            // 
            this.ToolStripMenuItemInterval60.CheckOnClick = true;
            this.ToolStripMenuItemInterval60.Name = "ToolStripMenuItemInterval60";
            this.ToolStripMenuItemInterval60.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItemInterval60.Text = "1分";
            this.ToolStripMenuItemInterval60.Click += new System.EventHandler(this.ToolStripMenuItemInterval_Click);
            // 
            // ToolStripMenuItemInterval300
            // 
            this.ToolStripMenuItemInterval300.CheckOnClick = true;
            this.ToolStripMenuItemInterval300.Name = "ToolStripMenuItemInterval300";
            this.ToolStripMenuItemInterval300.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItemInterval300.Text = "5分";
            this.ToolStripMenuItemInterval300.Click += new System.EventHandler(this.ToolStripMenuItemInterval_Click);
            // 
            // ToolStripMenuItemInterval600
            // 
            this.ToolStripMenuItemInterval600.CheckOnClick = true;
            this.ToolStripMenuItemInterval600.Name = "ToolStripMenuItemInterval600";
            this.ToolStripMenuItemInterval600.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItemInterval600.Text = "10分";
            this.ToolStripMenuItemInterval600.Click += new System.EventHandler(this.ToolStripMenuItemInterval_Click);
            // 
            // ToolStripMenuItemInterval1800
            // 
            this.ToolStripMenuItemInterval1800.CheckOnClick = true;
            this.ToolStripMenuItemInterval1800.Name = "ToolStripMenuItemInterval1800";
            this.ToolStripMenuItemInterval1800.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItemInterval1800.Text = "30分";
            this.ToolStripMenuItemInterval1800.Click += new System.EventHandler(this.ToolStripMenuItemInterval_Click);
            // 
            // toolStripMenuItemVersion
            // 
            this.toolStripMenuItemVersion.Name = "toolStripMenuItemVersion";
            this.toolStripMenuItemVersion.Size = new System.Drawing.Size(178, 22);
            this.toolStripMenuItemVersion.Text = "バージョン情報(&A)";
            this.toolStripMenuItemVersion.Click += new System.EventHandler(this.toolStripMenuItemVersion_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(175, 6);
            // 
            // ToolStripMenuItemEnd
            // 
            this.ToolStripMenuItemEnd.Name = "ToolStripMenuItemEnd";
            this.ToolStripMenuItemEnd.Size = new System.Drawing.Size(178, 22);
            this.ToolStripMenuItemEnd.Text = "終了(&X)";
            this.ToolStripMenuItemEnd.Click += new System.EventHandler(this.ToolStripMenuItemEnd_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(158, 25);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.Text = "定期アクセス";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.contextMenuStripTaskTray.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public MainForm()
        {
            // Must run first so the menu items exist before their Checked flags are set below.
            InitializeComponent();

            aliveDrive = new List<string>();

            // 設定ファイルから設定を復元
            AppConfig config = AppConfig.Instance;
            // The default is "", which selects no drives.
            string settings = config.GetValue(AppConfig.DriveSetting);
            DriveConfigSetting(settings);

            // A value that does not parse gives 0. Windows Forms Timer.Interval must be greater
            // than zero, so such a value is replaced by the default.
            interval = config.GetIntValue(AppConfig.AccessInterval);
            if (interval <= 0)
            {
                config.RemoveKey(AppConfig.AccessInterval);
                // Now reads the registered default, "60".
                interval = config.GetIntValue(AppConfig.AccessInterval);
            }
            writeAccess = config.GetBoolValue(AppConfig.WriteAccess);

            // A stored value other than these six, e.g. 45, still drives the timer but leaves no
            // interval item checked.
            switch (interval)
            {
                case 10:
                    ToolStripMenuItemInterval10.Checked = true;
                    break;
                case 30:
                    ToolStripMenuItemInterval30.Checked = true;
                    break;
                case 60:
                    ToolStripMenuItemInterval60.Checked = true;
                    break;
                case 300:
                    ToolStripMenuItemInterval300.Checked = true;
                    break;
                case 600:
                    ToolStripMenuItemInterval600.Checked = true;
                    break;
                case 1800:
                    ToolStripMenuItemInterval1800.Checked = true;
                    break;
                default:
                    break;
            }

            notifyIconTaskTray.Icon = Properties.Resources.PeriodicAccess;
            

            timer = new Timer();
            timer.Tick += new EventHandler(AccessTimer);
            timer.Interval = interval * 1000;
            // Starts the timer; the first tick comes one interval after startup, not at once.
            timer.Enabled = true;
        }

        private void DriveConfigSetting(string data)
        {
            driveSetting = new Dictionary<string, bool>();
            // SaveSettings puts a delimiter after every drive, so the last piece is empty and is
            // skipped by the check below.
            foreach (string drive in data.Split(driveDataDelimiter))
            {
                if (!String.IsNullOrEmpty(drive))
                {
                    // Add throws ArgumentException if the same drive appears twice, even with
                    // different case, since both are upper-cased to one key.
                    driveSetting.Add(drive.ToUpper(), true);
                }
            }
        }

        public void AccessTimer(object sender, EventArgs e)
        {
            // 設定されているドライブが生きているかチェック
            aliveDrive.Clear();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                // Drives that are not ready are left out, so a selected drive that is absent is
                // skipped without error.
                if (d.IsReady)
                {
                    aliveDrive.Add(d.Name.ToUpper());
                }
            }


            foreach (String key in driveSetting.Keys)
            {
                if (driveSetting[key])
                {
                    // Both sides are upper-cased drive roots, so the match is exact.
                    if (aliveDrive.Contains(key))
                    {
                        Access(key);

                        // 書き込みアクセスをする時の処理
                        if (writeAccess)
                        {
                            // The key ends in a backslash, so the file lands in the drive root,
                            // e.g. "D:\" plus a random name.
                            string writeTestFilePath = key + Path.GetRandomFileName();
                            FileUtils.CreteEmptyFile(writeTestFilePath);
                            try
                            {
                                using (StreamWriter sw = new StreamWriter(writeTestFilePath, false))
                                {
                                    sw.WriteLine(writeTestFilePath);
                                }
                            }
                            catch (IOException)
                            {
                            }
                            catch (UnauthorizedAccessException)
                            {
                            }

                            // Runs whether or not the write succeeded.
                            FileUtils.DeleteFile(writeTestFilePath);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Reads the file and directory names in the root of the given drive; any exception is
        /// swallowed, so one failing drive does not stop the loop over the others.
        /// </summary>
        private void Access(string path)
        {
            try
            {
                string[] files = Directory.GetFiles(path);
                string[] dirs = Directory.GetDirectories(path);
            }
            catch (Exception)
            {
                // どうにもできない
            }
        }

        /// <summary>
        /// Hiding the icon first removes it from the tray at once; Application.Exit ends the
        /// message loop started in Program.
        /// </summary>
        private void AppClose()
        {
            notifyIconTaskTray.Visible = false;
            Application.Exit();
        }

        private void ToolStripMenuItemEnd_Click(object sender, EventArgs e)
        {
            AppClose();

        }

        /// <summary>
        /// Rebuilt on every open, so the list matches the drives ready now and clicks map to
        /// current entries.
        /// </summary>
        private void contextMenuStripTaskTray_Opened(object sender, EventArgs e)
        {
            ToolStripMenuItemWriteAccess.Checked = writeAccess;

            ToolStripMenuItemDrive.DropDownItems.Clear();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady)
                {
                    string driveName = d.Name.ToUpper();
                    // The label shows the volume label, but item.Name keeps the bare root so the
                    // click handler can find the dictionary key.
                    string driveNameWithVolumeLabel = String.Format("{0} {1}", driveName, d.VolumeLabel);

                    // 新しいドライブが見つかったら追加する
                    if (!driveSetting.ContainsKey(driveName))
                    {
                        // New drives start unselected and stay only in memory, since SaveSettings
                        // writes selected drives only.
                        driveSetting.Add(driveName, false);
                    }

                    ToolStripMenuItem item = new ToolStripMenuItem(driveNameWithVolumeLabel);
                    item.Name = driveName;
                    item.Checked = driveSetting[driveName];
                    item.CheckOnClick = true;
                    item.Click += new EventHandler(ToolStripMenuItemDrive_Click);
                    ToolStripMenuItemDrive.DropDownItems.Add(item);
                }
            }
        }

        private void ToolStripMenuItemDrive_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // With CheckOnClick, Checked is already toggled when Click fires, so this stores the
            // new state.
            driveSetting[item.Name] = item.Checked;

            SaveSettings();
        }

        private void ToolStripMenuItemWriteAccess_Click(object sender, EventArgs e)
        {
            // As with the drive items, Checked already holds the toggled state.
            writeAccess = ToolStripMenuItemWriteAccess.Checked;

            SaveSettings();
        }

        private void ToolStripMenuItemInterval_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;

            List<ToolStripMenuItem> items = new List<ToolStripMenuItem>();

            items.Add(ToolStripMenuItemInterval10);
            items.Add(ToolStripMenuItemInterval30);
            items.Add(ToolStripMenuItemInterval60);
            items.Add(ToolStripMenuItemInterval300);
            items.Add(ToolStripMenuItemInterval600);
            items.Add(ToolStripMenuItemInterval1800);

            // CheckOnClick alone would let an item be unchecked or several be checked; clearing
            // all and checking the sender keeps exactly one checked.
            foreach (ToolStripMenuItem i in items)
            {
                i.Checked = false;
            }
            item.Checked = true;

            if (item == ToolStripMenuItemInterval10)
            {
                interval = 10;
            }
            else if (item == ToolStripMenuItemInterval30)
            {
                interval = 30;
            }
            else if (item == ToolStripMenuItemInterval60)
            {
                interval = 60;
            }
            else if (item == ToolStripMenuItemInterval300)
            {
                interval = 300;
            }
            else if (item == ToolStripMenuItemInterval600)
            {
                interval = 600;
            }
            else if (item == ToolStripMenuItemInterval1800)
            {
                interval = 1800;
            }

            // Seconds to milliseconds, e.g. 300 gives 300000.
            timer.Interval = interval * 1000;

            SaveSettings();
        }

        private void SaveSettings()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (KeyValuePair<String, bool> data in driveSetting)
            {
                // Only selected drives are written; unselected ones reappear only when the menu
                // opens again.
                if (data.Value)
                {
                    sb.Append(data.Key);
                    sb.Append(driveDataDelimiter);
                }
            }

            AppConfig config = AppConfig.Instance;
            config.SetValue(AppConfig.DriveSetting, sb.ToString());
            // bool.ToString gives "True" or "False", which GetBoolValue reads back.
            config.SetValue(AppConfig.WriteAccess, writeAccess.ToString());
            config.SetValue(AppConfig.AccessInterval, interval.ToString());
            // All three keys were just set, so all are in the live table that gets written.
            config.SaveConfig();
        }



        private void toolStripMenuItemVersion_Click(object sender, EventArgs e)
        {
            // バージョンを取得
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // バージョン番号を表示
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Periodic Access 定期アクセッサー\n");
            sb.Append("バージョン： ");
            // Shows Major.Minor.Build only; the revision number is not shown.
            sb.Append(ver.Major);
            sb.Append(".");
            sb.Append(ver.Minor);
            sb.Append(".");
            sb.Append(ver.Build);
            sb.Append("\n");
            sb.Append("\n");
            sb.Append("Copyright (C) 2011 Lanvavel");
            MessageBox.Show(sb.ToString(), "バージョン情報",
                MessageBoxButtons.OK, MessageBoxIcon.None);
        }



    }
} 
