using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Jobs
{
    /// <summary>
    /// Logging in (J2), the PIN change the server asks for (J3), the menu and logging out (J8), and the logout a 401
    /// brings (J13's part).
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void LoginShowsEachErrorThenReachesNotPostedWithTheThreadsRunning()
        {
            using (var phone = new Phone())
            {
                phone.Do("tap Log In");
                phone.WaitFor("Please enter your driver ID and PIN.");
                phone.Do("tap OK");

                phone.LogIn("1001", "111111");
                phone.WaitFor("The driver ID or PIN is incorrect.");
                phone.Do("tap OK");

                phone.LogIn("9999", "111111");
                phone.WaitFor("Device Not Authorized");
                Assert.Matches(@"\[intent\] android.intent.action.VIEW https://helpdesk\.example/\S*customfield_10124=9999\S*customfield_10184=\S+", phone.Do("tap Driver Support"));
                phone.Do("tap ic_close.svg");

                phone.LogIn("1003", "333333");
                phone.WaitFor("You are running an older version of the application.");
                phone.Do("tap ic_close.svg");

                // while the app retries the unreachable server the screen keeps answering
                phone.StopServer();
                var slowest = TimeSpan.Zero;
                foreach (var command in new[] { "type \"Driver ID\" 1001", "type PIN 123456", "tap Log In" }.Concat(Enumerable.Repeat("screen", 100)))
                {
                    if (phone.Screen.Contains("Unable to reach the server.")) break;
                    var clock = Stopwatch.StartNew();
                    phone.Do(command);
                    slowest = clock.Elapsed > slowest ? clock.Elapsed : slowest;
                }
                phone.WaitFor("Unable to reach the server.");
                Assert.True(slowest < TimeSpan.FromSeconds(1.5), $"the screen took {slowest} to answer");
                phone.Do("tap OK");
                phone.StartServer();

                // After the failures above the app still asks this server, not the one built in
                phone.LogIn();
                phone.WaitFor("You are offline and");
                phone.WaitFor("I affirm to the best of my knowledge:");
                Assert.Contains("PIN ok: AccessGranted", phone.ServerLog);
                phone.WaitUntil(() => phone.ServerLog.Contains("GET /CheckForPacket 1001 NoMessage"), 40);
            }
        }

        [Fact]
        public void PinChangeIsAskedForRefusedWhenBadAndTakenByTheNextLogin()
        {
            using (var phone = new Phone())
            {
                phone.LogIn("1002", "222222");
                phone.WaitFor("Update your PIN");

                phone.Do("type \"Old PIN\" 222222");
                phone.Do("type \"New PIN\" 123");
                phone.Do("type \"Re-enter New PIN\" 123");
                phone.Do("tap Update PIN");
                phone.WaitFor("The new PIN must have at least 6 digits.");
                phone.Do("tap OK");
                phone.Do("type \"New PIN\" 654321");
                phone.Do("type \"Re-enter New PIN\" 654320");
                phone.Do("tap Update PIN");
                phone.WaitFor("The new PINs do not match.");
                phone.Do("tap OK");
                phone.Do("type \"Re-enter New PIN\" 654321");
                phone.Do("tap Update PIN");
                phone.WaitFor("You are offline and");
                Assert.Contains("new PIN stored: Success", phone.ServerLog);

                phone.WaitFor("[Button: AGREE]");
                phone.Do("tap AGREE");
                phone.Do("tap Confirm");
                phone.Do("tap Menu");
                phone.Do("tap icon_logout.svg");
                phone.LogIn("1002", "222222");
                phone.WaitFor("The driver ID or PIN is incorrect.");
                phone.Do("tap OK");
                phone.LogIn("1002", "654321");
                phone.WaitFor("You are offline and");
                Assert.DoesNotContain("I affirm", phone.Screen); // screened once a day
            }
        }

        [Fact]
        public void MenuReportsOpensLinksAndLogsOutStoppingThePolling()
        {
            using (var phone = new Phone())
            {
                phone.LogInForTheDay();

                Assert.Contains("OBRORO:  OBRORO-17", phone.Do("tap Menu"));
                phone.Do("tap icon_rtt.svg");
                phone.WaitFor("Your request to talk has been sent to dispatch.");
                phone.Do("tap OK");

                phone.Do("tap Menu");
                phone.Do("tap icon_report_incident.svg");
                Assert.Contains("[intent] android.intent.action.VIEW https://www.fleetvendor.example/driver_reporting/", phone.Do("tap Yes"));
                phone.Do("tap icon_report_incident.svg");
                Assert.Contains("Are you sure you want to submit this incident?", phone.Do("tap No"));
                phone.Do("tap Yes");
                phone.WaitFor("Your incident report has been sent to dispatch.");
                phone.Do("tap OK");
                Assert.Contains("\"MessageType\":\"RTT\"", phone.ServerLog);
                Assert.Contains("\"MessageType\":\"INCIDENT\"", phone.ServerLog);

                phone.Do("tap Menu");
                Assert.Contains("[intent] android.intent.action.VIEW https://www.fleetvendor.example/privacy-policy/", phone.Do("tap Privacy Policy"));

                phone.Do("tap icon_logout.svg");
                phone.WaitFor("[Button: Log In]");
                phone.WaitUntil(() => phone.ServerLog.Contains("NotPosted to SignedOut: SignedOut"), 40);
                Thread.Sleep(3000);
                var polls = Regex.Matches(phone.ServerLog, "/CheckForPacket").Count;
                Thread.Sleep(5000);
                Assert.Equal(polls, Regex.Matches(phone.ServerLog, "/CheckForPacket").Count);

                Assert.Contains("[intent] android.intent.action.VIEW https://driver-support.example/", phone.Do("tap Open Driver Support"));
                Assert.Contains("[intent] android.intent.action.VIEW https://www.ride-service.example/saferide-guidelines/", phone.Do("tap SafeRide Guidelines"));
            }
        }

        [Fact]
        public void AnExpiredSessionLogsTheDriverOut()
        {
            using (var phone = new Phone())
            {
                var drivers = JObject.Parse(File.ReadAllText(phone.DriversFile));
                drivers["Drivers"].First(d => (string)d["DriverId"] == "1001")["SessionHours"] = 0.003;
                File.WriteAllText(phone.DriversFile, drivers.ToString());

                phone.LogInForTheDay();
                phone.WaitFor("Your login has expired. Please sign in again.", 60);
                Assert.Contains("token unknown or expired -> 401", phone.ServerLog);
                phone.Do("tap Ok");
                phone.WaitFor("[Button: Log In]");
            }
        }
    }
}
