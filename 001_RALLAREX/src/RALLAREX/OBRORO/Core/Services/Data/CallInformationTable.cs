/*
 * Keeps at most one set of call information, stored as JSON in a row with ID 1. Adding inserts
 * that row when none can be read back and updates it otherwise. Reading returns the first row,
 * deserialized, or null when the table is empty, and deleting clears the table.
 * UpdateCurrentCallInformation only forwards to AddIncomingCallInformation.
 */
using System.Linq;
using RALLAREX.OBRORO.Core.Models.DB;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.DB;
using Newtonsoft.Json;

namespace RALLAREX.OBRORO.Core.Services.Data
{
    public class CallInformationTable : BaseDatabaseTableWithSQLBusyHandling<CallInformationItem>
    {
        private const string TABLE_NAME = "CallInformation";

        public override string TableName
        {
            get { return TABLE_NAME; }
        }

        public void UpdateCurrentCallInformation(IncomingCallInformation callInfo)
        {
            AddIncomingCallInformation(callInfo);
        }

        public void AddIncomingCallInformation(IncomingCallInformation callInfo)
        {
            // Whether a row exists is judged by reading it back, which also deserializes the
            // stored JSON.
            var callInformation = GetCurrentCallInformation();

            // The item always carries ID 1, so only the latest call information is kept.
            var item = new CallInformationItem
            {
                CallInfo = JsonConvert.SerializeObject(callInfo),
                ID = 1
            };

            if (callInformation == null)
            {
                Insert(item);
            }
            else
            {
                Update(item);
            }
        }

        public IncomingCallInformation GetCurrentCallInformation()
        {
            // LIMIT 1 with no ORDER BY takes whichever row SQLite returns first.
            string queryString = $"SELECT * FROM {TableName} LIMIT 1";
            var item = Query<CallInformationItem>(queryString).FirstOrDefault();

            if (item == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<IncomingCallInformation>(item.CallInfo);
        }

        public void DeleteCallInformation()
        {
            DeleteAllRecords();
        }
    }
}
