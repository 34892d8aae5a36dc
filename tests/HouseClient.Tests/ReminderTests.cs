/*
 * Tests WorkerRemindManager: reminders fire once when due, and the reminded state survives
 * reloading the user's file. Each test instance sets a unique current user and a handler that
 * collects fired items in a list. Dispose deletes the user's directories, matching by name prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HouseClient.WorkerRemind;
using HouseClient.WorkerRemind.UI;
using HouseCommon;
using WorkerRemind;
using Xunit;

namespace HouseClient.Tests
{
    public class ReminderTests : IDisposable
    {
        /// <summary>
        /// A unique name keeps reminders saved by other runs out of this test.
        /// </summary>
        private readonly string userName = "remindtest" + Guid.NewGuid().ToString("N");
        private readonly List<WorkerRemindItem> fired = new List<WorkerRemindItem>();

        public ReminderTests()
        {
            HouseGlobal.CurrentUser = new HouseUser { UserName = userName };
            WorkerRemindManager.WorkerRemindHandler = new WorkerRemindHandler(fired.Add);
        }

        public void Dispose()
        {
            // The prefix pattern also matches the directory of the "other" user from the second
            // test.
            foreach (string dir in Directory.GetDirectories(CityManager.CurrentPath, userName + "*"))
            {
                Directory.Delete(dir, true);
            }
        }

        private static WorkerRemindItem Add(string des, DateTime time)
        {
            WorkerRemindItem item = new WorkerRemindItem { RemindTime = time, TimeRemindPointDes = des, CustomerName = "王先生", TradeType = HouseDataType.Rent, HouseName = "西溪花园" };
            WorkerRemindManager.Add(item);
            return item;
        }

        [Fact]
        public void DueRemindersFireOnceAndLaterOnesAtTheirTime()
        {
            DateTime now = new DateTime(2026, 12, 18, 10, 0, 0);
            Add("missed while logged out", now.AddDays(-1));
            Add("due now", now);
            Add("later", now.AddHours(2));

            // Reminders in the past and those due exactly now fire, in the order they were added;
            // the one two hours later does not.
            WorkerRemindManager.Check(now);
            Assert.Equal(new[] { "missed while logged out", "due now" }, fired.ConvertAll(i => i.TimeRemindPointDes));

            fired.Clear();
            // An hour later nothing fires, so the two reminders already fired are not repeated.
            WorkerRemindManager.Check(now.AddHours(1));
            Assert.Empty(fired);

            WorkerRemindManager.Check(now.AddHours(2));
            Assert.Equal("later", Assert.Single(fired).TimeRemindPointDes);
        }

        [Fact]
        public void FiredReminderIsNotFiredAgainAfterReloadingTheFile()
        {
            // The real clock is used here, so the reminder from 5 minutes ago is already due.
            DateTime now = DateTime.Now;
            Add("call back", now.AddMinutes(-5));
            WorkerRemindManager.Check(now);

            // Switching to another user shows that user's empty list; switching back reloads this
            // user's reminders from the file.
            HouseGlobal.CurrentUser = new HouseUser { UserName = userName + "other" };
            Assert.Empty(WorkerRemindManager.Items);
            HouseGlobal.CurrentUser = new HouseUser { UserName = userName };

            WorkerRemindItem reloaded = Assert.Single(WorkerRemindManager.Items);
            Assert.True(reloaded.IsReminded);
            Assert.Equal(HouseDataType.Rent, reloaded.TradeType);
            // A day later Check returns nothing and the handler has still received only the one
            // reminder.
            Assert.Empty(WorkerRemindManager.Check(now.AddDays(1)));
            Assert.Single(fired);
        }
    }
}
