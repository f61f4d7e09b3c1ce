/*
 * Enumerates device kinds: Invalid is -1, Wired 0, Wireless 1, and Max 2 equals the number of real
 * kinds.
 */
namespace NetworkManager.ServerAPI
{
    public enum DeviceType
    {
        Invalid = -1,
        Wired = 0,
        Wireless,
        Max
    }
}
