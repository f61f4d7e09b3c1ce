/*
 * Keeps one ApplicationControl row per application Key on the applications page and lays the rows
 * out top to bottom in the chosen sort order. AddApplication and SetDirty only mark the layout
 * dirty. The actual sorting and positioning happen in Reorder, which runs directly from Sort or
 * later from Update once the dirty flag is set. Connect, disconnect and global stats events
 * likewise only raise a flag that Update consumes. AppPage must be assigned before adding,
 * reordering or sorting, because those members use its scroll control without a null check.
 */
using System;
using System.Collections.Generic;
using NetworkManager.ServerAPI;
using System.Windows.Forms;

namespace NetworkManager.Applications
{
    public sealed class ApplicationOrganizer
    {
        /// <summary>
        /// Each mode names a field and a direction that CompareDinosByLength uses.
        /// </summary>
        public enum SortBy
        {
            ByNameAsc,
            ByNameDesc,
            ByPrioAsc,
            ByPrioDesc,
            ByDownloadAsc,
            ByDownloadDesc,
            ByUploadAsc,
            ByUploadDesc,
        }

        /// <summary>
        /// In pixels: ControlMargin is the inset of the first row from the top-left of the scroll
        /// area, and ControlSpacing is the vertical gap between visible rows.
        /// </summary>
        public const int ControlMargin = 4;
        public const int ControlSpacing = 6;

        /// <summary>
        /// Created on the first Instance read and reused for every later read.
        /// </summary>
        private static ApplicationOrganizer m_kSingleton = null;

        /// <summary>
        /// Maps an application Key to its ApplicationControl, to reject duplicates and to find
        /// every control in Clear; m_kSortedList holds the same controls in display order.
        /// </summary>
        private System.Collections.Hashtable m_kApplications = new System.Collections.Hashtable();
        private List<NetworkManager.CustomControls.ApplicationControl> m_kSortedList = new List<NetworkManager.CustomControls.ApplicationControl>();
        private bool m_bShowAllApps = false;
        private SortBy m_eSortBy;
        /// <summary>
        /// Set when a control is added or SetDirty is called; Update clears it and runs Reorder.
        /// </summary>
        private bool m_bRefresh = false;
        /// <summary>
        /// Set by connection and global stats events and once by the constructor; Update clears it
        /// and calls ShowBWCNotice(false) on the page.
        /// </summary>
        private bool m_bBwcChanged = false;
        private Pages.ApplicationsPage m_kAppPage = null;

        public NetworkManager.Applications.ApplicationOrganizer.SortBy SortMode
        {
            get { return m_eSortBy; }
        }

        public bool ShowAllApps
        {
            get { return m_bShowAllApps; }
            set { m_bShowAllApps = value; }
        }

        public static ApplicationOrganizer Instance
        {
            get
            {
                if (m_kSingleton == null)
                {
                    m_kSingleton = new ApplicationOrganizer();
                }

                return (m_kSingleton);
            }
        }
        public NetworkManager.Pages.ApplicationsPage AppPage
        {
            get { return m_kAppPage; }
            set { m_kAppPage = value; }
        }

        private ApplicationOrganizer()
        {
            // Both Connected and Disconnected go to OnDisconnect, which only sets m_bBwcChanged,
            // the same as a global stats change does.
            QUARALORInterface.Instance.Connected += new EventHandler<EventArgs>(OnDisconnect);
            QUARALORInterface.Instance.Disconnected +=new EventHandler<EventArgs>(OnDisconnect);
            QUARALORInterface.Instance.BwcGlobalStatsChanged += new EventHandler<BWCGlobalStatsEventArgs>(OnBwcChanged);
            // Raising the flag here makes the first Update after AppPage is set call
            // ShowBWCNotice(false) even if no event has fired.
            OnBwcChanged(null, null);
        }

        private void OnDisconnect(object _sender, EventArgs _a)
        {
            m_bBwcChanged = true;
        }
        private void OnBwcChanged(object sender, BWCGlobalStatsEventArgs e)
        {
            m_bBwcChanged = true;
        }

        public void Clear()
        {
            // With no page the method returns at once and leaves the hashtable as it is.
            if (m_kAppPage == null)
            {
                return;
            }

            m_kAppPage.m_kScrollControl.SuspendLayout();
            foreach (NetworkManager.CustomControls.ApplicationControl kControl in m_kApplications.Values)
            {
                m_kAppPage.m_kScrollControl.Controls.Remove(kControl);
                this.m_kSortedList.Remove(kControl);
                kControl.Dispose();
            }
            // The hashtable is emptied only after the loop, because removing entries while
            // enumerating its Values would throw.
            m_kApplications.Clear();
            m_kAppPage.m_kScrollControl.ResumeLayout(false);
        }

        public void AddApplication(ApplicationData _kApplication, bool _bSort)
        {
            // Paranoia
            if (m_kApplications.Contains(_kApplication.Key))
                return;

            // Reaching this point means the Key is new; a repeat add for the same Key returned
            // earlier and kept the existing control.
            NetworkManager.CustomControls.ApplicationControl kControl = new NetworkManager.CustomControls.ApplicationControl(_kApplication);
            kControl.Location = new System.Drawing.Point(ControlMargin, ControlMargin);
            kControl.Size = new System.Drawing.Size(m_kAppPage.m_kScrollControl.Width - (ControlMargin * 2), kControl.Size.Height);
            // The control starts hidden at the margin position; Reorder later sets its visibility
            // and real location, and m_bRefresh below makes the next Update run Reorder.
            kControl.Visible = false;
            m_kAppPage.m_kScrollControl.SuspendLayout();
            m_kAppPage.m_kScrollControl.Controls.Add(kControl);
            m_kApplications[_kApplication.Key] = kControl;
            this.m_kSortedList.Add(kControl);
            m_kAppPage.m_kScrollControl.ResumeLayout(false);
            m_bRefresh = true;
        }

        public void Reorder()
        {
            int curX = ApplicationOrganizer.ControlMargin;
            int curY = ApplicationOrganizer.ControlMargin;
            m_kAppPage.m_kScrollControl.SuspendLayout();
            this.m_kSortedList.Sort(new Comparison<NetworkManager.CustomControls.ApplicationControl>(CompareDinosByLength));
            System.Drawing.Point curScroll = m_kAppPage.m_kScrollControl.AutoScrollPosition;
            // Scrolling to the top first makes control locations relative to the list origin, so
            // rows start at ControlMargin and not at the current scroll offset.
            curScroll.Y = 0;
            System.Drawing.Rectangle kRect =  m_kAppPage.m_kScrollControl.DisplayRectangle;
            kRect.Y = 0;
            m_kAppPage.m_kScrollControl.AutoScrollPosition = curScroll;
            foreach (var kControl in m_kSortedList)
            {
                // Offline applications are hidden unless ShowAllApps is on, and hidden rows take
                // no vertical space.
                if (kControl.m_kApp.Online|| m_bShowAllApps)
                {
                    kControl.Size = new System.Drawing.Size(m_kAppPage.m_kScrollControl.Width - 20, kControl.Size.Height);
                    kControl.Visible = true;
                    kControl.Location = new System.Drawing.Point(curX, curScroll.Y + curY);
                    // With ControlMargin 4, ControlSpacing 6 and rows 40 high, the visible rows
                    // land at Y 4, 50, 96 and so on.
                    curY += kControl.Size.Height + ControlSpacing;
                }
                else
                {
                    kControl.Visible = false;
                }
            }
            m_kAppPage.m_kScrollControl.ResumeLayout(true);
        }
        private static int CompareDinosByLength(NetworkManager.CustomControls.ApplicationControl _a, NetworkManager.CustomControls.ApplicationControl _b)
        {
            // This static comparer reads the mode from the singleton, so m_eSortBy must be set
            // before Reorder sorts, and Sort does this.
            var eSortBy = ApplicationOrganizer.Instance.m_eSortBy;
            switch(eSortBy)
            {
                case SortBy.ByNameAsc:
                    // Name modes use string.CompareTo, which compares by the current culture.
                    return _a.AppName.CompareTo(_b.AppName);
                case SortBy.ByNameDesc:
                    return _b.AppName.CompareTo(_a.AppName);
                case SortBy.ByPrioAsc:
                    // Numeric cases return 0 for equal values, and List.Sort is not stable, so
                    // tied rows may swap order between reorders.
                    if (_a.Priority > _b.Priority)
                        return 1;
                    else if (_a.Priority < _b.Priority)
                    return -1;
                    break;
                case SortBy.ByPrioDesc:
                    // Descending modes swap the operands, so a higher value sorts first.
                    if (_b.Priority > _a.Priority)
                        return 1;
                    else if (_b.Priority < _a.Priority)
                        return -1;
                    break;
                case SortBy.ByDownloadAsc:
                    if (_a.Download > _b.Download)
                        return 1;
                    else if (_a.Download < _b.Download)
                        return -1;
                    break;
                case SortBy.ByDownloadDesc:
                    if (_b.Download > _a.Download)
                        return 1;
                    else if (_b.Download < _a.Download)
                        return -1;
                    break;
                case SortBy.ByUploadAsc:
                    if (_a.Upload > _b.Upload)
                        return 1;
                    else if (_a.Upload < _b.Upload)
                        return -1;
                    break;
                case SortBy.ByUploadDesc:
                    if (_b.Upload > _a.Upload)
                        return 1;
                    else if (_b.Upload < _a.Upload)
                        return -1;
                    break;
                // An unknown mode treats all rows as equal.
                default:
                    break;
            }
            
            return 0;
        }
        public void Sort(SortBy _eSortBy)
        {
            this.m_eSortBy = _eSortBy;
            Reorder();
            // Repaints the scroll area right after the new layout.
            this.m_kAppPage.m_kScrollControl.Refresh();
        }
        public void SetDirty()
        {
            m_bRefresh = true;
        }
        public void Update()
        {
            // The event flag is consumed only once a page exists; until then it stays set for a
            // later Update.
            if (m_bBwcChanged && m_kAppPage != null)
            {
                m_bBwcChanged = false;
                m_kAppPage.ShowBWCNotice(false);
            }
            if (m_bRefresh)
            { 
                // The flag is cleared before Reorder, so a SetDirty call made during the layout is
                // kept for the next Update.
                m_bRefresh = false;
                Reorder();
            }
        }
    }
}
