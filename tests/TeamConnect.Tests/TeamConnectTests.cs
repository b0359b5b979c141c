/*
 * Checks the TeamConnect client's settings and main form against the current user's registry, and
 * times CursorsWatchdog. The constructor deletes the Software\Melsarex\TeamConnect key, so each
 * test starts from a first load. ClientProperties loads that key when it is built, and tests check
 * what was written by building a new instance. MainForm is shown with auto-connect pointing at a
 * TestServer, then closed to check that it disconnects and stores its position.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace TeamConnect.Tests
{
    public class TeamConnectTests
    {
        private const String RUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public TeamConnectTests()
        {
            // Passing false lets the delete go through when the key does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Melsarex\TeamConnect", false);
        }

        [Fact]
        public void MainForm_ConnectsOnAutoConnect_AndSavesOnClose()
        {
            using (TestServer server = new TestServer(""))
            {
                ClientProperties settings = new ClientProperties();
                settings.ServerName = "127.0.0.1";
                settings.Port = server.Server.Port;
                settings.AutoConnect = 1;
                settings.Save();

                // This new instance loads the values just saved, so AutoConnect = 1 makes Show
                // connect to the test server.
                MainForm form = new MainForm(new ClientProperties());
                form.Show();
                // The label is read right after Show, so the connection has to be made while Show
                // runs.
                Assert.Equal("Connected to 127.0.0.1:" + settings.Port, form.Controls["m_LabelStatus"].Text);
                Assert.True(server.Received("REPLY 4321 0 0"));
                form.Left = 321;
                form.Top = 123;
                // Closing must both disconnect the server, seen as USER_REMOVE, and store the
                // position set just before.
                form.Close();
                Assert.True(server.Received("USER_REMOVE 0 0 0"));

                ClientProperties saved = new ClientProperties();
                Assert.Equal(321, saved.Left);
                Assert.Equal(123, saved.Top);
                Assert.Equal("127.0.0.1", saved.ServerName);
                Assert.Equal(settings.Port, saved.Port);
            }
        }

        [Fact]
        public void ClientProperties_FirstLoadGivesAndStoresDefaults()
        {
            ClientProperties properties = new ClientProperties();
            Assert.Equal(10244, properties.Port);
            Assert.Equal(1, properties.UseJumpGesture);
            Assert.Equal(28, properties.JumpStrength);
            Assert.Equal(0, properties.Autorun);
            Assert.Equal(0, properties.AutoConnect);
            Assert.Equal(1, properties.MinimizeToTray);
            Assert.Equal(100, properties.Top);
            Assert.Equal(100, properties.Left);
            Assert.Equal("", properties.ServerName);
            // The port is written to the registry as the string "10244", which shows that the
            // first load also stores its defaults.
            Assert.Equal("10244", Registry.CurrentUser.OpenSubKey(@"Software\Melsarex\TeamConnect").GetValue("Port"));
        }

        [Fact]
        public void ClientProperties_SavedValuesAreReadBack()
        {
            ClientProperties properties = new ClientProperties();
            properties.Port = 4000;
            properties.ServerName = "desk";
            properties.UseJumpGesture = 0;
            properties.JumpStrength = 5;
            properties.MinimizeToTray = 0;
            properties.AutoConnect = 1;
            properties.Top = 7;
            properties.Left = 8;
            properties.Save();

            // A fresh instance reads the key again, so each saved value comes back from the
            // registry rather than from memory.
            ClientProperties read = new ClientProperties();
            Assert.Equal(4000, read.Port);
            Assert.Equal("desk", read.ServerName);
            Assert.Equal(0, read.UseJumpGesture);
            Assert.Equal(5, read.JumpStrength);
            Assert.Equal(0, read.MinimizeToTray);
            Assert.Equal(1, read.AutoConnect);
            Assert.Equal(7, read.Top);
            Assert.Equal(8, read.Left);
        }

        [Fact]
        public void ClientProperties_AutorunWritesAndRemovesRunEntry()
        {
            ClientProperties properties = new ClientProperties();
            // Setting Autorun writes the Run entry at once, without Save: the assembly path
            // wrapped in quotes.
            properties.Autorun = 1;
            Assert.Equal("\"" + typeof(ClientProperties).Assembly.Location + "\"",
                Registry.CurrentUser.OpenSubKey(RUN_KEY).GetValue("TeamConnect"));
            properties.Autorun = 0;
            // Setting it back to 0 removes the value, so a read gives null.
            Assert.Null(Registry.CurrentUser.OpenSubKey(RUN_KEY).GetValue("TeamConnect"));
        }

        // The watchdog's state is static, so both cases run in this order in one method.
        [Fact]
        public void CursorsWatchdog_ReturnsWhenPingsStop_AndAfterTerminate()
        {
            // With no pings Start calls the user32 stand-in and returns.
            Stopwatch watch = Stopwatch.StartNew();
            CursorsWatchdog.Start();
            // An elapsed time of at least WATCH_PERIOD shows Start waited a full period for a ping
            // before it returned.
            Assert.True(watch.ElapsedMilliseconds >= CursorsWatchdog.WATCH_PERIOD);

            // Run on its own thread, Start is blocked here when TerminateCallback arrives 200 ms
            // later.
            Thread watchdog = new Thread(CursorsWatchdog.Start);
            watchdog.Start();
            Thread.Sleep(200);
            CursorsWatchdog.TerminateCallback();
            // Joining within two periods shows the terminate made the blocked Start return.
            Assert.True(watchdog.Join(2 * CursorsWatchdog.WATCH_PERIOD));
            // Terminated, it stays marked as running, so Start only pings.
            watch.Restart();
            CursorsWatchdog.Start();
            // The third call returns within one period, without waiting for pings.
            Assert.True(watch.ElapsedMilliseconds < CursorsWatchdog.WATCH_PERIOD);
        }
    }
}
