/*
 * Posts request packets to the server through IPostPacketApiService in two modes. Synchronous
 * packets are serialized and posted inline, retried up to MAX_RETRY_COUNT times with exponential
 * backoff, and their raw response string is returned, or null on failure. Every other priority is
 * written to the SendQueueTable and left to one background thread. That thread drains the queue
 * one item at a time: it deletes items that were sent, updates the retry counters on failed ones
 * and sleeps on _msr for the backoff delay. It blocks in Monitor.Wait on _syncRoot when the queue
 * is empty, and StartPostPacketThread pulses it; the static _liveLoops bag of loop ids decides
 * which loop may keep running.
 */
using RALLAREX.OBRORO.Core.Core;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Api;
using RALLAREX.OBRORO.Core.Services.Helpers;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using SymeFen.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace RALLAREX.OBRORO.Core.Services
{
    /// <summary>
    /// Thread Safe, Singleton for sending packets to server.  Uses SQLite for persistence.
    /// </summary>
    public class PostPacketService : ServiceBase
    {
        #region Constructor, Private Variables

        /// <summary>
        /// One cap with two uses: the number of synchronous attempts per SendPacket call, and the
        /// number of Forbidden failures (RetryCount) after which a queued packet is dropped.
        /// </summary>
        public const int MAX_RETRY_COUNT = 5;

        /// <summary>
        /// Filled lazily from SimpleIoc by the ApiService property, so read it through that
        /// property rather than directly.
        /// </summary>
        private IPostPacketApiService _ApiService;
        /// <summary>
        /// Null while no worker exists. StartPostPacketThreadInternal only creates a thread when
        /// this is null, and stopping sets it back to null.
        /// </summary>
        private Thread _postPacketThread;
        /// <summary>
        /// Set by Stop to cut short the worker's backoff wait. It is created with each thread, then
        /// disposed and nulled on stop, which is why the worker reads it with ?.
        /// </summary>
        private ManualResetEventSlim _msr = null;
        /// <summary>
        /// The monitor object the worker waits on when the queue is empty, and which Start and Stop
        /// pulse to wake it.
        /// </summary>
        private object _syncRoot = new object();

        #endregion

        #region Public Methods

        /// <summary>
        /// For a synchronous packet, returns the raw response body if one of up to MAX_RETRY_COUNT
        /// attempts succeeds. If every attempt fails it returns null, with LastApiException holding
        /// the last error when that error was an ApiException. Queued packets also return null,
        /// because they are only stored and handed to the worker.
        /// </summary>
        public async Task<string> SendPacket<TPacket, TPacketBody>(TPacket packet) where TPacket : RequestPacketBase<TPacketBody> where TPacketBody : RequestBody
        {
            LogManager.Trace("Sending packet {0} with id of {1}", packet.Metadata.Type.ToString(), packet.Envelope.PacketID);

            //Start from scratch for each packet
            this.LastApiException = null;

            // Only Synchronous packets are posted on the caller's path. Every other priority goes
            // to the persistent queue in the else branch.
            if (packet.PacketPriority == PacketPriority.Synchronous)
            {
                // Counts attempts. With MAX_RETRY_COUNT at 5, the loop posts at most five times,
                // waits between attempts and never waits after the last one.
                var retriesCount = 0;

                //Only when we encounter an error of Forbidden, 403.  This calls a different analytics track event
                var forbiddenErrorsCount = 0;

                //Anything that is not a Forbidden error
                var nonForbiddenErrorsCount = 0;


                //Sync are only going to use the simple retries here and then we will just fail at the end and return null
                while (retriesCount < MAX_RETRY_COUNT)
                {
                    // The packet is serialized again on each attempt, so every post reflects the
                    // packet's state at that moment.
                    var serializedJson = JsonConvert.SerializeObject(packet);
                    // Posts the JSON with the envelope headers, the URI part and the envelope
                    // PacketID as a string. The result carries either Error or Result.
                    var result = await this.ApiService.PostPacket(serializedJson, packet.GetRequestEnvelopeForHeaders(), packet.UriPart, packet.Envelope.PacketID.ToString());

                    if (result.Error != null)
                    {
                        // An error that is not an ApiException leaves LastApiException null,
                        // because the as cast yields null.
                        this.LastApiException = result.Error as ApiException;
                        if (this.LastApiException != null &&
                             this.LastApiException.StatusCode == HttpStatusCode.Forbidden)
                        {
                            forbiddenErrorsCount++;
                            this.AnalyticsService.Checkpoint(
                                    "Encountered FORBIDDEN error for synchronous packet",
                                    new Dictionary<string, string>
                                    {
                                    { "RetryCount", forbiddenErrorsCount.ToString() }
                                    }
                                );
                        }
                        else
                        {
                            nonForbiddenErrorsCount++;
                            this.AnalyticsService.Checkpoint(
                                    "Encountered non-FORBIDDEN error for synchronous packet",
                                    new Dictionary<string, string>
                                    {
                                    { "DeviceLocalRetryCount", nonForbiddenErrorsCount.ToString() },
                                    { "ExceptionMessage", result.Error.Message }
                                    }
                                );
                        }
                    }
                    else
                    {
                        // On success the response string is returned at once, and no further
                        // analytics are recorded.
                        return result.Result;
                    }

                    // The counter is incremented before the backoff, so the calculator gets 1
                    // after the first failure, 2 after the second, and so on. After the fifth
                    // failure no delay is taken and the loop ends.
                    retriesCount++;
                    if (retriesCount < MAX_RETRY_COUNT)
                    {
                        var waitMilliseconds = ExponentialBackoffCalculator.CalculateExponentialBackOffAmount(retriesCount);
                        this.AnalyticsService.Checkpoint(
                            "Will wait before retrying SYNCHRONOUS packet",
                            new Dictionary<string, string>
                            {
                                { "WaitTimeInMs", waitMilliseconds.ToString() },
                                { "RetryCount", retriesCount.ToString() }
                            }
                            );

                        await Task.Delay(waitMilliseconds);
                    }
                    else
                    {
                        this.AnalyticsService.Checkpoint(
                            "Max retries reached for SYNCHRONOUS packet",
                            new Dictionary<string, string>
                            {
                                { "RetryCount", retriesCount.ToString() }
                            }
                            );
                    }
                }
            }
            else
            {
                // The packet is persisted before the worker is started or pulsed, so the worker's
                // next queue count already includes it.
                DatabaseService.SendQueueTable.AddPacketToTable<TPacket, TPacketBody>(packet);
                StartPostPacketThread();
            }
            // Reached both by queued packets and by synchronous packets that ran out of retries.
            // The return value alone does not tell the two apart.
            return null;
        }

        /// <summary>
        /// A convenience overload for callers that hold the base packet type. It fixes TPacket to
        /// RequestPacketBase&lt;TPacketBody&gt;.
        /// </summary>
        public Task<string> SendPacket<TPacketBody>(RequestPacketBase<TPacketBody> packet) where TPacketBody : RequestBody
        {
            return SendPacket<RequestPacketBase<TPacketBody>, TPacketBody>(packet);
        }

        /// <summary>
        /// Sends through the string overload and deserializes the body as TResponse. Null means
        /// either no response string (the send failed or the packet was queued) or a body that
        /// could not be parsed.
        /// </summary>
        public async Task<TResponse> SendPacket<TPacket, TPacketBody, TResponse, TResponseBody>(TPacket packet)
            where TPacket : RequestPacketBase<TPacketBody>
            where TPacketBody : RequestBody
            where TResponse : ResponsePacketBase<TResponseBody>
            where TResponseBody : ResponseBody
        {
            var serverResponse = await SendPacket<TPacket, TPacketBody>(packet);
            // Covers failed synchronous sends as well as queued packets, since a queued packet
            // never yields a response here.
            if (serverResponse == null)
            {
                return null;
            }

            try
            {
                var response = JsonConvert.DeserializeObject<TResponse>(serverResponse);
                return response;
            }
            catch (Exception)
            {
                // A parse failure is reported as an ApiException with code 3000 and status OK,
                // keeping the raw body in RawJson.
                this.LastApiException = new ApiException()
                {
                    ApiError = new ApiError()
                    {
                        Code = 3000,
                        Message = $"Unable to parse server response of {serverResponse}",
                        RawJson = serverResponse
                    },
                    StatusCode = HttpStatusCode.OK
                };

                return null;
            }
        }

        /// <summary>
        /// Resolved from SimpleIoc on first use and cached in _ApiService.
        /// </summary>
        private IPostPacketApiService ApiService
        {
            get
            {
                return _ApiService ?? (_ApiService = SimpleIoc.Default.GetInstance<IPostPacketApiService>());
            }
        }

        /// <summary>
        /// Creates the worker if needed and always pulses it, so calling this after enqueueing
        /// wakes a loop that is waiting.
        /// </summary>
        public void StartPostPacketThread()
        {
            StartPostPacketThreadInternal();
        }

        /// <summary>
        /// Stops the worker, joining it for up to five seconds before aborting it.
        /// </summary>
        public void StopPostPacketThread()
        {
            StopPostPacketThreadInternal();
        }
        #endregion

        #region Private Methods

        private void StartPostPacketThreadInternal()
        {
            // Only one thread is created. A second call while one exists just logs the fact and
            // pulses the existing thread.
            if (this._postPacketThread == null)
            {
                AnalyticsService.Checkpoint("Starting PostPacketThread", null);

                // Each new thread gets a fresh event, because stopping disposes the previous one.
                _msr = new ManualResetEventSlim();
                _postPacketThread = new Thread(PostPacketThread);
                _postPacketThread.Name = $"RALLAREX_OBRORO_Post_Packet_Thread";
                // Marked as a background thread, so it does not keep the process alive at exit.
                _postPacketThread.IsBackground = true;
                _postPacketThread.Start();
            }
            else
            {
                AnalyticsService.Checkpoint("PostPacketThread already started", null);
            }

            // Pulsing under the lock wakes the worker if it is inside Monitor.Wait. If it isn't
            // waiting, the pulse is lost, but the worker rechecks the queue count under this same
            // lock before it waits.
            lock (_syncRoot)
            {
                Monitor.Pulse(_syncRoot);
            }
        }

        /// <summary>
        /// The restart path passes false here, so it does not block waiting for the loop that
        /// failed.
        /// </summary>
        private void StopPostPacketThreadInternal(bool joinThread = true)
        {
            AnalyticsService.Checkpoint($"Attempting to stop PostPacketThread", null);
            // Replacing the static bag removes every loop id at once. Each running loop finds its
            // id missing at its next check and exits.
            _liveLoops = new ConcurrentBag<string>();
            if (this._postPacketThread != null)
            {
                // Setting the event ends any backoff Wait early. This event is then disposed
                // below, and the next start creates a new one.
                this._msr.Set();

                lock (_syncRoot)
                {
                    // Wakes a loop parked in Monitor.Wait so it can notice that its id is gone.
                    Monitor.Pulse(_syncRoot);
                }

                if (joinThread)
                {
                    // Waits up to 5000 ms, then aborts a thread that is still running.
                    var threadJoined = this._postPacketThread.Join(5000);
                    if (!threadJoined)
                    {
                        AnalyticsService.Checkpoint("Unable to terminate PostPacketThread after waiting to join so aborting", null);
                        this._postPacketThread.Abort();
                    }
                }

                // The fields are cleared whether or not the join succeeded, so a later start
                // creates a new thread and a new event.
                this._postPacketThread = null;
                this._msr.Dispose();
                this._msr = null;
                AnalyticsService.Checkpoint("PostPacketThread terminated", null);
            }
            else
            {
                AnalyticsService.Checkpoint($"PostPacketThread was null so can't terminate", null);
            }
        }

        /// <summary>
        /// The worker loop body. It registers a fresh loop id in _liveLoops and keeps running while
        /// that id is present. Each pass drains the queue one item at a time, then waits on
        /// _syncRoot until pulsed once the queue is empty.
        /// </summary>
        private async void PostPacketThread()
        {
            // This id ties the loop to the current _liveLoops bag. When Stop swaps the bag, the id
            // is gone and the loop ends.
            var loopId = Guid.NewGuid().ToString();
            _liveLoops.Add(loopId);


            try
            {
                while (_liveLoops.Contains(loopId))
                {
                    // Counts only async packets in the table. The inner loop repeats until a
                    // recount reads zero.
                    var totalInQueue = DatabaseService.SendQueueTable.TotalAsyncPacketsInQueue;
                    while (totalInQueue != 0)
                    {
                        // Reports the current count before each attempt, so listeners see the
                        // pending work.
                        MessagingService.Send(new PacketInQueueMessage { Count = totalInQueue });
                        var sendQueueItem = DatabaseService.SendQueueTable.GetTopItemToSend();
                        // The count and the top item can disagree. In that case the count is
                        // re-read and the loop tries again without any wait.
                        if (sendQueueItem == null)
                        {
                            LogManager.Trace("No packet to send in PostPacketThread even though count in database is {0}", totalInQueue);
                            totalInQueue = DatabaseService.SendQueueTable.TotalAsyncPacketsInQueue;
                        }
                        else
                        {
                            var packetData = sendQueueItem.Packet;

                            // A SigninRequestPacket is built only for its header envelope. The
                            // stored JSON text itself is what gets posted.
                            var headersPacket = new SigninRequestPacket();

                            // Here the queue item's ID is passed in the position where the
                            // synchronous path passes the envelope PacketID.
                            var result = await ApiService.PostPacket(packetData, headersPacket.GetRequestEnvelopeForHeaders(), sendQueueItem.UriPart, sendQueueItem.ID.ToString());
                            // Stays zero unless this attempt fails, so a successful send moves on
                            // to the next item without delay.
                            var waitMilliseconds = 0;
                            var retryCount = 0;

                            if (result.Error != null)
                            {
                                // A Forbidden error increments RetryCount, which is also written
                                // into the stored JSON and is the only counter that leads to
                                // deletion. Every other error increments DeviceLocalRetryCount,
                                // which never causes deletion.
                                if (result.Error is ApiException &&
                                    (result.Error as ApiException).StatusCode == HttpStatusCode.Forbidden)
                                {
                                    sendQueueItem.RetryCount++;
                                    // Rewrites the RetryCount field inside the serialized packet,
                                    // so the next post carries the new count.
                                    sendQueueItem.Packet = this.SetRetryCountForPacketString(packetData, sendQueueItem.RetryCount);
                                    AnalyticsService.Checkpoint
                                        (
                                            "Incrementing packet retry count",
                                            new Dictionary<string, string>
                                            {
                                                { "RetryCount", sendQueueItem.RetryCount.ToString() },
                                                { "MessageType", sendQueueItem.MessageType.ToString() }
                                            }
                                        );
                                }
                                else
                                {
                                    sendQueueItem.DeviceLocalRetryCount++;
                                    AnalyticsService.Checkpoint
                                        (
                                            "Incrementing packet device local retry count",
                                            new Dictionary<string, string>
                                            {
                                                { "DeviceLocalRetryCount", sendQueueItem.DeviceLocalRetryCount.ToString() },
                                                { "MessageType", sendQueueItem.MessageType.ToString() },
                                                { "ExceptionMessage", result.Error.Message }
                                            }
                                        );
                                }

                                //Total count for retries only used for logging purposes
                                retryCount = sendQueueItem.RetryCount + sendQueueItem.DeviceLocalRetryCount;
                                // The backoff uses the sum of both counters. For example,
                                // RetryCount 1 plus DeviceLocalRetryCount 2 passes 3 to the
                                // calculator.
                                waitMilliseconds = ExponentialBackoffCalculator.CalculateExponentialBackOffAmount(retryCount);
                                AnalyticsService.Checkpoint(
                                    "Will wait before retrying ASYNC packet",
                                    new Dictionary<string, string>
                                    {
                                        { "WaitTimeInMs", waitMilliseconds.ToString() },
                                        { "RetryCount", retryCount.ToString() }
                                    }
                                );
                            }
                            else
                            {
                                // A successful send deletes the item here. The RetryCount check
                                // below still runs for every outcome, using the in-memory item.
                                DeleteSendQuededItemFromDatabase(sendQueueItem);
                                LogManager.Trace("Deleted packet with ID of {0}", sendQueueItem.ID);
                            }

                            // Once Forbidden failures reach MAX_RETRY_COUNT, for example on the
                            // fifth one, the item is deleted and dropped. Otherwise the item is
                            // saved with its new counters and packet text.
                            if (sendQueueItem.RetryCount >= MAX_RETRY_COUNT)
                            {
                                DeleteSendQuededItemFromDatabase(sendQueueItem);
                                LogManager.Trace("Deleted packet with ID of {0}", sendQueueItem.ID);

                                this.AnalyticsService.Checkpoint(
                                    "Packet deleted due to max retries", null);
                            }
                            else
                            {
                                DatabaseService.SendQueueTable.Update(sendQueueItem);
                            }

                            // The re-read count drives the inner loop and reports progress after
                            // this attempt.
                            totalInQueue = DatabaseService.SendQueueTable.TotalAsyncPacketsInQueue;
                            MessagingService.Send(new PacketInQueueMessage { Count = totalInQueue });

                            // Sleeps for the backoff delay unless Stop sets the event first. A
                            // wait of 0 returns at once, and the null check covers a stop that has
                            // already cleared the field.
                            this._msr?.Wait(waitMilliseconds);
                            // Leaves the drain loop as soon as this loop's id is no longer live.
                            if (!_liveLoops.Contains(loopId))
                            {
                                break;
                            }
                        }
                    }

                    // Reports the count left after draining or after a stop.
                    MessagingService.Send(new PacketInQueueMessage { Count = totalInQueue });
                    // The check and the wait happen under the same lock that Start pulses under,
                    // so a pulse can't slip in between them. The loop sleeps only while it is
                    // still live and the queue is empty, then runs the outer loop again once
                    // pulsed.
                    lock (_syncRoot)
                    {
                        if (_liveLoops.Contains(loopId) && DatabaseService.SendQueueTable.TotalAsyncPacketsInQueue == 0)
                            Monitor.Wait(_syncRoot);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                //If there is an exception here, it means the thread may be close to dying or may already be dead
                try
                {
                    // Any other exception ends this loop. It is tracked, and a restart is queued
                    // if the loop was still live.
                    AnalyticsService.TrackException($"Exception in PostPacketThread", ex);

                    // Skips the restart when Stop has already removed this loop's id.
                    if (_liveLoops.Contains(loopId))
                    {
                        //We just assume that this thread is dead and try to restart
                        ThreadPool.QueueUserWorkItem(obj =>
                        {
                            //We do this on a background thread
                            AnalyticsService.Checkpoint($"Attempting to restart PostPacketThread", null);
                            // Stops without joining, which also clears all live ids, then starts a
                            // new thread and event.
                            StopPostPacketThreadInternal(joinThread: false);
                            StartPostPacketThreadInternal();
                        });
                    }
                }
                catch
                {
                    // Failures while tracking or restarting are swallowed; they only break into a
                    // debugger when one is attached.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each ,"RetryCount":digits, in the JSON text with the new value, ignoring case.
        /// For retryCount 3, ,"RetryCount":2, becomes ,"RetryCount":3,. If the field lacks a comma
        /// on both sides, for example as the last property, the text comes back unchanged.
        /// </summary>
        private string SetRetryCountForPacketString(string packet, int retryCount)
        {
            var regex = new Regex(",\"RetryCount\":\\d*,", RegexOptions.IgnoreCase);
            return regex.Replace(packet, $",\"RetryCount\":{retryCount},");
        }

        /// <summary>
        /// Retries the delete recursively until the table returns something other than -1, then
        /// returns that result.
        /// </summary>
        private int DeleteSendQuededItemFromDatabase(SendQueueItem item)
        {
            var result = DatabaseService.SendQueueTable.Delete(item);
            if (result == -1)
            {
                LogManager.Trace("Unable to delete packet from database with Id of {0}. Trying again ...", item.ID);
                return DeleteSendQuededItemFromDatabase(item);
            }
            else
            {
                return result;
            }
        }
        #endregion
        /// <summary>
        /// Static, so it is shared by every PostPacketService instance. Stop replaces the whole bag
        /// to retire all loops at once.
        /// </summary>
        private static ConcurrentBag<string> _liveLoops = new ConcurrentBag<string>();
    }
}
