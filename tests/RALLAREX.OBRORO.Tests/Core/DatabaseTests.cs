using System;
using System.IO;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Models.Packets;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Core
{
    public class DatabaseTests
    {
        [Fact]
        public void DatabaseOpensOnlyWithItsKeyAndIsNotPlainSqlite()
        {
            var database = CoreTestApp.NewDatabase("key-from-admission");
            database.SendQueueTable.AddPacketToTable<MessageToDispatch, MessageToDispatchBody>(new MessageToDispatch());

            Assert.True(database.TryDecryptDatabase("key-from-admission", 1));
            Assert.False(database.TryDecryptDatabase("another-key", 1));

            var path = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().DatabasePath;
            var header = Encoding.ASCII.GetString(File.ReadAllBytes(path).Take(16).ToArray());
            Assert.NotEqual("SQLite format 3\0", header);
        }

        [Fact]
        public void MaintenanceAtLoginDropsTheMessagesOlderThanAWeek()
        {
            var database = CoreTestApp.NewDatabase("messages-key");
            database.MessageTable.Insert(new MessageItem { ObroroLocalTimeUTC = DateTime.UtcNow.AddDays(-8), Message = "last week" });
            database.MessageTable.Insert(new MessageItem { ObroroLocalTimeUTC = DateTime.UtcNow.AddHours(-1), Message = "today" });

            database.MaintainDatabase(false, "messages-key");

            Assert.Equal(new[] { "today" }, database.MessageTable.GetMessages().Select(m => m.Message));
        }
    }
}
