using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    /// <summary>
    /// 限定只能输入数字的TextBox
    /// </summary>
    public class IntTextBox : TextBox
    {
        [DefaultValue(true)]
        public bool LeaveOnMaxLength
        {
            get { return leaveOnMaxLength; }
            set { leaveOnMaxLength = value; }
        }

        private bool allowNegative = false;

        public bool AllowNegative { get => allowNegative; set => allowNegative = value; }

        private int maximumValue = Int32.MaxValue;
        /// <summary>
        /// 整数最大值
        /// </summary>
        public int MaximumValue
        {
            get { return maximumValue; }
            set { maximumValue = value; }
        }

        private int minimumValue = 0;
        /// <summary>
        /// 整数最小值
        /// </summary>
        public int MinimumValue
        {
            get { return minimumValue; }
            set { minimumValue = value; }
        }

        private bool leaveOnMaxLength = true;

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // 0 key code
            int k0 = 48;
            // Accepts digits, backspace, and '-' only when AllowNegative is set; anything else is
            // swallowed.
            if (((e.KeyChar >= k0 && e.KeyChar <= k0 + 9) || e.KeyChar == '\b'
                || (AllowNegative && e.KeyChar == '-')) == false)
            {
                e.Handled = true;

            }
            else
            {
                // Checks the text as it would be with the key typed over the selection at the
                // caret.
                string strc = this.Text.Substring(0, SelectionStart) + e.KeyChar + this.Text.Substring(SelectionStart + SelectionLength);

                try
                {
                    // A failed parse (for example "12\b" or a lone "-") yields 0, which passes the
                    // maximum check; a digit whose text does not parse (beyond int) is refused.
                    if (!int.TryParse(strc, out int newIntValue) && e.KeyChar >= k0 || newIntValue > MaximumValue)
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        if (LeaveOnMaxLength && Parent != null)
                        {
                            // Focus moves on once the parsed value's digit count equals MaxLength,
                            // so leading zeros are not counted.
                            if (newIntValue.ToString().Length == this.MaxLength)
                            {
                                this.Parent.SelectNextControl(this, true, true, true, false);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            base.OnKeyPress(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            string str = this.Text;
            try
            {
                int.TryParse(str, out int val);
                // Out-of-range or unparsable text is replaced by MinimumValue on leave; valid text
                // is normalised, so "007" becomes "7".
                if (val >= MinimumValue && val <= MaximumValue)
                {
                    Text = val.ToString();
                }
                else
                {
                    Text = MinimumValue.ToString();
                }
            }
            catch (Exception) { }
            base.OnLeave(e);
        }

        /// <summary>
        /// 获取数值
        /// </summary>
        public int? Value
        {
            get
            {
                // Empty or unparsable text is not valid, so Value is null.
                if (IsValid())
                {
                    string txt = Text;
                    try
                    {
                        int val = 0;
                        if (int.TryParse(txt, out val))
                        {
                            return val;
                        }
                    }
                    catch (Exception) { }
                }
                return null;
            }
        }

        public bool IsValid()
        {
            string str = Text;
            try
            {
                if (int.TryParse(str, out int val) && val >= MinimumValue && val <= MaximumValue)
                {
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
