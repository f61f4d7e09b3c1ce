using System;

namespace NetworkManager.ServerAPI
{
    /// <summary>
    /// The global bandwidth-control state: the upload and download limits in bytes per second, the
    /// enabled flag, and the current machine-wide rates from the "GLOBAL" app stats.
    /// </summary>
    public class BWCGlobalStats
    {
        public BWCGlobalStats(int _iUpLimit, int _iDownLimit, int _iEnabled)
        {
            UpLimit = _iUpLimit;
            DownLimit = _iDownLimit;
            Enabled = _iEnabled != 0;
        }

        public int UpLimit { get; private set; }
        public int DownLimit { get; private set; }
        public bool Enabled { get; private set; }
        public int CurrentUpload { get; private set; }
        public int CurrentDownload { get; private set; }

        public void Update(int _iUpLimit, int _iDownLimit, bool _bEnabled)
        {
            UpLimit = _iUpLimit;
            DownLimit = _iDownLimit;
            Enabled = _bEnabled;
        }

        public void SetCurrent(int _iUp, int _iDown)
        {
            CurrentUpload = _iUp;
            CurrentDownload = _iDown;
        }
    }

    public class BWCGlobalStatsEventArgs : EventArgs
    {
        public BWCGlobalStatsEventArgs(BWCGlobalStats _kStats)
        {
            Stats = _kStats;
        }

        public BWCGlobalStats Stats { get; }
    }
}
