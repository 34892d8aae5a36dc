/*
 * Keeps school districts in one protobuf file under the user path, holding all cities and both
 * types together. Each query loads the whole file and filters it by the current user's city. Each
 * add or delete rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClientHelper.Common
{
    /// <summary>
    /// 学区列表：按城市保存在用户目录下的 school.dat（SchoolResult，Ver 为最后修改时间）
    /// </summary>
    public static class SchoolManagerHelper
    {
        private static Control _invokeControl;

        private static string SchoolFile
        {
            get { return Path.Combine(CityManager.UserPath, "school.dat"); }
        }

        public static void SetInvokeContrl(Control control)
        {
            _invokeControl = control;
        }

        /// <summary>
        /// A missing file gives an empty list, and a null list after deserializing is replaced, so
        /// callers can use List without checks.
        /// </summary>
        private static SchoolResult Load()
        {
            if (!File.Exists(SchoolFile))
            {
                return new SchoolResult { List = new List<SchoolInfo>() };
            }
            using (FileStream fs = File.OpenRead(SchoolFile))
            {
                SchoolResult result = ProtoBuf.Serializer.Deserialize<SchoolResult>(fs);
                result.List = result.List ?? new List<SchoolInfo>();
                return result;
            }
        }

        private static void Save(SchoolResult result)
        {
            // Ver is stamped on every save, so it records the last write time.
            result.Ver = DateTime.Now;
            Directory.CreateDirectory(Path.GetDirectoryName(SchoolFile));
            using (FileStream fs = File.Create(SchoolFile))
            {
                ProtoBuf.Serializer.Serialize(fs, result);
            }
        }

        /// <summary> 当前城市的学区，sType 0 为小学，1 为中学 </summary>
        public static List<SchoolInfo> GetSchoolList(int sType)
        {
            return Load().List.FindAll(s => s.SType == sType && s.City == HouseGlobal.CurrentUser.City);
        }

        public static void UpdateSchool(SchoolInfo info, Action<bool, string> callback)
        {
            bool ok = false;
            string msg = null;
            try
            {
                SchoolResult result = Load();
                // The new id is the largest id across all cities and types plus one; an empty file
                // gives id 1.
                int id = 0;
                foreach (SchoolInfo s in result.List)
                {
                    id = Math.Max(id, s.Id);
                }
                info.Id = id + 1;
                info.UpdateTime = DateTime.Now;
                result.List.Add(info);
                Save(result);
                ok = true;
            }
            catch (Exception ex)
            {
                LogManager.Error("SchoolManagerHelper.UpdateSchool", ex);
                msg = "保存学区失败：" + ex.Message;
            }
            // The callback runs once, synchronously, after the attempt: true and null on success,
            // or false and a message on failure.
            callback(ok, msg);
        }

        public static void Delete(int id)
        {
            // Load and save errors are not caught here and reach the caller. The file is rewritten
            // even when no entry has the id.
            SchoolResult result = Load();
            result.List.RemoveAll(s => s.Id == id);
            Save(result);
        }
    }
}
