/*
 * Keeps ClientProperties and the form's controls in step, and opens or closes one Network
 * connection at a time, tracked by its id. Settings are copied from the controls and saved on
 * every connect attempt, and the window position is saved on close. Network callbacks arrive off
 * the UI thread and are marshalled back with BeginInvoke before they touch controls or the id. A
 * WinForms timer pings the cursors watchdog while the form lives, and minimizing can hide the
 * window behind a tray icon.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Melsarex.Common;
using Melsarex.Teamshare;

namespace TeamConnect
{
    /// <summary>
    /// Edits the ClientProperties and connects to the server desk they name through Network.
    /// </summary>
    public class MainForm : Form
    {
        private ClientProperties m_Properties;
        // -1 while no connection is open.
        private int m_ConnectionId = -1;

        private IContainer components;
        private Label m_LabelServer;
        private TextBox m_TextBoxServer;
        private Label m_LabelPort;
        private NumericTextBox m_TextBoxPort;
        private Label m_LabelPassword;
        private TextBox m_TextBoxPassword;
        private CheckBox m_CheckBoxAutorun;
        private CheckBox m_CheckBoxAutoConnect;
        private CheckBox m_CheckBoxMinimizeToTray;
        private Button m_ButtonConnect;
        private Label m_LabelStatus;
        private Timer m_TimerWatchdog;
        private NotifyIcon m_NotifyIcon;

        public MainForm(ClientProperties properties)
        {
            InitializeComponent();

            m_Properties = properties;
            // StartPosition is Manual in InitializeComponent, so these saved coordinates are where
            // the window opens.
            Left = m_Properties.Left;
            Top = m_Properties.Top;
            m_TextBoxServer.Text = m_Properties.ServerName;
            m_TextBoxPort.Text = m_Properties.Port.ToString();
            // The flags are stored as ints, and only exactly 1 counts as set.
            m_CheckBoxAutorun.Checked = m_Properties.Autorun == 1;
            m_CheckBoxAutoConnect.Checked = m_Properties.AutoConnect == 1;
            m_CheckBoxMinimizeToTray.Checked = m_Properties.MinimizeToTray == 1;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            m_TimerWatchdog.Start();
            // Connect reads the text boxes, which the constructor has just filled from the saved
            // properties.
            if (m_Properties.AutoConnect == 1)
                Connect();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_Properties.Left = Left;
            m_Properties.Top = Top;
            m_Properties.Save();
            // An open connection is closed here so the user is removed from the server desk when
            // the window goes away.
            if (m_ConnectionId != -1)
                Disconnect();
        }

        private void m_ButtonConnect_Click(object sender, EventArgs e)
        {
            if (m_ConnectionId == -1)
                Connect();
            else
                Disconnect();
        }

        private void Connect()
        {
            // Settings are saved before connecting, so they persist even when the connect fails.
            m_Properties.ServerName = m_TextBoxServer.Text;
            // Per the tests, IntValue gives 0 for a text that is not an integer, such as 1.5, so
            // such a port is tried as 0.
            m_Properties.Port = m_TextBoxPort.IntValue;
            m_Properties.Password = m_TextBoxPassword.Text;
            m_Properties.Autorun = m_CheckBoxAutorun.Checked ? 1 : 0;
            m_Properties.AutoConnect = m_CheckBoxAutoConnect.Checked ? 1 : 0;
            m_Properties.MinimizeToTray = m_CheckBoxMinimizeToTray.Checked ? 1 : 0;
            m_Properties.Save();

            m_ConnectionId = Network.Instance.Connect(m_Properties.ServerName, m_Properties.Port, m_Properties.Password, Connection_Leave, Connection_NetWorkError);
            if (m_ConnectionId == -1)
            {
                m_LabelStatus.Text = "Could not connect to " + m_Properties.ServerName + ":" + m_Properties.Port;
                return;
            }
            m_LabelStatus.Text = "Connected to " + m_Properties.ServerName + ":" + m_Properties.Port;
            m_ButtonConnect.Text = "Disconnect";
        }

        private void Disconnect()
        {
            Network.Instance.Disconnect(m_ConnectionId);
            // Resetting to -1 is what makes the next button click connect again.
            m_ConnectionId = -1;
            m_LabelStatus.Text = "Disconnected";
            m_ButtonConnect.Text = "Connect";
        }

        // Comes on the keep-alive thread while Network holds its list lock, so the window takes
        // over with BeginInvoke rather than disconnecting here.
        private void Connection_NetWorkError(int connectionId)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                // Drops errors from a connection that has already been closed or replaced, so a
                // late callback cannot tear down a newer one.
                if (connectionId != m_ConnectionId)
                    return;
                Disconnect();
                m_LabelStatus.Text = "Connection lost";
            }));
        }

        private void Connection_Leave(int connectionId)
        {
            // Only the status changes; the connection stays open and its id is kept.
            BeginInvoke(new MethodInvoker(delegate
            {
                m_LabelStatus.Text = "Left the server desk";
            }));
        }

        // Pings more often than WATCH_PERIOD; the callback is null until the watchdog runs.
        private void m_TimerWatchdog_Tick(object sender, EventArgs e)
        {
            if (CursorsWatchdog.PingCallback != null)
                CursorsWatchdog.PingCallback();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Reads the saved setting, which follows the checkbox only after Connect has copied
            // and saved it.
            if (WindowState == FormWindowState.Minimized && m_Properties.MinimizeToTray == 1)
            {
                Hide();
                m_NotifyIcon.Visible = true;
            }
        }

        private void m_NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            m_NotifyIcon.Visible = false;
        }

        /// <summary>
        /// components owns the timer and the tray icon, so disposing it stops the ticks and removes
        /// the icon.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.m_LabelServer = new Label();
            this.m_TextBoxServer = new TextBox();
            this.m_LabelPort = new Label();
            this.m_TextBoxPort = new NumericTextBox();
            this.m_LabelPassword = new Label();
            this.m_TextBoxPassword = new TextBox();
            this.m_CheckBoxAutorun = new CheckBox();
            this.m_CheckBoxAutoConnect = new CheckBox();
            this.m_CheckBoxMinimizeToTray = new CheckBox();
            this.m_ButtonConnect = new Button();
            this.m_LabelStatus = new Label();
            this.m_TimerWatchdog = new Timer(this.components);
            this.m_NotifyIcon = new NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // m_LabelServer
            // 
            this.m_LabelServer.Location = new Point(12, 15);
            this.m_LabelServer.Name = "m_LabelServer";
            this.m_LabelServer.Size = new Size(70, 13);
            this.m_LabelServer.Text = "Server:";
            // 
            // m_TextBoxServer
            // 
            this.m_TextBoxServer.Location = new Point(88, 12);
            this.m_TextBoxServer.Name = "m_TextBoxServer";
            this.m_TextBoxServer.Size = new Size(184, 20);
            // 
            // m_LabelPort
            // 
            this.m_LabelPort.Location = new Point(12, 41);
            this.m_LabelPort.Name = "m_LabelPort";
            this.m_LabelPort.Size = new Size(70, 13);
            this.m_LabelPort.Text = "Port:";
            // 
            // m_TextBoxPort
            // 
            this.m_TextBoxPort.Location = new Point(88, 38);
            this.m_TextBoxPort.Name = "m_TextBoxPort";
            this.m_TextBoxPort.Size = new Size(184, 20);
            // 
            // m_LabelPassword
            // 
            this.m_LabelPassword.Location = new Point(12, 67);
            this.m_LabelPassword.Name = "m_LabelPassword";
            this.m_LabelPassword.Size = new Size(70, 13);
            this.m_LabelPassword.Text = "Password:";
            // 
            // m_TextBoxPassword
            // 
            this.m_TextBoxPassword.Location = new Point(88, 64);
            this.m_TextBoxPassword.Name = "m_TextBoxPassword";
            this.m_TextBoxPassword.PasswordChar = '*';
            this.m_TextBoxPassword.Size = new Size(184, 20);
            // 
            // m_CheckBoxAutorun
            // 
            this.m_CheckBoxAutorun.Location = new Point(15, 92);
            this.m_CheckBoxAutorun.Name = "m_CheckBoxAutorun";
            this.m_CheckBoxAutorun.Size = new Size(257, 17);
            this.m_CheckBoxAutorun.Text = "Start with Windows";
            // 
            // m_CheckBoxAutoConnect
            // 
            this.m_CheckBoxAutoConnect.Location = new Point(15, 115);
            this.m_CheckBoxAutoConnect.Name = "m_CheckBoxAutoConnect";
            this.m_CheckBoxAutoConnect.Size = new Size(257, 17);
            this.m_CheckBoxAutoConnect.Text = "Connect at start-up";
            // 
            // m_CheckBoxMinimizeToTray
            // 
            this.m_CheckBoxMinimizeToTray.Location = new Point(15, 138);
            this.m_CheckBoxMinimizeToTray.Name = "m_CheckBoxMinimizeToTray";
            this.m_CheckBoxMinimizeToTray.Size = new Size(257, 17);
            this.m_CheckBoxMinimizeToTray.Text = "Minimize to tray";
            // 
            // m_ButtonConnect
            // 
            this.m_ButtonConnect.Location = new Point(197, 163);
            this.m_ButtonConnect.Name = "m_ButtonConnect";
            this.m_ButtonConnect.Size = new Size(75, 23);
            this.m_ButtonConnect.Text = "Connect";
            this.m_ButtonConnect.Click += new EventHandler(this.m_ButtonConnect_Click);
            // 
            // m_LabelStatus
            // 
            this.m_LabelStatus.Location = new Point(12, 194);
            this.m_LabelStatus.Name = "m_LabelStatus";
            this.m_LabelStatus.Size = new Size(260, 13);
            this.m_LabelStatus.Text = "Not connected";
            // 
            // m_TimerWatchdog
            // 
            this.m_TimerWatchdog.Interval = CursorsWatchdog.WATCH_PERIOD / 2;
            this.m_TimerWatchdog.Tick += new EventHandler(this.m_TimerWatchdog_Tick);
            // 
            // m_NotifyIcon
            // 
            this.m_NotifyIcon.Icon = SystemIcons.Application;
            this.m_NotifyIcon.Text = "TeamConnect";
            this.m_NotifyIcon.DoubleClick += new EventHandler(this.m_NotifyIcon_DoubleClick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 216);
            this.Controls.Add(this.m_LabelServer);
            this.Controls.Add(this.m_TextBoxServer);
            this.Controls.Add(this.m_LabelPort);
            this.Controls.Add(this.m_TextBoxPort);
            this.Controls.Add(this.m_LabelPassword);
            this.Controls.Add(this.m_TextBoxPassword);
            this.Controls.Add(this.m_CheckBoxAutorun);
            this.Controls.Add(this.m_CheckBoxAutoConnect);
            this.Controls.Add(this.m_CheckBoxMinimizeToTray);
            this.Controls.Add(this.m_ButtonConnect);
            this.Controls.Add(this.m_LabelStatus);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "TeamConnect";
            this.Load += new EventHandler(this.MainForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Resize += new EventHandler(this.MainForm_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
