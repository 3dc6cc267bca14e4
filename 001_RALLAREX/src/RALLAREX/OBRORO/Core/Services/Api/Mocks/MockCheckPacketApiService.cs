/*
 * Answers packet checks without a network. AcknowledgePacket returns a fixed success string, and
 * CheckForPacket returns canned service offer or service information JSON from embedded resources.
 * It does so only when the matching flag on MockCheckPacketManager.Instance is set, and it clears
 * that flag so each packet is delivered once.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models.Packets;
using Newtonsoft.Json;
using SymeFen.Core;
using SymeFen.Core.Resources;

namespace RALLAREX.OBRORO.Core.Services.Api.Mocks
{
    public class MockCheckPacketApiService : ICheckPacketApiService
    {
        public Task<EntityResultArgs<string>> AcknowledgePacket(AckRequestPacket packet)
        {
            return Task.FromResult(new EntityResultArgs<string>("success!"));
        }


        public void CancelInProgressRequest() { }

        /// <summary>
        /// The offer flag is checked first, so with both flags set the offer comes on this call and
        /// the information on the next. With neither set, the method waits five seconds and returns
        /// an empty string, which slows down a caller that checks in a loop.
        /// </summary>
        public async Task<EntityResultArgs<string>> CheckForPacket(IncomingPacket packet)
        {
            if (MockCheckPacketManager.Instance.ReceiveMockServiceOffer)
            {
                MockCheckPacketManager.Instance.ReceiveMockServiceOffer = false;
                return new EntityResultArgs<string>(GetServiceOffer());
            }

            if (MockCheckPacketManager.Instance.ReceiveMockServiceInformation)
            {
                MockCheckPacketManager.Instance.ReceiveMockServiceInformation = false;
                return new EntityResultArgs<string>(GetServiceInformation());
            }

            await Task.Delay(5000);
            return new EntityResultArgs<string>(string.Empty);
        }

        private string GetServiceOffer()
        {
            return GetJsonFileContent("ServiceOffer");
        }

        private string GetServiceInformation()
        {
            return GetJsonFileContent("ServiceInformation");
        }

        private string GetJsonFileContent(string fileName)
        {
            // For "ServiceOffer" this gives RALLAREX.OBRORO.Core.Resources.ServiceOffer.json,
            // which is looked up in the assembly that holds StringResources.
            var baselinePath = $"RALLAREX.OBRORO.Core.Resources.{fileName}.json";

            var assembly = typeof(StringResources).GetTypeInfo().Assembly;
            string result = null;
            using (Stream stream = assembly.GetManifestResourceStream(baselinePath))
            using (var reader = new StreamReader(stream))
            {
                result = reader.ReadToEnd();
            }

            return result;
        }
    }
}
