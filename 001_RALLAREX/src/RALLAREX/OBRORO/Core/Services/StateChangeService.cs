/*
 * Requests driver state changes from the server and mirrors the result locally. ChangeToState
 * checks the requested state against a table of allowed targets for each current state. Allowed or
 * forced requests are posted through PostPacketService, while disallowed DispatchHold, Ineligible
 * or Break requests only set a pending flag. The response is parsed by hand from JSON, and a new
 * state that differs from CurrentState is stored in app settings and announced as a
 * StateChangeMessage.
 */
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALLAREX.OBRORO.Core.Services
{
    public class StateChangeService : ServiceBase
    {
        /// <summary>
        /// List of States that we can go from Signed Out
        /// </summary>
        private List<StateChangeType> ExpectedStatesForSignedOut = new List<StateChangeType>
        {
            StateChangeType.NotPosted
        };

        /// <summary>
        /// List of States that we can go from PIN Change
        /// </summary>
        private List<StateChangeType> ExpectedStatesForPinChange = new List<StateChangeType>
        {
            StateChangeType.NotPosted
        };

        /// <summary>
        /// List of States that we can go from Not Posted
        /// </summary>
        private List<StateChangeType> ExpectedStatesForNotPosted = new List<StateChangeType>
        {
            StateChangeType.SignedOut,
            StateChangeType.Posted
        };

        /// <summary>
        /// List of States that we can go from Posted
        /// </summary>
        private List<StateChangeType> ExpectedStatesForPosted = new List<StateChangeType>
        {
            StateChangeType.SignedOut,
            StateChangeType.NotPosted,
            StateChangeType.InService,
            StateChangeType.Break,
        };

        /// <summary>
        /// List of States that we can go from InService
        /// </summary>
        private List<StateChangeType> ExpectedStatesForInService = new List<StateChangeType>
        {
            StateChangeType.Posted,
            StateChangeType.NotPosted,
            StateChangeType.SignedOut
        };

        /// <summary>
        /// List of States that we can go from Break
        /// </summary>
        private List<StateChangeType> ExpectedStatesForOnBreak = new List<StateChangeType>
        {
            StateChangeType.Posted,
        };

        /// <summary>
        /// List of States that we can go from Pre-Service Inspection
        /// </summary>
        private List<StateChangeType> ExpectedStatesForPsi = new List<StateChangeType>
        {
            StateChangeType.Posted,
        };

        /// <summary>
        /// List of States that we can go from InEligible
        /// </summary>
        private List<StateChangeType> ExpectedStatesForInEligible = new List<StateChangeType>
        {
            StateChangeType.NotPosted,
            StateChangeType.SignedOut
        };

        /// <summary>
        /// Returns the parsed server response, or null when the request failed, the response could
        /// not be parsed or the transition was not sent. The force flag bypasses the
        /// allowed-transition table.
        /// </summary>
        public async Task<StateChangeResponse> ChangeToState(StateChangeType requestedState, bool force = false)
        {
            // Cleared first so that any value seen afterwards comes from this call. A disallowed
            // transition returns null with this still null.
            this.LastApiException = null;

            if (force)
            {
                return await SendStateChangeRequest(requestedState);
            }
            else if (IsExpectedState(requestedState))
            {
                return await SendStateChangeRequest(requestedState);
            }
            else
            {
                // Disallowed requests are never sent. For example, a Break request from InService
                // fails the table check and only sets BreakPending; DispatchHold or Ineligible set
                // DispatchHoldPending, and any other rejected state sets nothing.
                if (requestedState == StateChangeType.DispatchHold ||
                    requestedState == StateChangeType.Ineligible)
                {
                    DispatchHoldPending = true;
                }
                else if (requestedState == StateChangeType.Break)
                {
                    BreakPending = true;
                }

                return null;
            }
        }

        /// <summary>
        /// Posts the request through the shared PostPacketService. A null string from it means no
        /// response, and its LastApiException is copied over.
        /// </summary>
        private async Task<StateChangeResponse> SendStateChangeRequest(StateChangeType requestedState)
        {
            var request = new StateChangeRequestPacket();

            // The current state is read from app settings at send time and sent alongside the
            // requested state.
            request.Body.CurrentState = this.CurrentState;
            request.Body.NewState = requestedState;

            var postService = SimpleIoc.Default.GetInstance<PostPacketService>();
            var serverResponse = await postService.SendPacket<StateChangeRequestPacket, StateChangeRequestBody>(request);

            if (serverResponse != null)
            {
                try
                {
                    var result = ParseStateChangeResponse(serverResponse);
                    // A state is applied only when it differs from the stored one, so an echoed
                    // state raises no StateChangeMessage. The server's Force flag is passed on to
                    // WasForced.
                    if (result.Body.NewState != this.CurrentState)
                    {
                        SetLocalState(result.Body.NewState, result.Body.Force);
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    this.AnalyticsService.TrackException("Exception parsing state change request response", ex);

                    // Parse failures are stored as code 2000, with 2000 also cast to the status
                    // code, and the raw text kept. This includes a response without Body, because
                    // the null result then throws on result.Body.
                    LastApiException = new SymeFen.Core.ApiException()
                    {
                        ApiError = new SymeFen.Core.ApiError()
                        {
                            Code = 2000,
                            Message = "Unable to parse response from server",
                            RawJson = serverResponse
                        },
                        StatusCode = (System.Net.HttpStatusCode)2000
                    };
                    return null;
                }
            }
            else
            {
                this.LastApiException = postService.LastApiException;
                return null;
            }
        }

        /// <summary>
        /// Records OldState before overwriting it, so the message carries both states. The new
        /// state persists in app settings through CurrentState, and no server call is made.
        /// </summary>
        public void SetLocalState(StateChangeType stateChangeType, bool forced = false)
        {
            var message = new StateChangeMessage()
            {
                NewState = stateChangeType,
                OldState = this.CurrentState
            };

            this.CurrentState = stateChangeType;
            WasForced = forced;
            // Sent after the state and WasForced are stored, so receivers that read CurrentState
            // see the new value.
            SimpleIoc.Default.GetInstance<MessagingService>().Send(message);
        }

        /// <summary>
        /// Reads only the needed fields with JObject. A missing AssignedTripCount, Force or
        /// AdditionalInformation is left as the new body object set it, a missing NewState falls
        /// back to NotPosted, and a missing Body yields null.
        /// </summary>
        private StateChangeResponse ParseStateChangeResponse(string json)
        {
            var response = new StateChangeResponse();
            response.Body = new StateChangeResponseBody();
            var jsonObj = JObject.Parse(json);
            var body = jsonObj["Body"];
            if (body != null)
            {
                var assignedTripCount = body["AssignedTripCount"];
                if (assignedTripCount != null)
                {
                    response.Body.AssignedTripCount = assignedTripCount.Value<int>();
                }

                var force = body["Force"];
                if (force != null)
                {
                    response.Body.Force = force.Value<bool>();
                }

                var newStateString = body["NewState"];
                if (newStateString != null)
                {
                    var state = newStateString.Value<string>();
                    // The state arrives as a name string such as "Posted", which Enum.Parse maps
                    // to the enum. An unknown name throws, and the caller treats that as a parse
                    // failure.
                    response.Body.NewState = (StateChangeType)Enum.Parse(typeof(StateChangeType), state);
                }
                else
                {
                    // I belive this is just a safe-guard value here.  Just want to not fail parsing,
                    // no good value to put in if it's missing....shouldn't be missing though anyway
                    response.Body.NewState = StateChangeType.NotPosted;
                }

                var additionalInfo = body["AdditionalInformation"];
                if (additionalInfo != null)
                {
                    // Kept as text through ToString, whatever JSON shape it has.
                    response.Body.AdditionalInformation = additionalInfo.ToString();
                }
            }
            else
            {
                return null;
            }

            return response;
        }

        /// <summary>
        /// Backed by app settings rather than a field, so PromptPasswordService reads the same
        /// ObroroState value.
        /// </summary>
        public StateChangeType CurrentState
        {
            get
            {
                return this.AppSettings.ObroroState;
            }
            set
            {
                this.AppSettings.ObroroState = value;
            }
        }

        /// <summary>
        /// True when the last SetLocalState call was forced, including server responses that had
        /// Force set.
        /// </summary>
        public bool WasForced { get; set; }

        /// <summary>
        /// Looks up the allowed targets for the current state. For example, from Posted the allowed
        /// targets are SignedOut, NotPosted, InService and Break, while from Break only Posted is
        /// allowed.
        /// </summary>
        private bool IsExpectedState(StateChangeType state)
        {
            switch (this.CurrentState)
            {
                case StateChangeType.SignedOut:
                    return ExpectedStatesForSignedOut.Contains(state);

                case StateChangeType.NotPosted:
                    return ExpectedStatesForNotPosted.Contains(state);

                case StateChangeType.Posted:
                    return ExpectedStatesForPosted.Contains(state);

                case StateChangeType.InService:
                    return ExpectedStatesForInService.Contains(state);

                // DispatchHold and Ineligible share one list, so both allow only NotPosted or
                // SignedOut.
                case StateChangeType.DispatchHold:
                case StateChangeType.Ineligible:
                    return ExpectedStatesForInEligible.Contains(state);

                case StateChangeType.PINChange:
                    return ExpectedStatesForPinChange.Contains(state);

                case StateChangeType.Break:
                    return ExpectedStatesForOnBreak.Contains(state);

                case StateChangeType.PreServiceInspection:
                    return ExpectedStatesForPsi.Contains(state);

                // Any state without a case here rejects every request unless it is forced.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Set only by ChangeToState for rejected requests; nothing in this class clears them.
        /// </summary>
        public bool DispatchHoldPending { get; set; }
        public bool BreakPending { get; set; }
    }
}
