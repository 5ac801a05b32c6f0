/*
 * Starts the message loop with no main form: constructing MainForm sets up the tray icon and
 * timer, and Application.Run keeps running until Application.Exit.
 */
using System;
using System.Windows.Forms;

namespace PeriodicAccess
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            new MainForm();
            Application.Run();
        }
    }

}
