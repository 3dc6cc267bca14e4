using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services;
using SymeFen.Platform;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Core
{
    public class SendQueueTests
    {
        [Fact]
        public void QueueHandsOutPacketsInOrderAndKeepsSynchronousOnesBack()
        {
            var queue = CoreTestApp.NewDatabase("queue-key").SendQueueTable;
            var first = queue.AddPacketToTable<MessageToDispatch, MessageToDispatchBody>(new MessageToDispatch());
            queue.AddPacketToTable<MessageToDispatch, MessageToDispatchBody>(new MessageToDispatchSynchronous());
            var second = queue.AddPacketToTable<MessageToDispatch, MessageToDispatchBody>(new MessageToDispatch());

            Assert.Equal(3, queue.TotalPacketsInQueue);
            Assert.Equal(2, queue.TotalAsyncPacketsInQueue);
            Assert.Equal(1, queue.TotalSyncPacketsInQueue);
            Assert.Equal(first.ID, queue.GetTopItemToSend().ID);
            queue.Delete(first);
            Assert.Equal(second.ID, queue.GetTopItemToSend().ID);
            queue.Delete(second);
            Assert.Null(queue.GetTopItemToSend());
        }

        [Fact]
        public async Task SendThreadCountsRetriesAndDropsAPacketAtTheLimit()
        {
            var queue = CoreTestApp.NewDatabase("retry-key").SendQueueTable;
            var postService = SimpleIoc.Default.GetInstance<PostPacketService>();
            var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
            var first = queue.AddPacketToTable<MessageToDispatch, MessageToDispatchBody>(new MessageToDispatch());
            var second = queue.AddPacketToTable<MessageToDispatch, MessageToDispatchBody>(new MessageToDispatch());
            second.RetryCount = PostPacketService.MAX_RETRY_COUNT - 1;
            queue.Update(second);

            using (var server = new Server())
            {
                settings.SetApiUrl(server.Url, true);
                try
                {
                    postService.StartPostPacketThread();

                    // refused by the server: the next try carries the count in the packet
                    Assert.Contains(",\"RetryCount\":0,", await server.NextRequest());
                    server.Answer(HttpStatusCode.Forbidden);
                    Assert.Contains(",\"RetryCount\":1,", await server.NextRequest());

                    // other failures are counted on the device only
                    server.Answer(HttpStatusCode.InternalServerError);
                    await server.NextRequest();
                    var item = queue.All(true).Single(i => i.ID == first.ID);
                    Assert.Equal(1, item.RetryCount);
                    Assert.Equal(1, item.DeviceLocalRetryCount);

                    // sent: the next packet follows, and its last refusal drops it
                    server.Answer(HttpStatusCode.OK);
                    Assert.Contains($"\"PacketID\":{second.ID}}}", await server.NextRequest());
                    server.Answer(HttpStatusCode.Forbidden);
                    for (var i = 0; i < 500 && queue.TotalAsyncPacketsInQueue > 0; i++)
                    {
                        await Task.Delay(20);
                    }

                    Assert.Equal(0, queue.TotalPacketsInQueue);
                }
                finally
                {
                    postService.StopPostPacketThread();
                    settings.SetApiUrl(Initializer.BASE_URL);
                }
            }
        }

        /// <summary>
        /// Holds each request until the test answers it
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Channel<HttpListenerContext> _requests = Channel.CreateUnbounded<HttpListenerContext>();
            private HttpListenerContext _current;

            public Server()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        _requests.Writer.TryWrite(await _listener.GetContextAsync());
                    }
                });
            }

            public string Url { get; }

            public async Task<string> NextRequest()
            {
                _current = await _requests.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(30));
                using (var reader = new StreamReader(_current.Request.InputStream))
                {
                    return reader.ReadToEnd();
                }
            }

            public void Answer(HttpStatusCode status)
            {
                _current.Response.StatusCode = (int)status;
                _current.Response.Close();
            }

            public void Dispose() => _listener.Close();
        }
    }
}
