using System;
using System.Globalization;
using System.Windows.Forms;

namespace Melsarex.Common
{
    /// <summary>
    /// Input control which allows only numeric values
    /// </summary>
    public class NumericTextBox : TextBox
    {
        private bool allowSpace = false;

        /// <summary>
        /// Handles key pressing letters and digits
        /// </summary>
        /// <param name="e">Key press</param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // KeyPress handlers run here, before the filter; the filter only ever sets Handled to
            // true, so a handler's own rejection stands.
            base.OnKeyPress(e);
            NumberFormatInfo numberFormatInfo = CultureInfo.CurrentCulture.NumberFormat;
            string decimalSeparator = numberFormatInfo.NumberDecimalSeparator;
            string groupSeparator = numberFormatInfo.NumberGroupSeparator;
            string negativeSign = numberFormatInfo.NegativeSign;

            // A separator longer than one character can never equal a single key, so it is never
            // accepted.
            string keyInput = e.KeyChar.ToString();
            if (Char.IsDigit(e.KeyChar))
            {
                // Digits are OK
            } else if (keyInput.Equals(decimalSeparator) || keyInput.Equals(groupSeparator) ||
                     keyInput.Equals(negativeSign))
            {
                // Separators and negative sign are OK
            }
            else if (e.KeyChar == '\b')
            {
                // Backspace key is OK
            }
            else if (allowSpace && e.KeyChar == ' ')
            {
                // Space key is OK
            }
            else
            {
                // Swallow this invalid key
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gets the integer value of the text in this control
        /// </summary>
        public int IntValue
        {
            get
            {
                // Empty or unparsable text gives 0. Text with a decimal separator, such as "1.5",
                // also gives 0, since only plain integers parse.
                int intVal = 0;
                int.TryParse(Text, out intVal);
                return intVal;
            }
        }

        /// <summary>
        /// Gets the decimal value of the text in this control
        /// </summary>
        public decimal DecimalValue
        {
            // Unlike IntValue, this throws on empty or unparsable text. Parsing uses the current
            // culture.
            get { return decimal.Parse(Text); }
        }

        /// <summary>
        /// Gets/set a value indicating whether is allowed to write Space value in the NumericTextBox.
        /// </summary>
        public bool AllowSpace
        {
            get { return this.allowSpace; }
            set { this.allowSpace = value; }
        }
    }
}
