namespace NetworkManager.ServerAPI
{
    /// <summary>
    /// Max counts the event kinds and must remain the last member.
    /// </summary>
    public enum DeviceEventType
    {
        AcquiredDevice,
        // The frame reads a new device as NewDevice and QUARALORInterface as FoundDevice.
        NewDevice = AcquiredDevice,
        FoundDevice = AcquiredDevice,
        LostDevice,
        Max
    }
}
