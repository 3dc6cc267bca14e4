using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RALLAREX.OBRORO.Tests.Jobs
{
    /// <summary>
    /// The program as a driver meets it: the dispatch server stand-in on a free loopback port and the phone (the Host,
    /// which launches the app from its manifest), each a process with its own data, driven by the Host's commands.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        static readonly string Bin = AppContext.BaseDirectory;

        readonly string _folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        readonly List<string> _output = new List<string>();
        readonly List<string> _serverOutput = new List<string>();
        readonly int _port = FreePort();
        Process _server;
        readonly Process _host;

        /// <param name="locale">The phone's language and region (e.g. sv_SE.UTF-8), else this machine's.</param>
        public Phone(string locale = null)
        {
            Directory.CreateDirectory(Inbox);
            File.Copy(Path.Combine(Bin, "drivers.json"), DriversFile);
            StartServer();
            _host = Start("Host.dll", $"--server {ServerUrl} --data \"{Path.Combine(_folder, "phone")}\"", _output, locale);
            WaitForOutput(0, line => line.StartsWith("+-"), 2);
        }

        public string ServerUrl => $"http://127.0.0.1:{_port}";

        public string Inbox => Path.Combine(_folder, "inbox");

        public string DriversFile => Path.Combine(_folder, "drivers.json");

        /// <summary>The phone's storage (its Documents folder holds the app's files).</summary>
        public string DataFolder => Path.Combine(_folder, "phone");

        public string ServerLog
        {
            get { lock (_serverOutput) return string.Join("\n", _serverOutput); }
        }

        /// <summary>All the phone printed so far.</summary>
        public string Output
        {
            get { lock (_output) return string.Join("\n", _output); }
        }

        /// <summary>The last screen the phone printed.</summary>
        public string Screen
        {
            get
            {
                lock (_output)
                {
                    var end = _output.FindLastIndex(line => line.StartsWith("+-"));
                    var start = _output.FindLastIndex(end - 1, line => line.StartsWith("+-"));
                    return string.Join("\n", _output.Skip(start + 1).Take(end - start - 1));
                }
            }
        }

        /// <summary>Sends one command and returns what the phone printed for it, its screen last.</summary>
        public string Do(string command)
        {
            int from;
            lock (_output) from = _output.Count;
            _host.StandardInput.WriteLine(command);
            var echo = WaitForOutput(from, line => line == "> " + command, 1);
            var end = WaitForOutput(echo, line => line.StartsWith("+-"), 2);
            lock (_output) return string.Join("\n", _output.Skip(echo).Take(end - echo + 1));
        }

        /// <summary>Lets time pass until the screen shows the text.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            WaitUntil(() => Screen.Contains(text), seconds);
            return Screen;
        }

        /// <summary>Lets time pass until the condition holds (e.g. a line in the phone's output or the server's log).</summary>
        public void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until) throw new TimeoutException($"not seen in time:\n{Output}\n--- server ---\n{ServerLog}");
                Do("wait 0.5");
            }
        }

        public void LogIn(string driverId = "1001", string pin = "123456")
        {
            Do($"type \"Driver ID\" {driverId}");
            Do($"type PIN {pin}");
            Do("tap Log In");
        }

        /// <summary>Logs in and passes the covid screening and vehicle inspection of the first log-in of the day.</summary>
        public void LogInForTheDay()
        {
            LogIn();
            WaitFor("[Button: AGREE]");
            Do("tap AGREE");
            WaitFor("[Button: Confirm]");
            Do("tap Confirm");
            WaitFor("[Button: Go Online]");
        }

        /// <summary>Logs in for the day and goes on duty.</summary>
        public void GoOnline()
        {
            LogInForTheDay();
            Do("tap Go Online");
            WaitFor("Go Offline");
        }

        /// <summary>Drops one of the server's sample packets into its inbox.</summary>
        public void Drop(string sample)
        {
            File.Copy(Path.Combine(Bin, "samples", sample + ".json"), Path.Combine(Inbox, sample + ".json"));
        }

        public void StopServer()
        {
            _server.Kill(true);
            _server.WaitForExit();
        }

        public void StartServer()
        {
            _server = Start("DispatchServer.dll", $"--port {_port} --drivers \"{DriversFile}\" --inbox \"{Inbox}\"", _serverOutput);
            WaitForOutput(_serverOutput, 0, line => line.StartsWith("inbox"), 1);
        }

        public void Dispose()
        {
            foreach (var process in new[] { _host, _server })
            {
                try { process.Kill(true); process.WaitForExit(); } catch (InvalidOperationException) { }
            }

            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        int WaitForOutput(int from, Func<string, bool> match, int count) => WaitForOutput(_output, from, match, count);

        // Index of the count-th line from `from` on that matches.
        static int WaitForOutput(List<string> output, int from, Func<string, bool> match, int count)
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            lock (output)
            {
                while (true)
                {
                    for (int i = from, seen = 0; i < output.Count; i++)
                    {
                        if (match(output[i]) && ++seen == count) return i;
                    }

                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(output, left))
                        throw new TimeoutException("no answer from the program:\n" + string.Join("\n", output.Skip(from)));
                }
            }
        }

        Process Start(string program, string arguments, List<string> output, string locale = null)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Bin, program)}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = _folder
            };
            if (locale != null) start.Environment["LC_ALL"] = locale;
            var process = Process.Start(start);
            DataReceivedEventHandler add = (s, e) =>
            {
                if (e.Data == null) return;
                lock (output)
                {
                    output.Add(e.Data);
                    Monitor.PulseAll(output);
                }
            };
            process.OutputDataReceived += add;
            process.ErrorDataReceived += add;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
