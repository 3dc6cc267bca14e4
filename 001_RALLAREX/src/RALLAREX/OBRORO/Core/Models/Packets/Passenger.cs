/*
 * Holds a passenger's first and last name and a callout flag, and joins the names into one display
 * string.
 */
using Newtonsoft.Json;
using System;
using static System.FormattableString;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class Passenger
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool CalloutEnabled { get; set; }

        public override string ToString()
        {
            // Trim removes the joining space when a name is missing, so a null LastName gives
            // "Ann" rather than "Ann ".
            return Invariant($"{FirstName} {LastName}").Trim();
        }
    }
}
