/*
 * Wraps one App record from the server interface for the UI, exposing its name, icon, rates,
 * totals and limits. Reads go straight to the wrapped App fields, so they show whatever the App
 * object holds at the time of the call. Edits of priority, limits or blocked state are sent back
 * at once through QUARALORInterface.Instance.SendAppStats. The upload and download limits store
 * the value -2 to follow the global limit from GlobalStats instead of a fixed number.
 */
using System;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;

namespace NetworkManager.Applications
{
    public class ApplicationData
    {
        /// <summary>
        /// Set once in the constructor, either from the per-key PNG or from the default resource
        /// image.
        /// </summary>
        private System.Drawing.Bitmap m_kIcon = null;

        public System.Drawing.Bitmap Icon
        {
            get 
            {
                return m_kIcon;
            }
        }
        public string Name
        {
            get 
            {
                return m_sName; 
            }
        }
        public int Priority
        {
            get
            {
                return m_kApp.m_iPriority;
            }
            set
            {
                // Each writable property except IconName sends the whole App right after the
                // change, so one assignment means one SendAppStats call.
                m_kApp.m_iPriority = value;
                OnAppChanged();
            }
        }
        public int CurrentUpload
        {
            get
            {
                return m_kApp.m_iCurrentUp;
            }
        }
        public int CurrentDownload
        {
            get
            {
                return m_kApp.m_iCurrentDown;
            }
        }
        public ulong TotalUpload
        {
            get
            {
                return m_kApp.m_uTotalUp;
            }
        }
        public ulong TotalDownload
        {
            get 
            {
                return m_kApp.m_uTotalDown;
            }
        }
        public int MaxUpload
        {
            get 
            {
                // A stored -2 means follow the global upload limit, so this getter reports the
                // current GlobalStats.UpLimit instead of -2; with UpLimit 500 a stored -2 reads as
                // 500, and it reads 800 once the global limit becomes 800.
                if (m_kApp.m_iUp == -2)
                {
                    return QUARALORInterface.Instance.GlobalStats.UpLimit;
                }
 
                return m_kApp.m_iUp; 
            }
            set
            {
                // A value equal to the current global limit is stored as -2, so the app keeps
                // tracking the global limit if that changes later; any other value is stored as
                // given.
                if(value == QUARALORInterface.Instance.GlobalStats.UpLimit)
                    m_kApp.m_iUp = -2;
                else
                    m_kApp.m_iUp = value; 
                OnAppChanged();
            }
        }
        public int MaxDownload
        {
            get 
            {
                // Uses the same -2 convention as MaxUpload, applied to m_iDown and
                // GlobalStats.DownLimit.
                if (m_kApp.m_iDown == -2)
                {
                    return QUARALORInterface.Instance.GlobalStats.DownLimit;
                }

                return m_kApp.m_iDown; 
            }
            set
            {
                if (value == QUARALORInterface.Instance.GlobalStats.DownLimit)
                    m_kApp.m_iDown = -2;
                else
                    m_kApp.m_iDown = value; 
                OnAppChanged();
            }
        }
        public string Key
        {
            get
            {
                return m_kApp.m_sKey;
            }
        }
        public long IconName
        {
            get
            {
                // Kept only in this object; unlike the other setters, changing it sends nothing to
                // the server.
                return m_uIconId;
            }
            set
            {
                m_uIconId = value;
            }
        }
        public int RX
        {
            get
            {
                // RX and TX return the same fields as CurrentDownload and CurrentUpload.
                return m_kApp.m_iCurrentDown;
            }
        }
        public int TX
        {
            get
            {
                return m_kApp.m_iCurrentUp;
            }
        }
        public bool Online
        {
            get
            {
                return m_kApp.m_bOnline;
            }
        }
        public bool Blocked
        {
            get
            {
                return m_kApp.m_bBlocked;
            }
            set
            {
                m_kApp.m_bBlocked = value;
                OnAppChanged();
            }
        }

        private App m_kApp;
        private string m_sName = "";
        private long m_uIconId = 0;

        public ApplicationData( App _kApp )
        {
            // The icon path is the machine-wide application data folder plus
            // Talvavan\Icons\<Key>.png, so a key abc gives ...\Talvavan\Icons\abc.png.
            string kIconPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            kIconPath += "\\Talvavan\\Icons\\" + _kApp.m_sKey + ".png";

            try
            {
                m_kIcon = System.Drawing.Image.FromFile(kIconPath) as System.Drawing.Bitmap;
            }
            catch
            {
                // Any exception while loading, such as a missing or unreadable file, falls back to
                // the built-in DefaultApp image.
                m_kIcon = Properties.Resources.DefaultApp;
            }

            m_kApp = _kApp;
            // The display name is copied once from m_sDesc, so later changes to the App
            // description do not reach Name, while the other properties read the App live.
            m_sName = m_kApp.m_sDesc;
        }

        private void OnAppChanged()
        {
            QUARALORInterface.Instance.SendAppStats(m_kApp);
        }
    }
}
