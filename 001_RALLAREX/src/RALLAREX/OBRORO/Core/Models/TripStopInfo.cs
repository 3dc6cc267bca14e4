/*
 * Records a stop number and whether it is the current stop, both set once in the constructor.
 */
namespace RALLAREX.OBRORO.Core.Models
{
    public class TripStopInfo
    {
        public TripStopInfo(int stopNumber, bool isCurrentStop)
        {
            StopNumber = stopNumber;
            IsCurrentStop = isCurrentStop;
        }

        /// <summary>
        /// The private setters mean code outside this class cannot change either value after
        /// construction.
        /// </summary>
        public int StopNumber { get; private set; }
        public bool IsCurrentStop { get; private set; }
    }
}
