/*
 * Two dialogs that work through the QUARALORInterface singleton. SpeedTestPopup parses the two
 * measured speeds and converts them to bytes per second. It then updates the global limits,
 * keeping their Enabled flag, sends them, and records that the initial speed test has run; if this
 * fails, OK keeps the dialog open. AccessPointListDialog lists the interface's access point table
 * while holding its lock, refills the list when AccessPointsChanged fires, and unsubscribes when
 * it closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using NetworkManager.ServerAPI;
using NetworkManager.Utilities;

namespace NetworkManager
{
    /// <summary>
    /// The speed test: the measured upload and download speeds in Megabits per second become the
    /// global limits, with the same 0.93 scaling as the Network page, and the first-run test
    /// counts as done.
    /// </summary>
    public class SpeedTestPopup : Form
    {
        private readonly TextBox m_kUpload = new TextBox { Width = 80 };
        private readonly TextBox m_kDownload = new TextBox { Width = 80 };

        public SpeedTestPopup()
        {
            Text = Translator.TR("Network Speed Test");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel kTable = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12) };
            kTable.Controls.Add(new Label { Text = Translator.TR("Measured upload speed (Megabits):"), AutoSize = true });
            kTable.Controls.Add(m_kUpload);
            kTable.Controls.Add(new Label { Text = Translator.TR("Measured download speed (Megabits):"), AutoSize = true });
            kTable.Controls.Add(m_kDownload);
            Button kOk = new Button { Text = Translator.TR("Ok"), DialogResult = DialogResult.OK };
            Button kCancel = new Button { Text = Translator.TR("Cancel"), DialogResult = DialogResult.Cancel };
            kTable.Controls.Add(kOk);
            kTable.Controls.Add(kCancel);
            Controls.Add(kTable);
            AcceptButton = kOk;
            CancelButton = kCancel;
            // Setting DialogResult to None stops the close that the OK button's own DialogResult
            // would cause, so the user can correct the input. Enter reaches this same handler
            // through AcceptButton.
            kOk.Click += (s, e) => { if (!Apply(m_kUpload.Text, m_kDownload.Text)) DialogResult = DialogResult.None; };
        }

        /// <summary>Bytes per second from Megabits per second, as the Network page converts them; 0 for no positive number.</summary>
        public static int ToLimit(string _sMegabits)
        {
            double d;
            // "10" gives 1,162,500, the same as FromMegabits on the Network page. Empty,
            // unparsable, zero or negative text gives 0.
            if (!double.TryParse(_sMegabits, NumberStyles.Float, CultureInfo.CurrentCulture, out d) || d <= 0)
            {
                return 0;
            }
            return (int)(d * 1000000 * 0.93d / 8);
        }

        /// <summary>Sends the measured speeds as the new limits; false when one is missing.</summary>
        public static bool Apply(string _sUpload, string _sDownload)
        {
            int iUp = ToLimit(_sUpload);
            int iDown = ToLimit(_sDownload);
            // A 0 limit marks bad input, and both values are required. Nothing is changed while
            // the service is offline.
            if (iUp == 0 || iDown == 0 || !QUARALORInterface.Instance.IsConnected)
            {
                return false;
            }
            // Enabled is passed back unchanged, so only the two limits change.
            QUARALORInterface.Instance.GlobalStats.Update(iUp, iDown, QUARALORInterface.Instance.GlobalStats.Enabled);
            QUARALORInterface.Instance.SendGlobalBWCStats();
            // Reached only after the limits have been sent.
            Settings.SetRunInitialSpeedTest(true);
            return true;
        }
    }

    /// <summary>
    /// The access points the service knows, kept in step with it; Remove asks the service to
    /// forget the selected one.
    /// </summary>
    public class AccessPointListDialog : Form
    {
        private readonly ListView m_kList = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, Dock = DockStyle.Fill };

        public AccessPointListDialog()
        {
            Text = Translator.TR("Access Point List");
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(520, 300);

            m_kList.Columns.Add(Translator.TR("Name"), 220);
            m_kList.Columns.Add(Translator.TR("Connected"), 90);
            m_kList.Columns.Add(Translator.TR("Upload"), 90);
            m_kList.Columns.Add(Translator.TR("Download"), 90);

            FlowLayoutPanel kButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            Button kClose = new Button { Text = Translator.TR("Close"), DialogResult = DialogResult.Cancel };
            Button kRemove = new Button { Text = Translator.TR("Remove") };
            kRemove.Click += OnRemove;
            kButtons.Controls.Add(kClose);
            kButtons.Controls.Add(kRemove);
            CancelButton = kClose;

            Controls.Add(m_kList);
            Controls.Add(kButtons);

            // The handler on the long-lived singleton keeps this dialog referenced until
            // OnFormClosed removes it.
            QUARALORInterface.Instance.AccessPointsChanged += OnAccessPointsChanged;
            FillList();
        }

        public ListView List
        {
            get { return m_kList; }
        }

        private void FillList()
        {
            m_kList.BeginUpdate();
            m_kList.Items.Clear();
            QUARALORInterface kInterface = QUARALORInterface.Instance;
            // The interface instance is locked for the whole walk over its shared access point
            // table.
            lock (kInterface)
            {
                foreach (DictionaryEntry kEntry in kInterface.m_kAccessPoints)
                {
                    QUARALORInterface.AccessPoint kAp = (QUARALORInterface.AccessPoint)kEntry.Value;
                    ListViewItem kItem = new ListViewItem(new[] { kAp.sName, kAp.bConnected ? Translator.TR("Yes") : Translator.TR("No"), kAp.iUpLimit.ToString(), kAp.iDownLimit.ToString() });
                    // The key is kept in Tag so OnRemove can name the access point; the cast there
                    // requires it to be a string.
                    kItem.Tag = kEntry.Key;
                    m_kList.Items.Add(kItem);
                }
            }
            m_kList.EndUpdate();
        }

        private void OnAccessPointsChanged(object _kSender, EventArgs _e)
        {
            // The whole list is rebuilt, so any selection is lost on each change.
            FillList();
        }

        public void OnRemove(object _kSender, EventArgs _e)
        {
            if (m_kList.SelectedItems.Count == 0 || !QUARALORInterface.Instance.IsConnected)
            {
                return;
            }
            // This only sends the request; the row goes away when the service raises
            // AccessPointsChanged and the list is refilled.
            QUARALORInterface.Instance.SendRemoveAP((string)m_kList.SelectedItems[0].Tag);
        }

        protected override void OnFormClosed(FormClosedEventArgs _e)
        {
            QUARALORInterface.Instance.AccessPointsChanged -= OnAccessPointsChanged;
            base.OnFormClosed(_e);
        }
    }
}
