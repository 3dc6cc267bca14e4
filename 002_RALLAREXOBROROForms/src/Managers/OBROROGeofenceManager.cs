using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Extensions.DependencyInjection;
using Symefen.Mobile.Analytics;
using Shiny;
using Shiny.Locations;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;

namespace RALLAREX.OBRORO.Forms.Managers
{
    public class OBROROGeofenceManager : IMDDGeofenceManager
    {
        public const int FEET_IN_A_MILE = 5280;

        IAnalyticsService _analytics => SimpleIoc.Default.GetInstance<IAnalyticsService>();

        public List<VehicleTripStopGeofence> Geofences { get; } = new List<VehicleTripStopGeofence>();

        public async Task StartMonitoringGeofences(VehicleTrip vehicleTrip, double radiusInFeet)
        {
            AnalyticsCheckpoint("Start Monitoring Geofences");

            var manager = ShinyHost.Resolve<IGeofenceManager>();

            var accessState = await manager.RequestAccess();
            var geofenceApiAccessAvailable = accessState == AccessState.Available;
            if (!geofenceApiAccessAvailable)
            {
                AnalyticsCheckpoint("Unable to create GEOFENCE_API geofences due to insufficient access", additionalMetaData: new Dictionary<string, string>
                {
                    { "GeofenceAccessState", accessState.ToString() }
                });
            }

            //cancel all existing geofences first
            await StopMonitoringGeofences();

            if (vehicleTrip.Completed) //no geofences for completed trips
            {
                return;
            }

            if (vehicleTrip.VehicleTripStops == null || vehicleTrip.VehicleTripStops.Count == 0)
            {
                return;
            }

            // Determines size of region
            double milesForRadius = radiusInFeet / FEET_IN_A_MILE;

            foreach (var vehicleTripStop in vehicleTrip.VehicleTripStops)
            {
                var pos = new Position(vehicleTripStop.Address.LatitudeFixed, vehicleTripStop.Address.LongitudeFixed);
                var distance = Distance.FromMiles(milesForRadius);
                var geoFence = new VehicleTripStopGeofence(pos, distance, vehicleTripStop.VehicleTripStopID);

                AnalyticsCheckpoint("Adding Geofence", VTSID: vehicleTripStop.VehicleTripStopID.ToString(), additionalMetaData: new Dictionary<string, string>
                {
                    {"Latitude", pos.Latitude.ToString() },
                    {"Longitude", pos.Longitude.ToString() },
                    { "RadiusInFeet", radiusInFeet.ToString()},
                });

                Geofences.Add(geoFence);
                if (geofenceApiAccessAvailable)
                {
                    try
                    {
                        await manager.StartMonitoring(geoFence.Region);
                    }
                    catch (Exception ex)
                    {
                        _analytics.TrackException("Exception creating geofence", ex, new Dictionary<string, string>
                        {
                            { "VehicleTripStopID", vehicleTripStop.VehicleTripStopID.ToString() }
                        });
                    }
                }
            }
        }

        public async Task StopMonitoringGeofences()
        {
            AnalyticsCheckpoint("Stop Monitoring Geofences");

            var manager = ShinyHost.Resolve<IGeofenceManager>();
            await manager.StopAllMonitoring();
            Geofences.Clear();
        }

        public void TrackLocationUpdate(double latitude, double longitude)
        {
            var geofences = Geofences?.ToList();
            if (geofences == null || !geofences.Any())
            {
                return;
            }

            foreach (var geo in geofences)
            {
                var locationIsInGeofence = LocationIsInRegion(latitude, longitude, geo.Region);
                //determine if we are inside or outside of a geofence and perform actions based on current state
                if (geo.State == GeofenceState.Entered && !locationIsInGeofence)
                {
                    GeofenceExited(geo.Region, GeofenceProviderType.GPS);
                }
                else if (geo.State != GeofenceState.Entered && locationIsInGeofence)
                {
                    GeofenceEntered(geo.Region, GeofenceProviderType.GPS);
                }
            }
        }

        public void GeofenceEntered(GeofenceRegion geofenceRegion, GeofenceProviderType geofenceProviderType)
        {
            var vehicleTripStopGeofence = Geofences.FirstOrDefault(x => x.Region.Identifier == geofenceRegion.Identifier);

            if (vehicleTripStopGeofence == null)
            {
                AnalyticsCheckpoint("Geofence entered that has been deleted", VTSID: geofenceRegion.Identifier, geofenceProviderType: geofenceProviderType);
                return;
            }

            if (vehicleTripStopGeofence.State == GeofenceState.Entered)
            {
                AnalyticsCheckpoint("Geofence entered that has already been processed", VTSID: geofenceRegion.Identifier, geofenceProviderType: geofenceProviderType);
                return;
            }

            vehicleTripStopGeofence.UpdateState(GeofenceState.Entered);

            SimpleIoc.Default.GetInstance<MessagingService>().Send(new GeofenceEnteredMessage
            {
                EnteredDateUtc = DateTime.UtcNow,
                VehicleTripStopId = vehicleTripStopGeofence.VehicleTripStopId
            });

            AnalyticsCheckpoint("Geofence entered", VTSID: geofenceRegion.Identifier, geofenceProviderType: geofenceProviderType);
        }

        public void GeofenceExited(GeofenceRegion geofenceRegion, GeofenceProviderType geofenceProviderType)
        {
            var vehicleTripStopGeofence = Geofences.FirstOrDefault(x => x.Region.Identifier == geofenceRegion.Identifier);
            if (vehicleTripStopGeofence != null)
            {
                vehicleTripStopGeofence.UpdateState(GeofenceState.Exited);
                AnalyticsCheckpoint("Geofence exited", VTSID: geofenceRegion.Identifier, geofenceProviderType: geofenceProviderType);
            }
        }

        public bool IsCurrentlyInGeofence(int vehicleTripStopId)
        {
            var vehicleTripStopGeofence = Geofences.FirstOrDefault(x => x.VehicleTripStopId == vehicleTripStopId);
            if (vehicleTripStopGeofence == null)
            {
                return false;
            }

            return vehicleTripStopGeofence.State == GeofenceState.Entered;
        }

        public GeofenceRegion GetEnteredRegionForVTSID(int vehicleTripStopId)
        {
            var vehicleTripStopGeofence = Geofences.FirstOrDefault(x => x.VehicleTripStopId == vehicleTripStopId);
            if (vehicleTripStopGeofence != null && vehicleTripStopGeofence.State == GeofenceState.Entered)
            {
                return vehicleTripStopGeofence.Region;
            }

            return null;
        }

        public bool LocationIsInRegion(double latitude, double longitude, GeofenceRegion region)
        {
            var location = new Location(latitude, longitude);
            var regionCenter = new Location(region.Center.Latitude, region.Center.Longitude);
            var distance = Location.CalculateDistance(location, regionCenter, DistanceUnits.Miles);
            return distance <= region.Radius.TotalMiles;
        }

        void AnalyticsCheckpoint(
            string checkpoint, 
            string VTSID = null, 
            GeofenceProviderType? geofenceProviderType = null, 
            Dictionary<string, string> additionalMetaData = null)
        {
            var metadata = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(VTSID))
            {
                metadata.Add("VehicleTripStopID", VTSID);
            }

            if (geofenceProviderType != null)
            {
                metadata.Add("GeofenceEventProvider", geofenceProviderType.ToString());
            }

            if (additionalMetaData != null)
            {
                foreach (var item in additionalMetaData)
                {
                    if (metadata.ContainsKey(item.Key))
                    {
                        continue;
                    }

                    metadata.Add(item.Key, item.Value);
                }
            }

            _analytics.Checkpoint(checkpoint, metadata);
        }
    }
}
