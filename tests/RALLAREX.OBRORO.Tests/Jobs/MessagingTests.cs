using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Helpers;
using RALLAREX.OBRORO.Tests.Core;
using SymeFen.Platform;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Jobs
{
    /// <summary>
    /// J7 messages, J12 notifications in the background, J13 reliable sending
    /// </summary>
    public class MessagingTests
    {
        [Fact]
        public void MessageFromDispatchIsNotifiedCountedReadAndAcknowledgedAndTheDriverWritesBack()
        {
            using (var phone = new Phone())
            {
                phone.LogInForTheDay();
                phone.Do("sleep");
                File.WriteAllText(Path.Combine(phone.Inbox, "0-new-kind.json"), "{ \"Metadata\": { \"Type\": \"NewKindOfPacket\" }, \"Body\": {} }");
                phone.Drop("3-message-to-driver");
                phone.WaitUntil(() => phone.Output.Contains("] Message from Dispatch: Please call dispatch when you reach the clinic."));
                phone.Do("resume");
                Assert.Contains("icon_messages_1.svg", phone.Screen);
                Assert.Contains("0-new-kind.json as packet", phone.ServerLog);
                Assert.DoesNotContain("Exception in CheckForPacketThread", FormsAndSessionTests.ReadPhoneFile(phone, "appcenter.log"));

                var page = phone.Do("tap icon_messages_1.svg");
                Assert.Contains("Please call dispatch when you reach the clinic. | [Button: OK]", page);
                Assert.Contains("icon_messages_0.svg", page);
                var packetId = Regex.Match(phone.ServerLog, @"3-message-to-driver\.json as packet (\d+)").Groups[1].Value;
                phone.Do("tap OK");
                phone.WaitUntil(() => phone.ServerLog.Contains($"/SendMsgResponse 1001 MessageToDriverResponse re {packetId} {{\"Response\":\"ACK\"}}"));
                Assert.DoesNotContain("[Button: OK]", phone.Screen);

                phone.Do("type MessagesEditor Running late");
                phone.Do("tap ic_send.svg");
                phone.WaitUntil(() => phone.ServerLog.Contains("/SendMsg 1001 MessageToDispatch {\"MessageType\":\"DRIVER\",\"Message\":\"Running late\"}"));
                Assert.Contains("Running late |", phone.Screen);

                phone.Do("tap Menu");
                phone.Do("tap icon_rtt.svg");
                phone.WaitUntil(() => phone.ServerLog.Contains("/SendMsg 1001 MessageToDispatch {\"MessageType\":\"RTT\""));
                Assert.Contains("Your request to talk has been sent to dispatch.", phone.Screen);
            }
        }

        [Fact]
        public void InTheBackgroundOffersAndNoShowAnswersAreNotifiedAndInTheForegroundOnlySoundPlays()
        {
            using (var phone = new Phone())
            {
                phone.GoOnline();

                phone.Do("sleep");
                phone.Drop("1-service-offer");
                phone.WaitUntil(() => phone.Output.Contains("[sound] SO1.wav"));
                Assert.Contains("] New Call Offer: New call offer for 1 riders", phone.Output);
                Assert.Contains("[vibrate]", phone.Output);
                Assert.Contains("[notifications cleared]", phone.Do("resume"));

                phone.WaitFor("Accept");
                phone.Do("tap Accept");
                phone.WaitFor("Confirm");
                phone.Do("tap Confirm");
                phone.Drop("2-service-information");
                phone.WaitFor("Arrive");

                phone.Drop("3-message-to-driver");
                phone.WaitUntil(() => phone.Output.Contains("[sound] content://settings/system/notification_sound"));
                Assert.DoesNotContain("Message from Dispatch", phone.Output);

                phone.Do("sleep");
                phone.Drop("4-no-show-approved");
                phone.WaitUntil(() => phone.Output.Contains("] No Show Request: Your No Show request is now ready."));
                Assert.Contains("[notifications cleared]", phone.Do("resume"));
                Assert.Contains("Confirm No Show", phone.Screen);
            }
        }

        [Fact]
        public void QueuedPacketsWaitForTheServerAndDispatchCanTakeTheDriverOffDuty()
        {
            using (var phone = new Phone())
            {
                phone.GoOnline();
                phone.Drop("7-state-not-posted");
                phone.WaitFor("Go Online");
                Assert.Contains("StateChangeRequest Posted to NotPosted", phone.ServerLog);

                phone.StopServer();
                phone.Do("tap icon_messages_0.svg");
                phone.Do("type MessagesEditor Sent while the server was down");
                phone.Do("tap ic_send.svg");
                phone.Do("wait 3");
                phone.StartServer();
                phone.WaitUntil(() => phone.ServerLog.Contains("Sent while the server was down"), 60);
                phone.Do("wait 2");
                Assert.Single(Regex.Matches(phone.ServerLog, "Sent while the server was down"));
            }
        }

        [Fact]
        public void BackOffGrowsWithTheRetriesUpToThirtySeconds()
        {
            Assert.Equal(ExponentialBackoffCalculator.MIN_INT_MILLISECONDS, ExponentialBackoffCalculator.CalculateExponentialBackOffAmount(0));
            foreach (var retries in new[] { 1, 2, 3, 4, 5, 10, 11, 31, 1000 })
            {
                var cap = retries > 4 ? 30000 : (1 << retries) * 1000;
                for (var i = 0; i < 200; i++)
                {
                    var wait = ExponentialBackoffCalculator.CalculateExponentialBackOffAmount(retries);
                    Assert.InRange(wait, 100, cap - 1);
                }
            }
        }

        [Fact]
        public void NetworkFailuresKeepAPacketQueuedPastTheRetryLimit()
        {
            var queue = CoreTestApp.NewDatabase("offline-key").SendQueueTable;
            var postService = SimpleIoc.Default.GetInstance<PostPacketService>();
            var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
            var tries = PostPacketService.MAX_RETRY_COUNT * 2;
            var item = queue.AddPacketToTable<MessageToDispatch, MessageToDispatchBody>(new MessageToDispatch());
            item.DeviceLocalRetryCount = tries;
            queue.Update(item);

            // nothing listens there: the connection is refused
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            settings.SetApiUrl($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/", true);
            probe.Stop();
            try
            {
                postService.StartPostPacketThread();
                for (var i = 0; i < 500 && queue.All(true).Single().DeviceLocalRetryCount == tries; i++)
                {
                    Thread.Sleep(20);
                }

                var kept = queue.All(true).Single();
                Assert.Equal(tries + 1, kept.DeviceLocalRetryCount);
                Assert.Equal(0, kept.RetryCount);
            }
            finally
            {
                postService.StopPostPacketThread();
                settings.SetApiUrl(Initializer.BASE_URL);
            }
        }

        [Fact]
        public void MessagesNeedingAnAcknowledgementStayUnreadUntilAcknowledged()
        {
            // an earlier login's database, replaced when admission brings another key
            CoreTestApp.NewDatabase("earlier-key");
            var messages = CoreTestApp.NewDatabase("messages-key").MessageTable;
            var toSign = messages.AddMessageFromDispatchToTable(FromDispatch(41, true));
            messages.AddMessageFromDispatchToTable(FromDispatch(42, false));
            messages.AddMessageToDispatchToTable(new MessageToDispatch());
            Assert.Equal(2, messages.UnReadMessageCount);

            // the messages page was opened
            messages.SetAllToReadStatus();
            Assert.Equal(1, messages.UnReadMessageCount);
            Assert.Equal(41, messages.GetMessagesNotAcknowledged().Single().IRTID);

            // the driver tapped OK
            toSign.SignSentFlag = true;
            toSign.ReadFlag = true;
            messages.Update(toSign);
            Assert.Equal(0, messages.UnReadMessageCount);
            Assert.Empty(messages.GetMessagesNotAcknowledged());
        }

        private static IncomingMessageToDriver FromDispatch(int packetId, bool acknowledgementRequired)
        {
            return JsonConvert.DeserializeObject<IncomingMessageToDriver>(
                $"{{\"Envelope\":{{\"PacketID\":{packetId}}},\"Body\":{{\"Message\":\"m{packetId}\",\"AcknowledgementRequired\":{acknowledgementRequired.ToString().ToLowerInvariant()}}}}}");
        }
    }
}
