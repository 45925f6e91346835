/*
 * Calls the monitor's entry point by reflection with its console output captured, then checks the
 * exit code and messages. The tests cover a server port with nothing listening, a round trip
 * through encoded parameters, and input the monitor refuses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace ServerParts.Tests
{
    /// <summary>
    /// 066 ElleVik, the server monitor: its Main as the command line runs it.
    /// </summary>
    public class ElleVikMonitorTests
    {
        private static int RunMonitor(out string output, params string[] args)
        {
            // The entry point is found through a type in the monitor's assembly, so no path to the
            // executable is needed; the cast requires Main to return an int exit code.
            MethodInfo main = typeof(ElleVik.ErrorCodes).Assembly.EntryPoint;
            object result;
            output = ConsoleCapture.Run(() => main.Invoke(null, new object[] { args }), out result);
            return (int)result;
        }

        /// <summary>
        /// Binding to port 0 makes the system pick an unused loopback port, which is released at
        /// once, so it is very probably closed when the monitor connects.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ServerOnAClosedPortIsReportedAsNotRunning()
        {
            int port = FreePort();
            string output;
            // Nothing listens on the freed port, so the connection to the given host and port
            // fails and the monitor reports the port as not opened.
            int code = RunMonitor(out output, "-briritorserverhost", "localhost", "-briritorserverport", port.ToString(), "-briritorserver", "myalias");

            Assert.Equal((int)ElleVik.ErrorCodes.ServerPortNotOpened, code);
            Assert.Contains("briritor server port not opened", output);
        }

        [Fact]
        public void EncodedParametersDecodeToTheGivenOnes()
        {
            string output;
            Assert.Equal(0, RunMonitor(out output, "-encodeparams", "-briritorserverhost", "localhost", "-briritorserverport", "1880"));
            // Takes the text after "-encodedparams " up to the next whitespace; if the monitor
            // printed no such text, the group is empty and the next assertion fails.
            string encoded = Regex.Match(output, "-encodedparams (\\S+)").Groups[1].Value;
            Assert.NotEqual("", encoded);

            // Decoding must give back exactly the host and port options that were passed to the
            // encoding.
            Assert.Equal(0, RunMonitor(out output, "-decodeparams", encoded));
            Assert.Contains("Decoded cmd parameters: -briritorserverhost localhost -briritorserverport 1880", output);
        }

        [Fact]
        public void RefusedInput()
        {
            string output;
            // no option, or more than three
            Assert.Equal((int)ElleVik.ErrorCodes.WrongParameters, RunMonitor(out output));
            Assert.Equal((int)ElleVik.ErrorCodes.WrongParameters, RunMonitor(out output,
                "-webserverscheme", "http", "-webserverhost", "localhost", "-webserverport", "80", "-webserverpath", "x"));
            // encoded parameters that this monitor did not encode
            Assert.Equal(-1, RunMonitor(out output, "-encodedparams", "bm90LWVuY3J5cHRlZA=="));
            Assert.Contains("Unable to decode parameters", output);
            // a missing configuration file
            Assert.Equal((int)ElleVik.ErrorCodes.UnableToFindConfigurationFile, RunMonitor(out output, "-config", "/nonexistent/CheckConfig.json"));
        }
    }
}
