/*
 * Declares two callback signatures: one takes DeviceStatArgs, the other a long device id and
 * untyped data.
 */
namespace NetworkManager.ServerAPI
{
    public delegate void DeviceStatHandler(DeviceStatArgs _args);
    public delegate void DeviceEventHandler(long _uDeviceId, object _kData);
}
