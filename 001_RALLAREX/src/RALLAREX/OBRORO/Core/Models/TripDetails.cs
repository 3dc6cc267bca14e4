/*
 * Parses a pipe-delimited "Key: value|" trip description into read-only string fields, all set
 * once in the constructor and excluded from JSON. Each field comes from its own case-insensitive
 * regex search for its key, so the order of fields in the text does not matter. The copay helpers
 * build display strings that stay blank when the copay is empty or a zero dollar amount.
 */
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;

namespace RALLAREX.OBRORO.Core.Models
{
    public class TripDetails
    {
        public TripDetails(string details)
        {
            // Ensures the last field also ends in a pipe so the lazy pattern can match it; null is
            // passed on unchanged, so every field stays null.
            if (details != null && !details.EndsWith("|"))
                details += "|";

            ParseDescription(details);
        }

        private void ParseDescription(string description)
        {
            // Only null returns here, since any other input now holds at least "|"; an empty
            // string becomes "|" and every field ends up empty.
            if (string.IsNullOrEmpty(description))
                return;

            Client = GetStringValue(description, "Client");
            PickUpTime = GetStringValue(description, "Pick-Up Time");
            RunId = GetStringValue(description, "Run ID");
            Space = GetStringValue(description, "Space");
            Service = GetStringValue(description, "Service");
            Riders = GetStringValue(description, "Riders");
            Miles = GetStringValue(description, "Miles");
            GrossAmount = GetStringValue(description, "Gross Amount");
            NetAmount = GetStringValue(description, "Net Amount");
            Copay = GetStringValue(description, "Copay");
            PickupAddress = GetStringValue(description, "Pick-Up Address");
            // Turns each " ," in the address into a line break for multi-line display.
            PickupAddress = PickupAddress.Replace(" ,", Environment.NewLine);
            RouteName = GetStringValue(description, "Route Name");
        }

        private string GetStringValue(string data, string key)
        {
            // The lazy (.*?) stops at the first pipe after the key, e.g. "Client: ABC|Miles:
            // 12.5|" gives "12.5" for Miles.
            Regex regEx = new Regex($"{key}: (.*?)\\|", RegexOptions.IgnoreCase);

            Match match = regEx.Match(data);
            string returnValue = null;
            // The pattern has one capture group, so the count is 2 even when nothing matches; an
            // absent key then yields the group's empty value.
            if (match.Groups.Count == 2)
            {
                returnValue = match.Groups[1].Value;
            }

            return returnValue ?? string.Empty;
        }

        [JsonIgnore]
        public string Client { get; private set; }

        [JsonIgnore]
        public string PickUpTime { get; private set; }

        [JsonIgnore]
        public string RunId { get; private set; }

        [JsonIgnore]
        public string Space { get; private set; }

        [JsonIgnore]
        public string Service { get; private set; }

        [JsonIgnore]
        public string Riders { get; private set; }

        [JsonIgnore]
        public string Miles { get; private set; }

        [JsonIgnore]
        public string GrossAmount { get; private set; }

        [JsonIgnore]
        public string Copay { get; private set; }

        [JsonIgnore]
        public string NetAmount { get; private set; }

        [JsonIgnore]
        public string PickupAddress { get; private set; }

        [JsonIgnore]
        public string RouteName { get; private set; }

        /// <summary>
        /// Only these exact strings count as zero; a value such as "$0.0" is still treated as a
        /// copay to show.
        /// </summary>
        [JsonIgnore]
        public bool CopayIsZeroOrEmpty => string.IsNullOrEmpty(Copay) || Copay == "$0" || Copay == "$0.00";

        [JsonIgnore]
        public string CopayServiceOffer
        {
            get
            {
                if (!CopayIsZeroOrEmpty)
                    return Copay + " (collect from passenger)";
                else
                    return string.Empty;
            }
        }

        [JsonIgnore]
        public string CopayServiceInformation
        {
            get
            {
                if (!CopayIsZeroOrEmpty)
                    return Copay + "*";
                else
                    return string.Empty;
            }
        }
    }
}
