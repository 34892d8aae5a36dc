/*
 * Keeps a per-user list of timed reminders in a tab-separated text file, which is loaded on first
 * use and reloaded when the user directory changes, and checks the list from a thread-pool timer
 * every 30 seconds. Add, Delete and Check all work on the cached list under SyncRoot and rewrite
 * the whole file after a change, so the file mirrors the list. Check marks due items and saves
 * them before calling the handler, so a later tick does not pick them up again. Init starts the
 * timer and Stop disposes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using HouseClient.WorkerRemind.UI;
using HouseCommon;
using WorkerRemind;

namespace HouseClient.WorkerRemind
{
    /// <summary>
    /// 工作提醒：提醒保存在用户目录的 workerremind.txt，定时检查，到时间的提醒交给 WorkerRemindHandler，每条只提醒一次
    /// </summary>
    public static class WorkerRemindManager
    {
        /// <summary> 检查间隔 </summary>
        private const int CheckPeriod = 30 * 1000;

        /// <summary>
        /// SyncRoot guards the cached list, loadedFile and every file write, while CheckRoot lets
        /// only one Check run at a time.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static readonly object CheckRoot = new object();
        private static Timer timer;
        private static List<WorkerRemindItem> items;
        private static string loadedFile;

        /// <summary> 提醒到时间时调用（在计时器线程上） </summary>
        public static WorkerRemindHandler WorkerRemindHandler;

        /// <summary> 当前用户的提醒文件 </summary>
        private static string CurrentFile
        {
            get { return Path.Combine(CityManager.UserPath, "workerremind.txt"); }
        }

        /// <summary>
        /// 读入提醒，开始定时检查（立即检查一次，登录前错过的提醒也会提醒）
        /// </summary>
        public static void Init()
        {
            lock (SyncRoot)
            {
                // Clearing the cache makes the next Loaded call re-read the file, even when the
                // user has not changed.
                items = null;
            }
            // Disposing any earlier timer first keeps two timers from firing; a due time of 0 runs
            // the first check at once on a pool thread.
            Stop();
            timer = new Timer(o => Check(DateTime.Now), null, 0, CheckPeriod);
        }

        public static void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary> 全部提醒，按提醒时间排序 </summary>
        public static List<WorkerRemindItem> Items
        {
            get
            {
                lock (SyncRoot)
                {
                    // Callers get a sorted copy of the list, so they can iterate without holding
                    // the lock, but the item objects are the cached ones.
                    List<WorkerRemindItem> list = new List<WorkerRemindItem>(Loaded());
                    list.Sort((a, b) => a.RemindTime.CompareTo(b.RemindTime));
                    return list;
                }
            }
        }

        public static void Add(WorkerRemindItem item)
        {
            lock (SyncRoot)
            {
                // No duplicate check: adding the same item twice stores and saves it twice.
                Loaded().Add(item);
                Save();
            }
        }

        public static void Delete(WorkerRemindItem item)
        {
            lock (SyncRoot)
            {
                // The file is rewritten only when the object was found in the cached list.
                if (Loaded().Remove(item))
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// 取出到 now 为止还没提醒过的提醒，记为已提醒后逐条交给 WorkerRemindHandler。
        /// 上一次检查还没做完（处理方每条要停留一会）时本次跳过
        /// </summary>
        public static List<WorkerRemindItem> Check(DateTime now)
        {
            List<WorkerRemindItem> due = new List<WorkerRemindItem>();
            // A tick that overlaps a running check returns an empty list at once instead of
            // waiting.
            if (!Monitor.TryEnter(CheckRoot))
            {
                return due;
            }
            try
            {
                lock (SyncRoot)
                {
                    // Items returns a copy, but setting IsReminded changes the shared objects, so
                    // the following Save writes the new flag.
                    foreach (WorkerRemindItem item in Items)
                    {
                        if (!item.IsReminded && item.RemindTime <= now)
                        {
                            item.IsReminded = true;
                            due.Add(item);
                        }
                    }
                    if (due.Count > 0)
                    {
                        Save();
                    }
                }
                // Handlers run outside SyncRoot, so a slow handler does not block Add, Delete or
                // Items, but they stay inside CheckRoot, so overlapping ticks are skipped.
                foreach (WorkerRemindItem item in due)
                {
                    if (WorkerRemindHandler != null)
                    {
                        WorkerRemindHandler(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, because an unhandled exception in a
                // timer callback would end the process.
                LogManager.Error("WorkerRemindManager.Check", ex);
            }
            finally
            {
                Monitor.Exit(CheckRoot);
            }
            return due;
        }

        // 读入当前用户的提醒（换了用户时重新读）
        private static List<WorkerRemindItem> Loaded()
        {
            string file = CurrentFile;
            // CurrentFile depends on the logged-in user, so a path change means another user's
            // file must be read.
            if (items == null || loadedFile != file)
            {
                items = Load(file);
                loadedFile = file;
            }
            return items;
        }

        // 每行一条：时间、事项、客户、交易类型、房源、是否已提醒，以 Tab 分隔
        private static List<WorkerRemindItem> Load(string file)
        {
            List<WorkerRemindItem> list = new List<WorkerRemindItem>();
            if (!File.Exists(file))
            {
                return list;
            }
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                string[] fields = line.Split('\t');
                // Lines with fewer than six fields are skipped, but a bad date or number in a full
                // line throws out of Load.
                if (fields.Length < 6)
                {
                    continue;
                }
                list.Add(new WorkerRemindItem
                {
                    RemindTime = DateTime.ParseExact(fields[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    TimeRemindPointDes = fields[1],
                    CustomerName = fields[2],
                    TradeType = (HouseDataType)int.Parse(fields[3]),
                    HouseName = fields[4],
                    IsReminded = fields[5] == "1"
                });
            }
            return list;
        }

        private static void Save()
        {
            List<string> lines = new List<string>();
            foreach (WorkerRemindItem item in items)
            {
                lines.Add(string.Join("\t", new string[] { item.RemindTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    Clean(item.TimeRemindPointDes), Clean(item.CustomerName), ((int)item.TradeType).ToString(), Clean(item.HouseName), item.IsReminded ? "1" : "0" }));
            }
            // The list is written back to the file it was read from, which is held in loadedFile.
            File.WriteAllLines(loadedFile, lines.ToArray(), Encoding.UTF8);
        }

        private static string Clean(string text)
        {
            // Tabs and line breaks become spaces, so a field cannot split a line or shift the
            // columns on reload; "a\tb" is saved as "a b".
            return (text ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
