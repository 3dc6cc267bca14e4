/*
 * SQLite row in the CallInformation table that stores call information text under an ID.
 */
using SQLite;

namespace RALLAREX.OBRORO.Core.Models.DB
{
    [Table("CallInformation")]
    public class CallInformationItem
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string CallInfo { get; set; }
    }
}
