/*
 * Models one stop on a vehicle trip, holding its pick-ups and drop-offs both as separate lists and
 * as one combined list of objects. Setting either list sorts the incoming items by Ordinal and
 * merges them into the combined list by PassengerTripStopID, touching only entries of the same
 * kind. Several JsonIgnore properties derive display text and completion flags from the stored
 * data. The completion and all-drop-off checks read both lists, so those must have been set before
 * they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Models
{
	public class VehicleTripStop
	{
		private List<PassengerTripStopDO> _PassengerTripStopDOs;
		private List<PassengerTripStopPU> _PassengerTripStopPUs;
		/// <summary>
		/// Mixes PassengerTripStopDO and PassengerTripStopPU objects; only the two list setters
		/// add, update or remove entries.
		/// </summary>
		private List<Object> _PassengerTripStopsCombined;

		public VehicleTripStop()
		{
			// New stops start Incomplete, so FriendlyVtsStatus reads "Arrive" until the status
			// changes.
			VtsStatus = StopStatusType.Incomplete;
		}

		public int VehicleTripStopID { get; set; }

		[JsonIgnore()]
		public int VehicleTripID { get; set; }

		public int Ordinal { get; set; }

		public string ScheduledArrivalTLT { get; set; }

		[JsonIgnore()]
		public string ScheduledArrivalTltFriendly
		{
			get
			{
				// Parsing uses the current culture; e.g. "14:05" becomes "2:05pm", a null or empty
				// value stays "Unknown", and text DateTime.Parse rejects gives "can't parse".
				string myDateString = "Unknown";

				if (!string.IsNullOrEmpty(ScheduledArrivalTLT))
				{
					try
					{
						myDateString = DateTime.Parse(ScheduledArrivalTLT).ToString("h:mmtt").ToLower();
					}
					catch
					{
						myDateString = "can't parse";
					}
				}

				return myDateString;
			}
		}

		public Address Address { get; set; }
		public List<VehicleCapacityType> VehicleCapacityTypes { get; set; }
		public List<VehicleAttribute> VehicleAttributes { get; set; }

		public List<PassengerTripStopDO> PassengerTripStopDOs
		{
			get
			{
				return _PassengerTripStopDOs;
			}

			set
			{
				// A null value throws ArgumentNullException here, before the combined list is
				// touched; the sorted copy is what gets stored at the end.
				value = value.OrderBy(x => x.Ordinal).ToList();

				//first we remove any items that no longer part of the bigger list
				foreach (var item in PassengerTripStopsCombined.ToList())
				{
					// Pick-up entries are skipped, so replacing the drop-off list never removes
					// pick-ups.
					if (item is PassengerTripStopPU)
						continue;
					if (value.Find(o => o != null && o.PassengerTripStopID == (item as PassengerTripStopDO).PassengerTripStopID) == null && item is PassengerTripStopDO)
						PassengerTripStopsCombined.Remove(item);
				}

				//next we add or update any new items
				foreach (var item in value)
				{
					// Matching is by ID among drop-off entries only; a pick-up with the same ID is
					// never matched.
					object match = PassengerTripStopsCombined.Find(o => o is PassengerTripStopDO && item != null && (o as PassengerTripStopDO).PassengerTripStopID == item.PassengerTripStopID);
					// New IDs are appended, so the combined list keeps existing entries in place
					// and adds new ones at the end rather than in Ordinal order.
					if (match == null)
					{
						PassengerTripStopsCombined.Add(item); //new item, just add it to the list
						continue;
					}

					//if the match isn't null, update it's properties with matching property names
					(match as PassengerTripStopDO).ClientCustomFields = item.ClientCustomFields;
					(match as PassengerTripStopDO).Comment = item.Comment;
					(match as PassengerTripStopDO).Ordinal = item.Ordinal;
					(match as PassengerTripStopDO).Passenger = item.Passenger;
					(match as PassengerTripStopDO).PassengerTripStopID = item.PassengerTripStopID;
					(match as PassengerTripStopDO).RiderCount = item.RiderCount;
					(match as PassengerTripStopDO).Riders = item.Riders;
					(match as PassengerTripStopDO).StopStatus = item.StopStatus;
				}

				// The stored list holds the incoming objects, while the combined list may keep
				// earlier instances updated field by field, so the two can reference different
				// objects for the same ID.
				_PassengerTripStopDOs = value;
			}
		}

		public List<PassengerTripStopPU> PassengerTripStopPUs
		{
			get
			{
				return _PassengerTripStopPUs;
			}

			set
			{
				// Sorting by Ordinal builds a new list; a null value throws ArgumentNullException
				// here.
				value = value.OrderBy(x => x.Ordinal).ToList();

				//first we remove any items that no longer part of the bigger list
				foreach (var item in PassengerTripStopsCombined.ToList())
				{
					// Drop-off entries are skipped, so replacing pick-ups leaves drop-offs in the
					// combined list.
					if (item is PassengerTripStopDO)
						continue;
					if (value.Find(o => o != null && o.PassengerTripStopID == (item as PassengerTripStopPU).PassengerTripStopID) == null && item is PassengerTripStopPU)
						PassengerTripStopsCombined.Remove(item);
				}

				//next we add or update any new items
				foreach (var item in value)
				{
					// Matches only pick-up entries with the same ID; a hit is updated in place, so
					// any reference already held to that entry sees the new values.
					object match = PassengerTripStopsCombined.Find(o => o is PassengerTripStopPU && item != null && (o as PassengerTripStopPU).PassengerTripStopID == item.PassengerTripStopID);
					if (match == null)
					{
						PassengerTripStopsCombined.Add(item); //new item, just add it to the list
						continue;
					}

					//if the match isn't null, update it's properties with matching property names
					(match as PassengerTripStopPU).ArrivalWindowStartTimeUTC = item.ArrivalWindowStartTimeUTC;
					(match as PassengerTripStopPU).CallOutResponse = item.CallOutResponse;
					(match as PassengerTripStopPU).CallOutResponseReceived = item.CallOutResponseReceived;
					(match as PassengerTripStopPU).CallOutSent = item.CallOutSent;
					(match as PassengerTripStopPU).CancelNoLoad = item.CancelNoLoad;
					(match as PassengerTripStopPU).ClientCustomFields = item.ClientCustomFields;
					(match as PassengerTripStopPU).Comment = item.Comment;
					(match as PassengerTripStopPU).DOVehicleTripStopOrdinalOffset = item.DOVehicleTripStopOrdinalOffset;
					(match as PassengerTripStopPU).NoShowApproved = item.NoShowApproved;
					(match as PassengerTripStopPU).NoShowResponseReceived = item.NoShowResponseReceived;
					(match as PassengerTripStopPU).NoShowSent = item.NoShowSent;
					(match as PassengerTripStopPU).NoShowTriggerSet = item.NoShowTriggerSet;
					(match as PassengerTripStopPU).NoShowWaitSeconds = item.NoShowWaitSeconds;
					(match as PassengerTripStopPU).Ordinal = item.Ordinal;
					(match as PassengerTripStopPU).Passenger = item.Passenger;
					(match as PassengerTripStopPU).PassengerTripStopDOID = item.PassengerTripStopDOID;
					(match as PassengerTripStopPU).PassengerTripStopID = item.PassengerTripStopID;
					(match as PassengerTripStopPU).RiderCount = item.RiderCount;
					(match as PassengerTripStopPU).Riders = item.Riders;
					(match as PassengerTripStopPU).StopStatus = item.StopStatus;
					(match as PassengerTripStopPU).TotalCopay = item.TotalCopay;
				}

				// Like the drop-off setter, this stores the incoming sorted objects, which can
				// differ from the instances kept in the combined list.
				_PassengerTripStopPUs = value;
			}
		}

		[JsonIgnore()]
		public List<Object> PassengerTripStopsCombined
		{
			get
			{
				// Created on first read, so the setters can merge into it even before any list was
				// assigned.
				return _PassengerTripStopsCombined ?? (_PassengerTripStopsCombined = new List<Object>());
			}
		}

		[JsonConverter(typeof(StringEnumConverter))]
		public StopStatusType VtsStatus { get; set; }

		public DateTime ActualArrivalTime { get; set; }

		[JsonIgnore()]
		public string FriendlyVtsStatus
		{
			get
			{
				// Completed gives "Completed", InProgress gives "Details", and every other value,
				// including Incomplete, gives "Arrive".
				switch (VtsStatus)
				{
					case StopStatusType.Completed:
						return "Completed";
					case StopStatusType.InProgress:
						return "Details";
					default:
						return "Arrive";
				}
			}
		}

		[JsonIgnore()]
		public string VehicleAttributesCombined
		{
			get
			{
				// A null list gives "None", while an empty list gives an empty string; items are
				// joined using their ToString text.
				if (VehicleAttributes != null)
				{
					return string.Join(", ", VehicleAttributes);
				}

				return "None";
			}
		}

		[JsonIgnore()]
		public int TotalVehicleTripStops { get; set; }

		[JsonIgnore()]
		public bool CanArrive { get; set; }

		[JsonIgnore()]
		public bool PassengerDropOffsComplete
		{
			get
			{
				// True when every drop-off is Completed, so an empty list counts as complete; a
				// null list throws NullReferenceException.
				return PassengerTripStopDOs.FindAll(d => d.StopStatus == StopStatusType.Completed).Count == PassengerTripStopDOs.Count;
			}
		}

		[JsonIgnore()]
		public bool PassengerPickUpsComplete
		{
			get
			{
				// Same rule for pick-ups: with no pick-ups the result is true.
				return PassengerTripStopPUs.FindAll(d => d.StopStatus == StopStatusType.Completed).Count == PassengerTripStopPUs.Count;
			}
		}

		[JsonIgnore()]
		public bool IsCurrentStop { get; set; }

		[JsonIgnore()]
		public bool IsAllDropOffs
		{
			get
			{
				// True only when there is at least one drop-off and no pick-ups; an unset list of
				// either kind throws NullReferenceException.
				return PassengerTripStopDOs.Count > 0 && PassengerTripStopPUs.Count == 0;
			}
		}
	}
}
