/*
 * Runs a program from the test build folder under mono and collects its standard output lines as
 * they arrive, so tests can wait for a given line. The constructor subscribes to the output event,
 * starts asynchronous reading and can block until a ready line appears. WaitFor polls copies of
 * the collected lines, and Dispose ends the process. The assembly attribute runs test collections
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A program of the build output run under mono, its output lines collected as they come.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process m_Process;
        /// <summary>
        /// Written by the output event's thread and read by test threads, so every access locks it.
        /// </summary>
        private readonly List<string> m_Lines = new List<string>();

        public StandIn(string exe, string arguments, string readyLine = null)
        {
            m_Process = Start(exe, arguments);
            // A null Data marks the end of the stream and is not stored.
            m_Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Lines) m_Lines.Add(e.Data); };
            // The handler is attached before reading begins, so no early line is missed.
            m_Process.BeginOutputReadLine();
            if (readyLine != null)
                WaitFor(l => l.Contains(readyLine));
        }

        public static Process Start(string exe, string arguments)
        {
            // The path is quoted so a folder with spaces still works; arguments are appended
            // unchanged.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            return Process.Start(info);
        }

        public static int FreePort()
        {
            // Port 0 asks the operating system for any free loopback port, which is read back
            // before the listener stops.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public List<string> Lines
        {
            // Returns a copy, so callers can search it without holding the lock.
            get { lock (m_Lines) return m_Lines.ToList(); }
        }

        /// <summary>
        /// The first output line that matches, waiting up to 20 seconds for it.
        /// </summary>
        public string WaitFor(Func<string, bool> match)
        {
            // 200 passes of 100 ms give the 20 seconds; each pass searches from the first line, so
            // a line matched earlier is found again.
            for (int i = 0; i < 200; i++)
            {
                string line = Lines.FirstOrDefault(match);
                if (line != null)
                    return line;
                Thread.Sleep(100);
            }
            throw new TimeoutException("no such line; output:\n" + string.Join("\n", Lines));
        }

        public void Dispose()
        {
            if (!m_Process.HasExited)
                m_Process.Kill();
            // Waits after Kill so the process has fully exited before Dispose returns.
            m_Process.WaitForExit();
        }
    }
}
