namespace NetworkManager.ServerAPI
{
    /// <summary>
    /// Numbers follow declaration order from zero, so both sides must share this exact order.
    /// </summary>
    public enum OpCode
    {
        INVALID = -1,

        /// <summary>
        /// CMsg marks messages the client sends; SMsg marks messages the server sends.
        /// </summary>
        CMsg_Ping, // Ping from client
        SMsg_Hello, // Send protocol version upon connection
		CMsg_Version, // Send protocol version from client

        /* Device Monitor (DM) */
		CMsg_RegisterDeviceStat,
        CMsg_UnRegisterDeviceStat,
        SMsg_DeviceStat,
        SMsg_NewEvent,

        /* BWC - Stats view */
        CMsg_RegisterBwcStats,
        CMsg_UnRegisterBwcStats,
        SMsg_BwcStats,

        /* BWC - Control view */
        CMsg_RegisterBwcApps,
        CMsg_UnRegisterBwcApps,
        SMsg_BwcAppList,
        SMsg_BwcAddApp,
        SMsg_BwcDelApp,
        SMsg_BwcModApp,
        SMsg_BwcAppStats,
        CMsg_BwcSetGlobalStats,
        CMsg_BwcSetAppStats,

        SMsg_Top5Apps,

        /* Miscellanous */
        CMsg_ResetAppData,
        SMsg_ApClearList,
        SMsg_ApAdd,
        SMsg_ApUpdate,
        CMsg_ApRemove,
        /// <summary>
        /// Append new opcodes here so existing numbers stay unchanged.
        /// </summary>
        CMsg_ApRename
    };
}
