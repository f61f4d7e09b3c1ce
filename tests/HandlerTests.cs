/*
 * Drives each message handler directly with a body written in memory, then checks what it replied
 * or what it left in the AppContainer and QUARALORInterface singletons. Run is the shared path: it
 * writes a body with a Unicode BinaryWriter, rewinds, hands a reader and a reply writer to
 * OnMessage, and checks that the whole body was consumed. Stat wraps Run for device statistics.
 * The constructor empties the application container and Dispose calls Done on the interface, so
 * state from one test does not reach the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using NetworkManager.ServerAPI.Handlers;
using Xunit;

namespace Tests
{
    /// <summary>The message handlers' rules, fed the bodies the service sends.</summary>
    public class HandlerTests : IDisposable
    {
        public HandlerTests()
        {
            // Clear then Update, so each test starts with no applications listed; the tests
            // likewise call Update before they read Applications.
            AppContainer.Instance.ClearApplications();
            AppContainer.Instance.Update();
        }

        public void Dispose()
        {
            QUARALORInterface.Instance.Done();
        }

        /// <summary>
        /// Both streams use Unicode for the handler's reader and writer. The assert after OnMessage
        /// requires the handler to read exactly the body it was given, so a handler that reads too
        /// little or too much fails here even if its effects look right.
        /// </summary>
        private static byte[] Run(IMessageHandler _kHandler, Action<BinaryWriter> _kBody)
        {
            MemoryStream kIn = new MemoryStream(), kOut = new MemoryStream();
            BinaryWriter kWriter = new BinaryWriter(kIn, Encoding.Unicode);
            _kBody(kWriter);
            // The writer leaves the stream at its end; without rewinding, the handler would read
            // nothing.
            kIn.Position = 0;
            _kHandler.OnMessage(new BinaryReader(kIn, Encoding.Unicode), new BinaryWriter(kOut, Encoding.Unicode));
            Assert.Equal(kIn.Length, kIn.Position);
            return kOut.ToArray();
        }

        private static void Stat(ulong _uId, DeviceData _eStat, Action<BinaryWriter> _kValue)
        {
            // Body layout: the device id as a ulong, the stat kind as an int, then that kind's
            // value written by _kValue.
            Run(new DeviceStatsHandler(), w => { w.Write(_uId); w.Write((int)_eStat); _kValue(w); });
        }

        [Fact]
        public void HelloIsAnsweredWithTheClientVersion()
        {
            byte[] kReply = Run(new HelloHandler(), w => w.Write(1u));
            Assert.Equal(new byte[] { 2, 0, 0, 0, 0xF0, 0xF0, 0xF0, 0xF0 }, kReply);
        }

        [Fact]
        public void AnAppWithAnEmptyKeyIsReadWholeAndDropped()
        {
            // Every field is written even for the empty key, so the second message only parses if
            // the first was read to its end, which Run also checks.
            Action<BinaryWriter> kApp(string sKey) => w => { w.Write(sKey); w.Write("Desc"); w.Write(0u); w.Write(-2); w.Write(-2); w.Write(2); w.Write(0); w.Write(1); w.Write(0); };
            Run(new BwcAppAddHandler(), kApp(""));
            Run(new BwcAppAddHandler(), kApp("tool"));
            AppContainer.Instance.Update();
            Assert.Equal(new[] { "tool" }, AppContainer.Instance.Applications.Select(a => a.m_sKey).ToArray());
            Assert.True(AppContainer.Instance.Applications.First().m_bOnline);
        }

        [Fact]
        public void GlobalAppStatsSetTheCurrentRatesAndAreNoApp()
        {
            // The GLOBAL key carries the current rates 300 and 400, followed by two ulongs, and
            // the test expects no app to be created from it.
            Run(new BwcAppStatsHandler(), w => { w.Write("GLOBAL"); w.Write(300); w.Write(400); w.Write(1UL); w.Write(2UL); });
            AppContainer.Instance.Update();
            Assert.Equal(300, QUARALORInterface.Instance.GlobalStats.CurrentUpload);
            Assert.Equal(400, QUARALORInterface.Instance.GlobalStats.CurrentDownload);
            Assert.Empty(AppContainer.Instance.Applications);
        }

        [Fact]
        public void GlobalStatsAreReadAsLimitsAndEnabledFlag()
        {
            Run(new BwcStatHandler(), w => { w.Write(581250); w.Write(1162500); w.Write(0); });
            Assert.Equal(581250, QUARALORInterface.Instance.GlobalStats.UpLimit);
            Assert.Equal(1162500, QUARALORInterface.Instance.GlobalStats.DownLimit);
            Assert.False(QUARALORInterface.Instance.GlobalStats.Enabled);
        }

        [Fact]
        public void TopFiveSlotsOfAppsNeverAddedStayEmpty()
        {
            Run(new BwcAppAddHandler(), w => { w.Write("tool"); w.Write("Tool"); w.Write(0u); w.Write(-2); w.Write(-2); w.Write(2); w.Write(0); w.Write(1); w.Write(0); });
            // Slot 0 names an added app. The four empty keys name none, so those slots must stay
            // null rather than hold a placeholder.
            Run(new BwcTop5AppsHandler(), w => { w.Write("tool"); w.Write(50UL); for (int i = 0; i < 4; i++) { w.Write(""); w.Write(0UL); } });
            AppContainer.Instance.Update();
            Assert.Equal("Tool", AppContainer.Instance.m_kTop5Apps[0].Application.m_sDesc);
            Assert.Equal(50UL, AppContainer.Instance.m_kTop5Apps[0].TotalData);
            Assert.All(AppContainer.Instance.m_kTop5Apps.Skip(1), Assert.Null);
        }

        [Fact]
        public void AnUnknownStatKindIsFatal()
        {
            // For the Mac kind the handler throws InvalidDataException instead of skipping the
            // value.
            Assert.Throws<InvalidDataException>(() => Stat(1, DeviceData.Mac, w => w.Write("00:11")));
        }

        [Fact]
        public void StatsOfAnUnannouncedDeviceAreDroppedButTheSignalIsKept()
        {
            // Device 77 was never announced by a FoundDevice event, so its address is ignored
            // while its signal strength is still stored on the interface.
            Stat(77, DeviceData.AddressIPV4, w => w.Write(0xC0A80105u));
            Stat(77, DeviceData.SignalStrength, w => w.Write(64));
            Assert.False(QUARALORInterface.Instance.HasInternetConnection);
            Assert.Equal(64, QUARALORInterface.Instance.SignalStrength);
        }

        [Theory]
        [InlineData(0x00000000u, false)]
        [InlineData(0xA9FE0001u, false)]
        [InlineData(0xC0A80105u, true)]
        public void OnlyARoutableAddressOfAFoundDeviceCountsAsInternet(uint _uAddress, bool _bInternet)
        {
            // The device must be found first. The test expects a connection only for the third
            // address, and losing the device clears it again.
            QUARALORInterface.Instance.OnEvent(DeviceEventType.FoundDevice, 5, DeviceType.Wired, "eth");
            Stat(5, DeviceData.AddressIPV4, w => w.Write(_uAddress));
            Assert.Equal(_bInternet, QUARALORInterface.Instance.HasInternetConnection);

            QUARALORInterface.Instance.OnEvent(DeviceEventType.LostDevice, 5, DeviceType.Wired, "eth");
            Assert.False(QUARALORInterface.Instance.HasInternetConnection);
        }

        [Fact]
        public void AStatReachesItsCallbacksOnTheTick()
        {
            QUARALORInterface.Instance.OnEvent(DeviceEventType.FoundDevice, 6, DeviceType.Wireless, "wlan");
            int iSignal = -1;
            // Stat only queues the value: the callback still sees -1 until ProcessAllStats
            // delivers it.
            QUARALORInterface.Instance.RegisterDeviceStat(6, DeviceData.SignalStrength, a => iSignal = ((DeviceStatSignalStrength)a.Data).SignalStrength);
            Stat(6, DeviceData.SignalStrength, w => w.Write(42));
            Assert.Equal(-1, iSignal);
            QUARALORInterface.Instance.ProcessAllStats();
            Assert.Equal(42, iSignal);
        }
    }
}
