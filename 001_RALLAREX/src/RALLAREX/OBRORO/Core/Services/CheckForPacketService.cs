/*
 * Runs a long-lived background loop that polls the packet API, dispatches each packet received
 * from the server and sends back an ACK or NACK. Start and stop can be called repeatedly: each
 * loop registers a unique id in a static bag and keeps running only while that id is present, so
 * stopping replaces the bag. Raw packets are first sniffed with regular expressions for their
 * type, id and assigned trip count, and then deserialized into the model for that type. Results
 * reach the rest of the app as messages on MessagingService, plus one local notification and one
 * database insert for dispatch messages. Failed polls are followed by backoff delays, an
 * unauthorized response or an empty ACK ends the loop, and an unexpected exception schedules a
 * restart 1.5 seconds later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Api;
using RALLAREX.OBRORO.Core.Services.Helpers;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using SymeFen.Core;
using SymeFen.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.Services
{
    public class CheckForPacketService : ServiceBase
    {
        /// <summary>
        /// Sentinel status that the API service is expected to report when no HTTP response
        /// arrived, since -1 is not a real HTTP status code.
        /// </summary>
        private const HttpStatusCode NoResponseStatusCode = (HttpStatusCode)(-1);

        private ICheckPacketApiService _ApiService;
        /// <summary>
        /// The instance is resolved lazily without caching in the container, and
        /// StopCheckForPacketThreadInternal sets the field to null, so the next start gets a fresh
        /// API service.
        /// </summary>
        private ICheckPacketApiService ApiService
        {
            get
            {
                if (_ApiService == null)
                    _ApiService = SimpleIoc.Default.GetInstanceWithoutCaching<ICheckPacketApiService>();
                return _ApiService;
            }
        }

        /// <summary>
        /// A null value means no loop is running. Start checks this field to avoid launching a
        /// second thread, and Stop resets it.
        /// </summary>
        private Thread _checkForPacketThread = null;
        /// <summary>
        /// Event that the loop waits on briefly between packets; Set during stop ends that wait
        /// early.
        /// </summary>
        private ManualResetEventSlim _msr;
        /// <summary>
        /// Shared by every instance; a loop keeps running only while its own id is in the current
        /// bag.
        /// </summary>
        private static ConcurrentBag<string> _liveLoops = new ConcurrentBag<string>();

        public CheckForPacketService()
        {
        }

        public void StartCheckForPacketThread()
        {
            StartCheckForPacketThreadInternal();
        }

        public void StopCheckForPacketThread()
        {
            StopCheckForPacketThreadInternal();
        }

        /// <summary>
        /// Does nothing beyond logging when a thread is already tracked, so repeated starts do not
        /// create parallel loops.
        /// </summary>
        private void StartCheckForPacketThreadInternal()
        {
            if (_checkForPacketThread == null)
            {
                AnalyticsService.Checkpoint("Starting CheckForPacketThread");
                // A new event is created for each start because stop disposes the previous one.
                _msr = new ManualResetEventSlim();

                // The thread is a background thread, so it does not keep the process alive on
                // exit.
                _checkForPacketThread = new Thread(CheckForPacketThread);
                _checkForPacketThread.Name = string.Format("RALLAREX_OBRORO_Check_For_Packet_Thread");
                _checkForPacketThread.IsBackground = true;
                _checkForPacketThread.Start();
            }
            else
            {
                AnalyticsService.Checkpoint("CheckForPacketThread already started");
            }
        }
        /// <summary>
        /// The restart and settings-check paths pass joinThread false, since they run on pool
        /// threads and must not wait on the loop they are stopping.
        /// </summary>
        private void StopCheckForPacketThreadInternal(bool joinThread = true)
        {
            AnalyticsService.Checkpoint("Attempting to stop CheckForPacketThread");
            // Replacing the static bag rather than removing one id stops every loop that is alive,
            // including one left over from an earlier start.
            _liveLoops = new ConcurrentBag<string>(); // clear the bag to tell all loops to stop
            if (_checkForPacketThread != null)
            {
                // Wakes a loop that is currently in its 100 ms wait so it can recheck the bag
                // immediately.
                _msr.Set();
                // Cancels the poll or acknowledgement that is awaiting, so the loop does not sit
                // in a network call after it has been told to stop.
                ApiService.CancelInProgressRequest();

                // Wow -- if you call Join from the same thread attempting to join, it causes a deadlock...
                if (joinThread)
                {
                    // Waits up to 5000 ms for the thread to exit before forcing it.
                    if (!_checkForPacketThread.Join(5000))
                    {
                        AnalyticsService.Checkpoint("Unable to terminate CheckForPacketThread after waiting to join so aborting");
                        _checkForPacketThread.Abort();
                    }
                }
                _checkForPacketThread = null;
                // Clearing the field makes the next ApiService access resolve a new instance.
                _ApiService = null;
                _msr.Dispose();
                _msr = null;
                AnalyticsService.Checkpoint("CheckForPacketThread terminated");
            }
            else
            {
                AnalyticsService.Checkpoint("CheckForPacketThread was null so can't terminate");
            }
        }

        /// <summary>
        /// CheckForPacketThread WILL ALWAYS BE RUNNING ON A BACKGROUND THREAD
        /// <see cref="StartCheckForPacketThreadInternal"/>
        /// </summary>
        private async void CheckForPacketThread()
        {
            // To allow multiple loops to live, let us generate a unique ID for this thread and track it in a static bag.
            // This will allow StopCheckForPacketThreadInternal to abort and clear the bag to stop this loop.
            // If user the settings page to change password, they may be partway in this loop, clear bag, and then start a new thread
            // while that loop is still going (though the new loop won't execute because there will be an entry in the liveLoops bag with the new ID)
            var loopId = Guid.NewGuid().ToString();
            // The id must be added before the while condition is first checked, or the loop would
            // exit at once.
            _liveLoops.Add(loopId);

            try
            {
                // Counts consecutive failed polls and feeds the backoff calculator; it resets to 0
                // after any non-blank result.
                int retriesCount = 0;
                while (_liveLoops.Contains(loopId))
                {
                    // When URL or token checks fail, a stop is queued and this loop exits.
                    if (!EnsureAppSettingsDataIsValid()) // including URL
                        break;

                    // The password prompt check is posted to the main thread on every iteration
                    // and does not block the poll.
                    SimpleIoc.Default.GetInstance<IDispatcher>().BeginInvokeOnMainThread(() =>
                    {
                        SimpleIoc.Default.GetInstance<PromptPasswordService>().CheckAndHandlePromptPassword();
                    });

                    var incomingPacketRequest = new IncomingPacket();

                    // An empty IncomingPacket is sent as the request; the response carries either
                    // an Error or the raw JSON packet text in Result.
                    var checkForPacketResult = await ApiService.CheckForPacket(incomingPacketRequest);

                    if (checkForPacketResult.Error != null)
                    {
                        // For example, the third straight failure passes 3 to the backoff
                        // calculator.
                        retriesCount++;

                        // if unauthorized
                        if (checkForPacketResult.Error is ApiException exception)
                        {
                            // A 401 response is broadcast and ends polling for good; the loop is
                            // not restarted.
                            if (exception.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                AnalyticsService.Checkpoint("CheckForPacketService UnauthorizedServerResponseMessage");
                                MessagingService.Send(new UnauthorizedServerResponseMessage());
                                break;
                            }
                            else if (exception.StatusCode == NoResponseStatusCode)
                            {
                                // A second no-response in a row uses a flat 30000 ms delay; the
                                // first no-response uses the growing backoff for retriesCount.
                                if (LastApiException != null && LastApiException.StatusCode == NoResponseStatusCode)
                                {
                                    await Task.Delay(30000);
                                }
                                else
                                    await Task.Delay(ExponentialBackoffCalculator.CalculateExponentialBackOffAmount(retriesCount));
                            }
                            else
                                await Task.Delay(ExponentialBackoffCalculator.CalculateExponentialBackOffAmount(retriesCount));

                            // LastApiException is stored after the delay, so the next failure can
                            // compare against it.
                            LastApiException = exception;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(checkForPacketResult.Result)) // ack request
                    {
                        // A non-blank result counts as a successful poll, even when the packet
                        // type cannot be read.
                        retriesCount = 0;

                        // The id and type are read from the raw JSON text before the packet is
                        // deserialized, because the type lives inside Body rather than in a shared
                        // header.
                        var packetID = GetPacketIdFromRawPacket(checkForPacketResult.Result);
                        var packetType = GetPacketTypeFromRawPacket(checkForPacketResult.Result);
                        
                        // An unrecognized type is neither processed nor acknowledged; the loop
                        // only pauses and polls again.
                        if (packetType != null)
                        {
                            AnalyticsService.Checkpoint("Packet received", new Dictionary<string, string>() { { "PacketType", packetType.ToString() }, { "PacketID", packetID.ToString() } });
                            // This runs for NoMessage packets too, so idle polls also refresh the
                            // assigned trip count.
                            SendAssignedTripCountMessage(packetType.Value, checkForPacketResult.Result);

                            // An ACK packet with id 0 is treated like an unauthorized response and
                            // ends the loop.
                            if (packetType == Models.Packets.PacketType.ACK && packetID == 0)
                            {
                                AnalyticsService.Checkpoint("CheckForPacketService Empty ACK Packet");
                                MessagingService.Send(new UnauthorizedServerResponseMessage());
                                break;
                            }
                            else if (packetType != Models.Packets.PacketType.NoMessage)
                            {
                                // Types not handled in ProcessPacketFromServer return false here
                                // and are answered with NACK.
                                var response = ProcessPacketFromServer(packetType.Value, checkForPacketResult.Result, packetID);
                                var ackRequest = new AckRequestPacket();
                                ackRequest.Body.Response = response ? AckRequestResponseType.ACK : AckRequestResponseType.NACK;
                                // The server's packet id is echoed back so the server can match
                                // this acknowledgement to the packet it sent.
                                ackRequest.SetIrtPacketId(packetID);

                                // The acknowledgement result is not inspected, and a failed
                                // acknowledgement does not add to retriesCount.
                                await ApiService.AcknowledgePacket(ackRequest);
                            }
                        }

                        // The null check covers a stop that has already disposed the event and set
                        // the field to null.
                        if (_msr != null)
                            _msr.Wait(100); // introduce some speed bump in case we have a packet server bug to cause a tight loop to not abuse server
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Thread aborted so exit
            }
            catch (Exception ex)
            {
                try
                {
                    AnalyticsService.TrackException("Exception in CheckForPacketThread", ex);
                    // A restart is considered only if no stop has happened since this loop began.
                    if (_liveLoops.Contains(loopId))
                    {
                        // finish as a task so thread can return
                        ThreadPool.QueueUserWorkItem(obj =>
                        {
                            // The bag is checked again after the 1500 ms pause, because a stop
                            // during the sleep should cancel the restart.
                            Thread.Sleep(1500); // wait a bit and restart
                            if (_liveLoops.Contains(loopId))
                            {
                                AnalyticsService.Checkpoint("Attempting to restart CheckForPacketThread");
                                // Stop clears the bag and the tracked thread first, because start
                                // refuses to run while _checkForPacketThread is not null.
                                StopCheckForPacketThreadInternal(false);
                                StartCheckForPacketThreadInternal();
                            }
                            else
                            {
                                AnalyticsService.Checkpoint("Not restarting CheckForPacketThread since signaled to exit after Thread.Sleep");
                            }
                        });
                    }
                    else
                    {
                        AnalyticsService.Checkpoint("Not restarting CheckForPacketThread since signaled to exit");

                    }
                }
                catch
                {
                    // give it one more shot and swallow since we don't want to become dead
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Broadcasts the count parsed from the raw packet, or 0 when the packet has no
        /// AssignedTripCount.
        /// </summary>
        private void SendAssignedTripCountMessage(PacketType type, string packet)
        {
            if (!TYPES_WITH_BROKEN_ASSIGNED_TRIP_COUNTS.Contains(type))
            {
                var assignedTripCount = GetAssignedTripCountFromPacket(packet);
                MessagingService.Send(new AssignedTripCountChangedMessage { AssignedTripCount = assignedTripCount });
            }
        }
        /// <summary>
        /// Listed types skip the trip count broadcast; at present the list holds only
        /// CallInformation.
        /// </summary>
        private static List<PacketType> TYPES_WITH_BROKEN_ASSIGNED_TRIP_COUNTS = new List<PacketType>
        {
            PacketType.CallInformation // see comment on 'AssignedTripCount' within 'IncomingCallInformation'
        };

        // {\"Body\":{\"Type\":\"NoMessage\"}}

        // this is NOT a deserialization path as there is no shared header in these messages, the type is on the body emphasizing right hand doesn't know what is left hand doing...
        private PacketType? GetPacketTypeFromRawPacket(string packet)
        {
            // Lazy, case-insensitive match on the first "Type" string. For
            // {"Body":{"Type":"NoMessage"}} the captured group is NoMessage.
            var typeRegex = new Regex("\"Type\":\"(.*?)\"", RegexOptions.IgnoreCase);
            var typeMatch = typeRegex.Match(packet);
            string typeString = null;

            if (typeMatch.Success)
                typeString = typeMatch.Groups[1].Value;

            // The enum parse is case-sensitive, so a captured value that differs from the enum
            // name only in letter case yields null, and the raw packet is logged.
            if (typeString == null || !Enum.TryParse(typeString, out PacketType packetType))
            {
                AnalyticsService.Checkpoint("Null Packet Type Found", new Dictionary<string, string>() { { "PacketType", packet } });
                return null;
            }

            return packetType;
        }

        private int GetPacketIdFromRawPacket(string packet)
        {
            // Captures the digits after the first "PacketId" key; for "PacketId":42 the result is
            // 42.
            var packetRegex = new Regex("\"PacketId\":(\\d*)", RegexOptions.IgnoreCase);
            var packetMatch = packetRegex.Match(packet);

            var id = -1;
            // The group count is 2 for this pattern whether or not the match succeeded, so
            // TryParse always runs and sets id from its outcome.
            if (packetMatch.Groups.Count == 2)
                int.TryParse(packetMatch.Groups[1].Value, out id);

            return id;
        }

        private int GetAssignedTripCountFromPacket(string packet)
        {
            // For "AssignedTripCount":3 the result is 3; with no match or no digits, TryParse
            // fails and the count is 0.
            var countRegex = new Regex("\"AssignedTripCount\":(\\d*)", RegexOptions.IgnoreCase);
            var countMatch = countRegex.Match(packet);

            var count = 0;
            if (countMatch.Groups.Count == 2)
                int.TryParse(countMatch.Groups[1].Value, out count);

            return count;
        }

        /// <summary>
        /// The returned flag decides ACK or NACK. The metadata dictionary is shared with the
        /// handlers, which add trip ids to it before it is logged.
        /// </summary>
        private bool ProcessPacketFromServer(PacketType packetType, string packetData, int serverPacketID)
        {
            var analyticMetaData = new Dictionary<string, string>() { { "PacketType", packetType.ToString() }, { "PacketID", serverPacketID.ToString() } };
            var isProcessed = false;

            // Types without a case here, such as ACK, leave isProcessed false.
            switch (packetType)
            {
                case PacketType.MessageToDriver:
                    isProcessed = ProcessMessageToDriver(packetData, analyticMetaData);
                    break;
                case PacketType.CallOffer:
                    isProcessed = ProcessCallOffer(packetData, analyticMetaData);
                    break;
                case PacketType.CallInformation:
                    isProcessed = ProcessCallInformation(packetData, analyticMetaData);
                    break;
                case PacketType.PushStateChange:
                    isProcessed = ProcessStateChangeRequest(packetData, analyticMetaData);
                    break;
                case PacketType.CalloutResponse:
                    isProcessed = ProcessCalloutResponse(packetData, analyticMetaData);
                    break;
                case PacketType.NoLoadResponse:
                    isProcessed = ProcessNoLoadResponse(packetData, analyticMetaData);
                    break;
            }

            // Add throws if the key already exists, so the handlers must not add IsProcessed
            // themselves.
            analyticMetaData.Add("IsProcessed", isProcessed.ToString());
            AnalyticsService.Checkpoint("Packet processed", analyticMetaData);
            return isProcessed;
        }

        /// <summary>
        /// Always returns true, so the packet is acknowledged even when deserialization throws; the
        /// exception is only tracked.
        /// </summary>
        private bool ProcessNoLoadResponse(string packetData, Dictionary<string, string> metaData)
        {
            IncomingNoLoad response = null;
            try
            {
                response = JsonConvert.DeserializeObject<IncomingNoLoad>(packetData);
                if (response != null)
                {
                    var message = new NoLoadResponseReceived() { Response = response };
                    MessagingService.Send(message);
                    metaData.Add("PassengerTripID", response.Body.PassengerTripStopId.ToString());
                }
            }
            catch (Exception ex)
            {
                AnalyticsService.TrackException("ProcessNoLoadResponse", ex, metaData);
            }

            // The same always-true result applies to callout responses and state changes.
            return true;
        }

        private bool ProcessCalloutResponse(string packetData, Dictionary<string, string> metaData)
        {
            IncomingCallout response = null;
            try
            {
                response = JsonConvert.DeserializeObject<IncomingCallout>(packetData);
                if (response != null)
                {
                    var message = new CalloutResponseReceived() { CalloutResponse = response };
                    MessagingService.Send(message);
                }
            }
            catch (Exception ex)
            {
                AnalyticsService.TrackException("ProcessCalloutResponse", ex, metaData);
            }

            return true;
        }

        private bool ProcessStateChangeRequest(string packetData, Dictionary<string, string> metaData)
        {
            StateChangeResponse changeResponse = null;
            try
            {
                changeResponse = JsonConvert.DeserializeObject<StateChangeResponse>(packetData);
                if (changeResponse != null)
                {
                    var message = new Services.Messaging.Messages.StateChangeResponseReceived() { StateChangeResponse = changeResponse };
                    MessagingService.Send(message);
                }
            }
            catch (Exception ex)
            {
                AnalyticsService.TrackException("ProcessStateChangeRequest", ex, metaData);
            }

            return true;
        }

        /// <summary>
        /// Unlike the other handlers, a subscriber to the sent message decides the result, because
        /// the message can report that it was not processed.
        /// </summary>
        private bool ProcessCallInformation(string packetData, Dictionary<string, string> metaData)
        {
            var isProcessed = false;
            IncomingCallInformation ici = null;

            try
            {
                ici = JsonConvert.DeserializeObject<IncomingCallInformation>(packetData);
                if (ici != null)
                {
                    var message = new CallInformationReceivedMessage() { CallInformation = ici };
                    MessagingService.Send(message);
                    isProcessed = message.Processed; // default value is true, but the view model can set this to false to "stash it"

                    // The value is null when the trip is missing, and the null check below keeps
                    // the analytics property from being set in that case.
                    metaData.Add("VehicleTripID", ici.Body.VehicleTrip?.VehicleTripID.ToString());

                    if (ici.Body.VehicleTrip != null)
                        AnalyticsService.SetCustomEventProperty("VehicleTripID", ici.Body.VehicleTrip.VehicleTripID.ToString());
                }
            }
            catch (Exception ex)
            {
                AnalyticsService.TrackException("ProcessCallInformation", ex, metaData);
            }

            return isProcessed;
        }

        /// <summary>
        /// Returns true only after deserialization and the send succeed; an exception leaves the
        /// result false, which produces a NACK.
        /// </summary>
        private bool ProcessCallOffer(string packetData, Dictionary<string, string> metaData)
        {
            var isProcessed = false;
            IncomingCallOffer ico = null;
            try
            {
                ico = JsonConvert.DeserializeObject<IncomingCallOffer>(packetData);
                if (ico != null)
                {
                    MessagingService.Send(new CallOfferReceivedMessage() { CallOffer = ico });
                    isProcessed = true;
                    metaData.Add("VehicleTripID", ico.Body.VehicleTripID.ToString());
                }
            }
            catch (Exception ex)
            {
                AnalyticsService.TrackException("ProcessCallOffer", ex, metaData);
            }

            return isProcessed;
        }

        /// <summary>
        /// The dispatch message is saved first, and the saved item is sent with the message, so
        /// subscribers receive the stored record.
        /// </summary>
        private bool ProcessMessageToDriver(string packetData, Dictionary<string, string> metaData)
        {
            var isProcessed = false;

            IncomingMessageToDriver imtd = null;

            try
            {
                imtd = JsonConvert.DeserializeObject<IncomingMessageToDriver>(packetData);
                if (imtd != null)
                {
                    var messageItem = DatabaseService.MessageTable.AddMessageFromDispatchToTable(imtd);
                    MessagingService.Send(new MessageFromDispatch() { Message = imtd.Body.Message, AcknowledgementRequired = imtd.Body.AcknowledgementRequired, MessageItem = messageItem });
                    // A null message body is shown as empty text in the notification.
                    LocalNotificationsService.ShowLocalNotification("Message from Dispatch", imtd.Body.Message ?? "", 0, LocalNotificationsService.SoundService.SoundProvider.GetDefaultNotificationSoundPath);
                    isProcessed = true;
                }
            }
            catch (Exception ex)
            {
                AnalyticsService.TrackException("ProcessMessageToDriver", ex, metaData);
            }

            return isProcessed;
        }

        private ILocalNotificationsService _LocalNotificationsService;
        /// <summary>
        /// Resolved lazily from the container and cached for the lifetime of this service.
        /// </summary>
        internal ILocalNotificationsService LocalNotificationsService
        {
            get
            {
                if (_LocalNotificationsService == null)
                    _LocalNotificationsService = SimpleIoc.Default.GetInstance<ILocalNotificationsService>();
                return _LocalNotificationsService;
            }
        }

        /// <summary>
        /// The stop runs on a pool thread without joining, so the calling loop can break out and
        /// finish while the stop proceeds.
        /// </summary>
        private void QueueUserWorkItemAndStopThread(string reason)
        {
            AnalyticsService.Checkpoint("Attempting to stop CheckForPacketThread", new Dictionary<string, string>() { { "Reason", reason } });
            // Errors from the stop are tracked here, because an unhandled exception on a pool
            // thread would otherwise go unlogged.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    StopCheckForPacketThreadInternal(false);
                }
                catch (Exception ex)
                {
                    AnalyticsService.TrackException("Error stopping CheckForPacketThread", ex, new Dictionary<string, string>() { { "Reason", reason } });
                }
            });
        }

        /// <summary>
        /// Checked at the top of every poll, so a change to either setting ends the loop on its
        /// next pass.
        /// </summary>
        private bool EnsureAppSettingsDataIsValid()
        {
            if (!AppSettings.IsApiUrlFromServer)
            {
                QueueUserWorkItemAndStopThread("Invalid URL");
                return false;
            }

            // A blank or whitespace-only admission token stops polling, just as an API URL that
            // did not come from the server does.
            if (string.IsNullOrWhiteSpace(AppSettings.AdmissionToken))
            {
                QueueUserWorkItemAndStopThread("Blank Admission Token");
                return false;
            }

            return true;

        }
    }
}
