/*
 * Keeps the service's applications by key and applies changes to them in batches. The pipe's
 * thread only queues work under one lock: actions, a clear request and a pending top five. Update,
 * on the GUI tick, takes all of it at once, clears first if asked, applies the actions in order,
 * then either adds single rows or rebuilds every row of the Applications page, and last resolves
 * the top five against the applications it now holds.
 */
using System.Collections.Generic;
using NetworkManager.Applications;

namespace NetworkManager.ServerAPI.BWC
{
    /// <summary>
    /// The applications the service reported. The handlers push changes from the pipe's thread;
    /// Update applies them on the GUI tick, keeps the Applications page's rows in step through
    /// ApplicationOrganizer, and then publishes the latest top five.
    /// </summary>
    public class AppContainer
    {
        public enum AppAction
        {
            Add,
            Delete,
            Modify,
        }

        /// <summary>
        /// One of the top five applications: its key, its traffic and, once resolved on the GUI
        /// tick, its App.
        /// </summary>
        public class Top5Application
        {
            public Top5Application(string _sKey, ulong _uTotalData)
            {
                Key = _sKey;
                TotalData = _uTotalData;
            }

            public string Key { get; }
            public ulong TotalData { get; }
            /// <summary>
            /// Set by Update from Key; null when no held application has that key.
            /// </summary>
            public App Application { get; internal set; }
        }

        /// <summary>
        /// Created on the first use of Instance.
        /// </summary>
        private static AppContainer m_kInstance;

        public static AppContainer Instance
        {
            get
            {
                if (m_kInstance == null)
                {
                    m_kInstance = new AppContainer();
                }
                return m_kInstance;
            }
        }

        /// <summary>
        /// The last top five, each with its App; a slot is null when the service named an app it
        /// never added.
        /// </summary>
        public Top5Application[] m_kTop5Apps;

        /// <summary>
        /// Applications by m_sKey; only Update changes this map.
        /// </summary>
        private readonly Dictionary<string, App> m_kApps = new Dictionary<string, App>();
        /// <summary>
        /// Also guards m_bClear and m_kPendingTop5, so one Update takes a consistent snapshot of
        /// all three.
        /// </summary>
        private readonly Queue<KeyValuePair<AppAction, App>> m_kQueue = new Queue<KeyValuePair<AppAction, App>>();
        private bool m_bClear;
        private Top5Application[] m_kPendingTop5;

        public IEnumerable<App> Applications
        {
            // Returns the live collection, which a later Update can change.
            get { return m_kApps.Values; }
        }

        public void ClearApplications()
        {
            // Actions queued before the clear are dropped, while those pushed after it stay and
            // are applied after the clear: Clear then Add A before one tick leaves only A.
            lock (m_kQueue)
            {
                m_kQueue.Clear();
                m_bClear = true;
            }
        }

        public void PushApp(AppAction _eAction, App _kApp)
        {
            lock (m_kQueue)
            {
                m_kQueue.Enqueue(new KeyValuePair<AppAction, App>(_eAction, _kApp));
            }
        }

        public void SetTop5Apps(Top5Application[] _kApps)
        {
            lock (m_kQueue)
            {
                // Only the latest list between two ticks is kept.
                m_kPendingTop5 = _kApps;
            }
        }

        public void Update()
        {
            KeyValuePair<AppAction, App>[] kActions;
            bool bClear;
            Top5Application[] kTop5;
            // The snapshot is taken under the lock and the organizer is touched only after
            // release, so the pipe's thread waits just for the copy.
            lock (m_kQueue)
            {
                kActions = m_kQueue.ToArray();
                m_kQueue.Clear();
                bClear = m_bClear;
                m_bClear = false;
                kTop5 = m_kPendingTop5;
                m_kPendingTop5 = null;
            }

            ApplicationOrganizer kOrganizer = ApplicationOrganizer.Instance;
            // Without the page only the map is kept current; the page builds its rows from it on
            // Initialize.
            bool bPage = kOrganizer.AppPage != null;
            bool bRebuild = false;
            if (bClear)
            {
                m_kApps.Clear();
                kOrganizer.Clear();
            }

            foreach (KeyValuePair<AppAction, App> kAction in kActions)
            {
                App kApp = kAction.Value;
                App kKnown;
                m_kApps.TryGetValue(kApp.m_sKey, out kKnown);
                switch (kAction.Key)
                {
                    case AppAction.Add:
                        // A known key that is added again has its row rebuilt from the new record.
                        bRebuild |= kKnown != null;
                        m_kApps[kApp.m_sKey] = kApp;
                        // Once a rebuild is due, later adds are left to it, since it re-adds every
                        // held application.
                        if (bPage && !bRebuild)
                        {
                            kOrganizer.AddApplication(new ApplicationData(kApp), true);
                        }
                        break;
                    case AppAction.Delete:
                        // Deleting an unknown key changes nothing and causes no rebuild.
                        if (m_kApps.Remove(kApp.m_sKey))
                        {
                            bRebuild = true;
                        }
                        break;
                    case AppAction.Modify:
                        // Only rates and totals are copied into the held record, so existing rows
                        // see them without a rebuild; limits and flags keep their added values. A
                        // Modify for an unknown key is dropped.
                        if (kKnown != null)
                        {
                            kKnown.m_iCurrentUp = kApp.m_iCurrentUp;
                            kKnown.m_iCurrentDown = kApp.m_iCurrentDown;
                            kKnown.m_uTotalUp = kApp.m_uTotalUp;
                            kKnown.m_uTotalDown = kApp.m_uTotalDown;
                            if (bPage)
                            {
                                kOrganizer.SetDirty();
                            }
                        }
                        break;
                }
            }

            if (bRebuild && bPage)
            {
                kOrganizer.Clear();
                foreach (App kApp in m_kApps.Values)
                {
                    kOrganizer.AddApplication(new ApplicationData(kApp), true);
                }
            }

            if (kTop5 != null)
            {
                foreach (Top5Application kEntry in kTop5)
                {
                    App kApp;
                    kEntry.Application = m_kApps.TryGetValue(kEntry.Key, out kApp) ? kApp : null;
                }
                // Entries with no matching application become null slots, so the array keeps the
                // length and order the service sent.
                m_kTop5Apps = System.Array.ConvertAll(kTop5, e => e.Application == null ? null : e);
            }
        }
    }
}
