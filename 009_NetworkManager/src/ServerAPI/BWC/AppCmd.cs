/*
 * Enumerates three commands with implicit values 0, 1 and 2.
 */
namespace NetworkManager.ServerAPI.BWC
{
    public enum AppCmd
    {
        ResetList,
        Add,
        Remove,
    };
}
