using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models.Packets;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.Services.Api
{
    public interface ICheckPacketApiService
    {
        /// <summary>
        /// Send acknowledgement request for the given ack request packet data
        /// </summary>
        /// <param name="packet">Response packet to send</param>
        /// <returns></returns>
        Task<EntityResultArgs<string>> AcknowledgePacket(AckRequestPacket packet);

        /// <summary>
        /// Cancels any in progress http request
        /// </summary>
        void CancelInProgressRequest();

        /// <summary>
        /// Perform the check for the next packet to process
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        Task<EntityResultArgs<string>> CheckForPacket(IncomingPacket packet);
    }
}
