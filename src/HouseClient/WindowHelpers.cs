/*
 * Small helpers for the main window. OpenWindowManager tracks open modeless forms under a lock and
 * drops each one when it is disposed. ModalFormEvent raises a parameterless notification to its
 * subscribers. ImageManageFactory downloads a listing image, stores its bytes under the image
 * folder and returns the decoded bitmap, SiteImageDownload saves a downloaded site icon, and
 * SuperUploadImage carries the fields of one image upload.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 主窗口打开的非模态窗口，退出登录时一并关闭
    /// </summary>
    public class OpenWindowManager
    {
        public static readonly OpenWindowManager Instance = new OpenWindowManager();

        private readonly List<Form> _forms = new List<Form>();

        /// <summary>
        /// 打开着的窗口（副本，可在遍历时关闭）
        /// </summary>
        public List<Form> OpenFormList
        {
            get
            {
                lock (_forms)
                {
                    // A copy taken under the lock, so callers may close forms, which removes them
                    // from _forms, while iterating.
                    return new List<Form>(_forms);
                }
            }
        }

        public void AddForm(Form form)
        {
            lock (_forms)
            {
                // A repeated add returns here, so the Disposed handler is attached only once per
                // form.
                if (_forms.Contains(form))
                {
                    return;
                }
                _forms.Add(form);
            }
            // Removal runs under the same lock when the form is disposed, keeping the list limited
            // to live forms.
            form.Disposed += (s, e) =>
            {
                lock (_forms)
                {
                    _forms.Remove(form);
                }
            };
        }
    }

    /// <summary>
    /// 弹出提醒窗口前通知：模态窗口的状态要变了
    /// </summary>
    public static class ModalFormEvent
    {
        public static event Action FormStateChanged;

        public static void FormStateChange()
        {
            // Copying to a local avoids a race where the last subscriber leaves between the null
            // check and the call.
            Action handler = FormStateChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }

    /// <summary>
    /// 下载房源图片到本地图片目录（DBKey.ImagePath\网站），下载后 HouseImage.LocalImage 为本地文件
    /// </summary>
    public class ImageManageFactory
    {
        public static readonly ImageManageFactory Instance = new ImageManageFactory();

        /// <summary>
        /// 下载 img.Image（相对地址按房源网页 data.CurrentUrl 补全），网页作为来源页；不是图片或下载失败时为 null
        /// </summary>
        public Bitmap DownloadImage(string site, SiteUserInfo user, HouseData data, HouseImage img)
        {
            try
            {
                // Without a page url the image address must be absolute; otherwise a relative path
                // is resolved against the page.
                Uri uri = string.IsNullOrEmpty(data.CurrentUrl) ? new Uri(img.Image) : new Uri(new Uri(data.CurrentUrl), img.Image);
                byte[] bytes = new HttpClient().Send(uri, HttpMethod.Get, data.CurrentUrl, null, null, null);
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }
                // Decoding comes before writing, so bytes that are not an image throw, get logged
                // below and leave no file behind.
                Bitmap bmp = new Bitmap(new MemoryStream(bytes));
                // The folder is ImagePath\site, or ImagePath\web when site is empty.
                string dir = Path.Combine(DBKey.Default.ImagePath, string.IsNullOrEmpty(site) ? "web" : site);
                Directory.CreateDirectory(dir);
                // A random 32-hex-digit name keeps images of the same site from overwriting each
                // other.
                string file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".jpg");
                File.WriteAllBytes(file, bytes);
                img.LocalImage = file;
                return bmp;
            }
            catch (Exception ex)
            {
                LogManager.Error("ImageManageFactory.DownloadImage " + img.Image, ex);
                return null;
            }
        }
    }

    /// <summary>
    /// 一个发房网站图标的下载：下载完存到该网站的 SiteImagePath
    /// </summary>
    public class SiteImageDownload
    {
        public PostWebSite curSite;

        public void ImageDownloaded(Image image)
        {
            if (image == null)
            {
                return;
            }
            try
            {
                // Image.Save fails when the folder is missing, so it is created first; any error
                // is logged rather than thrown.
                Directory.CreateDirectory(Path.GetDirectoryName(curSite.SiteImagePath));
                image.Save(curSite.SiteImagePath);
            }
            catch (Exception ex)
            {
                LogManager.Error("SiteImageDownload " + curSite.SiteKeyName, ex);
            }
        }
    }

    /// <summary>
    /// 一张要上传到网站的房源图片：上传地址、文件域名、类型、来源页和表单编号
    /// </summary>
    public class SuperUploadImage
    {
        public SuperUploadImage(HouseImage img, string url, string picName, string contentType, string referer, string formId)
        {
            Image = img;
            Url = url;
            PicName = picName;
            ContentType = contentType;
            Referer = referer;
            FormId = formId;
        }

        /// <summary>
        /// Each property is set only in the constructor.
        /// </summary>
        public HouseImage Image { get; private set; }
        public string Url { get; private set; }
        public string PicName { get; private set; }
        public string ContentType { get; private set; }
        public string Referer { get; private set; }
        public string FormId { get; private set; }
    }
}
