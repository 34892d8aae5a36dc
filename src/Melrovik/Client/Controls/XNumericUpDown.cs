/*
 * Extends NumericUpDown so that typed text is parsed on every change and, when it lies between
 * Minimum and Maximum, committed to Value at once rather than on validation; out-of-range numbers
 * raise OnValueOutOfRange and leave Value alone. The inner edit box is reached as the second child
 * control, which is how MaxLength and SetAcceptDigitOnly reach it.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using Melrovik.Client.Utils;

namespace Melrovik.Client.Controls
{
    /// <summary>
    /// 自定义NumericUpDown控件
    /// </summary>
    public class XNumericUpDown : NumericUpDown
    {
        #region events

        private EventHandler mInvalidValueEvent;

        /// <summary>
        /// 当值超出范围时发生
        /// </summary>
        public event EventHandler OnValueOutOfRange
        {
            add { mInvalidValueEvent += value; }
            remove { mInvalidValueEvent -= value; }
        }
        #endregion

        #region contructure
        /// <summary>
        /// 构造函数
        /// </summary>
        public XNumericUpDown()
        {
        }
        #endregion

        #region property
        /// <summary>
        /// 输入框允许的最大长度
        /// </summary>
        public int MaxLength
        {
            get
            {
                TextBox box = GetTextBoxControl();
                if (null != box)
                {
                    return box.MaxLength;
                }
                return -1;
            }
            set
            {
                TextBox box = GetTextBoxControl();
                if (null != box)
                {
                    box.MaxLength = value;
                }
            }
        }
        #endregion

        #region FUNCTION
        /// <summary>
        /// 获取内部的输入框
        /// </summary>
        /// <returns></returns>
        private TextBox GetTextBoxControl()
        {
            // Assumes the edit box is the second child; with fewer children or a non-TextBox
            // there, MaxLength reads -1, and setting it or calling SetAcceptDigitOnly does
            // nothing.
            if (Controls.Count >= 2)
            {
                return Controls[1] as TextBox;
            }
            return null;
        }

        /// <summary>
        /// 设置只允许输入数字
        /// </summary>
        public void SetAcceptDigitOnly()
        {
            TextBox box = GetTextBoxControl();
            if (null != box)
            {
                ControlHelper.SetAcceptDigitOnly(box);
            }
        }

        /// <summary>
        /// 验证输入的文本
        /// </summary>
        public void ValidateText()
        {
            // Exposes the protected ValidateEditText so callers can commit the text on demand.
            base.ValidateEditText();
        }
        #endregion

        #region override
        /// <summary>
        /// 当OnTextBoxTextChanged事件发生时响应
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected override void OnTextBoxTextChanged(object source, EventArgs e)
        {
            base.OnTextBoxTextChanged(source, e);

            ParseEditTextFlying();
        }

        /// <summary>
        /// 当输入特定字符时允许闪烁验证
        /// </summary>
        protected void ParseEditTextFlying()
        {
            try
            {
                // Empty text, or text that is only the decoded single character, is skipped
                // without parsing or raising any event.
                if (string.IsNullOrEmpty(Text) || (Text.Length == 1 && Text == StringDecoder.DecodeBase64Text("LQA="))) 
                {
                    return;
                }

                decimal value;
                if (Hexadecimal)
                {
                    // Hexadecimal text is parsed as a 32-bit integer, so values beyond that range
                    // throw and are swallowed by the catch below, leaving Value unchanged.
                    value = Convert.ToDecimal(Convert.ToInt32(Text, 16));
                }
                else
                {
                    value = decimal.Parse(Text, CultureInfo.CurrentCulture);
                }

                //验证范围
                if (value < Minimum || value > Maximum)
                {
                    // With Minimum 0 and Maximum 100, typing 150 raises OnValueOutOfRange once per
                    // text change and keeps the old Value.
                    if (mInvalidValueEvent != null)
                    {
                        mInvalidValueEvent(this, EventArgs.Empty);
                    }
                    return;
                }

                decimal oldValue = Value;
                Value = value;
                // The Value setter raises ValueChanged only when the value changes, so it is
                // raised here for an unchanged value too, making every accepted text raise
                // ValueChanged once.
                if (oldValue == value)
                {
                    OnValueChanged(EventArgs.Empty);
                }
            }
            catch
            {
                //Ignore any parsing errors
            }
        }
        #endregion
    }
}
