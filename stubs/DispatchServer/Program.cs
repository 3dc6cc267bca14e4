// Stands in for the dispatch API the driver app talks to over HTTP: a plain server on 127.0.0.1 that admits and
// signs in the drivers listed in a JSON file, echoes state changes, stores PIN changes, hands out the packets
// dropped into an inbox folder at /CheckForPacket and acknowledges every other packet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DispatchServer
{
    internal static class Program
    {
        // Signs the admission tokens, so a token stays good across a restart of the server.
        private const string TokenSecret = "dispatch-stand-in";

        // How long a /CheckForPacket call waits for an inbox file before it answers NoMessage.
        private const int HoldSeconds = 20;

        private static readonly string[] AckedParts =
        {
            "/SendAck", "/SendCallOfferResponse", "/SendMsgResponse", "/SendMsg", "/RequestNoLoad",
            "/RequestCallOut", "/ProcessPtsEvent", "/ProcessVtsEvent", "/LogException"
        };

        private static readonly object _lock = new object();
        private static readonly Dictionary<string, int> _tripCounts = new Dictionary<string, int>();
        private static readonly HashSet<string> _signedOut = new HashSet<string>();
        private static string _driversPath;
        private static string _inbox;
        private static string _baseUrl;
        private static int _packetId;

        private static async Task Main(string[] args)
        {
            var port = 5080;
            _driversPath = Path.Combine(AppContext.BaseDirectory, "drivers.json");
            _inbox = Path.Combine(AppContext.BaseDirectory, "inbox");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--drivers": _driversPath = Path.GetFullPath(args[i + 1]); break;
                    case "--inbox": _inbox = Path.GetFullPath(args[i + 1]); break;
                    default: Console.Error.WriteLine("usage: DispatchServer [--port <n>] [--drivers <file>] [--inbox <folder>]"); return;
                }
            }

            Directory.CreateDirectory(_inbox);
            LoadDrivers();
            _baseUrl = $"http://127.0.0.1:{port}";
            var listener = new HttpListener();
            listener.Prefixes.Add(_baseUrl + "/");
            listener.Start();
            Console.WriteLine($"Dispatch server at {_baseUrl}");
            Console.WriteLine($"drivers: {_driversPath}");
            Console.WriteLine($"inbox:   {_inbox}");

            while (true)
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Regex.Replace(request.Url.AbsolutePath, "/+", "/");
            var driver = "-";
            var type = "-";
            var summary = "";
            var status = 200;
            string answer = "";
            try
            {
                var packet = ReadPacket(request);
                type = (string)packet.SelectToken("Metadata.Type") ?? "-";
                var body = packet["Body"] as JObject ?? new JObject();

                if (path.EndsWith("/AdmissionControl/CheckObroroAdmission"))
                {
                    driver = (string)body["Serial"] ?? "-";
                    answer = Admission(driver, packet, out summary);
                }
                else
                {
                    var token = request.Headers["AdmissionToken"];
                    driver = DriverOfToken(token);
                    if (driver == null)
                    {
                        driver = string.IsNullOrEmpty(token) ? "-" : token.Split('.')[0] + "?";
                        status = 401;
                        summary = "token unknown or expired";
                    }
                    else if (path.EndsWith("/Signin"))
                        answer = Signin(driver, body, packet, out summary);
                    else if (path.EndsWith("/RequestStateChange"))
                        answer = StateChange(driver, body, packet, out summary);
                    else if (path.EndsWith("/ChangeDriverPin"))
                        answer = ChangePin(driver, body, packet, out summary);
                    else if (path.EndsWith("/CheckForPacket"))
                        answer = CheckForPacket(driver, out type, out summary);
                    else if (AckedParts.Any(p => path.EndsWith(p)))
                        summary = Shorten((packet.SelectToken("Envelope.IRTPacketID") is JToken irt && (int)irt != 0 ? $"re {irt} " : "") + body.ToString(Formatting.None));
                    else
                    {
                        status = 404;
                        summary = "no such packet";
                    }
                }
            }
            catch (Exception ex)
            {
                status = 400;
                answer = "";
                summary = ex.Message;
            }

            var gps = request.Headers["GPSLock"] == "True" ? $" at {request.Headers["Latitude"]},{request.Headers["Longitude"]}" : "";
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {path} {driver} {type} {summary}{gps} -> {status}");
            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} answer to {path} not delivered: {ex.Message}");
            }
        }

        private static string Admission(string driverId, JObject request, out string summary)
        {
            var drivers = LoadDrivers();
            var driver = FindDriver(drivers, driverId);
            var status = driver == null ? "AdmissionDenied" : (string)driver["Admission"] ?? "AdmissionGranted";
            var body = new JObject { ["Response"] = status };
            if (status == "AdmissionGranted")
            {
                body["AdmissionToken"] = MakeToken(driverId, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                body["OBROROCode"] = (string)driver["ObroroCode"] ?? "OBRORO-" + driverId;
                body["URI"] = _baseUrl;
                body["EncryptionKey"] = (string)drivers["EncryptionKey"];
                body["SecSessionMaxLengthHours"] = SessionHours(driver);
            }
            else if (driver != null)
            {
                body["URI"] = (string)driver["Link"];
            }
            summary = $"IMEI {request.SelectToken("Body.IMEI")}: {status}";
            return Answer("AdmissionControlResponse", request, body);
        }

        private static string Signin(string driverId, JObject body, JObject request, out string summary)
        {
            var driver = FindDriver(LoadDrivers(), driverId);
            var granted = (string)body["DriverCode"] == driverId && (string)body["PIN"] == (string)driver["Pin"];
            if (granted)
            {
                lock (_lock) _signedOut.Remove(driverId);
            }
            summary = granted ? "PIN ok: AccessGranted" : $"PIN wrong or driver {body["DriverCode"]} not the admitted one: AccessDenied";
            return Answer("SigninResponse", request, new JObject
            {
                ["Response"] = granted ? "AccessGranted" : "AccessDenied",
                ["ContextCode"] = granted ? "CTX-" + driverId : null,
                ["AssignedTripCount"] = TripCount(driverId)
            });
        }

        private static string StateChange(string driverId, JObject body, JObject request, out string summary)
        {
            var driver = FindDriver(LoadDrivers(), driverId);
            var newState = (string)body["NewState"];
            if ((bool?)driver["MustChangePin"] == true && newState != "SignedOut")
            {
                newState = "PINChange";
            }
            lock (_lock)
            {
                if (newState == "SignedOut") _signedOut.Add(driverId);
            }
            summary = $"{body["CurrentState"]} to {body["NewState"]}: {newState}";
            return Answer("StateChangeResponse", request, new JObject
            {
                ["NewState"] = newState,
                ["Force"] = false,
                ["AssignedTripCount"] = TripCount(driverId)
            });
        }

        private static string ChangePin(string driverId, JObject body, JObject request, out string summary)
        {
            string failReason = null;
            lock (_lock)
            {
                var drivers = LoadDrivers();
                var driver = FindDriver(drivers, driverId);
                var newPin = (string)body["NewPIN"] ?? "";
                if ((string)body["PIN"] != (string)driver["Pin"])
                    failReason = "The current PIN is not correct.";
                else if (newPin != (string)body["NewPIN2"])
                    failReason = "The new PINs do not match.";
                else if (newPin.Length < 6 || !newPin.All(char.IsDigit))
                    failReason = "The new PIN must have at least 6 digits.";
                else if (newPin == (string)driver["Pin"])
                    failReason = "The new PIN must differ from the current one.";
                else
                {
                    driver["Pin"] = newPin;
                    driver["MustChangePin"] = false;
                    File.WriteAllText(_driversPath, drivers.ToString(Formatting.Indented));
                }
            }
            summary = failReason == null ? "new PIN stored: Success" : "Fail: " + failReason;
            return Answer("ChangePINResponse", request, new JObject
            {
                ["Response"] = failReason == null ? "Success" : "Fail",
                ["FailReason"] = failReason,
                ["AssignedTripCount"] = TripCount(driverId).ToString()
            });
        }

        /// <summary>
        /// Waits up to <see cref="HoldSeconds"/> for a file in the inbox, hands out the first by name and removes it.
        /// </summary>
        private static string CheckForPacket(string driverId, out string type, out string summary)
        {
            var until = DateTime.UtcNow.AddSeconds(HoldSeconds);
            while (DateTime.UtcNow < until)
            {
                lock (_lock)
                {
                    if (_signedOut.Contains(driverId))
                        break;

                    foreach (var file in Directory.GetFiles(_inbox, "*.json").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
                    {
                        JObject packet;
                        try
                        {
                            packet = JObject.Parse(FillTimes(File.ReadAllText(file)));
                            if (packet.SelectToken("Metadata.Type") == null)
                                throw new JsonException("no Metadata.Type");
                        }
                        catch (IOException)
                        {
                            continue; // still being written
                        }
                        catch (JsonException ex)
                        {
                            File.Move(file, file + ".bad", true);
                            Console.WriteLine($"{DateTime.Now:HH:mm:ss} inbox {Path.GetFileName(file)} is no packet ({ex.Message}), renamed to .bad");
                            continue;
                        }
                        File.Delete(file);

                        type = (string)packet.SelectToken("Metadata.Type");
                        var envelope = packet["Envelope"] as JObject ?? new JObject();
                        envelope["PacketID"] = Interlocked.Increment(ref _packetId);
                        var count = packet.SelectToken("Body.AssignedTripCount");
                        if (count != null && type != "CallInformation")
                            _tripCounts[driverId] = (int)count;
                        summary = $"{Path.GetFileName(file)} as packet {envelope["PacketID"]}";
                        return new JObject { ["Metadata"] = packet["Metadata"], ["Envelope"] = envelope, ["Body"] = packet["Body"] }.ToString(Formatting.None);
                    }
                }
                Thread.Sleep(250);
            }
            type = "NoMessage";
            summary = "inbox empty";
            return Answer("NoMessage", null, new JObject { ["AssignedTripCount"] = TripCount(driverId) });
        }

        /// <summary>
        /// Replaces {{now}}, {{now+20m}}, {{now-1h}} (UTC, ISO 8601) and {{now+20m|h:mm tt}} (local time in that format).
        /// </summary>
        private static string FillTimes(string text)
        {
            return Regex.Replace(text, @"\{\{now(?:([+-]\d+)([smh]))?(?:\|([^}]*))?\}\}", m =>
            {
                var time = DateTime.UtcNow;
                if (m.Groups[1].Success)
                {
                    var amount = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    time = m.Groups[2].Value == "s" ? time.AddSeconds(amount) : m.Groups[2].Value == "m" ? time.AddMinutes(amount) : time.AddHours(amount);
                }
                return m.Groups[3].Success
                    ? time.ToLocalTime().ToString(m.Groups[3].Value, CultureInfo.InvariantCulture)
                    : time.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            });
        }

        private static string Answer(string type, JObject request, JObject body)
        {
            return new JObject
            {
                ["Metadata"] = new JObject { ["Type"] = type, ["Version"] = "1.0", ["Priority"] = "Normal" },
                ["Envelope"] = new JObject
                {
                    ["PacketID"] = Interlocked.Increment(ref _packetId),
                    ["IRTPacketID"] = request?.SelectToken("Envelope.PacketID") ?? 0
                },
                ["Body"] = body
            }.ToString(Formatting.None);
        }

        private static JObject ReadPacket(HttpListenerRequest request)
        {
            if (!request.HasEntityBody)
                return new JObject();
            var stream = request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }

        private static JObject LoadDrivers()
        {
            lock (_lock)
            {
                return JObject.Parse(File.ReadAllText(_driversPath));
            }
        }

        private static JObject FindDriver(JObject drivers, string driverId)
        {
            return drivers["Drivers"]?.OfType<JObject>().FirstOrDefault(d => (string)d["DriverId"] == driverId);
        }

        private static double SessionHours(JObject driver)
        {
            return (double?)driver["SessionHours"] ?? 12;
        }

        private static int TripCount(string driverId)
        {
            lock (_lock)
            {
                return _tripCounts.TryGetValue(driverId, out var count) ? count : 0;
            }
        }

        private static string MakeToken(string driverId, long issued)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(TokenSecret)))
            {
                var signature = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{driverId}.{issued}")));
                return $"{driverId}.{issued}.{signature.Substring(0, 20)}";
            }
        }

        /// <summary>
        /// The driver a token was issued to, or null when the token is not one of ours, its driver is gone
        /// from the drivers file or its session is over.
        /// </summary>
        private static string DriverOfToken(string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length != 3 || !long.TryParse(parts[1], out var issued) || MakeToken(parts[0], issued) != token)
                return null;
            var driver = FindDriver(LoadDrivers(), parts[0]);
            if (driver == null || DateTimeOffset.FromUnixTimeSeconds(issued).AddHours(SessionHours(driver)) < DateTimeOffset.UtcNow)
                return null;
            return parts[0];
        }

        private static string Shorten(string text)
        {
            return text.Length > 100 ? text.Substring(0, 100) + "…" : text;
        }
    }
}
