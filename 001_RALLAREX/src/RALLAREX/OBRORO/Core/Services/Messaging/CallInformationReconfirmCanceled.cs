using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class CallInformationReconfirmCanceled : MessageBase
    {
        /// <summary>
        /// This is the top call in the queue
        /// </summary>
        public IncomingCallInformation CallInformation { get; set; }
    }
}
