/*
 * Runs a driver process behind socat so tests get a serial-style device path. socat opens a
 * pseudo-terminal, links it at a unique /dev/ttyusbmodemT path, and executes either the driver
 * built by Build or the command passed as exec. Every line socat writes to standard error goes
 * into a locked list, and Lines, Has and Got read snapshot copies of it. The constructor blocks
 * until the link exists and, for the built driver, until "ready" is logged. Dispose kills socat's
 * process tree and removes the link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace JalveVio.Tests
{
    /// <summary>
    /// The driver stand-in (stubs/Driver) behind socat on a pseudo-terminal linked as
    /// /dev/ttyusbmodem&lt;unique&gt;; Lines holds what it logged ("got: ..." per command).
    /// </summary>
    public sealed class DriverStandIn : IDisposable
    {
        /// <summary>
        /// Lazy means the dotnet build runs at most once per test process, on the first instance
        /// that uses the built driver; when exec is given, ?? never reads Value, so no build
        /// happens.
        /// </summary>
        static readonly Lazy<string> dll = new Lazy<string>(() => Build());
        readonly Process socat;
        readonly List<string> lines = new List<string>();
        public readonly string Port;

        public DriverStandIn(string args = "", string exec = null)
        {
            // Eight hex characters from a new GUID keep concurrent instances on distinct link
            // paths.
            Port = "/dev/ttyusbmodemT" + Guid.NewGuid().ToString("N").Substring(0, 8);
            ProcessStartInfo info = new ProcessStartInfo("socat") { RedirectStandardError = true, RedirectStandardOutput = true };
            info.ArgumentList.Add("pty,raw,echo=0,link=" + Port);
            // With empty args, Trim drops the trailing space from the command line.
            info.ArgumentList.Add("EXEC:" + (exec ?? ("dotnet " + dll.Value + " " + args).Trim()));
            socat = Process.Start(info);
            // Lines arrive on a background callback, so they are added under the same lock that
            // Lines reads with.
            socat.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            socat.BeginErrorReadLine();
            // Waits up to 20 seconds. On timeout, Dispose cleans up the process and link, and the
            // collected log goes into the exception.
            if (!SpinWait.SpinUntil(() => File.Exists(Port) && (exec != null || Has("ready")), 20000))
            {
                Dispose();
                throw new Exception("driver stand-in did not start: " + string.Join("\n", Lines));
            }
        }

        public string[] Lines
        {
            get { lock (lines) return lines.ToArray(); }
        }

        public bool Has(string text)
        {
            return Lines.Any(l => l.Contains(text));
        }

        public string[] Got(string command)
        {
            // Substring(5) strips the "got: " prefix, so Got("curve,") returns lines starting
            // "curve," and Got("") returns every logged command.
            return Lines.Where(l => l.StartsWith("got: " + command)).Select(l => l.Substring(5)).ToArray();
        }

        public void Dispose()
        {
            try
            {
                // Kill(true) also ends socat's child processes. InvalidOperationException from the
                // process calls is ignored so the link is still removed, which also lets Dispose
                // run again after a test has already called it.
                if (!socat.HasExited)
                {
                    socat.Kill(true);
                    socat.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            // LinkTarget catches a dangling symlink, for which File.Exists is false.
            if (File.Exists(Port) || new FileInfo(Port).LinkTarget != null)
            {
                File.Delete(Port);
            }
        }

        /// <summary>Builds stubs/Driver once a run into one build folder in the temp folder (reused, so later runs are incremental).</summary>
        static string Build([CallerFilePath] string here = "")
        {
            // Three levels up from this source file's folder is the root that holds stubs/Driver.
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", ".."));
            // The output folder name embeds the root path with separators replaced by '-', so
            // different checkouts build into different folders.
            string output = Path.Combine(Path.GetTempPath(), "jalvevio-driver" + root.Replace(Path.DirectorySeparatorChar, '-'));
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in new[] { "build", Path.Combine(root, "stubs", "Driver", "Driver.csproj"), "--artifacts-path", output, "--disable-build-servers", "-nodeReuse:false" })
            {
                info.ArgumentList.Add(a);
            }
            using Process build = Process.Start(info);
            string log = build.StandardOutput.ReadToEnd() + build.StandardError.ReadToEnd();
            build.WaitForExit();
            // Only a Driver.dll under a bin folder counts; a missing one, or a non-zero exit code,
            // throws with the build log.
            string path = Directory.GetFiles(output, "Driver.dll", SearchOption.AllDirectories).FirstOrDefault(p => p.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar));
            if (build.ExitCode != 0 || path == null)
            {
                throw new Exception("could not build the driver stand-in: " + log);
            }
            return path;
        }
    }
}
