/*
 * Starts the cursors watchdog on a background thread, shows the splash, runs the main window until
 * it closes, then asks the watchdog to terminate.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Melsarex;

namespace TeamConnect
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ClientProperties properties = new ClientProperties();

            // Start blocks until pings stop or Terminate is called.
            Thread watchdog = new Thread(CursorsWatchdog.Start);
            watchdog.IsBackground = true;
            watchdog.Start();

            SplashScreen splash = new SplashScreen();
            splash.ShowSplash(2000);

            Application.Run(new MainForm(properties));

            // The callback stays null until the watchdog sets it, and the background thread ends
            // with the process either way.
            if (CursorsWatchdog.TerminateCallback != null)
                CursorsWatchdog.TerminateCallback();
        }
    }
}
