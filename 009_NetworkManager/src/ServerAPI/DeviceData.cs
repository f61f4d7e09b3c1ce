/*
 * Enumerates device properties grouped by addressing, wired link, live statistics, driver,
 * wireless and access point, with INVALID set to -1 and Max at the end.
 */
using System;

namespace NetworkManager.ServerAPI
{
    public enum DeviceData
    {
        INVALID = -1,

        /// <summary>
        /// Caps counts up from the explicit -1, so it is 0.
        /// </summary>
        Caps,
        Type,

        /* IPv4 */
        AddressIPV4,
        MaskIPV4,
        GatewayIPV4,

        /* IPv6 */
        AddressIPV6,
        MaskIPV6,
        GatewayIPV6,

        Mac,

        /* Wired */
        LinkSpeed,
        Duplex,

        /* Live-Stats */
        BytesRx,
        BytesTx,
        PacketsRx,
        PacketsTx,

        NetworkState,

        /* Driver */
        DriverState,
        DriverVersion,
        OffloadState,

        /* Wireless */
        SignalStrength,
        WirelessMode,
        WirelessBand,

        /* Access Point (AP) */
        AccessPoint,
        LinkTx,
        LinkRx,
        /// <summary>
        /// Max is 25, one past LinkRx, so it equals the number of members from Caps onward.
        /// </summary>
        Max
    };
}
