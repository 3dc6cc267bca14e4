/*
 * SQLite row in the CallOffer table that stores call offer text under an ID.
 */
using SQLite;

namespace RALLAREX.OBRORO.Core.Models.DB
{
    [Table("CallOffer")]
    public class CallOfferItem
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string CallOffer { get; set; }
    }
}
