/*
 * Describes the form fields a posting class fills on a site page. Each LabelBase subclass decides
 * through IsKind which element kinds it accepts, and through SetValue how Value is written using
 * HousePostWebPage helpers. IsFor filters labels by whether the house is for sale or for rent.
 * Select and radio labels try the option value first and fall back to the visible text, and
 * checkbox labels take a comma-separated list.
 */
using System;
using System.Collections.Generic;
using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// 标签适用的房源类型：Common（或不设）为都适用，S（销售）为出售，R（整租）为出租；Common | S 也都适用
    /// </summary>
    [Flags]
    public enum HDTFlags
    {
        /// <summary>
        /// Common has its own bit (4), apart from S and R, so Common | S still counts as suitable
        /// for all in IsFor. The Chinese names are aliases with the same values.
        /// </summary>
        Common = 4,
        S = 1,
        销售 = 1,
        R = 2,
        整租 = 2
    }

    /// <summary>
    /// 找到元素后由发房类自己设值
    /// </summary>
    public delegate void SetValueDelegate(HtmlElement ele);

    /// <summary>
    /// 表单标签：按元素 id（FindId）或所在行的文字（FindText）找到第 Index 个该种元素，填入 Value
    /// </summary>
    public abstract class LabelBase
    {
        protected LabelBase()
        {
            // Labels start as required; set IsMast to false for optional fields.
            IsMast = true;
        }

        public string FindText { get; set; }
        public string FindId { get; set; }
        public int Index { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// 是否必须找到
        /// </summary>
        public bool IsMast { get; set; }
        public HDTFlags HDTFlags { get; set; }
        public SetValueDelegate SetValueHanlder { get; set; }

        internal bool IsFor(HouseDataType? type)
        {
            // Returns true when no type is given, no flags are set, or Common is among the flags.
            // Otherwise the matching bit decides: flags R with a rent house gives R & R = 2, so
            // true; with a sale house R & S = 0, so false.
            if (!type.HasValue || HDTFlags == 0 || (HDTFlags & HDTFlags.Common) != 0)
            {
                return true;
            }
            return (HDTFlags & (type.Value == HouseDataType.Rent ? HDTFlags.R : HDTFlags.S)) != 0;
        }

        /// <summary>
        /// 元素是否为这种标签要填的元素
        /// </summary>
        internal abstract bool IsKind(HtmlElement ele);

        internal virtual void SetValue(HousePostWebPage page, HtmlElement ele)
        {
            string value = Value ?? string.Empty;
            // A MaxLength of 0 means no limit and the value is written unchanged; a null Value is
            // written as an empty string.
            if (MaxLength > 0)
            {
                value = CrawlHelper.SubOrFillString(value, MinLength, MaxLength);
            }
            page.SetFieldValue(ele, value);
        }
    }

    public class TextLabel : LabelBase
    {
        internal override bool IsKind(HtmlElement ele)
        {
            string kind = HousePostWebPage.KindOf(ele);
            // Every free-text input type shares this label, including hidden fields.
            return kind == "text" || kind == "password" || kind == "hidden" || kind == "number" || kind == "tel" || kind == "email";
        }
    }

    public class TextAreaLabel : LabelBase
    {
        internal override bool IsKind(HtmlElement ele)
        {
            return HousePostWebPage.KindOf(ele) == "textarea";
        }
    }

    public class SelectLabel : LabelBase
    {
        internal override bool IsKind(HtmlElement ele)
        {
            return HousePostWebPage.KindOf(ele) == "select";
        }

        internal override void SetValue(HousePostWebPage page, HtmlElement ele)
        {
            // The option is first matched by its value; if none matches, it is chosen by its text.
            if (!page.SetSelectByValue(ele, Value))
            {
                page.SetSelectByText(ele, Value);
            }
        }
    }

    public class RadioLabel : LabelBase
    {
        internal override bool IsKind(HtmlElement ele)
        {
            return HousePostWebPage.KindOf(ele) == "radio";
        }

        internal override void SetValue(HousePostWebPage page, HtmlElement ele)
        {
            // The radio is first matched by its value; if none matches, it is chosen by the text
            // that follows it.
            if (!page.SelectedRadioByValue(ele, Value))
            {
                page.SelectRadioByNextText(ele, Value);
            }
        }
    }

    public class CheckboxLabel : LabelBase
    {
        public enum Select
        {
            Value,
            Text
        }

        public Select SelectBy { get; set; }

        internal override bool IsKind(HtmlElement ele)
        {
            return HousePostWebPage.KindOf(ele) == "checkbox";
        }

        internal override void SetValue(HousePostWebPage page, HtmlElement ele)
        {
            // Value is a comma-separated list with empty parts dropped, so "a,,b" gives two items
            // and a null Value gives none.
            List<string> values = new List<string>((Value ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // SelectBy defaults to Value, the enum's first member, which matches checkbox values;
            // Text matches the text after each box.
            if (SelectBy == Select.Text)
            {
                page.SelectedCheckboxByNextText(ele, values);
            }
            else
            {
                page.SelectedCheckboxByValues(ele, values);
            }
        }
    }
}
