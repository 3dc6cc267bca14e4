using System;
using System.Collections.Generic;

namespace Symefen.Mobile.Analytics
{
    public interface IAnalyticsService
    {
        /// <summary>
        /// Starts the analytics session.
        /// </summary>
        /// <param name="platformCallback">Platform callback.</param>
        void StartSession(Action platformCallback);

        void RegisterDevice();

        /// <summary>
        /// This is for tracking specific workflows within the program that may or may not return values.
        /// These do not necessarily indicate performance or automatic tracking of the workflow.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="metaData">Meta data.</param>
        void Checkpoint(string name, Dictionary<string, string> metaData = null);

        /// <summary>
        /// Call this for every page that is navigated to using the system navigation service
        /// </summary>
        /// <param name="pageName"></param>
        /// <param name="metaData"></param>
        void NavigatinToPage(string pageName, Dictionary<string, string> metaData = null);

        /// <summary>
        /// Tracks the exception.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="e">Exception</param>
        /// <param name="metaData">extra data</param>
        void TrackException(string message, Exception e, Dictionary<string, string> metaData = null);

        /// <summary>
        /// This is for tracking the start of any API call made to an external server.  Meta data is
        /// provided in order to record what call was made at what endpoint, and at what time.  After
        /// the external call ends, if you would like to record the elapsed time of the transaction,
        /// calling the ApiCallEnd will calculate the elapsed of the actual tracking call if it can.
        /// </summary>
        /// <returns>The call.</returns>
        /// <param name="uri">Uri.</param>
        /// <param name="httpMethod">Http method.</param>
        /// <param name="postData">Post data.</param>
        /// <param name="metaData">Meta data.</param>
        ITrackHandle ApiCallStart(string uri, string httpMethod, string postData = null, Dictionary<string, string> metaData = null);

        /// <summary>
        /// This is invoked after an outbound call has been made to a server.  The IAdvanceNetworkTracker
        /// object passed in is ideally what was returned when you called ApiCallStart, allowing you to track
        /// the elapsed time of a call rather easily.
        /// </summary>
        /// <returns>The call end.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="uri">Uri.</param>
        /// <param name="httpMethod">Http method.</param>
        /// <param name="responseData">Response data.</param>
        /// <param name="metaData">Meta data.</param>
        ///
        void ApiCallEnd(ITrackHandle id, string uri, string httpMethod, string responseData = null, Dictionary<string, string> metaData = null);

        void SetCustomEventProperty(string key, string val);

        void ClearCustomEventProperties();
    }
}
