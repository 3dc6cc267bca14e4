/*
 * Checks device admission by sending the serial number in an admission control packet through the
 * shared PostPacketService, then parsing the JSON reply. On success it stores a first tick count
 * in the settings. On failure it returns null and leaves the cause in LastApiException.
 */
using Newtonsoft.Json;
using RALLAREX.OBRORO.Core.Models.Packets.Body.Requests;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models.Packets;
using System;
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.Services
{
    public class AdmissionControlService : ServiceBase
    {
        public async Task<AdmissionControlResponse> Check(string serial)
        {
            // The error is reset first, so a caller that gets null sees only the error from this
            // call.
            LastApiException = null;
            var packet = new AdmissionControlRequestPacket();
       
            packet.Body.Serial = serial;

            var postPacketService = SimpleIoc.Default.GetInstance<PostPacketService>();

            var responseString = await postPacketService.SendPacket<AdmissionControlRequestPacket, AdmissionControlRequestBody>(packet);

            try
            {
                // A null reply means the send failed, so the sending service's own exception is
                // passed on.
                if (responseString != null)
                {
                    var sResponse = JsonConvert.DeserializeObject<AdmissionControlResponse>(responseString);
                    // The tick count is stored only after the reply parses, so a bad reply leaves
                    // the earlier value in place.
                    SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().FirstTickCount = DateTime.UtcNow.Ticks;
                    return sResponse;
                }
                else
                {
                    LastApiException = postPacketService.LastApiException;
                    return null;
                }
            }
            catch (Exception)
            {
                // A reply that fails to parse is reported as HTTP OK with error code 2000. The raw
                // text is kept so the reply can be inspected.
                LastApiException = new SymeFen.Core.ApiException
                {
                    StatusCode = System.Net.HttpStatusCode.OK,
                    ApiError = new SymeFen.Core.ApiError
                    {
                        Code = 2000,
                        Message = string.Format("Unable to parse server response of {0}", responseString),
                        RawJson = responseString
                    }
                };
                return null;
            }

        }
    }
}
