/*
 * Hosts the Applications page: a top bar with the sort choice, the show-all check box and the
 * bandwidth-control notice, over a scrolling panel that holds one row per application. Initialize
 * registers the page with ApplicationOrganizer, which builds the rows from AppContainer's
 * applications and re-sorts or redraws them when the controls change. A one-second timer then
 * refreshes each row's values. When the layout deactivates the page, the timer stops and the
 * organizer is cleared and detached, so later AppContainer updates no longer touch these rows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using NetworkManager.Applications;
using NetworkManager.CustomControls;
using NetworkManager.Layout;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using NetworkManager.Utilities;

namespace NetworkManager.Pages
{
    /// <summary>
    /// One row per application, laid out by ApplicationOrganizer in the chosen order. A notice
    /// tells that limits wait for bandwidth control to be enabled.
    /// </summary>
    public class ApplicationsPage : XtraForm, IInitialize
    {
        /// <summary>
        /// ApplicationOrganizer places its ApplicationControl rows in this panel, and the timer
        /// walks its children.
        /// </summary>
        public ScrollableControl m_kScrollControl;
        private ComboBox m_kSortBox;
        private CheckBox m_kShowAll;
        private Label m_kNotice;
        private Timer m_kTimer;

        public ApplicationsPage()
        {
            Text = Translator.TR("Applications");
            LookAndFeel.SkinName = "Metropolis Dark";
            LookAndFeel.UseDefaultLookAndFeel = false;
            ClientSize = new Size(984, 562);

            Panel kTop = new Panel { Dock = DockStyle.Top, Height = 40 };
            Label kSortLabel = new Label { Text = Translator.TR("Sort by:"), AutoSize = true, Location = new Point(12, 12) };
            m_kSortBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 8), Width = 200 };
            // The combo box holds the enum values themselves, so SelectedItem can be cast straight
            // back to SortBy.
            foreach (ApplicationOrganizer.SortBy eSort in Enum.GetValues(typeof(ApplicationOrganizer.SortBy)))
            {
                m_kSortBox.Items.Add(eSort);
            }
            m_kShowAll = new CheckBox { Text = Translator.TR("Show all applications"), AutoSize = true, Location = new Point(300, 10) };
            // Stays hidden until OnApplicationChanged or the organizer calls ShowBWCNotice.
            m_kNotice = new Label { Text = Translator.TR("Bandwidth Control is disabled: enable it on the Network page for these limits to apply."), AutoSize = true, ForeColor = Color.Orange, Location = new Point(500, 12), Visible = false };
            kTop.Controls.Add(kSortLabel);
            kTop.Controls.Add(m_kSortBox);
            kTop.Controls.Add(m_kShowAll);
            kTop.Controls.Add(m_kNotice);

            m_kScrollControl = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            // The fill panel is added before the top bar, so the bar docks first and the panel
            // takes the space left below it.
            Controls.Add(m_kScrollControl);
            Controls.Add(kTop);

            m_kTimer = new Timer { Interval = 1000 };
            m_kTimer.Tick += OnTick;
        }

        void IInitialize.Initialize(object _kArgs)
        {
            // The page must be hosted in a _Layout, whose InActivate event ends the page's work.
            _Layout kParent = this.Parent as _Layout;
            kParent.InActivate += OnInActivate;

            ApplicationOrganizer kOrganizer = ApplicationOrganizer.Instance;
            // With AppPage set, AppContainer.Update adds, rebuilds and marks rows on this page.
            kOrganizer.AppPage = this;
            foreach (App kApp in AppContainer.Instance.Applications)
            {
                kOrganizer.AddApplication(new ApplicationData(kApp), true);
            }
            // The controls take the organizer's current settings before the handlers are attached,
            // so these assignments trigger no Sort or SetDirty.
            m_kSortBox.SelectedItem = kOrganizer.SortMode;
            m_kShowAll.Checked = kOrganizer.ShowAllApps;
            m_kSortBox.SelectedIndexChanged += (s, e) => kOrganizer.Sort((ApplicationOrganizer.SortBy)m_kSortBox.SelectedItem);
            m_kShowAll.CheckedChanged += (s, e) => { kOrganizer.ShowAllApps = m_kShowAll.Checked; kOrganizer.SetDirty(); };
            m_kTimer.Start();
        }

        void IInitialize.OnTransitioned()
        {
        }

        /// <summary>
        /// Shown after a change while bandwidth control is off; the organizer hides it when the
        /// global state or the connection changes.
        /// </summary>
        public void ShowBWCNotice(bool _bShow)
        {
            m_kNotice.Visible = _bShow;
        }

        internal void OnApplicationChanged()
        {
            // Any change while bandwidth control is globally off shows the notice; while it is on,
            // the notice is hidden.
            ShowBWCNotice(!QUARALORInterface.Instance.GlobalStats.Enabled);
        }

        private void OnTick(object _kSender, EventArgs _e)
        {
            // Only ApplicationControl rows are refreshed; other children of the panel are skipped.
            foreach (Control kControl in m_kScrollControl.Controls)
            {
                ApplicationControl kRow = kControl as ApplicationControl;
                if (kRow != null)
                {
                    kRow.RefreshValues();
                }
            }
        }

        private void OnInActivate(object _kSender, EventArgs _e)
        {
            m_kTimer.Stop();
            ((_Layout)_kSender).InActivate -= OnInActivate;
            // Clearing the organizer and dropping AppPage keeps AppContainer.Update from feeding
            // rows to this page; the next Initialize builds them again.
            ApplicationOrganizer.Instance.Clear();
            ApplicationOrganizer.Instance.AppPage = null;
        }

        protected override void Dispose(bool _bDisposing)
        {
            if (_bDisposing)
            {
                // The timer is not a child control, so it is released here and not with the form's
                // controls.
                m_kTimer.Dispose();
            }
            base.Dispose(_bDisposing);
        }
    }
}
