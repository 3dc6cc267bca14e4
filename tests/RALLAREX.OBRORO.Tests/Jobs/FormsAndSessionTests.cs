using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json.Linq;
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Core.Services;
using RALLAREX.OBRORO.Core.Helpers;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Api;
using RALLAREX.OBRORO.Core.Services.Api.Mocks;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Tests.Core;
using SymeFen.Core;
using SymeFen.Core.Logging;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Jobs
{
    public class FormsAndSessionTests
    {
        [Fact]
        public void FormsShowWhereTheCodeCallsForThemAndTheirButtonsDoTheirPart()
        {
            using (var phone = new Phone())
            {
                // the covid screening is due at the first log-in of the day
                phone.LogIn();
                phone.WaitFor("AGREE");
                Assert.Contains("CONFIRMATION: ARE YOU SURE", phone.Do("tap NOTIFY US"));
                var back = phone.Do("tap CANCEL");
                Assert.Contains("AGREE", back);
                Assert.DoesNotContain("CONFIRMATION", back);
                Assert.Contains("Daily Vehicle Inspection", phone.Do("tap AGREE"));
                Assert.DoesNotContain("-- modal --", phone.Do("tap Confirm"));

                // the location disclosure on resuming while on duty without the location permission
                phone.Do("tap Go Online");
                phone.WaitFor("Go Offline");
                phone.Do("permission off");
                phone.Do("sleep");
                phone.Do("resume");
                phone.WaitFor("Read Our Privacy Policy");
                Assert.Contains("Always On Location Required", phone.Do("tap Next"));
                Assert.Contains("Read Our Privacy Policy", phone.Do("tap Cancel"));
                phone.Do("permission on");
                Assert.DoesNotContain("-- modal --", phone.Do("tap Next"));
                phone.Do("permission off");
                phone.Do("sleep");
                phone.Do("resume");
                phone.WaitFor("Read Our Privacy Policy");
                phone.Do("tap Cancel");
                phone.WaitFor("Go Online");
                Assert.Contains("Posted to NotPosted", phone.ServerLog);

                // the vehicle cleaning confirmation after accepting an offer
                phone.Do("permission on");
                phone.Do("tap Go Online");
                phone.WaitFor("Go Offline");
                phone.Drop("1-service-offer");
                phone.WaitFor("Accept");
                Assert.Contains("Vehicle Cleaning", phone.Do("tap Accept"));
                Assert.Contains("Loading trip information", phone.Do("tap Confirm"));
            }

            using (var phone = new Phone())
            {
                // notifying dispatch sends the warning and logs out
                phone.LogIn();
                phone.WaitFor("AGREE");
                phone.Do("tap NOTIFY US");
                phone.Do("tap NOTIFY US");
                phone.WaitFor("LanvaTo Notified");
                Assert.Contains("/SendMsg 1001 MessageToDispatch {\"MessageType\":\"DRIVER\",\"Message\":\"**WARNING**", phone.ServerLog);
                phone.Do("tap OK");
                phone.WaitFor("Entry Driver ID");
            }
        }

        [Fact]
        public void SessionPinPromptIsScheduledAtHalfTheSessionTheServerGave()
        {
            using (var phone = new Phone())
            {
                var drivers = JObject.Parse(File.ReadAllText(phone.DriversFile));
                drivers["Drivers"][0]["SessionHours"] = 3;
                File.WriteAllText(phone.DriversFile, drivers.ToString());

                var loggedIn = DateTime.UtcNow;
                phone.LogIn();
                phone.WaitFor("Go Online");

                var scheduled = Regex.Match(ReadPhoneFile(phone, "appcenter.log"), "Prompt password scheduled.*\"DateTimeUtc\":\"([^\"]+)\"");
                Assert.True(scheduled.Success);
                // written in the phone's culture, which the phone takes from this process
                var at = DateTime.Parse(scheduled.Groups[1].Value, CultureInfo.CurrentCulture);
                Assert.InRange(at, loggedIn.AddHours(1.5).AddMinutes(-1), loggedIn.AddHours(1.5).AddMinutes(1));
            }
        }

        [Fact]
        public void AdmissionAsksForTheUpdateOrSendsToTheNewApp()
        {
            using (var phone = new Phone())
            {
                phone.LogIn("1003", "333333");
                phone.WaitFor("You are running an older version of the application.");
                var update = phone.Do("tap Update Now");
                Assert.Contains("[intent] android.intent.action.VIEW https://apps.example/obroro/update", update);
                Assert.DoesNotContain("older version", phone.Screen);
            }

            using (var phone = new Phone())
            {
                phone.LogIn("1004", "444444");
                phone.WaitFor("Get Driving with Our New App");
                Assert.Contains("Get the App", phone.Do("back"));
                Assert.Contains("[intent] android.intent.action.VIEW https://apps.example/new-driver-app", phone.Do("tap Get the App"));
                Assert.DoesNotContain("/Signin", phone.ServerLog);
            }
        }

        [Fact]
        public async Task MockModeServesTheOfferAndTheTripToThePacketCheck()
        {
            CoreTestApp.Start();
            Assert.False(SimpleIoc.Default.GetInstance<ConfigService>().MockServiceRun);

            // as the app registers them when MockServiceRun is set, and as the mock admission leaves the settings
            var dispatcher = !SimpleIoc.Default.IsRegistered<IDispatcher>();
            if (dispatcher)
            {
                SimpleIoc.Default.Register<IDispatcher>(() => new InlineDispatcher());
            }

            SimpleIoc.Default.Register<ICheckPacketApiService, MockCheckPacketApiService>();
            var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
            var (url, fromServer, token, state, completed) = (settings.ApiUrl, settings.IsApiUrlFromServer, settings.AdmissionToken, settings.ObroroState, settings.LastCompletedVehicleRunId);
            settings.SetApiUrl("", true);
            settings.AdmissionToken = "TEST_TOKEN";
            settings.ObroroState = StateChangeType.NotPosted;
            settings.LastCompletedVehicleRunId = 4001;

            var messaging = SimpleIoc.Default.GetInstance<MessagingService>();
            var offer = new TaskCompletionSource<IncomingCallOffer>(TaskCreationOptions.RunContinuationsAsynchronously);
            var trip = new TaskCompletionSource<IncomingCallInformation>(TaskCreationOptions.RunContinuationsAsynchronously);
            messaging.Register<CallOfferReceivedMessage>(this, m => offer.TrySetResult(m.CallOffer));
            messaging.Register<CallInformationReceivedMessage>(this, m => trip.TrySetResult(m.CallInformation));
            var checkService = SimpleIoc.Default.GetInstance<CheckForPacketService>();
            try
            {
                MockCheckPacketManager.Instance.ReceiveMockServiceOffer = true;
                checkService.StartCheckForPacketThread();
                Assert.Equal(4001, (await offer.Task.WaitAsync(TimeSpan.FromSeconds(10))).Body.VehicleTripID);

                MockCheckPacketManager.Instance.ReceiveMockServiceInformation = true;
                Assert.Equal(4001, (await trip.Task.WaitAsync(TimeSpan.FromSeconds(15))).Body.VehicleTrip.VehicleTripID);
            }
            finally
            {
                checkService.StopCheckForPacketThread();
                messaging.Unregister<CallOfferReceivedMessage>(this);
                messaging.Unregister<CallInformationReceivedMessage>(this);
                SimpleIoc.Default.Unregister<ICheckPacketApiService>();
                if (dispatcher)
                {
                    SimpleIoc.Default.Unregister<IDispatcher>();
                }

                settings.SetApiUrl(url, fromServer);
                settings.AdmissionToken = token;
                settings.ObroroState = state;
                settings.LastCompletedVehicleRunId = completed;
            }
        }

        [Fact]
        public void TraceEntriesAndAnalyticsEventsReachTheirLogs()
        {
            using (var phone = new Phone())
            {
                phone.LogIn();
                phone.WaitFor("Go Online");
                Assert.Contains("\tInformation\t", ReadPhoneFile(phone, ".config/.isolated-storage/RALLAREX/OBRORO/log.db"));
                Assert.Contains("Access Granted for 1001", ReadPhoneFile(phone, ".config/.isolated-storage/RALLAREX/OBRORO/log.db"));
                Assert.Contains(" event LoginCommand ", ReadPhoneFile(phone, "appcenter.log"));
            }
        }

        [Fact]
        public void CovidScreeningIsDueOncePerDay()
        {
            CoreTestApp.Start();
            var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
            var last = settings.LastCovidCheck;
            try
            {
                settings.LastCovidCheck = DateTime.Now.Date.AddMinutes(-1);
                Assert.True(new CovidHelper().CovidCheckIsExpired());
                new CovidHelper().UpdateLastCovidCheck();
                Assert.False(new CovidHelper().CovidCheckIsExpired());
                settings.LastCovidCheck = DateTime.Now.Date;
                Assert.False(new CovidHelper().CovidCheckIsExpired());
            }
            finally
            {
                settings.LastCovidCheck = last;
            }
        }

        [Fact]
        public void PinPromptShowsWhenDueOutOfServiceAndSchedulesTheNextAtHalfWhatIsLeft()
        {
            CoreTestApp.Start();
            var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
            var prompt = new PromptDialog();
            if (SimpleIoc.Default.IsRegistered<IPromptPasswordDialogService>())
            {
                SimpleIoc.Default.Unregister<IPromptPasswordDialogService>();
            }

            SimpleIoc.Default.Register<IPromptPasswordDialogService>(() => prompt);
            var state = settings.ObroroState;
            var due = typeof(PromptPasswordService).GetField("_promptPasswordDateTime", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                // under an hour left: no prompt
                var service = new PromptPasswordService();
                service.StartSession(0.99);
                Assert.Null(due.GetValue(service));

                service.StartSession(4);
                Assert.InRange((DateTime)due.GetValue(service), DateTime.UtcNow.AddHours(2).AddMinutes(-1), DateTime.UtcNow.AddHours(2));
                settings.ObroroState = StateChangeType.NotPosted;
                service.CheckAndHandlePromptPassword();
                Assert.Equal(0, prompt.Shown);

                // due, but not in the middle of a trip
                due.SetValue(service, DateTime.UtcNow.AddSeconds(-1));
                settings.ObroroState = StateChangeType.InService;
                service.CheckAndHandlePromptPassword();
                Assert.Equal(0, prompt.Shown);

                settings.ObroroState = StateChangeType.Posted;
                service.CheckAndHandlePromptPassword();
                Assert.Equal(1, prompt.Shown);
                Assert.InRange((DateTime)due.GetValue(service), DateTime.UtcNow.AddHours(2).AddMinutes(-1), DateTime.UtcNow.AddHours(2));
                service.CheckAndHandlePromptPassword();
                Assert.Equal(1, prompt.Shown);
            }
            finally
            {
                settings.ObroroState = state;
                SimpleIoc.Default.Unregister<IPromptPasswordDialogService>();
            }
        }

        [Fact]
        public void LogFileKeepsItsNewerHalfPastTheCap()
        {
            CoreTestApp.Start();
            var writer = new TextEventLogWriter("RALLAREX/OBRORO/capped-log.db", 2000);
            writer.DeleteLog();
            for (var i = 0; i < 100; i++)
            {
                writer.WriteEntryToLog(new EventLogEntry { Message = "entry " + i, EventLogEntryType = EventLogEntryType.Information, EventData = "" });
                Assert.InRange(writer.LogFileSize, 1, 2000);
            }

            var lines = System.Text.Encoding.UTF8.GetString(writer.ReadLogData()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.All(lines, line => Assert.Matches(@"^\d{4}-\d\d-\d\dT[^\t]+\tInformation\t[^\t]+\tentry \d+\t$", line));
            Assert.EndsWith("entry 99\t", lines.Last());
            Assert.DoesNotContain(lines, line => line.Contains("\tentry 0\t"));
            writer.DeleteLog();
        }

        // The app's files in the phone's Documents folder, read while the app may be writing them.
        internal static string ReadPhoneFile(Phone phone, string path)
        {
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (var stream = new FileStream(Path.Combine(phone.DataFolder, "Documents", path), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (IOException) when (tries < 20)
                {
                    Thread.Sleep(100);
                }
            }
        }

        class InlineDispatcher : IDispatcher
        {
            public void InvokeOnMainThread(Action callback) => callback();

            public void BeginInvokeOnMainThread(Action callback) => callback();
        }

        class PromptDialog : IPromptPasswordDialogService
        {
            public int Shown;

            public void ShowPromptPassword() => Shown++;

            public void HidePromptPassword()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
