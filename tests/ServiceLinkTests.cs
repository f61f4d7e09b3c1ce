/*
 * Checks the client's link to a service across the loopback socket. ServiceLinkTests runs a real
 * Service over the seeded fake machine. It follows device events into the main window's tiles,
 * global and per-app limits out to the service and back, and a reconnect after the service
 * restarts. RawServiceTests instead listens on the client's port with a bare TcpListener and
 * writes single frames. It checks that an unhandled opcode, or a body too short for its handler,
 * makes the client drop the connection. Both classes reset the interface singleton with Done in
 * Dispose.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NetworkManager;
using NetworkManager.Applications;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using NetworkManager.Tiles;
using Xunit;

namespace Tests
{
    public class ServiceLinkTests : ServiceTest
    {
        [Fact]
        public void DeviceEventsReachTheDeviceListAndTheMainWindowTiles()
        {
            // One simulated wireless device is added; the wired eth-test interface comes from the
            // seeded source.
            ulong uWifi = Service.AddSimulatedDevice("wifi-test", true);
            ulong uWired = Service.DeviceId("eth-test");
            CNetworkManagerFrame kFrame = new CNetworkManagerFrame();
            string sWorkingDirectory = Environment.CurrentDirectory;
            try
            {
                // Started from another folder, as autostart does.
                Environment.CurrentDirectory = System.IO.Path.GetTempPath();
                kFrame.Show();
                Environment.CurrentDirectory = sWorkingDirectory;
                Hashtable kTiles = Field<Hashtable>(kFrame, "m_kTiles");
                // Tiles are keyed by "Dev" plus the device id.
                Pump(() => kTiles.ContainsKey("Dev" + uWired) && kTiles.ContainsKey("Dev" + uWifi), "device tiles");
                Assert.IsType<WiredTile>(kTiles["Dev" + uWired]);
                Assert.IsType<WifiTile>(kTiles["Dev" + uWifi]);
                Assert.True(QUARALORInterface.Instance.IsThereWiFi);
                Assert.True(QUARALORInterface.Instance.HasInternetConnection);

                object kWifiTile = kTiles["Dev" + uWifi];
                Service.RemoveSimulatedDevice("wifi-test");
                Pump(() => !kTiles.ContainsKey("Dev" + uWifi), "lost device tile");
                // The lost tile no longer follows the access points.
                Assert.DoesNotContain(kWifiTile, Field<EventHandler<EventArgs>>(QUARALORInterface.Instance, "AccessPointsChanged").GetInvocationList().Select(d => d.Target));
                // With the only wireless device gone, the interface reports no WiFi.
                Assert.False(QUARALORInterface.Instance.IsThereWiFi);
            }
            finally
            {
                Environment.CurrentDirectory = sWorkingDirectory;
                // The same non-public exit flag that FrameTest sets is raised before Close.
                typeof(CNetworkManagerFrame).GetField("m_bTimeToExit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(kFrame, true);
                kFrame.Close();
            }
        }

        [Fact]
        public void GlobalStatsFromTheServiceReachTheInterface()
        {
            BWCGlobalStatsEventArgs kSeen = null;
            // Subscribed before Start so that the first stats sent after connecting are not
            // missed.
            QUARALORInterface.Instance.BwcGlobalStatsChanged += (s, e) => kSeen = e;
            QUARALORInterface.Instance.Start();
            Pump(() => kSeen != null, "global stats");
            // These are the service's starting limits, the same ones the network page shows as
            // 5.00 and 10.00.
            Assert.Equal(581250, kSeen.Stats.UpLimit);
            Assert.Equal(1162500, kSeen.Stats.DownLimit);
            Assert.True(kSeen.Stats.Enabled);
        }

        [Fact]
        public void AGlobalSetCommandReachesTheServiceAndComesBack()
        {
            BWCGlobalStatsEventArgs kSeen = null;
            QUARALORInterface.Instance.BwcGlobalStatsChanged += (s, e) => kSeen = e;
            QUARALORInterface.Instance.Start();
            Pump(() => kSeen != null, "first stats");

            // Cleared so that the next wait only ends on the stats sent back after the command.
            kSeen = null;
            // The third argument clears the enabled flag. The service stores 250000, and the echo
            // carries 500000 back.
            QUARALORInterface.Instance.GlobalStats.Update(250000, 500000, false);
            QUARALORInterface.Instance.SendGlobalBWCStats();
            Pump(() => kSeen != null, "echoed stats");
            Assert.Equal(250000, Service.UpLimit);
            Assert.False(Service.Enabled);
            Assert.Equal(500000, kSeen.Stats.DownLimit);
            Assert.False(QUARALORInterface.Instance.GlobalStats.Enabled);
        }

        [Fact]
        public void AnAppSetCommandReachesTheServiceAndComesBack()
        {
            QUARALORInterface.Instance.Start();
            Pump(() => QUARALORInterface.Instance.IsConnected && AppContainer.Instance.Applications.Any(a => a.m_sKey == "mail"), "app list");
            // Setting Priority and Blocked on the wrapper is enough: no send call follows, yet the
            // service receives both, and the container later shows the app as blocked.
            ApplicationData kMail = new ApplicationData(AppContainer.Instance.Applications.First(a => a.m_sKey == "mail"));
            kMail.Priority = 4;
            kMail.Blocked = true;
            Pump(() => Service.App("mail").Blocked, "app stats at the service");
            Assert.Equal(4, Service.App("mail").Priority);
            Pump(() => AppContainer.Instance.Applications.First(a => a.m_sKey == "mail").m_bBlocked, "echoed app");
        }

        [Fact]
        public void ALostConnectionIsSeenAndMadeAgain()
        {
            int iConnects = 0, iDisconnects = 0;
            QUARALORInterface.Instance.Connected += (s, e) => iConnects++;
            QUARALORInterface.Instance.Disconnected += (s, e) => iDisconnects++;
            QUARALORInterface.Instance.Start();
            Pump(() => iConnects == 1, "connect");

            // Stopping the service closes the link. StartService then builds a fresh Service on
            // the same port, and the client connects again without another Start.
            Service.Stop();
            Pump(() => iDisconnects == 1, "disconnect");
            Assert.False(QUARALORInterface.Instance.IsConnected);

            StartService();
            Pump(() => iConnects == 2, "reconnect");
            Assert.True(QUARALORInterface.Instance.IsConnected);
        }
    }

    /// <summary>A bare listener on the client's port that sends what a test gives it.</summary>
    public class RawServiceTests : IDisposable
    {
        /// <summary>
        /// ReuseAddress lets each test bind the same port again right after an earlier test
        /// released it.
        /// </summary>
        private readonly TcpListener m_kListener = new TcpListener(IPAddress.Loopback, QuaralorService.Service.DefaultPort);

        public RawServiceTests()
        {
            m_kListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_kListener.Start();
        }

        public void Dispose()
        {
            QUARALORInterface.Instance.Done();
            m_kListener.Stop();
        }

        private TcpClient Accept()
        {
            // Accepted asynchronously and pumped, so the client's tick and the message loop keep
            // running until it connects, within Pump's 15-second limit.
            var kAccept = m_kListener.AcceptTcpClientAsync();
            ServiceTest.Pump(() => kAccept.IsCompleted, "client connect");
            return kAccept.Result;
        }

        [Theory]
        [InlineData(QuaralorService.Op.BwcModApp)]
        [InlineData(QuaralorService.Op.ApRename)]
        public void AnUnhandledOpcodeDropsTheConnection(QuaralorService.Op _eOp)
        {
            QUARALORInterface.Instance.Start();
            TcpClient kFirst = Accept();
            // Frame writes the opcode and a body holding only an empty string. The second accept
            // shows that the client dropped the first link and connected again.
            byte[] kFrame = QuaralorService.Service.Frame(_eOp, w => w.Write(""));
            kFirst.GetStream().Write(kFrame, 0, kFrame.Length);
            // The client drops the link and connects anew.
            TcpClient kSecond = Accept();
            Assert.True(kSecond.Connected);
            kFirst.Close();
            kSecond.Close();
        }

        [Fact]
        public void AShortMessageDropsTheConnection()
        {
            bool bLost = false;
            QUARALORInterface.Instance.Disconnected += (s, e) => bLost = true;
            QUARALORInterface.Instance.Start();
            TcpClient kClient = Accept();
            ServiceTest.Pump(() => QUARALORInterface.Instance.IsConnected, "connected");
            // A BwcAppStats body needs two ints and two ulongs after the key. Sending only GLOBAL
            // leaves the handler short, and the test waits for Disconnected.
            byte[] kFrame = QuaralorService.Service.Frame(QuaralorService.Op.BwcAppStats, w => w.Write("GLOBAL"));
            kClient.GetStream().Write(kFrame, 0, kFrame.Length);
            kClient.Close();
            ServiceTest.Pump(() => bLost, "disconnect");
        }
    }
}
