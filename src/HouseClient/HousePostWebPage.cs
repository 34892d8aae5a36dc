/*
 * Parses an HTML page into an ordered list of form fields, lets callers fill them in, and turns
 * the fields that are marked for submission into request bytes. Create takes the first form, or
 * the whole document when there is none. It records every named input, select and textarea with
 * its starting value and whether a browser would send it. Callers then set values directly, pick
 * options, radios and checkboxes by text or value, or queue labels that Fill resolves to elements
 * by id or by row text. The field list is the state all of these share: every setter changes
 * entries in it, and GetFormData and GetMultipartData walk it in order, skipping fields whose
 * Checked is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// 一个要提交的表单：从网页的表单中读出字段（Form 为表单元素），由发房类按名称、元素或标签填写，
    /// 再由 HousePostData 以普通表单或 multipart 发出。
    /// Create 的 rowTag 为标签按文字查找时的行元素（tr、dl、table...），type 决定哪些标签生效（HDTFlags）。
    /// 下拉、单选方法的整数参数为找不到文字时改选的序号（-1 为不改）。
    /// </summary>
    public class HousePostWebPage
    {
        /// <summary>
        /// 字段的基类（TextField）
        /// </summary>
        public class Field
        {
            public string FieldName { get; set; }
            public string FieldValue { get; set; }
            public TextFieldType FieldType { get; set; }
            /// <summary>
            /// 是否提交（未选中的单选、复选框为 false）
            /// </summary>
            public bool Checked { get; set; }
            /// <summary>
            /// 字段来自的网页元素（手工添加的为 null）
            /// </summary>
            public HtmlElement Ele { get; set; }
        }

        /// <summary>
        /// Kept in page order, then in the order fields were added. Duplicate names are kept, which
        /// is how radio and checkbox groups are stored, and both encoders emit fields in this
        /// order.
        /// </summary>
        private readonly List<TextField> _fields = new List<TextField>();
        /// <summary>
        /// Labels waiting for the next Fill, which clears the list once it has run.
        /// </summary>
        private readonly List<LabelBase> _labels = new List<LabelBase>();
        /// <summary>
        /// The whole parsed page. FindElement looks ids up here rather than in Form, so an id
        /// outside the form can still be found. It is null when the parameterless constructor is
        /// used.
        /// </summary>
        private HtmlDocument _doc;
        /// <summary>
        /// Row element name used for lookups by label text. When it is empty, FindElement can only
        /// find elements by id.
        /// </summary>
        private string _rowTag;
        /// <summary>
        /// Stays null unless the three-argument Create is used. It is passed to each label's IsFor
        /// in Fill.
        /// </summary>
        private HouseDataType? _dataType;

        public HousePostWebPage()
        {
        }

        /// <summary>
        /// The first form element, or the document itself when the page has no form, so the field
        /// scan still covers the whole page.
        /// </summary>
        public HtmlElement Form { get; private set; }

        public IEnumerable<TextField> Fields
        {
            get { return _fields; }
        }

        public static HousePostWebPage Create(string html)
        {
            return Create(html, string.Empty);
        }

        /// <summary>
        /// Buttons, resets, image and file inputs are skipped. Radios and checkboxes count as
        /// submitted only if they carry a checked attribute, and every other kept field counts as
        /// submitted from the start.
        /// </summary>
        public static HousePostWebPage Create(string html, string rowTag)
        {
            HousePostWebPage page = new HousePostWebPage();
            page._doc = HtmlDocument.Create(html);
            List<HtmlElement> forms = page._doc.GetElementsByTagName("form");
            page.Form = forms.Count > 0 ? forms[0] : page._doc;
            page._rowTag = rowTag;
            foreach (HtmlElement ele in page.Form.GetElementsByTagName("input"))
            {
                // A missing type is read as text, and the value is lowercased, so "Checkbox" is
                // treated the same as "checkbox".
                string type = ele.GetAttributeString("type", "text").ToLower();
                if (type == "button" || type == "reset" || type == "image" || type == "file")
                {
                    continue;
                }
                // Example: an unchecked checkbox named a with value 1 is stored with Checked
                // false, so it is left out of the request until a select method checks it.
                page.AddElement(ele, ele.GetAttributeString("value", string.Empty), (type != "radio" && type != "checkbox") || ele.GetAttributeString("checked", null) != null);
            }
            foreach (HtmlElement ele in page.Form.GetElementsByTagName("select"))
            {
                List<HtmlElement> options = ele.GetElementsByTagName("option");
                // The starting value comes from the first option with a selected attribute,
                // otherwise the first option, otherwise an empty string when the select has no
                // options.
                HtmlElement selected = options.Find(o => o.GetAttributeString("selected", null) != null) ?? (options.Count > 0 ? options[0] : null);
                page.AddElement(ele, selected == null ? string.Empty : OptionValue(selected), true);
            }
            foreach (HtmlElement ele in page.Form.GetElementsByTagName("textarea"))
            {
                page.AddElement(ele, ele.Text, true);
            }
            return page;
        }

        public static HousePostWebPage Create(string html, string rowTag, HouseDataType type)
        {
            HousePostWebPage page = Create(html, rowTag);
            page._dataType = type;
            return page;
        }

        /// <summary>
        /// 网页中第 index 个（从 1 起）表单的 HTML，没有时为空串
        /// </summary>
        public static string GetFormHtmlByIndex(string html, int index)
        {
            List<HtmlElement> forms = HtmlDocument.Create(html).GetElementsByTagName("form");
            // The index counts from 1. An index of 0, or one past the number of forms, gives an
            // empty string; for example, index 2 on a page with a single form.
            return index > 0 && index <= forms.Count ? forms[index - 1].HTML : string.Empty;
        }

        /// <summary>
        /// Elements whose name attribute is missing or empty are not recorded, so they are never
        /// submitted.
        /// </summary>
        private void AddElement(HtmlElement ele, string value, bool isChecked)
        {
            string name = ele.GetAttributeString("name", null);
            if (!string.IsNullOrEmpty(name))
            {
                _fields.Add(new TextField(name, value) { Ele = ele, Checked = isChecked });
            }
        }

        private static string OptionValue(HtmlElement option)
        {
            // An option without a value attribute uses its trimmed text instead, which matches how
            // an HTML form submits such an option.
            return option.GetAttributeString("value", null) ?? option.Text.Trim();
        }

        private static string TypeOf(HtmlElement ele)
        {
            // Inputs give their lowercased type attribute, defaulting to text; any other element
            // gives its tag name, such as select or textarea.
            return ele.Name == "input" ? ele.GetAttributeString("type", "text").ToLower() : ele.Name;
        }

        #region 字段

        public void AddField(TextField field)
        {
            _fields.Add(field);
        }

        public void Remove(string name)
        {
            // Removes every field with this name, which means a whole radio or checkbox group at
            // once.
            _fields.RemoveAll(f => f.FieldName == name);
        }

        public TextField GetFieldByName(string name)
        {
            // Returns only the first field with the name, or null. For a group this is the first
            // member in page order.
            return _fields.Find(f => f.FieldName == name);
        }

        public List<TextField> GetFieldsByName(string name)
        {
            return _fields.FindAll(f => f.FieldName == name);
        }

        /// <summary>
        /// 元素对应的字段：按名称，单选、复选框再按 value
        /// </summary>
        public TextField GetFieldByHtmlElement(HtmlElement ele)
        {
            string name = ele.GetAttributeString("name", null);
            string type = TypeOf(ele);
            // Group members share a name, so the element's value attribute is what tells them
            // apart. Fields added by hand have no Ele and can never match here.
            if (type == "radio" || type == "checkbox")
            {
                string value = ele.GetAttributeString("value", string.Empty);
                return _fields.Find(f => f.FieldName == name && f.Ele != null && f.Ele.GetAttributeString("value", string.Empty) == value);
            }
            return GetFieldByName(name);
        }

        /// <summary>
        /// 设置字段的值，没有这个字段时添加
        /// </summary>
        public void SetValue(string name, string value)
        {
            // If the name belongs to a radio group, this first member receives the value, and
            // Check unchecks the other members.
            TextField field = GetFieldByName(name);
            if (field == null)
            {
                AddField(new TextField(name, value));
            }
            else
            {
                Check(field, value);
            }
        }

        public void SetFieldValue(HtmlElement ele, string value)
        {
            TextField field = GetFieldByHtmlElement(ele);
            if (field == null)
            {
                // The new field keeps the element so that later lookups by element can find it.
                AddField(new TextField(ele.GetAttributeString("name", string.Empty), value) { Ele = ele });
            }
            else
            {
                Check(field, value);
            }
        }

        /// <summary>
        /// 选中字段并设值；单选框同组的其它项取消选中
        /// </summary>
        private void Check(TextField field, string value)
        {
            // Only radios are made exclusive: every field with the same name is unchecked before
            // this one is checked. Checkboxes are set without touching their siblings.
            if (field.Ele != null && TypeOf(field.Ele) == "radio")
            {
                foreach (TextField f in GetFieldsByName(field.FieldName))
                {
                    f.Checked = false;
                }
            }
            field.FieldValue = value;
            field.Checked = true;
        }

        #endregion

        #region 下拉、单选、复选

        private static bool MatchText(string text, string find)
        {
            // Null is treated as empty and both sides are trimmed. Two empty strings match, but an
            // empty string never matches a non-empty one, because every string contains the empty
            // string.
            text = (text ?? string.Empty).Trim();
            find = (find ?? string.Empty).Trim();
            if (text.Length == 0 || find.Length == 0)
            {
                return text == find;
            }
            // Containment works in both directions. For example, 精装修 matches 装修, and 装修 matches
            // 精装修.
            return text == find || text.Contains(find) || find.Contains(text);
        }

        /// <summary>
        /// 在候选中先找完全相同的，再找互相包含的，都没有时取 fallback 序号（-1 为不取）
        /// </summary>
        private static int FindIndex(List<string> texts, string find, int fallback)
        {
            // Exact matches are tried before containment. For example, with texts 11室 and 1室 and
            // find 1室, the containment pass would return index 0, while this pass returns index 1.
            int index = texts.FindIndex(t => (t ?? string.Empty).Trim() == (find ?? string.Empty).Trim());
            if (index < 0)
            {
                index = texts.FindIndex(t => MatchText(t, find));
            }
            // A fallback outside the list is ignored, so the method returns -1.
            if (index < 0 && fallback >= 0 && fallback < texts.Count)
            {
                index = fallback;
            }
            return index;
        }

        public bool SetSelectByText(HtmlElement ele, string text)
        {
            return SetSelectByText(ele, text, -1);
        }

        public bool SetSelectByText(HtmlElement ele, string text, int fallback)
        {
            List<HtmlElement> options = ele.GetElementsByTagName("option");
            // Options are matched by their raw text, but the value that gets stored is the
            // option's value from OptionValue.
            int index = FindIndex(options.ConvertAll(o => o.Text), text, fallback);
            if (index < 0)
            {
                return false;
            }
            SetFieldValue(ele, OptionValue(options[index]));
            return true;
        }

        public bool SetSelectByValue(HtmlElement ele, string value)
        {
            return SetSelectByValue(ele, value, -1);
        }

        public bool SetSelectByValue(HtmlElement ele, string value, int fallback)
        {
            List<HtmlElement> options = ele.GetElementsByTagName("option");
            // Values are compared exactly, without trimming or containment.
            int index = options.FindIndex(o => OptionValue(o) == value);
            if (index < 0 && fallback >= 0 && fallback < options.Count)
            {
                index = fallback;
            }
            if (index < 0)
            {
                return false;
            }
            SetFieldValue(ele, OptionValue(options[index]));
            return true;
        }

        /// <summary>
        /// 与元素同名的单选、复选框
        /// </summary>
        private List<TextField> Group(HtmlElement ele)
        {
            // Only fields that came from page elements are included, in page order. Lists of texts
            // built from this group line up with it index by index, and SelectRadio depends on
            // that.
            return _fields.FindAll(f => f.Ele != null && f.FieldName == ele.GetAttributeString("name", null));
        }

        /// <summary>
        /// 元素后面的文字（跳过空白）
        /// </summary>
        private static string NextText(HtmlElement ele)
        {
            // Walks the following siblings and returns the first one with non-blank text. For
            // example, an input followed by whitespace and then 整租 gives 整租. It returns an empty
            // string when no sibling has text.
            for (HtmlNode node = ele.Next; node != null; node = node.Next)
            {
                string text = node.Text.Trim();
                if (text.Length > 0)
                {
                    return text;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 只包含这一个框的最内层元素的文字
        /// </summary>
        private string ParentText(TextField field)
        {
            // Tags are tried in a fixed order. For each tag, the last element in the form that
            // holds exactly one input with this field's name and value wins. Across tags, the
            // shortest non-empty text is kept, which tends to give the caption nearest the box.
            string text = string.Empty;
            foreach (string tag in new string[] { "label", "span", "li", "td", "dd", "div", "p" })
            {
                string found = null;
                foreach (HtmlElement parent in Form.GetElementsByTagName(tag))
                {
                    List<HtmlElement> inputs = parent.GetElementsByTagName("input");
                    // An element holding two inputs is skipped, so a row that wraps a whole group
                    // does not supply text for any one member.
                    if (inputs.Count == 1 && inputs[0].GetAttributeString("name", null) == field.FieldName
                        && inputs[0].GetAttributeString("value", string.Empty) == field.Ele.GetAttributeString("value", string.Empty))
                    {
                        found = parent.Text.Trim();
                    }
                }
                if (!string.IsNullOrEmpty(found) && (text.Length == 0 || found.Length < text.Length))
                {
                    text = found;
                }
            }
            return text;
        }

        private bool SelectRadio(HtmlElement ele, List<string> texts, string find, int fallback)
        {
            List<TextField> group = Group(ele);
            // The texts list was built from Group(ele), so the index found here points at the same
            // member of the group.
            int index = FindIndex(texts, find, fallback);
            if (index < 0)
            {
                return false;
            }
            // The radio is submitted with its own value attribute, and Check unchecks the rest of
            // the group.
            Check(group[index], group[index].Ele.GetAttributeString("value", string.Empty));
            return true;
        }

        public bool SelectRadioByNextText(HtmlElement ele, string text)
        {
            return SelectRadioByNextText(ele, text, -1);
        }

        public bool SelectRadioByNextText(HtmlElement ele, string text, int fallback)
        {
            return SelectRadio(ele, Group(ele).ConvertAll(f => NextText(f.Ele)), text, fallback);
        }

        public bool SelectedRadioByParentText(HtmlElement ele, string text)
        {
            return SelectedRadioByParentText(ele, text, -1);
        }

        public bool SelectedRadioByParentText(HtmlElement ele, string text, int fallback)
        {
            return SelectRadio(ele, Group(ele).ConvertAll(f => ParentText(f)), text, fallback);
        }

        public bool SelectedRadioByValue(HtmlElement ele, string value)
        {
            List<TextField> group = Group(ele);
            // Values go through FindIndex, so when no value equals the one asked for, a containing
            // value can be chosen. For example, asking for 1 picks 10 if the group has no 1.
            return SelectRadio(ele, group.ConvertAll(f => f.Ele.GetAttributeString("value", string.Empty)), value, -1);
        }

        /// <summary>
        /// 选中文字在列表中的复选框；exact 为 true 时文字须完全相同
        /// </summary>
        private void SelectCheckboxes(List<TextField> group, List<string> texts, List<string> finds, bool exact)
        {
            // A null list leaves the group unchanged. An empty list unchecks every member, because
            // no entry can match.
            if (finds == null)
            {
                return;
            }
            for (int i = 0; i < group.Count; i++)
            {
                string text = texts[i];
                // Each box's Checked is overwritten, so boxes that were checked before but are not
                // named in the list become unchecked.
                group[i].Checked = finds.Exists(s => exact ? (s ?? string.Empty).Trim() == text.Trim() : MatchText(text, s));
            }
        }

        public void SelectedCheckboxByNextText(HtmlElement ele, List<string> texts)
        {
            // Next-text selection uses loose containment matching unless exact is asked for.
            SelectedCheckboxByNextText(ele, texts, false);
        }

        public void SelectedCheckboxByNextText(HtmlElement ele, List<string> texts, bool exact)
        {
            List<TextField> group = Group(ele);
            SelectCheckboxes(group, group.ConvertAll(f => NextText(f.Ele)), texts, exact);
        }

        public void SelectedCheckboxByParentText(HtmlElement ele, List<string> texts)
        {
            List<TextField> group = Group(ele);
            SelectCheckboxes(group, group.ConvertAll(f => ParentText(f)), texts, false);
        }

        public void SelectedCheckboxByValues(HtmlElement ele, List<string> values)
        {
            // Value selection defaults to exact comparison.
            SelectedCheckboxByValues(ele, values, true);
        }

        public void SelectedCheckboxByValues(HtmlElement ele, List<string> values, bool exact)
        {
            List<TextField> group = Group(ele);
            SelectCheckboxes(group, group.ConvertAll(f => f.Ele.GetAttributeString("value", string.Empty)), values, exact);
        }

        #endregion

        #region 标签

        public void AppendLabel(LabelBase label)
        {
            _labels.Add(label);
        }

        /// <summary>
        /// 按添加的标签填写表单：找到元素后调用标签的 SetValueHanlder，没有时按标签种类设值。
        /// 返回是否所有必填（IsMast）的标签都找到了元素。
        /// </summary>
        public bool Fill()
        {
            // A label that its IsFor rejects for the current data type is skipped without any
            // error.
            bool ok = true;
            foreach (LabelBase label in _labels)
            {
                if (!label.IsFor(_dataType))
                {
                    continue;
                }
                HtmlElement ele = FindElement(label);
                if (ele == null)
                {
                    // A missing element fails the result only for labels marked IsMast, and it is
                    // logged. Filling then moves on to the remaining labels.
                    if (label.IsMast)
                    {
                        LogManager.Error("HousePostWebPage.Fill: " + (label.FindText ?? label.FindId));
                        ok = false;
                    }
                    continue;
                }
                if (label.SetValueHanlder != null)
                {
                    // A custom handler replaces the label's default SetValue entirely.
                    label.SetValueHanlder(ele);
                }
                else
                {
                    label.SetValue(this, ele);
                }
            }
            // The queue is cleared even after a failure, so labels must be appended again before
            // another Fill.
            _labels.Clear();
            return ok;
        }

        private HtmlElement FindElement(LabelBase label)
        {
            HtmlElement container = null;
            // When FindId is set, the text lookup is never used. An element with that id is
            // returned directly if it is of the label's kind, and in that case Index is ignored.
            // Otherwise the element is searched as a container.
            if (!string.IsNullOrEmpty(label.FindId))
            {
                container = _doc == null ? null : _doc.GetElementById(label.FindId);
                if (container != null && label.IsKind(container))
                {
                    return container;
                }
            }
            else if (!string.IsNullOrEmpty(label.FindText) && !string.IsNullOrEmpty(_rowTag) && Form != null)
            {
                // Among rows containing FindText, the one with the shortest text is kept. For
                // example, a table row of 10 characters beats an outer row of 200 characters that
                // contains it.
                foreach (HtmlElement row in Form.GetElementsByTagName(_rowTag))
                {
                    string text = row.Text;
                    if (text.Contains(label.FindText) && (container == null || text.Length < container.Text.Length))
                    {
                        container = row;
                    }
                }
            }
            if (container == null)
            {
                return null;
            }
            // Candidates are gathered by tag in the order inputs, then selects, then textareas,
            // not in page order. Index counts across that combined list, filtered by IsKind.
            List<HtmlElement> list = new List<HtmlElement>();
            foreach (string tag in new string[] { "input", "select", "textarea" })
            {
                list.AddRange(container.GetElementsByTagName(tag).FindAll(label.IsKind));
            }
            // An Index beyond the candidates gives null, which Fill treats as not found.
            return label.Index < list.Count ? list[label.Index] : null;
        }

        internal static string KindOf(HtmlElement ele)
        {
            return TypeOf(ele);
        }

        #endregion

        #region 请求内容

        /// <summary>
        /// application/x-www-form-urlencoded 的内容；没有名称的字段原样发出
        /// </summary>
        internal byte[] GetFormData(Encoding encoding, out string contentType)
        {
            // The URL-encoded form type is the default. A nameless field of type Json switches it
            // to a JSON type.
            contentType = "application/x-www-form-urlencoded";
            StringBuilder sb = new StringBuilder();
            foreach (TextField f in _fields)
            {
                // Example: with a=1 checked, b=2 unchecked and c set to "x y", the result is
                // a=1&c=x+y.
                if (!f.Checked)
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                // A nameless field's value is appended raw, without encoding, and is still joined
                // to the others with '&'.
                if (string.IsNullOrEmpty(f.FieldName))
                {
                    if (f.FieldType == TextFieldType.Json)
                    {
                        contentType = "application/json; charset=" + encoding.WebName;
                    }
                    sb.Append(f.FieldValue);
                }
                else
                {
                    // The name and value are encoded with the request encoding, and a null value
                    // is sent as empty.
                    sb.Append(HttpUtility.UrlEncode(f.FieldName, encoding)).Append('=').Append(HttpUtility.UrlEncode(f.FieldValue ?? string.Empty, encoding));
                }
            }
            return encoding.GetBytes(sb.ToString());
        }

        /// <summary>
        /// multipart/form-data 的内容
        /// </summary>
        internal byte[] GetMultipartData(Encoding encoding, out string contentType)
        {
            // The boundary is built from the current clock ticks in hex.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            contentType = "multipart/form-data; boundary=" + boundary;
            MemoryStream ms = new MemoryStream();
            foreach (TextField f in _fields)
            {
                if (!f.Checked)
                {
                    continue;
                }
                FileTextField file = f as FileTextField;
                StringBuilder head = new StringBuilder();
                head.Append("--").Append(boundary).Append("\r\n");
                // The field name is written into the header as it is.
                head.Append("Content-Disposition: form-data; name=\"").Append(f.FieldName).Append('"');
                if (file != null)
                {
                    // File parts add a filename and a Content-Type header, with
                    // application/octet-stream when none is set.
                    head.Append("; filename=\"").Append(file.FileName).Append("\"\r\n");
                    head.Append("Content-Type: ").Append(file.ContentType ?? "application/octet-stream");
                }
                head.Append("\r\n\r\n");
                byte[] bytes = encoding.GetBytes(head.ToString());
                ms.Write(bytes, 0, bytes.Length);
                // File parts take their body from GetData, and other parts use their text value in
                // the request encoding.
                bytes = file != null ? file.GetData() : encoding.GetBytes(f.FieldValue ?? string.Empty);
                ms.Write(bytes, 0, bytes.Length);
                // A CRLF ends each body before the next boundary line.
                ms.Write(new byte[] { 13, 10 }, 0, 2);
            }
            // The closing delimiter, with a trailing --, ends the body after the last part.
            byte[] end = encoding.GetBytes("--" + boundary + "--\r\n");
            ms.Write(end, 0, end.Length);
            return ms.ToArray();
        }

        #endregion
    }
}
