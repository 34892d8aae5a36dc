/*
 * Exports houses to a backup file and imports them back. The file is XML of HouseFile, with each
 * house's local image files embedded as bytes. Export stores every existing image file once per
 * house. Read writes those bytes to new files under an image directory and repoints the matching
 * images to them. In cloud save mode the dialogs switch to asynchronous paths: GetCloudHouses
 * gathers every listed type before export, and ImportToCloud saves through CouldHelper and reports
 * once all callbacks have returned. Imported houses always get DbId 0 and the current user's id,
 * so they are stored as new records.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using HouseClient.CouldAres;
using HouseCommon;

namespace HouseClient
{
    /// <summary>
    /// 房源的导出（选中的房源或全部备份）与导入。文件是 XML：每条房源连同它的图片文件内容
    /// </summary>
    public static class HouseMainHelper
    {
        /// <summary>
        /// Each filter is a label|pattern pair. The .hdb entry comes first, so it is the default in
        /// both dialogs.
        /// </summary>
        private const string FileFilter = "房源备份文件|*.hdb|所有文件|*.*";

        /// <summary>
        /// 导出房源到用户选的文件；list 为 null 时备份本地库里的全部房源（云端模式下是云端列出的全部房源）
        /// </summary>
        public static void ShowExportDialog(List<HouseData> list, Icon icon)
        {
            if (list == null)
            {
                if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net)
                {
                    // 本机的库里只是取过的云端房源的副本（删掉的也还在），备份的是云端现在列出的房源
                    GetCloudHouses(houses => ShowExportDialog(houses, icon));
                    return;
                }
                list = GetAllHouses();
            }
            // Reached with either the caller's list or the full local list. An empty list ends
            // here without showing a dialog.
            if (list.Count == 0)
            {
                BaseForm.ShowInfo("没有要导出的房源，请先选择房源");
                return;
            }
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = FileFilter;
                // The default name is stamped to the minute, in the form 房源yyyyMMddHHmm.hdb.
                dlg.FileName = "房源" + DateTime.Now.ToString("yyyyMMddHHmm") + ".hdb";
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    List<HouseData> full = new List<HouseData>(list.Count);
                    foreach (HouseData data in list)
                    {
                        // 列表里的房源可能只有列表显示的资料，导出时从库里取完整的
                        HouseData dbData = data.DbId > 0 ? HouseDbHelper.GetHouseData(data.DbId) : null;
                        // A record with DbId 0, or one whose lookup returns null, is exported as
                        // it was passed in.
                        full.Add(dbData ?? data);
                    }
                    Export(full, dlg.FileName);
                    BaseForm.ShowInfo(string.Format("成功导出 {0} 条房源", full.Count));
                }
                catch (Exception ex)
                {
                    // Failures while loading the records or writing the file are logged and shown
                    // to the user, not rethrown.
                    LogManager.Error("HouseMainHelper.Export", ex);
                    BaseForm.ShowInfo("导出失败：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 从用户选的文件导入房源到本地库（云端模式下存到云端），完成后调用 callback（主窗口重新查询）
        /// </summary>
        public static void Import(Icon icon, Form owner, Action<object, EventArgs> callback)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = FileFilter;
                if (dlg.ShowDialog(owner) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // In cloud mode completion is asynchronous. The message and the callback run
                    // from ImportToCloud's done, and the return skips the synchronous callback
                    // below.
                    if (HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.Net)
                    {
                        ImportToCloud(dlg.FileName, saved =>
                        {
                            BaseForm.ShowInfo(string.Format("成功导入 {0} 条房源", saved.Count));
                            if (callback != null)
                            {
                                callback(null, EventArgs.Empty);
                            }
                        });
                        return;
                    }
                    // Local mode finishes here synchronously. The callback at the end runs only
                    // after a successful import, because the catch returns.
                    int count = Import(dlg.FileName);
                    BaseForm.ShowInfo(string.Format("成功导入 {0} 条房源", count));
                }
                catch (Exception ex)
                {
                    LogManager.Error("HouseMainHelper.Import", ex);
                    // Any exception, whether from parsing the file or from saving, ends up here
                    // and is reported as a file that is not a backup file.
                    BaseForm.ShowInfo("导入失败，文件不是房源备份文件：" + ex.Message);
                    return;
                }
            }
            if (callback != null)
            {
                callback(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 导入文件里的房源，都作为新房源存入本地库，返回条数
        /// </summary>
        public static int Import(string fileName)
        {
            // Records are saved one at a time, so an exception partway through leaves the earlier
            // records saved.
            List<HouseData> list = ReadNewHouses(fileName);
            foreach (HouseData data in list)
            {
                HouseDbHelper.SaveHouseData(data);
            }
            return list.Count;
        }

        /// <summary>
        /// 云端模式：文件里的房源都作为新房源存到云端（CouldHelper 在本机留一份），都有了结果后（文件里没有房源时即刻）把存好的交给 done
        /// </summary>
        public static void ImportToCloud(string fileName, Action<List<HouseData>> done)
        {
            List<HouseData> list = ReadNewHouses(fileName);
            List<HouseData> saved = new List<HouseData>();
            // left counts the callbacks still outstanding. done runs once, when left reaches zero,
            // or straight away for an empty file. Example: 3 houses with one failed save gives
            // done a list of 2.
            int left = list.Count;
            if (left == 0)
            {
                done(saved);
            }
            foreach (HouseData data in list)
            {
                CouldHelper.SaveHouseData(data, (ok, result) =>
                {
                    if (ok)
                    {
                        // Only successful saves are collected, but a failed save still counts
                        // down.
                        saved.Add(data);
                    }
                    if (--left == 0)
                    {
                        done(saved);
                    }
                });
            }
        }

        /// <summary>
        /// 读出文件里的房源，都作为当前用户的新房源（未存入库）
        /// </summary>
        private static List<HouseData> ReadNewHouses(string fileName)
        {
            List<HouseData> list = Read(fileName, DBKey.Default.ImagePath);
            foreach (HouseData data in list)
            {
                // Zeroing DbId makes every record read from the file save as a new record instead
                // of overwriting one. UserId is reassigned to the current user.
                data.DbId = 0;
                data.UserId = HouseGlobal.CurrentUser.UserId;
            }
            return list;
        }

        /// <summary>
        /// 写出房源文件，图片文件的内容一起写入
        /// </summary>
        public static void Export(List<HouseData> list, string fileName)
        {
            HouseFile file = new HouseFile();
            foreach (HouseData data in list)
            {
                HouseFileItem item = new HouseFileItem { Data = data.Clone(false) };
                foreach (HouseImage image in data.AllImagesWithoutDefault)
                {
                    if (!string.IsNullOrEmpty(image.LocalImage) && File.Exists(image.LocalImage)
                        && !item.Images.Exists(i => i.Path == image.LocalImage))
                    {
                        item.Images.Add(new HouseFileImage { Path = image.LocalImage, Content = File.ReadAllBytes(image.LocalImage) });
                    }
                }
                file.Houses.Add(item);
            }
            using (FileStream stream = File.Create(fileName))
            {
                // XmlSerializer writes the byte[] Content of each image as base64 text.
                new XmlSerializer(typeof(HouseFile)).Serialize(stream, file);
            }
        }

        /// <summary>
        /// 读出房源文件，图片写到 imageDir 下，房源的图片指向这些新文件
        /// </summary>
        public static List<HouseData> Read(string fileName, string imageDir)
        {
            HouseFile file;
            using (FileStream stream = File.OpenRead(fileName))
            {
                // Deserialization errors go to the caller, and the image directory is created only
                // after parsing succeeds.
                file = (HouseFile)new XmlSerializer(typeof(HouseFile)).Deserialize(stream);
            }
            Directory.CreateDirectory(imageDir);
            List<HouseData> list = new List<HouseData>(file.Houses.Count);
            foreach (HouseFileItem item in file.Houses)
            {
                foreach (HouseFileImage image in item.Images)
                {
                    // Each embedded image gets a new GUID-based name that keeps its original
                    // extension, so repeated imports never overwrite earlier files. Every image of
                    // the house whose LocalImage equals the exported path is repointed to the new
                    // file.
                    string newFile = Path.Combine(imageDir, Guid.NewGuid().ToString("N") + Path.GetExtension(image.Path));
                    File.WriteAllBytes(newFile, image.Content);
                    foreach (HouseImage houseImage in item.Data.AllImagesWithoutDefault)
                    {
                        if (houseImage.LocalImage == image.Path)
                        {
                            houseImage.LocalImage = newFile;
                            houseImage.HouseLocalName = Path.GetFileName(newFile);
                        }
                    }
                }
                list.Add(item.Data);
            }
            return list;
        }

        /// <summary>
        /// 本地库里当前用户的全部房源（完整资料）
        /// </summary>
        public static List<HouseData> GetAllHouses()
        {
            List<HouseData> list = new List<HouseData>();
            // Users in OnlyLocal mode read from their own per-user database. Every other mode uses
            // the default one.
            DBKey dbKey = HouseGlobal.CurrentUser.SaveModel == HouseSaveMode.OnlyLocal ? DBKey.Init(HouseGlobal.CurrentUser.UserId) : DBKey.Default;
            int count;
            foreach (HouseData data in HouseDbHelper.GetLocalHouseData(dbKey, true, false, HouseGlobal.CurrentUser.UserId, string.Empty, 1, out count, 0x03, null, 0))
            {
                // Each listed row is reloaded in full by DbId, falling back to the row itself when
                // that lookup returns null.
                list.Add(HouseDbHelper.GetHouseData(data.DbId) ?? data);
            }
            return list;
        }

        /// <summary>
        /// 云端模式：云端列出的当前用户的全部房源（主窗口的出售、出租各类型），取来的完整资料（本机的副本或云端的）交给 done
        /// </summary>
        public static void GetCloudHouses(Action<List<HouseData>> done)
        {
            List<HouseData> list = new List<HouseData>();
            // One request goes out for each type and sub-type, 2 × 8 = 16 callbacks in all.
            // DownloadList runs once, after the last callback returns, whether or not the
            // individual requests succeeded.
            int left = 2 * 8;
            foreach (HouseDataType type in new HouseDataType[] { HouseDataType.出售, HouseDataType.出租 })
            {
                // 类型下拉框的 住宅 … 车位
                for (int subType = 0; subType < 8; subType++)
                {
                    // UserId is left at its default in the request. A failed page, or one with a
                    // null list, adds nothing.
                    CouldHelper.GetDataList(new HouseListRequest { SubType = (HouseDataSubType)subType, Type = type }, (ok, page) =>
                    {
                        HouseListPage housePage = page as HouseListPage;
                        if (ok && housePage.List != null)
                        {
                            list.AddRange(housePage.List);
                        }
                        if (--left == 0)
                        {
                            CouldHelper.DownloadList(list, done);
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Root element Houses with one House element per item. These names define the backup format
    /// that Read expects.
    /// </summary>
    [XmlRoot("Houses")]
    public class HouseFile
    {
        [XmlElement("House")]
        public List<HouseFileItem> Houses = new List<HouseFileItem>();
    }

    public class HouseFileItem
    {
        public HouseData Data;
        public List<HouseFileImage> Images = new List<HouseFileImage>();
    }

    public class HouseFileImage
    {
        /// <summary> 导出时的图片文件 </summary>
        [XmlAttribute]
        public string Path;
        /// <summary>
        /// The raw file bytes. Path keeps the exported location so that Read can match each image
        /// back to this content.
        /// </summary>
        public byte[] Content;
    }
}
