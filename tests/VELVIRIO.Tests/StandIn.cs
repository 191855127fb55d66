using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Serial.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELVIRIO.Tests
{
    /// <summary>
    /// Starts socat's pty pair and the device stand-in on one end; the code under test opens the
    /// other end. The stand-in's printed lines are kept for the tests to read.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temporary directory, so pty links from separate runs cannot
        /// collide; Dispose removes it with everything inside.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        private readonly Process _unit;
        private readonly List<string> _log = new List<string>();

        public StandIn(bool withUnit = true)
        {
            Directory.CreateDirectory(_dir);
            _socat = Start("socat", string.Format("pty,raw,echo=0,link={0}/unit pty,raw,echo=0,link={0}/app", _dir));
            // Waits up to ten seconds for socat to create both links; the result is not checked,
            // so a missing link only shows when the port is opened.
            Until(() => File.Exists(Path.Combine(_dir, "unit")) && File.Exists(PortName));
            if (!withUnit) return;
            var home = Path.GetDirectoryName(new Uri(typeof(StandIn).Assembly.CodeBase).LocalPath);
            _unit = Start("mono", string.Format("\"{0}/DeviceStandIn.exe\" \"{0}/unit.profile\" {1}/unit", home, _dir));
            // The handler runs on another thread, hence the lock; the null Data that marks end of
            // output is dropped.
            _unit.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_log) _log.Add(e.Data); };
            _unit.BeginOutputReadLine();
            Assert.True(WaitFor("ready on") != null, "the stand-in did not start: " + string.Join("\n", Lines) + (_unit.HasExited ? " exit " + _unit.ExitCode + _unit.StandardError.ReadToEnd() : ""));
        }

        public string PortName { get { return Path.Combine(_dir, "app"); } }

        public SerialConfiguration Configuration { get { return new SerialConfiguration(PortName); } }

        /// <summary>
        /// Waits for a printed line that contains the text and returns it, or null.
        /// </summary>
        public string WaitFor(string text, int milliseconds = 10000)
        {
            string found = null;
            // Takes the most recent matching line, not the first one printed.
            Until(() => (found = Lines.LastOrDefault(l => l.Contains(text))) != null, milliseconds);
            return found;
        }

        public string[] Lines { get { lock (_log) return _log.ToArray(); } }

        public static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is tested at least once, then every 20 ms; with the default 10000 ms
            // it gives up after roughly 500 polls and returns false.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        private static Process Start(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            return Process.Start(info);
        }

        public void Dispose()
        {
            // _unit stays null when built with withUnit false, so it is filtered out.
            foreach (var process in new[] { _unit, _socat }.Where(p => p != null))
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit();
            }
            Directory.Delete(_dir, true);
        }
    }
}
