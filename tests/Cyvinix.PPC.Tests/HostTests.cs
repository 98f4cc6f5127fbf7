/*
 * Runs the HTTP host on a free loopback port, which the xUnit class fixture shares across every
 * test in the class, and calls it with plain GET and POST requests. A POST body carries the JSON
 * parameters, while a GET carries them in the p query value with an optional JSONP callback. The
 * tests cover the landing and help pages and the error answers for bad bodies and paths. They also
 * check that a port opened over HTTP is held only during each request.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Cyvinix.PPC.HttpLocalAPI;
using Xunit;

namespace Cyvinix.PPC.Tests
{
    public class HostTests : PinpadTest, IClassFixture<HostTests.Server>
    {
        public class Server : IDisposable
        {
            public readonly PpcHost Host;
            public readonly string Root;

            public Server()
            {
                // Binding port 0 lets the system pick a free port, which is read back and released
                // for the host to take.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Host = new PpcHost(port);
                // Get and Post append the function name to this base.
                Root = "http://127.0.0.1:" + port + "/PPCAPI/";
            }

            /// <summary>
            /// Runs once, after the class's last test.
            /// </summary>
            public void Dispose() => Host.Dispose();
        }

        readonly Server server;

        public HostTests(Server server)
        {
            this.server = server;
        }

        string Get(string path) => new WebClient().DownloadString(server.Root + path);

        string Post(string path, string body) => new WebClient().UploadString(server.Root + path, body);

        [Fact]
        public void PageShowsTheListeningPrefix()
        {
            string page = Get("");
            Assert.Contains(server.Host.URL, page);
            // The host fills the prefix placeholder with its own URL.
            Assert.DoesNotContain("%%%LISTENING_PREFIX%%%", page);
        }

        [Fact]
        public void HelpListsEachFunctionWithItsParameters()
        {
            string help = Get("help");
            // Help names each function without the PPC_ prefix and follows it with one indented
            // line per parameter and its type, then a blank line. A function with no parameters
            // therefore shows as just its name between blank lines.
            Assert.Contains("FindPort\n  bType: Int32\n", help);
            Assert.Contains("IMG_Display\n  usXStart: Int32\n", help);
            Assert.Contains("\nAliveTest\n\n", help);
        }

        [Fact]
        public void PostCallsTheFunctionWithItsBody()
        {
            Assert.Equal("{\"dwResult\":0,\"pbPort\":\"COM3\"}", Post("PPC_FindPort", "{\"bType\":0}"));
        }

        [Fact]
        public void AnotherAddressOfThisMachineIsNotServed()
        {
            // The host answers only on the loopback address it was given, so a request sent to
            // another one fails.
            Assert.Throws<WebException>(() => new WebClient().DownloadString(server.Root.Replace("127.0.0.1", "127.0.0.2") + "help"));
        }

        [Fact]
        public void ARequestWhoseHandlingFailsLeavesTheHostAnswering()
        {
            // The body lacks its closing brace and gets an empty answer, yet the next request
            // still succeeds.
            Assert.Empty(Post("PPC_OpenSerial", "{\"pbPort\":\"COM3\""));
            Assert.Equal("{\"dwResult\":0}", Post("PPC_AliveTest", "{}"));
        }

        [Fact]
        public void JsonpGetWrapsTheAnswerInTheCallback()
        {
            // p holds the parameters and callback names the wrapper, which is closed with ");".
            Assert.Equal("cb({\"dwResult\":0,\"sMessage\":\"Timeout\"});", Get("PPC_Error_Message_Debug?callback=cb&p={\"dwResult\":4}"));
            Post("PPC_OpenSerial", "{\"pbPort\":\"COM3\"}");
            Assert.Equal("cb({\"dwResult\":0});", Get("PPC_AliveTest?callback=cb&p={}"));
        }

        [Fact]
        public void OtherPathsAreInvalidRequests()
        {
            // A path with anything after the function name is rejected.
            Assert.Equal("{\"error\": \"Invalid Request\"}", Get("PPC_AliveTest/more"));
        }

        [Fact]
        public void PortOpenedOverHttpIsTakenForEachCallAndPutBack()
        {
            // Releases the port the base constructor opened, so that only the HTTP calls below
            // open it.
            Call("PPC_CloseSerial");
            Assert.Equal("{\"dwResult\":0}", Post("PPC_OpenSerial", "{\"pbPort\":\"COM3\"}"));
            Assert.Equal("{\"dwResult\":0}", Post("PPC_AliveTest", "{}"));
            // The direct call finds no held port, because the host took it only for the HTTP
            // request and put it back.
            Assert.Equal(1, Result(Call("PPC_AliveTest")));
            Assert.Equal("{\"dwResult\":0}", Post("PPC_CloseSerial", "{}"));
            // Once the port is closed over HTTP, a request finds no port held.
            Assert.Equal("{\"dwResult\":1}", Post("PPC_AliveTest", "{}"));
        }
    }
}
