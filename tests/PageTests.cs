/*
 * Runs the real main window against an in-process Service and exercises its pages the way tile
 * clicks do. FrameTest builds on ServiceTest: its constructor shows the frame and pumps until the
 * client is connected and both seeded apps are listed. Open invokes a private tile handler by
 * reflection and waits for the frame's reentry flag to clear before picking the new page out of
 * the frame's layouts. Call and ModalText invoke private handlers, the latter while a timer
 * answers any modal box. The test classes then check limits in megabits, charts, application rows
 * and the conversion helpers, each starting from the service's seeded interface and processes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NetworkManager;
using NetworkManager.Applications;
using NetworkManager.CustomControls;
using NetworkManager.Layout;
using NetworkManager.Pages;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using QuaralorService;
using Xunit;

namespace Tests
{
    /// <summary>The main window against the service stand-in, and its pages opened as its tiles open them.</summary>
    public abstract class FrameTest : ServiceTest
    {
        protected readonly CNetworkManagerFrame Frame;

        protected FrameTest()
        {
            Frame = new CNetworkManagerFrame();
            Frame.Show();
            // The two apps are the browser and mail processes that ServiceTest seeds; waiting for
            // them means the first app list has arrived.
            Pump(() => QUARALORInterface.Instance.IsConnected && AppContainer.Instance.Applications.Count() == 2, "connected");
        }

        public override void Dispose()
        {
            // The list is copied first because closing a layout changes Frame.Controls while it is
            // being enumerated. The non-public exit flag is then set by reflection before Close.
            // This override does not call ServiceTest.Dispose, so it stops the service itself.
            foreach (_Layout kLayout in Frame.Controls.OfType<_Layout>().ToList()) kLayout.Close();
            typeof(CNetworkManagerFrame).GetField("m_bTimeToExit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Frame, true);
            Frame.Close();
            Service.Stop();
        }

        /// <summary>
        /// Reads a static non-public field by passing the frame type to Field, so no instance is
        /// needed.
        /// </summary>
        protected static bool Reentry { get { return Field<bool>(typeof(CNetworkManagerFrame), "m_bReentryHack"); } }

        protected void Click(string _sHandler, object _kTag = null)
        {
            // The handler gets a null sender and event args around a fresh TileItem. The
            // TileItem's Tag carries what the tile would hold, such as the DeviceInfo that a
            // device tile opens.
            TileItem kItem = new TileItem { Tag = _kTag };
            typeof(CNetworkManagerFrame).GetMethod(_sHandler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Frame, new object[] { null, new TileItemEventArgs(kItem) });
        }

        protected T Open<T>(string _sHandler, object _kTag = null) where T : Form
        {
            Click(_sHandler, _kTag);
            // The page only appears once the frame clears its reentry flag. Single then fails if
            // no page of type T is open, or if more than one is.
            Pump(() => !Reentry, "transition");
            return Frame.Controls.OfType<_Layout>().Select(l => l.Page).OfType<T>().Single();
        }

        protected static void Call(object _kTarget, string _sMethod)
        {
            // Fits handlers with the (object, EventArgs) signature and passes a null sender.
            _kTarget.GetType().GetMethod(_sMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_kTarget, new object[] { null, EventArgs.Empty });
        }

        /// <summary>Runs the action while a timer reads and closes the modal box it opens.</summary>
        protected static string ModalText(Action _kAction)
        {
            // The action blocks while the modal box runs its own message loop. The WinForms timer
            // still ticks inside that loop, so it can record the box's title and label texts and
            // close the box, which lets the action return. Ticks that find no modal form do
            // nothing, and if none ever opens, the result stays null.
            string sText = null;
            Timer kTimer = new Timer { Interval = 100 };
            kTimer.Tick += (s, e) =>
            {
                Form kBox = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (kBox == null) return;
                sText = kBox.Text + ": " + string.Join(" ", kBox.Controls.OfType<Label>().Select(l => l.Text));
                NetworkManager.Theme.ModalWindowController.Instance.CloseModalWindows();
            };
            kTimer.Start();
            _kAction();
            kTimer.Dispose();
            return sText;
        }
    }

    public class NavigationAndNetworkPageTests : FrameTest
    {
        [Fact]
        public void EveryTileOpensItsPageAndLaterClicksStillWork()
        {
            // Each page sits in a _Layout, and closing that layout disposes the page. After three
            // opens and closes none remain, so repeated clicks do not pile up layouts.
            NetworkPage kNetwork = Open<NetworkPage>("OnNetworkPage");
            Assert.IsType<_Layout>(kNetwork.Parent);
            ((_Layout)kNetwork.Parent).Close();
            Assert.True(kNetwork.IsDisposed);

            ((_Layout)Open<PerformancePage>("OnPerformance").Parent).Close();
            ((_Layout)Open<ApplicationsPage>("OnApplications").Parent).Close();
            Assert.Empty(Frame.Controls.OfType<_Layout>());
        }

        [Fact]
        public void TheNetworkPageShowsTheLimitsAndApplySendsTheNewOnes()
        {
            NetworkPage kPage = Open<NetworkPage>("OnNetworkPage");
            TextEdit kUp = Field<TextEdit>(kPage, "m_kUploadSpeed"), kDown = Field<TextEdit>(kPage, "m_kDownloadSpeed");
            // The service starts with limits of 581250 and 1162500; at 116250 per megabit these
            // show as 5.00 and 10.00.
            Assert.Equal("5.00", kUp.Text);
            Assert.Equal("10.00", kDown.Text);

            kUp.Text = "8";
            kDown.Text = "";
            // Typing 8 gives 8 × 116250 = 930000 at the service.
            Call(kPage, "OnApplyChanges");
            // An empty box sends the 0.01 Megabit floor.
            Pump(() => Service.UpLimit == 930000, "limits at the service");
            // 0.01 × 116250 = 1162.5, which arrives as 1162.
            Assert.Equal(1162, Service.DownLimit);
            // The service sends the limits back, and the box is refilled from them to two decimal
            // places.
            Pump(() => kUp.Text == "8.00", "echoed limits");
        }

        [Fact]
        public void TheSpeedTestNeedsTheServiceAndThenFlash()
        {
            NetworkPage kPage = Open<NetworkPage>("OnNetworkPage");
            // While connected, the speed test gets past the service check and stops at the next
            // one. Once the service stops, it stops at the service check instead.
            Assert.Contains("No Flash Detected", ModalText(() => Call(kPage, "OnSpeedTest")));

            Service.Stop();
            Pump(() => !QUARALORInterface.Instance.IsConnected, "offline");
            Assert.Contains("Service is Offline", ModalText(() => Call(kPage, "OnSpeedTest")));
            // Once offline, no device is known any more.
            Assert.False(QUARALORInterface.Instance.HasInternetConnection);
        }

        [Fact]
        public void TheSpeedTestResultBecomesTheLimits()
        {
            // The flag is cleared first, so the last assert shows that Apply set it.
            NetworkManager.Utilities.Settings.SetRunInitialSpeedTest(false);
            // An empty upload value is refused. The values 5 and 10 become 581250 and 1162500 at
            // the service.
            Assert.False(SpeedTestPopup.Apply("", "10"));
            Assert.True(SpeedTestPopup.Apply("5", "10"));
            Pump(() => Service.DownLimit == 1162500 && Service.UpLimit == 581250, "tested limits");
            Assert.True(NetworkManager.Utilities.Settings.HasRunInitialSpeedTest());
        }

        [Fact]
        public void TheAccessPointListShowsTheServicesListAndRemovesOne()
        {
            // The simulated wireless device gives the client one access point. The dialog lists it
            // by name plus " network", and removing the selected entry also deletes it at the
            // service.
            Service.AddSimulatedDevice("wifi-test", true);
            Pump(() => QUARALORInterface.Instance.m_kAccessPoints.Count == 1, "access point");
            using (AccessPointListDialog kDialog = new AccessPointListDialog())
            {
                kDialog.Show();
                Assert.Equal("wifi-test network", kDialog.List.Items[0].Text);
                kDialog.List.Items[0].Selected = true;
                kDialog.OnRemove(null, EventArgs.Empty);
                Pump(() => kDialog.List.Items.Count == 0, "removed access point");
                Assert.Empty(Service.AccessPointKeys());
            }
        }
    }

    public class PerformanceAndDevicePageTests : FrameTest
    {
        [Fact]
        public void TheUsageChartsShowMegabitsPerSecond()
        {
            PerformancePage kPage = Open<PerformancePage>("OnPerformance");
            // SetCurrent takes bytes per second. The test expects 250000 and 500000 to plot as 2
            // and 4, which is a division by 125000, in row 119, the last of the 120 rows.
            QUARALORInterface.Instance.GlobalStats.SetCurrent(250000, 500000);
            Call(kPage, "OnTimer");
            DataTable kUp = Field<DataTable>(kPage, "m_kBWTx"), kDown = Field<DataTable>(kPage, "m_kBWRx");
            Assert.Equal(2f, (float)kUp.Rows[119]["Data"]);
            Assert.Equal(4f, (float)kDown.Rows[119]["Data"]);
            Assert.Equal(120, kUp.Rows.Count);
        }

        [Fact]
        public void TheTopFivePieShowsSharesOfTheFirst()
        {
            PerformancePage kPage = Open<PerformancePage>("OnPerformance");
            // Unused slots become entries with empty keys and zero totals rather than null.
            AppContainer.Instance.SetTop5Apps(new[] { new AppContainer.Top5Application("browser", 200), new AppContainer.Top5Application("mail", 50), null, null, null }.Select(a => a ?? new AppContainer.Top5Application("", 0)).ToArray());
            AppContainer.Instance.Update();
            Call(kPage, "OnTimer");
            DevExpress.XtraCharts.Series kPie = Field<DevExpress.XtraCharts.ChartControl>(kPage, "m_kTop5AppsChart").Series[0];
            Assert.Equal("Browser", kPie.Points[0].Argument);
            // Each slice is a share of the first app's total: 200 gives 100, and 50 gives 50 / 200
            // × 100 = 25. The argument is the app's description, not its key.
            Assert.Equal(new[] { 100d, 25d }, kPie.Points.Take(2).Select(p => p.Values[0]));

            // Nothing sent yet: no share is made up.
            AppContainer.Instance.SetTop5Apps(new[] { new AppContainer.Top5Application("browser", 0), new AppContainer.Top5Application("mail", 0), new AppContainer.Top5Application("", 0), new AppContainer.Top5Application("", 0), new AppContainer.Top5Application("", 0) });
            AppContainer.Instance.Update();
            Call(kPage, "OnTimer");
            // With every total at zero, the second slice is 0 instead of a ratio of zero by zero.
            Assert.Equal(0d, kPie.Points[1].Values[0]);
        }

        [Fact]
        public void ADeviceTileOpensThePageOfThatDevice()
        {
            // The tag carries the service's id for the seeded eth-test interface, so the page
            // shows that interface's address, its gateway and its 1000 Mbps link.
            DeviceInfo kInfo = new DeviceInfo(Service.DeviceId("eth-test"), DeviceType.Wired, "eth-test");
            WiredPage kPage = Open<WiredPage>("OnWired", kInfo);
            Dictionary<DeviceData, Label> kValues = Field<Dictionary<DeviceData, Label>>(kPage, "m_kValues");
            Pump(() => kValues[DeviceData.AddressIPV4].Text == "192.168.1.5", "address");
            Assert.Equal("192.168.1.1", kValues[DeviceData.GatewayIPV4].Text);
            Assert.Equal("1000 Mbps", kValues[DeviceData.LinkRx].Text);
        }
    }

    public class ApplicationsPageTests : FrameTest
    {
        private List<string> Shown(ApplicationsPage _kPage)
        {
            // Hidden rows are left out and the rest are ordered by position, so the list matches
            // what the page shows from top to bottom.
            return _kPage.m_kScrollControl.Controls.OfType<ApplicationControl>().Where(c => c.Visible).OrderBy(c => c.Top).Select(c => c.AppName).ToList();
        }

        [Fact]
        public void OneRowPerAppInTheChosenOrder()
        {
            // Added before the page opens, giving a third row beside the two seeded apps.
            Source.Processes.Add(new ProcessSnapshot { Key = "editor", Description = "Editor" });
            ApplicationsPage kPage = Open<ApplicationsPage>("OnApplications");
            Pump(() => Shown(kPage).Count == 3, "rows");
            Assert.Equal(new[] { "Browser", "Editor", "Mail" }, Shown(kPage));

            // Sort takes effect without a pump. The test restores ascending order at its end
            // because the organizer is a singleton.
            ApplicationOrganizer.Instance.Sort(ApplicationOrganizer.SortBy.ByNameDesc);
            Assert.Equal(new[] { "Mail", "Editor", "Browser" }, Shown(kPage));

            // A program that ends stays as an offline app, shown only with all apps; a row taken
            // off the page is disposed.
            ApplicationControl kEditor = kPage.m_kScrollControl.Controls.OfType<ApplicationControl>().Single(c => c.AppName == "Editor");
            // Locked on the source because FakeSource copies its lists under the same lock, so the
            // service never copies a half-changed list.
            lock (Source) Source.Processes.RemoveAll(p => p.Key == "editor");
            Pump(() => Shown(kPage).Count == 2, "app offline");
            Assert.True(kEditor.IsDisposed);
            // The disposed row is replaced by a hidden one, which leaves three controls.
            Assert.Equal(3, kPage.m_kScrollControl.Controls.OfType<ApplicationControl>().Count());
            Field<CheckBox>(kPage, "m_kShowAll").Checked = true;
            Pump(() => Shown(kPage).Count == 3, "offline app shown");
            Field<CheckBox>(kPage, "m_kShowAll").Checked = false;
            Pump(() => Shown(kPage).Count == 2, "offline app hidden");
            ApplicationOrganizer.Instance.Sort(ApplicationOrganizer.SortBy.ByNameAsc);
        }

        [Fact]
        public void ARowsChangesAreSentAndComeBack()
        {
            ApplicationsPage kPage = Open<ApplicationsPage>("OnApplications");
            Pump(() => Shown(kPage).Count == 2, "rows");
            ApplicationControl kRow = kPage.m_kScrollControl.Controls.OfType<ApplicationControl>().First(c => c.AppName == "Mail");
            Field<CheckBox>(kRow, "m_kBlocked").Checked = true;
            ComboBox kPriority = Field<ComboBox>(kRow, "m_kPriority");
            kPriority.SelectedItem = 4;
            TextBox kUp = Field<TextBox>(kRow, "m_kUpLimit");
            kUp.Text = "2";
            // OnLimit is called directly with the box and true. Two megabits becomes 2 × 116250 =
            // 232500, and the download limit, left unset, stays -2.
            kRow.GetType().GetMethod("OnLimit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(kRow, new object[] { kUp, true });
            Pump(() => Service.App("mail").UpLimit == 232500, "app limits at the service");
            Assert.True(Service.App("mail").Blocked);
            Assert.Equal(4, Service.App("mail").Priority);
            Assert.Equal(-2, Service.App("mail").DownLimit);
            Pump(() => AppContainer.Instance.Applications.First(a => a.m_sKey == "mail").m_iUp == 232500, "echoed app");
        }
    }

    public class LimitTextTests
    {
        [Theory]
        [InlineData("", -1)]
        [InlineData("abc", -1)]
        [InlineData("-3", -1)]
        [InlineData("5", 581250)]
        public void AnAppLimitIsReadInMegabits(string _sText, int _iBytes)
        {
            // Empty, non-numeric and negative text all map to -1; for "5" the result is 5 × 116250
            // = 581250.
            Assert.Equal(_iBytes, ApplicationControl.FromMegabits(_sText));
        }

        [Fact]
        public void AFollowedGlobalLimitShowsAsTheNetworkPageShowsIt()
        {
            // Compared against 5.00 formatted with F2 in the current culture rather than against a
            // fixed string.
            Assert.Equal((5.00).ToString("F2"), ApplicationControl.ToMegabits(581250));
        }
    }
}
