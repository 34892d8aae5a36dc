/*
 * Form fields for HousePostWebPage posts. TextField stores its name, value and type and starts
 * checked, so it is submitted. FileTextField adds a file name and content type. It gets its bytes
 * either from a buffer passed in up front or by reading a HouseImage's local file when GetData is
 * called.
 */
using System.IO;
using Openlab.Utils.Html;

namespace HouseClient
{
    /// <summary>
    /// 没有名称的字段：值原样作为请求内容发出（Hidden/Url 按表单，Json 按 JSON）
    /// </summary>
    public enum TextFieldType
    {
        Text,
        Hidden,
        Url,
        Json
    }

    /// <summary>
    /// 表单中的一个字段；单选、复选框只在 Checked 时提交
    /// </summary>
    public class TextField : HousePostWebPage.Field
    {
        public TextField(string name, string value)
            : this(name, value, TextFieldType.Text)
        {
        }

        /// <summary>
        /// Checked starts true, so a field built here is included in the post unless something
        /// unchecks it.
        /// </summary>
        public TextField(string name, string value, TextFieldType type)
        {
            FieldName = name;
            FieldValue = value;
            FieldType = type;
            Checked = true;
        }
    }

    /// <summary>
    /// 以 multipart 上传的文件字段
    /// </summary>
    public class FileTextField : TextField
    {
        private readonly HouseImage _image;
        private readonly byte[] _data;

        /// <summary>
        /// The value stays null; the bytes are read from the image file only in GetData, so that
        /// file must still exist then. FileName keeps only the last part of the path: C:\img\a.jpg
        /// gives a.jpg.
        /// </summary>
        public FileTextField(HtmlElement ele, HouseImage img, string fieldName, string contentType)
            : base(fieldName, null)
        {
            Ele = ele;
            _image = img;
            FileName = Path.GetFileName(img.LocalImage);
            ContentType = contentType;
        }

        public FileTextField(HtmlElement ele, byte[] data, string fileName, string fieldName, string contentType)
            : base(fieldName, null)
        {
            Ele = ele;
            _data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public string FileName { get; set; }

        public string ContentType { get; set; }

        public byte[] GetData()
        {
            // A supplied buffer wins. Otherwise the file is read again on every call.
            return _data ?? File.ReadAllBytes(_image.LocalImage);
        }
    }
}
