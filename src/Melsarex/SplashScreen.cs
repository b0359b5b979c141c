/*
 * Shows a borderless, topmost splash form centred on the primary screen, keeps it fully opaque for
 * a chosen time, then fades it out and closes it. ShowSplash starts a single timer whose ticks
 * drive the SHOWING, HIDING and HIDDEN states, and a mouse click jumps straight to the end.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Melsarex
{
    public class SplashScreen : Form
    {
        private enum SPLASHSCREEN_STATE
        {
            SHOWING,
            HIDING,
            HIDDEN
        }
        private SPLASHSCREEN_STATE state;
        private double fadeoutcounter;

        private IContainer components;
        private Timer timer1;

        public double FadeoutTime { get; set; }

        public SplashScreen()
        {
            InitializeComponent();

            state = SPLASHSCREEN_STATE.HIDDEN;
            FadeoutTime = 100;

        }

        public override Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;
                if (BackgroundImage != null)
                {
                    // Leaves a 15-pixel margin on each side of the centred image, so a 300 by 80
                    // image gives a 330 by 110 form.
                    Width = BackgroundImage.Width + 30;
                    Height = BackgroundImage.Height + 30;
                }
            }
        }
        private void SplashScreen_Load(object sender, EventArgs e)
        {
            Left = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
            Top = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
        }

        public void ShowSplash(int milliseconds)
        {
            Show();
            state = SPLASHSCREEN_STATE.SHOWING;
            timer1.Interval = milliseconds;
           
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (state == SPLASHSCREEN_STATE.SHOWING)
            {
                state = SPLASHSCREEN_STATE.HIDING;
                fadeoutcounter = 70;
                timer1.Interval = 1;
            }
            // This is not an else branch, so the tick that ends the showing phase also applies the
            // first fade step.
            if (state == SPLASHSCREEN_STATE.HIDING)
            {
                if (fadeoutcounter <= 0)
                {
                    FinalizeSequence();
                    return;
                }
                // The counter starts at 70 and drops by one per tick, so with the default
                // FadeoutTime of 100 the opacity goes 0.70, 0.69 and on down to 0.01 before the
                // form closes. A smaller FadeoutTime makes the fade start brighter, and a value of
                // 70 or less makes it start fully opaque.
                Opacity = fadeoutcounter / FadeoutTime;
                fadeoutcounter--;
            }
        }

        private void FinalizeSequence()
        {
            timer1.Stop();
            Close();
            state = SPLASHSCREEN_STATE.HIDDEN;
        }

        private void SplashScreen_MouseClick(object sender, MouseEventArgs e)
        {
            FinalizeSequence();
        }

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
            this.timer1 = new Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImageLayout = ImageLayout.Center;
            this.ClientSize = new Size(402, 117);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "SplashScreen";
            this.TopMost = true;
            this.Load += new EventHandler(this.SplashScreen_Load);
            this.MouseClick += new MouseEventHandler(this.SplashScreen_MouseClick);
            this.ResumeLayout(false);
        }
    }
}
