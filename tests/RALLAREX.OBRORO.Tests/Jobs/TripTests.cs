using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.ViewModels;
using RALLAREX.OBRORO.Tests.Core;
using SymeFen.Core.Interfaces;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Jobs
{
    /// <summary>
    /// On duty, the service offer, the trip and location (J4, J5, J6, J11)
    /// </summary>
    public class TripTests
    {
        [Fact]
        public void GoingOnAndOffDutySwitchesTheScreenAndTheRunningNotification()
        {
            using (var phone = new Phone())
            {
                phone.LogInForTheDay();
                phone.Do("tap Go Online");
                phone.WaitFor("ready to receive offers");
                Assert.Contains("[service started] AppIsRunningService", phone.Output);
                Assert.Contains("LanvaTo Driver Application: Driver application is running.", phone.Output);

                phone.Do("tap Go Offline");
                phone.WaitFor("cannot receive offers");
                Assert.Contains("[service stopped] AppIsRunningService", phone.Output);

                // the title bar's toggle does the same
                phone.Do("tap ToggleSvg");
                phone.WaitFor("ready to receive offers");
                phone.Do("tap ToggleSvg");
                phone.WaitFor("cannot receive offers");
                Assert.Equal(2, Count(phone.Output, "[service stopped] AppIsRunningService"));
                Assert.Equal(2, Count(phone.ServerLog, "NotPosted to Posted: Posted"));
                Assert.Equal(2, Count(phone.ServerLog, "Posted to NotPosted: NotPosted"));
            }
        }

        [Fact]
        public void AnOfferIsShownWithItsSoundTermsAndMapAndCanBeDeclinedOrAccepted()
        {
            using (var phone = new Phone())
            {
                phone.GoOnline();
                phone.Drop("1-service-offer");
                var offer = phone.WaitFor("Service Offer");
                Assert.Contains("North 12", offer);
                Assert.Contains("[Ann Rider]", offer);
                Assert.Matches(@"Due Time\n\| \d{1,2}:\d\d [AP]M", offer);
                Assert.Contains("[sound] SO1.wav", phone.Output);
                Assert.DoesNotContain("[notification", phone.Output.Replace("[notification 1003]", ""));

                Assert.Contains("Curb to curb. Help the rider", phone.Do("tap Run: 5001"));
                phone.Do("tap ic_close.svg");
                Assert.Contains("[intent] android.intent.action.VIEW geo:39.7817,-89.6501", phone.Do("tap 100 Main St"));

                phone.Do("tap Decline");
                phone.WaitFor("ready to receive offers");

                phone.Drop("1-service-offer");
                phone.WaitFor("Service Offer");
                phone.Do("tap Accept");
                phone.WaitFor("Vehicle Cleaning");
                Assert.Contains("{\"Response\":\"Decline\",\"VehicleTripID\":5001}", phone.ServerLog);
                Assert.Contains("{\"Response\":\"Accept\",\"VehicleTripID\":5001}", phone.ServerLog);
            }
        }

        [Fact]
        public void ATripRunsStopByStopToTheTripCompletePage()
        {
            using (var phone = new Phone())
            {
                phone.GoOnline();
                StartTrip(phone, "2-service-information");
                Assert.Contains("<< 1/2 >>", phone.Screen);
                Assert.Contains("800 Clinic Rd", phone.Do("swipe left"));
                Assert.Contains("100 Main St", phone.Do("swipe right"));
                Assert.Contains("[intent] android.intent.action.VIEW geo:39.7817,-89.6501", phone.Do("tap 100 Main St, Springfield"));
                Assert.Contains("Ring the bell twice", phone.Do("tap Ann Rider"));
                phone.Do("tap ic_close.svg");

                Arrive(phone);
                Assert.Contains("[Button (disabled): No Show 0:", phone.Screen);
                phone.Do("tap No Show");
                phone.WaitFor("[Button: No Show]", 40);
                phone.Do("tap No Show");
                phone.WaitFor("has been submitted");
                phone.Do("tap Dismiss This Message");
                phone.Drop("5-no-show-denied");
                phone.WaitFor("can't be");
                phone.Do("tap Go Back");
                phone.Do("tap No Show");
                phone.WaitFor("has been submitted");
                phone.Do("tap Dismiss This Message");
                phone.Drop("4-no-show-approved");
                phone.WaitFor("Confirm No Show");
                phone.Do("tap Confirm No Show");
                phone.WaitFor("This trip is complete.");
                Assert.Equal(2, Count(phone.ServerLog, "NoLoadRequest {\"PassengerTripStopID\":8001}"));
                Assert.Contains("{\"PassengerTripStopID\":8001,\"Event\":\"NoLoad\"", phone.ServerLog);
                phone.Do("tap Stay Online");
                phone.WaitFor("ready to receive offers");

                // a shared ride: stop 2 drops one rider off and picks the next one up
                StartTrip(phone, "8-service-information-shared-ride");
                Arrive(phone);
                phone.Do("tap Pick Up");
                phone.WaitFor("<< 2/3 >>");
                Arrive(phone);
                phone.Do("tap Drop Off");
                phone.Do("tap Pick Up");
                phone.WaitFor("<< 3/3 >>");
                Arrive(phone);
                phone.Do("tap Drop Off");
                phone.WaitFor("This trip is complete.");
                phone.Do("tap Go Offline");
                phone.WaitFor("cannot receive offers");
                Assert.Contains("[service stopped] AppIsRunningService", phone.Output);
                foreach (var sent in new[] { "8001,\"Event\":\"Load\"", "8002,\"Event\":\"UnLoad\"", "8011,\"Event\":\"Load\"", "8012,\"Event\":\"UnLoad\"", "7003,\"Event\":\"Depart\"" })
                {
                    Assert.Contains(sent, phone.ServerLog);
                }
            }
        }

        [Fact]
        public void LocationFixesReachTheServerAndTheCurrentStopsGeofenceArrives()
        {
            // a phone in Swedish, whose numbers take a comma and a minus sign of their own
            using (var phone = new Phone("sv_SE.UTF-8"))
            {
                phone.GoOnline();
                phone.Do("location 39.7 -89.6 10");
                StartTrip(phone, "2-service-information");

                // the second stop is not the current one
                phone.Do("location 39.7994 -89.6442 5");
                Assert.Contains("[Button: Arrive]", phone.Screen);
                phone.Do("location 39.7817 -89.6501 5");
                phone.WaitFor("Pick Up");
                Assert.Matches("CallOfferResponse re \\d+ {\"Response\":\"Accept\",\"VehicleTripID\":5001} at 39700000,-89600000", phone.ServerLog);
                Assert.Contains("{\"VehicleTripStopID\":7001,\"Event\":\"Auto_Arrive\"} at 39781700,-89650100", phone.ServerLog);
                Assert.DoesNotContain("7002,\"Event\":\"Auto_Arrive\"", phone.ServerLog);

                Assert.Contains("GPS not enabled", phone.Do("gps off"));
                Assert.DoesNotContain("GPS not enabled", phone.Do("gps on"));
            }
        }

        [Fact]
        public void WithoutTheLocationPermissionGoingOnlinePostsAndTheDisclosuresPermissionBringsTheFixes()
        {
            using (var phone = new Phone())
            {
                phone.Do("permission off");
                phone.GoOnline();
                StartTrip(phone, "2-service-information");

                phone.Do("sleep");
                phone.Do("resume");
                phone.WaitFor("LanvaTo will use location");
                phone.Do("permission on");
                phone.Do("tap Next");
                phone.Do("location 39.7817 -89.6501 5");
                phone.WaitFor("Pick Up");
                Assert.Contains("{\"VehicleTripStopID\":7001,\"Event\":\"Auto_Arrive\"} at 39781700,-89650100", phone.ServerLog);
            }
        }

        [Fact]
        public void AnUnansweredOfferTimesOutToThePostedScreenOnlyFromTheOfferScreen()
        {
            CoreTestApp.Start();
            var navigation = new Navigation();
            var dispatcher = new InlineDispatcher();
            Register<IRBNavigationService>(navigation);
            Register<IDispatcher>(dispatcher);

            foreach (var page in new[] { "CallOfferView", "MessagesView" })
            {
                var offerViewModel = new CallOfferViewModel();
                typeof(CallOfferViewModel).GetField("_timerTimeOut", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(offerViewModel, 100);
                navigation.CurrentPageKey = page;
                navigation.Pages.Clear();
                dispatcher.Ran.Reset();
                offerViewModel.CallOfferItem = Sample<IncomingCallOffer>("1-service-offer");
                Assert.False(offerViewModel.CallOfferExpired);

                Assert.True(dispatcher.Ran.Wait(TimeSpan.FromSeconds(10)));
                Assert.Null(offerViewModel.CallOfferItem);
                Assert.True(offerViewModel.CallOfferExpired);
                Assert.Equal(page == "CallOfferView" ? new[] { "PostedView" } : new string[0], navigation.Pages);
            }

            // a new offer gets its whole time, not what was left of the one before it
            var viewModel = new CallOfferViewModel();
            typeof(CallOfferViewModel).GetField("_timerTimeOut", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, 3000);
            viewModel.CallOfferItem = Sample<IncomingCallOffer>("1-service-offer");
            Thread.Sleep(2000);
            viewModel.CallOfferItem = Sample<IncomingCallOffer>("1-service-offer");
            Thread.Sleep(1500);
            Assert.NotNull(viewModel.CallOfferItem);
            viewModel.ResetViewModel();
        }

        [Fact]
        public void TheCurrentStopFollowsTheRidersAndAnApprovedNoShowDropsItsDropOff()
        {
            CoreTestApp.Start();
            var stored = Sample<IncomingCallInformation>("8-service-information-shared-ride");
            var trip = stored.Body.VehicleTrip;
            var stops = trip.VehicleTripStops;
            Assert.Equal(new[] { true, false, false }, stops.Select(s => s.IsCurrentStop));
            Assert.Equal(new[] { true, false, false }, stops.Select(s => s.CanArrive));

            stops[0].PassengerTripStopPUs[0].StopStatus = StopStatusType.Completed;
            trip.RefreshVehicleTripStopProperties();
            Assert.Equal(StopStatusType.Completed, stops[0].VtsStatus);
            Assert.Equal(new[] { false, true, false }, stops.Select(s => s.IsCurrentStop));
            Assert.Equal(new[] { true, true, false }, stops.Select(s => s.CanArrive));

            // the server sends the trip again: what the driver did is kept, and so is the call-out answer for the next stop
            stops[1].PassengerTripStopPUs[0].CallOutResponse = "Rider answered: coming out in 2 minutes.";
            var merged = stored.Merge(Sample<IncomingCallInformation>("8-service-information-shared-ride"));
            merged.Body.VehicleTrip.RefreshVehicleTripStopProperties();
            Assert.Equal(StopStatusType.Completed, merged.Body.VehicleTrip.VehicleTripStops[0].PassengerTripStopPUs[0].StopStatus);
            Assert.Equal("Rider answered: coming out in 2 minutes.", merged.Body.VehicleTrip.VehicleTripStops[1].PassengerTripStopPUs[0].CallOutResponse);
            Assert.Equal(7002, merged.Body.VehicleTrip.CurrentVehicleTripStopId);

            // Bob is a no-show: his drop-off and the stop left empty go
            var bob = merged.Body.VehicleTrip.VehicleTripStops[1].PassengerTripStopPUs[0];
            bob.NoShowApproved = true;
            bob.StopStatus = StopStatusType.Completed;
            merged.RemoveDropoffsAfterNoload(bob);
            Assert.Equal(new[] { 7001, 7002 }, merged.Body.VehicleTrip.VehicleTripStops.Select(s => s.VehicleTripStopID));
            Assert.False(merged.Body.VehicleTrip.Completed);
            merged.Body.VehicleTrip.VehicleTripStops[1].PassengerTripStopDOs[0].StopStatus = StopStatusType.Completed;
            merged.Body.VehicleTrip.RefreshVehicleTripStopProperties();
            Assert.True(merged.Body.VehicleTrip.Completed);

            // a stop whose riders are all done is done, whatever the stops before it
            var resent = Sample<IncomingCallInformation>("8-service-information-shared-ride").Body.VehicleTrip;
            resent.VehicleTripStops[2].PassengerTripStopDOs[0].StopStatus = StopStatusType.Completed;
            resent.RefreshVehicleTripStopProperties();
            Assert.Equal(StopStatusType.Completed, resent.VehicleTripStops[2].VtsStatus);
        }

        // Accepts the offer of sample 1 and receives the trip of the given sample
        static void StartTrip(Phone phone, string sample)
        {
            phone.Drop("1-service-offer");
            phone.WaitFor("Service Offer");
            phone.Do("tap Accept");
            phone.WaitFor("Vehicle Cleaning");
            phone.Do("tap Confirm");
            phone.Drop(sample);
            phone.WaitFor("Stop 1");
        }

        static void Arrive(Phone phone)
        {
            phone.Do("tap Arrive");
            phone.Do("tap Yes");
            var until = DateTime.UtcNow.AddSeconds(10);
            while (phone.Screen.Contains("[Button: Arrive]") && DateTime.UtcNow < until)
            {
                phone.Do("wait 0.2");
            }
        }

        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        // A sample packet with its times filled in
        static T Sample<T>(string name)
        {
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "samples", name + ".json"));
            return JsonConvert.DeserializeObject<T>(Regex.Replace(text, @"\{\{[^}]*\}\}", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")));
        }

        static void Register<T>(T instance) where T : class
        {
            if (SimpleIoc.Default.IsRegistered<T>())
            {
                SimpleIoc.Default.Unregister<T>();
            }

            SimpleIoc.Default.Register(() => instance);
        }

        class InlineDispatcher : IDispatcher
        {
            public readonly ManualResetEventSlim Ran = new ManualResetEventSlim();

            public void InvokeOnMainThread(Action callback)
            {
                callback();
                Ran.Set();
            }

            public void BeginInvokeOnMainThread(Action callback) => callback();
        }

        class Navigation : IRBNavigationService
        {
            public readonly List<string> Pages = new List<string>();

            public string CurrentPageKey { get; set; }

            public bool IsOnRootPage => false;

            public bool IsModalVisible => false;

            public void GoBack(string pageKey) { }

            public void GoBack() { }

            public void GotoRootView() { }

            public void NavigateTo(string pageKey) => Pages.Add(pageKey);

            public void NavigateTo(string pageKey, object parameter) => Pages.Add(pageKey);

            public void ShowModalDialog(string pageKey, object parameter = null) { }

            public Task DismissModalDialog() => Task.CompletedTask;

            public void ClearModalQueue() { }
        }
    }
}
