/*
 * Checks three shared helpers: registry values round-trip and keep their first default, the
 * numeric text box filters key presses and parses its text, and the splash screen closes by itself
 * or on a click. Two nested subclasses reach protected event methods, so key presses and clicks
 * can be raised without real input.
 */
using Melsarex;
using Melsarex.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TeamConnect.Tests
{
    public class RegistryHelperTests
    {
        private List<String> m_Path = new List<String> { "Melsarex", " Tests ", "" };

        [Fact]
        public void SetKey_GetKey_DeleteKey()
        {
            Assert.True(RegistryHelper.SetKey(m_Path, "Name", "value"));
            Assert.Equal("value", RegistryHelper.GetKey(m_Path, "Name", "default"));
            Assert.True(RegistryHelper.DeleteKey(m_Path, "Name"));
            // The first read of an absent value stores its default.
            Assert.Equal("default", RegistryHelper.GetKey(m_Path, "Name", "default"));
            // So a later read with another default still returns the stored one.
            Assert.Equal("default", RegistryHelper.GetKey(m_Path, "Name", "other"));
            // Deletes the value that read stored, so later runs start from an absent value.
            Assert.True(RegistryHelper.DeleteKey(m_Path, "Name"));
        }

        [Fact]
        public void DeleteKey_MissingPathIsFalse()
        {
            // A path that does not exist gives false rather than an exception.
            Assert.False(RegistryHelper.DeleteKey(new List<String> { "Melsarex", "Missing" }, "Name"));
        }
    }

    public class NumericTextBoxTests
    {
        private class KeyBox : NumericTextBox
        {
            public bool Swallows(char key)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(key);
                OnKeyPress(e);
                // Handled set to true means the box rejected the character.
                return e.Handled;
            }
        }

        public NumericTextBoxTests()
        {
            // Fixes the culture so that 1.5 parses with a dot separator whatever the machine's
            // settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void KeyPress_PassesDigitsSeparatorsAndBackspace()
        {
            KeyBox box = new KeyBox();
            foreach (char key in "7.,-\b")
                Assert.False(box.Swallows(key), key.ToString());
            Assert.True(box.Swallows('a'));
            Assert.True(box.Swallows(' '));
            box.AllowSpace = true;
            Assert.False(box.Swallows(' '));
        }

        [Fact]
        public void IntValue_And_DecimalValue()
        {
            NumericTextBox box = new NumericTextBox();
            box.Text = "42";
            Assert.Equal(42, box.IntValue);
            box.Text = "1.5";
            // A text that is not an integer reads as 0 instead of throwing, while DecimalValue on
            // empty text throws.
            Assert.Equal(0, box.IntValue);
            Assert.Equal(1.5m, box.DecimalValue);
            box.Text = "";
            Assert.Throws<FormatException>(() => box.DecimalValue);
        }
    }

    public class SplashScreenTests
    {
        private class ClickedSplash : SplashScreen
        {
            public void ClickIt()
            {
                OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            }
        }

        [Fact]
        public void ShowSplash_FadesThenCloses()
        {
            SplashScreen splash = new SplashScreen();
            splash.ShowSplash(10);
            Assert.True(splash.Visible);
            // The condition pumps pending messages on each check, so the splash's timing and close
            // can run on this thread.
            Assert.True(TestServer.WaitFor(() => { Application.DoEvents(); return splash.IsDisposed; }));
        }

        [Fact]
        public void Click_ClosesAtOnce()
        {
            ClickedSplash splash = new ClickedSplash();
            splash.ShowSplash(60000);
            splash.ClickIt();
            // Checked straight after the click, long before the 60000 ms would elapse.
            Assert.True(splash.IsDisposed);
        }
    }
}
