/*
 * Keeps at most one call offer, stored as JSON in a row with ID 1. Adding inserts that row when
 * none can be read back and updates it otherwise. Reading returns the first row, deserialized, or
 * null when the table is empty, and deleting clears the table. Update and add are the same
 * operation.
 */
using System.Linq;
using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Models.Packets;
using Newtonsoft.Json;

namespace RALLAREX.OBRORO.Core.Services.DB
{
    public class CallOfferTable : BaseDatabaseTableWithSQLBusyHandling<CallOfferItem>
    {
        private const string TABLE_NAME = "CallOffer";

        public override string TableName
        {
            get { return TABLE_NAME; }
        }

        public void UpdateCurrentCallOffer(IncomingCallOffer callOffer)
        {
            AddIncomingCallOffer(callOffer);
        }

        public void AddIncomingCallOffer(IncomingCallOffer callOffer)
        {
            // Whether a row exists is judged by reading it back, which also deserializes the
            // stored JSON.
            var currentCallOffer = GetCurrentCallOffer();

            // The item always carries ID 1, so the table holds a single offer instead of a
            // history.
            var item = new CallOfferItem
            {
                CallOffer = JsonConvert.SerializeObject(callOffer),
                ID = 1
            };

            if (currentCallOffer == null)
            {
                Insert(item);
            }
            else
            {
                Update(item);
            }
        }

        public IncomingCallOffer GetCurrentCallOffer()
        {
            // LIMIT 1 with no ORDER BY takes whichever row SQLite returns first.
            string queryString = $"SELECT * FROM {TableName} LIMIT 1";
            var item = Query<CallOfferItem>(queryString).FirstOrDefault();

            if (item == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<IncomingCallOffer>(item.CallOffer);
        }

        public void DeleteCallOffer()
        {
            DeleteAllRecords();
        }
    }
}
