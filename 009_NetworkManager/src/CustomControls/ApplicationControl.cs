/*
 * A row control that mirrors one ApplicationData object and writes the user's edits back into it.
 * RefreshValues copies the data into the controls and sets m_bFilling, so the events this raises
 * are not taken as edits. Each edit handler first checks CanSend, which requires a connected
 * service. It then changes the ApplicationData field and calls OnChanged, which passes the change
 * to the Applications page. Limits are stored in bytes per second and shown in Megabits through
 * ToMegabits and FromMegabits.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using NetworkManager.Applications;
using NetworkManager.ServerAPI;
using NetworkManager.Utilities;

namespace NetworkManager.CustomControls
{
    /// <summary>
    /// One application's row: icon, name, current rates, and its priority, upload and download
    /// limits (Megabits per second) and block flag. Each change goes to the service at once.
    /// </summary>
    public class ApplicationControl : UserControl
    {
        /// <summary>
        /// Public and changed in place by the edit handlers, so other holders of the same
        /// ApplicationData see an edit before the page is notified.
        /// </summary>
        public ApplicationData m_kApp;

        private readonly Label m_kRates;
        private readonly ComboBox m_kPriority;
        private readonly TextBox m_kUpLimit;
        private readonly TextBox m_kDownLimit;
        private readonly CheckBox m_kBlocked;
        /// <summary>
        /// True only while RefreshValues writes into the controls.
        /// </summary>
        private bool m_bFilling;

        public string AppName { get { return m_kApp.Name; } }
        public int Priority { get { return m_kApp.Priority; } }
        public int Download { get { return m_kApp.CurrentDownload; } }
        public int Upload { get { return m_kApp.CurrentUpload; } }

        public ApplicationControl(ApplicationData _kApp)
        {
            m_kApp = _kApp;
            Height = 50;
            BackColor = Color.FromArgb(61, 61, 61);
            ForeColor = Color.White;

            PictureBox kIcon = new PictureBox { Image = _kApp.Icon, SizeMode = PictureBoxSizeMode.Zoom, Bounds = new Rectangle(6, 9, 32, 32) };
            Label kName = new Label { Text = _kApp.Name, AutoEllipsis = true, Bounds = new Rectangle(44, 6, 220, 20), Font = new Font("Century Gothic", 10f) };
            m_kRates = new Label { AutoSize = false, Bounds = new Rectangle(44, 26, 220, 18) };
            Label kPriority = new Label { Text = Translator.TR("Priority"), AutoSize = true, Location = new Point(280, 16) };
            m_kPriority = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(340, 12, 50, 24) };
            // The items are boxed ints 1 to 4, so SelectedItem can be cast to int and compared
            // with the stored priority.
            for (int i = 1; i <= 4; i++)
            {
                m_kPriority.Items.Add(i);
            }
            Label kUp = new Label { Text = Translator.TR("Up"), AutoSize = true, Location = new Point(405, 16) };
            m_kUpLimit = new TextBox { Bounds = new Rectangle(435, 12, 60, 24) };
            Label kDown = new Label { Text = Translator.TR("Down"), AutoSize = true, Location = new Point(505, 16) };
            m_kDownLimit = new TextBox { Bounds = new Rectangle(550, 12, 60, 24) };
            m_kBlocked = new CheckBox { Text = Translator.TR("Block"), AutoSize = true, Location = new Point(625, 14) };

            Controls.AddRange(new Control[] { kIcon, kName, m_kRates, kPriority, m_kPriority, kUp, m_kUpLimit, kDown, m_kDownLimit, m_kBlocked });
            // The first fill runs before any handler is attached, so creating the row never counts
            // as an edit.
            RefreshValues();

            m_kPriority.SelectedIndexChanged += OnPriority;
            // Limits are committed on leaving the box or on Enter, not on each keystroke, so a
            // half-typed number is never parsed.
            m_kUpLimit.Leave += (s, e) => OnLimit(m_kUpLimit, true);
            m_kDownLimit.Leave += (s, e) => OnLimit(m_kDownLimit, false);
            m_kUpLimit.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) OnLimit(m_kUpLimit, true); };
            m_kDownLimit.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) OnLimit(m_kDownLimit, false); };
            m_kBlocked.CheckedChanged += OnBlocked;
        }

        /// <summary>
        /// Megabits per second from bytes per second, scaled by 0.93 as the Network page shows the
        /// global limits, so that a limit that follows the global one shows the same number.
        /// </summary>
        public static string ToMegabits(int _iBytesPerSecond)
        {
            // 1,162,500 bytes per second times 8 is 9,300,000 bits, which is 9.3 Megabits, and
            // dividing by 0.93 shows "10.00".
            return (_iBytesPerSecond * 8 / 1000000d / 0.93d).ToString("F2", CultureInfo.CurrentCulture);
        }

        /// <summary>Bytes per second from Megabits per second, the inverse of ToMegabits; -1 when the text is no positive number.</summary>
        public static int FromMegabits(string _sText)
        {
            double d;
            // The 10000 cap keeps the result within int, since 10000 gives 1,162,500,000. Text
            // such as "abc", "0" or "-5" gives -1, which OnLimit rejects. Parsing uses the current
            // culture, so "9,3" is accepted where the comma is the decimal sign.
            if (!double.TryParse(_sText, NumberStyles.Float, CultureInfo.CurrentCulture, out d) || d <= 0 || d > 10000)
            {
                return -1;
            }
            return (int)(d * 1000000 * 0.93d / 8);
        }

        public void RefreshValues()
        {
            m_bFilling = true;
            // Current rates are shown without the 0.93 scaling, unlike the limits.
            m_kRates.Text = Translator.TR("Up") + " " + (m_kApp.CurrentUpload * 8 / 1000000d).ToString("F2", CultureInfo.CurrentCulture) + "  " + Translator.TR("Down") + " " + (m_kApp.CurrentDownload * 8 / 1000000d).ToString("F2", CultureInfo.CurrentCulture) + " Mbs";
            // Values the user is editing, in an open drop-down or a focused box, are not
            // overwritten by a refresh.
            if (!m_kPriority.DroppedDown)
            {
                m_kPriority.SelectedItem = m_kApp.Priority;
            }
            if (!m_kUpLimit.Focused)
            {
                m_kUpLimit.Text = ToMegabits(m_kApp.MaxUpload);
            }
            if (!m_kDownLimit.Focused)
            {
                m_kDownLimit.Text = ToMegabits(m_kApp.MaxDownload);
            }
            m_kBlocked.Checked = m_kApp.Blocked;
            m_bFilling = false;
        }

        private void OnPriority(object _kSender, EventArgs _e)
        {
            // Nothing is sent during a fill, with no selection, when the priority is unchanged, or
            // while offline. When offline, CanSend has already put the combo back to the stored
            // priority.
            if (m_bFilling || m_kPriority.SelectedItem == null || (int)m_kPriority.SelectedItem == m_kApp.Priority || !CanSend()) return;
            m_kApp.Priority = (int)m_kPriority.SelectedItem;
            OnChanged();
        }

        private void OnLimit(TextBox _kBox, bool _bUpload)
        {
            int iLimit = FromMegabits(_kBox.Text);
            int iCurrent = _bUpload ? m_kApp.MaxUpload : m_kApp.MaxDownload;
            // Bad or unchanged input restores the stored value and sends nothing. Pressing Enter
            // commits the value, and the Leave that follows then finds it equal and does not send
            // it again.
            if (iLimit < 0 || iLimit == iCurrent || !CanSend())
            {
                _kBox.Text = ToMegabits(iCurrent);
                return;
            }
            if (_bUpload)
            {
                m_kApp.MaxUpload = iLimit;
            }
            else
            {
                m_kApp.MaxDownload = iLimit;
            }
            OnChanged();
        }

        private void OnBlocked(object _kSender, EventArgs _e)
        {
            // The m_bFilling guard matters here because RefreshValues sets Checked every time it
            // runs, which raises CheckedChanged.
            if (m_bFilling || !CanSend()) return;
            m_kApp.Blocked = m_kBlocked.Checked;
            OnChanged();
        }

        /// <summary>Each change is sent at once, so none is taken while the service is offline.</summary>
        private bool CanSend()
        {
            // When the service is not connected, the edit is dropped and the refresh puts the
            // controls back to the values held in m_kApp.
            if (QUARALORInterface.Instance.IsConnected)
            {
                return true;
            }
            RefreshValues();
            return false;
        }

        private void OnChanged()
        {
            // AppPage is null when the Applications page is not open; the change then stays only
            // in m_kApp.
            Pages.ApplicationsPage kPage = ApplicationOrganizer.Instance.AppPage;
            if (kPage != null)
            {
                kPage.OnApplicationChanged();
            }
        }
    }
}
