using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using RALLAREX.OBRORO.Forms;
using RALLAREX.OBRORO.Forms.Managers;
using RALLAREX.OBRORO.Forms.Models;
using RALLAREX.OBRORO.Forms.Services;
using RALLAREX.OBRORO.Tests.Core;
using Shiny;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Jobs
{
    /// <summary>
    /// The Forms UI's navigation and geofence managers as the app joins them. The page stacks need the whole app and
    /// its screen, so they are seen through the phone; the rest needs no page and runs here.
    /// </summary>
    public class FormsTests
    {
        [Fact]
        public void APopupAskedForWhileOneShowsWaitsForItsDismissal()
        {
            using (var phone = new Phone())
            {
                phone.GoOnline();

                // Each return to the app while posted without the location permission asks for the disclosure
                phone.Do("permission off");
                phone.Do("sleep");
                phone.Do("resume");
                phone.WaitFor("LanvaTo will use location");
                phone.Do("sleep");
                phone.Do("resume");
                phone.Do("wait 1");
                phone.Do("permission on");
                phone.Do("tap Next");
                Assert.Contains("LanvaTo will use location", phone.Do("wait 1"));
                phone.Do("tap Next");
                Assert.DoesNotContain("-- modal --", phone.Do("wait 1"));
                Assert.Contains("[Button: Go Offline]", phone.Screen);
            }
        }

        [Fact]
        public void AnUnknownPageKeyShowsAnErrorAndLeavesTheStacks()
        {
            CoreTestApp.Start();
            var dialogs = DispatchProxy.Create<IMDDDialogService, DialogRecorder>();
            SimpleIoc.Default.Register(() => dialogs);
            try
            {
                // No navigation is given: a stack change would throw
                new NavigationService(null, new List<NavigationItem>()).NavigateTo("NoSuchView");
                Assert.Equal(new[] { "Page NoSuchView has not been created yet|Page not created" }, ((DialogRecorder)(object)dialogs).Shown);
            }
            finally
            {
                SimpleIoc.Default.Unregister<IMDDDialogService>();
            }
        }

        [Fact]
        public async Task StopGeofencesAreEnteredAndLeftFromGpsFixesAndThePhonesGeofencing()
        {
            CoreTestApp.Start();
            AndroidShinyHost.Init(null, new OBROROStartup());
            var manager = new OBROROGeofenceManager();
            SimpleIoc.Default.Register<IMDDGeofenceManager>(() => manager);
            var messaging = SimpleIoc.Default.GetInstance<MessagingService>();
            var entered = new List<int>();
            messaging.Register<GeofenceEnteredMessage>(this, m => { lock (entered) entered.Add(m.VehicleTripStopId); });
            try
            {
                await manager.StartMonitoringGeofences(new VehicleTrip
                {
                    VehicleTripStops = new List<VehicleTripStop> { Stop(7001, 39781700, -89650100), Stop(7002, 39799400, -89644200) }
                }, 300);

                // The location monitor's fixes
                manager.TrackLocationUpdate(39.7817, -89.6501);
                manager.TrackLocationUpdate(39.78171, -89.65011);
                Assert.True(manager.IsCurrentlyInGeofence(7001));
                Assert.False(manager.IsCurrentlyInGeofence(7002));
                manager.TrackLocationUpdate(39.79, -89.647);
                Assert.False(manager.IsCurrentlyInGeofence(7001));

                // The platform's geofencing reports through the Shiny delegate
                Android.Runtime.Phone.SetLocation(39.7994, -89.6442);
                for (var i = 0; i < 40 && !manager.IsCurrentlyInGeofence(7002); i++) Thread.Sleep(50);
                Assert.NotNull(manager.GetEnteredRegionForVTSID(7002));
                lock (entered) Assert.Equal(new[] { 7001, 7002 }, entered);
            }
            finally
            {
                messaging.Unregister<GeofenceEnteredMessage>(this);
                await manager.StopMonitoringGeofences();
                SimpleIoc.Default.Unregister<IMDDGeofenceManager>();
            }
        }

        static VehicleTripStop Stop(int id, long latitude, long longitude) => new VehicleTripStop
        {
            VehicleTripStopID = id,
            Ordinal = id,
            Address = new Address { Latitude = latitude, Longitude = longitude },
            PassengerTripStopPUs = new List<PassengerTripStopPU> { new PassengerTripStopPU() },
            PassengerTripStopDOs = new List<PassengerTripStopDO>()
        };

        public class DialogRecorder : DispatchProxy
        {
            public readonly List<string> Shown = new List<string>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Shown.Add(args[0] + "|" + args[1]);
                return method.ReturnType == typeof(Task<bool>) ? Task.FromResult(true) : Task.CompletedTask;
            }
        }
    }
}
