/*
 * Describes one client-defined field, including its validation rules and its Ordinal position.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class ClientCustomField
    {
        public int ClientCustomFieldId { get; set; }
        public string Name { get; set; }
        public bool RequiredFlag { get; set; }
        /// <summary>
        /// Only the pattern is stored here; matching values against it happens elsewhere.
        /// </summary>
        public string ValidationRegex { get; set; }
        public int Ordinal { get; set; }
    }
}
