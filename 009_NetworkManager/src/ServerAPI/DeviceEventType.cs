namespace NetworkManager.ServerAPI
{
    /// <summary>
    /// Max counts the event kinds and must remain the last member.
    /// </summary>
    public enum DeviceEventType
    {
        AcquiredDevice,
        LostDevice,
        Max
    }
}
