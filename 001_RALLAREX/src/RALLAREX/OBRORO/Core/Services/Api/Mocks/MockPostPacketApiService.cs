/*
 * Answers packet posts locally after a half-second delay and chooses the reply by comparing
 * uriPart with the UriPart of a newly built request packet of each kind. Admission control and
 * sign-in get fixed granted responses. State change returns the requested NewState. Any other
 * uriPart gets an empty string. Replies are serialized with Json.NET, so they arrive as JSON text
 * in the same EntityResultArgs<string> shape as other post results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models.Packets;
using Newtonsoft.Json;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.Services.Api.Mocks
{
    public class MockPostPacketApiService : IPostPacketApiService
    {
        public async Task<EntityResultArgs<string>> PostPacket(string packet, List<KeyValuePair<string, string>> customHeaders, string uriPart, string packetID)
        {
            await Task.Delay(500); //Simulate posting to the server

            // The checks run in a fixed order: admission control, then sign-in, then state change.
            // The first match wins, so if two packet kinds shared a UriPart, only the earlier one
            // would answer.
            if (IsAdmissionControlPacket(uriPart))
                return new EntityResultArgs<string>(CreateAdmissionControlResponse());
            if (IsSignInPacket(uriPart))
                return new EntityResultArgs<string>(CreateSignInResponse());
            if (IsStateChangePacket(uriPart))
                return new EntityResultArgs<string>(CreateStateChangeResponse(packet));
            return new EntityResultArgs<string>(string.Empty);
        }

        /// <summary>
        /// Parses the posted JSON as a StateChangeRequestPacket and copies Body.NewState unchanged
        /// into the response, along with an assigned trip count of 1 and both packet IDs set to 1.
        /// </summary>
        private string CreateStateChangeResponse(string request)
        {
            var req = JsonConvert.DeserializeObject<StateChangeRequestPacket>(request);

            var response = new StateChangeResponse
            {
                Body = new StateChangeResponseBody
                {
                    AssignedTripCount = 1,
                    NewState = req.Body.NewState
                },
                Envelope = new ResponseEnvelope
                {
                    IRTPacketID = 1,
                    PacketID = 1
                }
            };
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// A request packet is built only to read its UriPart, so matching follows whatever that
        /// property returns for a new instance.
        /// </summary>
        private bool IsStateChangePacket(string uriPart)
        {
            var packet = new StateChangeRequestPacket();
            return uriPart == packet.UriPart;
        }

        /// <summary>
        /// Returns a fixed granted response with test token, code and key strings, a 500-hour
        /// session limit, an empty URI and packet IDs of 1.
        /// </summary>
        private string CreateAdmissionControlResponse()
        {
            var response = new AdmissionControlResponse
            {
                Body = new AdmissionControlResponseBody
                {
                    AdmissionToken = "TEST_TOKEN",
                    OBROROCode = "TEST_OBRORO",
                    EncryptionKey = "TEST_ENCRYPTION",
                    Response = AdmissionControlStatus.AdmissionGranted,
                    SecSessionMaxLengthHours = 500,
                    URI = ""
                },
                Envelope = new ResponseEnvelope
                {
                    IRTPacketID = 1,
                    PacketID = 1
                }
            };
            return JsonConvert.SerializeObject(response);
        }

        private string CreateSignInResponse()
        {
            var response = new SigninResponse
            {
                Body = new SigninResponseBody
                {
                    AssignedTripCount = 1,
                    ContextCode = "TEST_CONTEXT_CODE",
                    Response = SigninStatus.AccessGranted,
                },
                Envelope = new ResponseEnvelope
                {
                    IRTPacketID = 1,
                    PacketID = 1
                }
            };
            return JsonConvert.SerializeObject(response);
        }

        private bool IsAdmissionControlPacket(string uriPart)
        {
            var packet = new AdmissionControlRequestPacket();
            return uriPart == packet.UriPart;
        }

        private bool IsSignInPacket(string uriPart)
        {
            var packet = new SigninRequestPacket();
            return uriPart == packet.UriPart;
        }
    }
}
