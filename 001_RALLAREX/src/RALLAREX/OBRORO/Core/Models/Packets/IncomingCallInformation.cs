/*
 * Call information packet that can carry a driver's local progress onto a newer copy of the trip.
 * It can also prune dropoffs after an approved no-load. Merge copies stop and passenger statuses
 * from this stored instance into an incoming one. RemoveDropoffsAfterNoload edits this instance in
 * place and then broadcasts a CallInformationUpdatedMessage.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Services.Messaging;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class IncomingCallInformation : ResponsePacketBase<IncomingCallInformationBody>
    {
        /// <summary>
        /// Copies progress from this stored copy into itemToMerge, matching stops and passenger
        /// stops by ID, and returns that incoming object. The incoming stop list decides the
        /// result. Stops found only in the incoming copy keep their own values. Stops found only in
        /// this stored copy do not appear in the result.
        /// </summary>
        public IncomingCallInformation Merge(IncomingCallInformation itemToMerge)
        {
            foreach (var callsvts in itemToMerge.Body.VehicleTrip.VehicleTripStops)
            {
                foreach (var storedvts in Body.VehicleTrip.VehicleTripStops)
                {
                    if (callsvts.VehicleTripStopID == storedvts.VehicleTripStopID)
                    {
                        // The arrival time is copied even when the stored value is empty, so it
                        // overwrites whatever the incoming stop had.
                        callsvts.ActualArrivalTime = storedvts.ActualArrivalTime;
                        // An Incomplete stored status is not copied, so the incoming status stays.
                        // Any other status replaces it. For example, a stored Completed replaces
                        // an incoming Incomplete.
                        if (storedvts.VtsStatus != StopStatusType.Incomplete)
                            callsvts.VtsStatus = storedvts.VtsStatus;
                        // Dropoffs copy only their stop status. The break stops the search at the
                        // first matching ID.
                        foreach (var callppdo in callsvts.PassengerTripStopDOs)
                        {
                            foreach (var storedppdo in storedvts.PassengerTripStopDOs)
                            {
                                if (callppdo.PassengerTripStopID == storedppdo.PassengerTripStopID)
                                {
                                    callppdo.StopStatus = storedppdo.StopStatus;
                                    break;
                                }
                            }
                        }
                        // Pickups also copy the callout and no-show fields, so requests already
                        // sent or approved are kept after the merge.
                        foreach (var callpu in callsvts.PassengerTripStopPUs)
                        {
                            foreach (var storedpu in storedvts.PassengerTripStopPUs)
                            {
                                if (callpu.PassengerTripStopID == storedpu.PassengerTripStopID)
                                {
                                    callpu.StopStatus = storedpu.StopStatus;
                                    callpu.CallOutSent = storedpu.CallOutSent;
                                    callpu.NoShowSent = storedpu.NoShowSent;
                                    callpu.NoShowApproved = storedpu.NoShowApproved;
                                    callpu.CallOutResponse = storedpu.CallOutResponse;
                                    callpu.NoShowAllowedYet = storedpu.NoShowAllowedYet;
                                    break;
                                }
                            }
                        }
                        // Matching stops are assumed to have unique IDs, so the search ends at the
                        // first one found.
                        break;
                    }
                }
            }

            return itemToMerge;
        }

        /// <summary>
        /// Runs only for a completed pickup whose no-show was approved. It removes that passenger's
        /// unfinished dropoffs, then removes any stops left with nothing in their combined list.
        /// The update message is sent whenever the condition holds, even if nothing was removed.
        /// </summary>
        public void RemoveDropoffsAfterNoload(PassengerTripStopPU item)
        {
            if(item.StopStatus == StopStatusType.Completed && item.NoShowApproved)
            {
                // Matches are gathered first and removed afterwards, because removing from a list
                // while a foreach loops over it throws an exception.
                List<PassengerTripStopDO> toremove = new List<PassengerTripStopDO>();
                foreach (var vts in Body.VehicleTrip.VehicleTripStops)
                {
                    foreach (var ppdo in vts.PassengerTripStopDOs)
                    {
                        // A dropoff that is already Completed is kept. Only dropoffs with the ID
                        // the pickup points to are removed.
                        if (ppdo.StopStatus != StopStatusType.Completed && ppdo.PassengerTripStopID == item.PassengerTripStopDOID)
                        {
                            toremove.Add(ppdo);
                        }
                    }
                    foreach (var ppdo in toremove)
                    {
                        vts.PassengerTripStopDOs.Remove(ppdo);
                        // The combined list holds mixed object types, so only PassengerTripStopDO
                        // entries with the same ID are looked at. Find returns null when there is
                        // no match.
                        object combinedDropOff = vts.PassengerTripStopsCombined.Find(o => o is PassengerTripStopDO && (o as PassengerTripStopDO).PassengerTripStopID == item.PassengerTripStopDOID);
                        if(combinedDropOff!=null)  vts.PassengerTripStopsCombined.Remove(combinedDropOff);
                    }
                    // The list is cleared for each stop so that removals are not repeated on the
                    // next stop.
                    toremove.Clear();
                }
                // Empty stops are also collected first, so that the stop list is not changed while
                // it is being looped over.
                var emptystops = new List<VehicleTripStop>();
                foreach (var vts in Body.VehicleTrip.VehicleTripStops)
                {
                    if (vts.PassengerTripStopsCombined.Count == 0)
                    {
                        emptystops.Add(vts);
                    }
                }
                foreach (var stop in emptystops)
                {
                    Body.VehicleTrip.VehicleTripStops.Remove(stop);
                }

                SimpleIoc.Default.GetInstance<MessagingService>().Send(new CallInformationUpdatedMessage());
            }

        }
    }
}
