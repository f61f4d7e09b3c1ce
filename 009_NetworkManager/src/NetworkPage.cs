/*
 * Lets the user view and edit the global bandwidth-control limits held by
 * QUARALORInterface.Instance, run a speed test and open the access point list. Initialize
 * subscribes to the service's stats and access point events and immediately pulls the current
 * values into the editors, while OnInActivate removes those subscriptions again. Editing either
 * speed box or the checkbox reveals the Apply button, and OnApplyChanges converts the megabit text
 * back into the service's units and sends it. Displayed and stored values pass through the same 8,
 * 1,000,000 and 0.93 factors in opposite directions, so the two conversions undo each other apart
 * from truncation to whole units. A one-second timer keeps the access point button in step with
 * Wi-Fi presence.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using NetworkManager.Layout;
using NetworkManager.ServerAPI;
using NetworkManager.Utilities;

namespace NetworkManager
{
    public partial class NetworkPage : XtraForm, IInitialize
    {
        /// <summary>
        /// Holds the speed test dialog only while it is shown; OnSpeedTest disposes it and resets
        /// this to null once ShowDialog returns.
        /// </summary>
        private SpeedTestPopup m_kPopup = null;

        public NetworkPage()
        {
            InitializeComponent();

            // Apply stays hidden until an edit handler or the checkbox shows it, so it only
            // appears when there is something to send.
            m_kApplyButton.Visible = false;

            Text                     = Translator.TR("Network Settings");
            
            m_kBwcEnabled.Properties.Caption = Translator.TR("Enable Bandwidth Control");
            m_kApplyButton.Text              = Translator.TR("Apply Changes");
            labelControl7        .Text       = Translator.TR("Internet Provider Speed:");
            labelControl5        .Text       = Translator.TR("Megabits (Mbs)");
            m_kTestAp            .Text       = Translator.TR("Test Network Speed");
            labelControl4        .Text       = Translator.TR("Upload Speed:");
            m_kDownloadSpeed     .ToolTip    = Translator.TR("Enter the Download Limit value in Megabits");
            m_kUploadSpeed       .ToolTip    = Translator.TR("Enter the Upload Limit value in Megabits");
            labelControl3        .Text       = Translator.TR("Megabits (Mbs)");
            labelControl2        .Text       = Translator.TR("Download Speed:");
            m_kAPListButton      .Text       = Translator.TR("Access Point List");
        }

        void IInitialize.OnTransitioned()
        {
            // Starts the speed test automatically on arrival only when the initial test has not
            // been recorded and an internet connection is reported; otherwise the user starts it
            // with the button.
            if(Settings.HasRunInitialSpeedTest() == false &&
               QUARALORInterface.Instance.HasInternetConnection)
            {
                OnSpeedTest(null, null);
            }
        }

        void IInitialize.Initialize(object _kArgs)
        {
            // The page must be hosted inside a _Layout, because the cast result is used without a
            // null check to hook InActivate.
            _Layout kParent = this.Parent as _Layout;
            kParent.InActivate += OnInActivate;

            QUARALORInterface.Instance.BwcGlobalStatsChanged += OnBwcChanged;
            QUARALORInterface.Instance.AccessPointsChanged   += OnAccessPointChange;

            // Calling both handlers directly fills the editors from the current service state
            // instead of waiting for the first change event.
            OnBwcChanged(null, null);
            OnAccessPointChange(null, null);

            m_kApplyButton.Visible = false;
            m_kAPListButton.Visible = QUARALORInterface.Instance.IsThereWiFi;
        }

        private void OnAccessPointChange(object _sender, EventArgs _e)
        {
        }

        private void OnBwcChanged(object sender, BWCGlobalStatsEventArgs e)
        {
            double d;
                
            // Converts the stored limit to the megabit figure shown: to bits, then to megabits,
            // then divided by 0.93 to undo the factor applied in OnApplyChanges. For example
            // 581250 gives 4,650,000 bits, then 4.65, then 5.00.
            d  = QUARALORInterface.Instance.GlobalStats.UpLimit;
            d *= 8;
            d /= 1000000;
            d /= 0.93d;
            m_kUploadSpeed.Text = d.ToString("F2");

            d  = QUARALORInterface.Instance.GlobalStats.DownLimit;
            d *= 8;
            d /= 1000000;
            d /= 0.93d;
            m_kDownloadSpeed.Text = d.ToString("F2");
                
            m_kBwcEnabled.Checked = QUARALORInterface.Instance.GlobalStats.Enabled;
            // Hidden last so a freshly loaded state shows nothing pending.
            m_kApplyButton.Visible = false;
        }

        private void OnInActivate(object sender, EventArgs _e)
        {
            _Layout kParent = this.Parent as _Layout;
            // This unhooks the handlers added in Initialize so repeated activations do not stack
            // subscriptions and a closed page is no longer updated.
            kParent.InActivate -= OnInActivate;
            QUARALORInterface.Instance.BwcGlobalStatsChanged -= OnBwcChanged;
            QUARALORInterface.Instance.AccessPointsChanged   -= OnAccessPointChange;
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void OnPanelResize(object sender, EventArgs e)
        {
            // Uses the form's size rather than m_kMainPanel's, centring m_kInfoPanel by halving
            // the spare space; a 984 by 562 form and the 636 by 309 panel put it at 174, 126.
            // Integer division drops an odd leftover pixel.
            int width  = base.Size.Width;
            int height = base.Size.Height;

            int x = (width  - m_kInfoPanel.Size.Width ) / 2;
            int y = (height - m_kInfoPanel.Size.Height) / 2;

            m_kInfoPanel.Location = new Point(x, y);
        }

        private void OnUploadChange(object sender, EventArgs e)
        {
            double d;
            // Unparseable text counts as 0 but is left in the box; only a negative number is
            // rewritten, as 0. Any edit reveals Apply.
            if (double.TryParse(m_kUploadSpeed.Text, out d) == false)
            {
                d = 0;
            }
                
            if (d < 0)
            {
                d = 0;
                m_kUploadSpeed.Text = d.ToString();
            }

            m_kApplyButton.Visible = true;
        }

        private void OnDownloadChange(object sender, EventArgs e)
        {
            // Same rules as OnUploadChange, applied to the download box.
            double d;
            if (double.TryParse(m_kDownloadSpeed.Text, out d) == false)
            {
                d = 0;
            }

            if (d < 0)
            {
                d = 0;
                m_kDownloadSpeed.Text = d.ToString();
            }

            m_kApplyButton.Visible = true;
        }

        private void OnApplyChanges(object sender, EventArgs e)
        {
            // Hidden first so it disappears even when the service is offline and the method
            // returns early.
            m_kApplyButton.Visible = false;
            
            if (QUARALORInterface.Instance.IsConnected == false)
            {
                XtraMessageBox.Show(Translator.TR("You cannot perform this action unless the Service is running."), 
                                    Translator.TR("Service is Offline."), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                return;
            }

            double up;
            double dn;

            if(double.TryParse(m_kUploadSpeed.Text, out up) == false)
            {
                up = 0;
            }

            if (double.TryParse(m_kDownloadSpeed.Text, out dn) == false)
            {
                dn = 0;
            }
            
            // Clamps each value to at least 0.01 megabits and writes the clamped number back so
            // the boxes show what will be sent.
            up = Math.Max(up, 0.01d);
            dn = Math.Max(dn, 0.01d);

            m_kUploadSpeed.Text   = up.ToString();
            m_kDownloadSpeed.Text = dn.ToString();

            // Inverse of the conversion in OnBwcChanged: megabits to bits, times 0.93, then to
            // bytes. For example 5 becomes 5,000,000, then 4,650,000, then 581,250; the minimum
            // 0.01 becomes 1162 after truncation to int.
            up *= 1000000;
            dn *= 1000000;

            up *= 0.93d;
            dn *= 0.93d;

            up /= 8;
            dn /= 8;

            int upL = (int)up;
            int dnL = (int)dn;

            if(upL == 0)
            {
                upL = QUARALORInterface.Instance.GlobalStats.UpLimit;
            }

            if(dnL == 0)
            {
                dnL = QUARALORInterface.Instance.GlobalStats.DownLimit;
            }

            // GlobalStats is updated before SendGlobalBWCStats is called, with the checkbox state
            // taken as it stands at apply time.
            QUARALORInterface.Instance.GlobalStats.Update(upL, 
                                                     dnL, 
                                                     m_kBwcEnabled.Checked);

            QUARALORInterface.Instance.SendGlobalBWCStats();

        }

        private void OnEnableBWC(object sender, EventArgs e)
        {
            m_kApplyButton.Visible = true;
        }
        
        private void OnSpeedTest(object sender, EventArgs e)
        {
            FlashDetector f = new FlashDetector();

            // The Flash check runs only after the connection check, so an offline service is
            // reported first even on a machine without Flash.
            if (QUARALORInterface.Instance.IsConnected == false)
            {
                XtraMessageBox.Show(Translator.TR("You cannot perform this action unless the Service is running."), 
                                    Translator.TR("Service is Offline."), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                return;
            }

            if (f.Installed == false)
            {
                XtraMessageBox.Show(Translator.TR("This machine does not have Flash installed.\n\nPlease install the latest version of Flash."), 
                                    Translator.TR("No Flash Detected."), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                return;
            }

            // ShowDialog blocks until the popup closes, after which it is disposed and the field
            // cleared, so each test gets a new popup.
            if (m_kPopup == null)
            {
                m_kPopup = new SpeedTestPopup();
                m_kPopup.ShowDialog();
                m_kPopup.Dispose();
                m_kPopup = null;
            }
            else
            {
                m_kPopup.Dispose();
                m_kPopup = null;
            }
        }

        private void OnShowAPs(object sender, EventArgs e)
        {
            // Shown modally, so the page waits until the list is closed.
            AccessPointListDialog kDialog = new AccessPointListDialog();
            kDialog.ShowDialog();
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Runs every 1000 ms from the designer timer, so the button appears or vanishes within
            // about a second of Wi-Fi presence changing.
            m_kAPListButton.Visible = QUARALORInterface.Instance.IsThereWiFi;
        }
    }
}
