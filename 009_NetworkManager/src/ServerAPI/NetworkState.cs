namespace NetworkManager.ServerAPI
{
    /// <summary>
    /// Ok means connected with internet; the other values mark failure stages.
    /// </summary>
    public enum NetworkState
    {
        Ok,

        /* Device not connected to network */
        Disconnected,

        /* Device connected to network but has not obtained internet connection */
        NoInternet,
    }
}
