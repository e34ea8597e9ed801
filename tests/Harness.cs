/*
 * Supplies the process harness all tests share. Program starts a built project with dotnet,
 * collects its standard output and error into one buffer, and lets tests wait on that buffer by
 * regex or by mark. Server runs the Backend on a free loopback port with its own copy of a show
 * file and points App.BackendUrl at it. Device is a fresh data folder whose SQLite database can be
 * seeded, and Phone runs the Phone project on a Device and drives it through standard input.
 * Parallel tests are turned off for the assembly because App.BackendUrl is one static setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using SQLite;
using TVCompetition.Data;
using TVCompetition.Models;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TVCompetition.Tests
{
    // A program of the solution run as a child process, its output kept for the test to read.
    public abstract class Program : IDisposable
    {
        /// <summary>
        /// Holds the lines of both streams in arrival order; the data handlers run on other
        /// threads, so every append and read takes the lock on this builder.
        /// </summary>
        readonly StringBuilder _output = new StringBuilder();
        protected Process Process;

        /// <summary>
        /// Walks up from the test's output folder to the folder holding TVCompetition.sln, reusing
        /// the test build's configuration and framework folder names; a base directory ending in
        /// bin/Release/X gives stubs/Phone/bin/Release/X/Phone.dll.
        /// </summary>
        protected static string Built(string project)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            var framework = dir.Name;
            var configuration = dir.Parent.Name;
            while (!File.Exists(Path.Combine(dir.FullName, "TVCompetition.sln")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", project, "bin", configuration, framework, project + ".dll");
        }

        /// <summary>
        /// Runs dotnet on the dll with all three standard streams redirected; dataHome reaches the
        /// child as XDG_DATA_HOME, which is how a Device's folder is passed to the Phone process.
        /// </summary>
        protected void Start(string dll, string arguments, string dataHome = null)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            if (dataHome != null)
            {
                info.Environment["XDG_DATA_HOME"] = dataHome;
            }
            Process = Process.Start(info);
            // Handlers are attached before asynchronous reading begins, so no line printed early
            // is lost; a null e.Data at stream end still appends an empty line.
            Process.OutputDataReceived += (s, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            Process.ErrorDataReceived += (s, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        /// <summary>
        /// A mark is a character offset into the buffer; passing one from before an action limits
        /// later searches to what came after it.
        /// </summary>
        public int Mark
        {
            get { lock (_output) { return _output.Length; } }
        }

        public string Since(int mark)
        {
            lock (_output) { return _output.ToString(mark, _output.Length - mark); }
        }

        // Waits for the pattern in what the program prints from the mark on; returns the match.
        public Match WaitForLine(string pattern, int mark = 0, int seconds = 30)
        {
            // Checks every 200 ms until the deadline, matching the regex against all text since
            // the mark; on timeout the exception message carries everything printed since that
            // mark.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
            {
                var match = Regex.Match(Since(mark), pattern);
                if (match.Success)
                {
                    return match;
                }
                Thread.Sleep(200);
            }
            throw new XunitException($"'{pattern}' never came; it printed:\n{Since(mark)}");
        }

        /// <summary>
        /// Reports whether the process exited within the given number of seconds.
        /// </summary>
        public bool Ends(int seconds = 10) => Process.WaitForExit(seconds * 1000);

        /// <summary>
        /// Kills the whole process tree only if it is still running, then waits, so a second
        /// Dispose after an explicit one just returns.
        /// </summary>
        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill(true);
            }
            Process.WaitForExit();
        }
    }

    // The server stand-in on a free port of 127.0.0.1, with a show file of the test's own.
    public class Server : Program
    {
        /// <summary>
        /// Each Server copies its show file into a new temp file, so EditShow never changes the
        /// built copy and tests do not share show state.
        /// </summary>
        public string ShowFile { get; } = Path.GetTempFileName();
        public string Url { get; }
        public string ApiUrl => Url + "/api/";

        public Server(string show = "show.json", string version = null)
        {
            var backend = Built("Backend");
            File.Copy(Path.Combine(Path.GetDirectoryName(backend), show), ShowFile, true);
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // Backend can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start(backend, $"--urls {Url} --Show \"{ShowFile}\"" + (version == null ? "" : " --AppVersion " + version));
            // Construction blocks until the Backend prints its listening line, and only then sets
            // App.BackendUrl, so direct CompetitionsData calls go to the most recently built
            // Server.
            WaitForLine("listening on");
            App.BackendUrl = ApiUrl;
        }

        /// <summary>
        /// Reads the question bank shipped next to the Backend build.
        /// </summary>
        public static JsonArray Questions() =>
            (JsonArray)JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Built("Backend")), "questions.json")));

        /// <summary>
        /// Rewrites the whole file; tests rely on the Backend reflecting edits in its later
        /// replies.
        /// </summary>
        public void EditShow(Action<JsonNode> edit)
        {
            var show = JsonNode.Parse(File.ReadAllText(ShowFile));
            edit(show);
            File.WriteAllText(ShowFile, show.ToJsonString());
        }
    }

    // A phone's private data folder; a new one is a new device.
    public class Device
    {
        /// <summary>
        /// Each Device makes a new temp folder, so a new Device starts with no stored player.
        /// </summary>
        public string DataHome { get; } = Directory.CreateTempSubdirectory("device").FullName;

        // Stores a registered player the way the app does after registering.
        public void Register(LocalUser user)
        {
            // Writes the player into Competition.db3 in the device folder; ResetPool closes the
            // pooled SQLite connections before the Phone process opens the same file.
            var database = new CompetitionDatabase(Path.Combine(DataHome, "Competition.db3"));
            database.InsertUserLoginAsync(user).Wait();
            SQLiteAsyncConnection.ResetPool();
        }
    }

    // The phone stand-in running the app on a device, against a server.
    public class Phone : Program
    {
        /// <summary>
        /// With offline set, the app starts without network until the online command is sent.
        /// </summary>
        public Phone(Device device, Server server, bool offline = false)
        {
            Start(Built("Phone"), $"--backend {server.ApiUrl}" + (offline ? " --offline" : ""), device.DataHome);
        }

        /// <summary>
        /// Each command is one line on the phone's input, flushed at once so it arrives before the
        /// next wait begins.
        /// </summary>
        public void Send(string command)
        {
            Process.StandardInput.WriteLine(command);
            Process.StandardInput.Flush();
        }

        // Asks for the screen until the text is on it (or printed as a toast or alert); returns that screen.
        public string WaitFor(string text, int seconds = 30)
        {
            // Sends show every 300 ms and searches output since the call began, taking the last
            // occurrence of the text so the newest screen wins.
            var mark = Mark;
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
            {
                Send("show");
                Thread.Sleep(300);
                var seen = Since(mark);
                var at = seen.LastIndexOf(text, StringComparison.Ordinal);
                if (at >= 0)
                {
                    // The screen returned runs from the nearest '== ' header before the text up
                    // to, but not including, the closing '==' line after it; if either bound is
                    // missing, all output since the call began is returned, so toast and alert
                    // lines are still found.
                    var start = seen.LastIndexOf("\n== ", at, StringComparison.Ordinal);
                    var end = seen.IndexOf("\n==\n", at, StringComparison.Ordinal);
                    return start >= 0 && end >= 0 ? seen.Substring(start + 1, end - start) : seen;
                }
            }
            throw new XunitException($"'{text}' never showed; the phone printed:\n{Since(mark)}");
        }
    }
}
