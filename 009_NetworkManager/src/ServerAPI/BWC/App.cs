namespace NetworkManager.ServerAPI.BWC
{
    /// <summary>
    /// One application as the service reports it. Limits and rates are bytes per second; a limit
    /// of -2 follows the global limit.
    /// </summary>
    public class App
    {
        public string m_sKey = "";
        public string m_sDesc = "";
        public uint m_uGroup;
        public int m_iUp;
        public int m_iDown;
        public int m_iPriority;
        public int m_iCurrentUp;
        public int m_iCurrentDown;
        public int m_bIsGame;
        public bool m_bOnline;
        public bool m_bBlocked;
        public ulong m_uTotalUp;
        public ulong m_uTotalDown;
    }
}
