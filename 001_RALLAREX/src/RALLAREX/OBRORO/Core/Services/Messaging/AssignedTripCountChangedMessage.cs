namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class AssignedTripCountChangedMessage : MessageBase
    {
        /// <summary>
        /// Current assigned trip count
        /// </summary>
        public int AssignedTripCount { get; set; }
    }
}
