namespace CommApiInterop.TelriRio
{
    using System;

    /// <summary>
    /// Provides the parameters used by "SetMapFolderAsync".
    /// </summary>
    public class SetFolderPara
    {
        /// <summary>
        /// Must be exactly 6 bytes; every MapClient call throws when it is null or another length.
        /// </summary>
        public byte[] plain6BluetoothAddress { get; set; }

        /// <summary>
        /// Compared against the client's cursor by exact string match; the root is recognized by
        /// the name "Root".
        /// </summary>
        public string currentnodeName;

        public string parentnodeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetFolderPara" /> class.
        /// </summary>
        public SetFolderPara()
        {
        }
    }

    /// <summary>
    /// Provides the parameters used by "UpdateNodeAsync".
    /// </summary>
    public class UpdateNodePara
    {
        public byte[] plain6BluetoothAddress { get; set; }

        public string currentnodeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateNodePara" /> class.
        /// </summary>
        public UpdateNodePara()
        {
        }
    }

    /// <summary>
    /// Provides the parameters used by "UpdateMsgListAsync".
    /// </summary>
    public class UpdateMsgListPara
    {
        public byte[] plain6BluetoothAddress { get; set; }

        public string currentnodeName;


        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateMsgListPara" /> class.
        /// </summary>
        public UpdateMsgListPara()
        {
        }
    }

    /// <summary>
    /// Provides the parameters used by "UpdateMsgAsync".
    /// </summary>
    public class UpdateMsgPara
    {
        public byte[] plain6BluetoothAddress { get; set; }

        public string currentmsghandle;


        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateMsgPara" /> class.
        /// </summary>
        public UpdateMsgPara()
        {
        }
    }

    /// <summary>
    /// Provides the parameters used by "SetMsgStatusAsync".
    /// </summary>
    public class SetMsgStatusPara
    {
        public byte[] plain6BluetoothAddress { get; set; }

        public string currentmsghandle;

        /// <summary>
        /// Inverted by SetMsgStatusAsync before sending: 0 and 1 swap, and any other value makes
        /// the call do nothing.
        /// </summary>
        public byte currentstatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetMsgStatusPara" /> class.
        /// </summary>
        public SetMsgStatusPara()
        {
        }
    }

    /// <summary>
    /// Provides the parameters used by "DeleteMsgAsync".
    /// </summary>
    public class DeleteMsgPara
    {
        public byte[] plain6BluetoothAddress { get; set; }

        public string currentmsghandle;

        /// <summary>
        /// Passed to the device unchanged.
        /// </summary>
        public int bValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteMsgPara" /> class.
        /// </summary>
        public DeleteMsgPara()
        {
        }
    }

    /// <summary>
    /// Provides the parameters used by "ConnectMapAsync".
    /// </summary>
    public class ConnectMapPara
    {
        public byte[] plain6BluetoothAddress { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectMapPara" /> class.
        /// </summary>
        public ConnectMapPara()
        {
        }
    }

    /// <summary>
    /// Provides the parameters used by "DisconnectMapAsync".
    /// </summary>
    public class DisconnectMapPara
    {
        public byte[] plain6BluetoothAddress { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisconnectMapPara" /> class.
        /// </summary>
        public DisconnectMapPara()
        {
        }
    }


    /// <summary>
    /// Provides the arguments used by "PullMapArchiveCompleted" completed event.
    /// </summary>
    public class PullMapArchiveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PullMapArchiveCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="opcode">opcode.</param>
        /// <param name="result">Map archive get from remote device.</param>
        /// <param name="error">Error exception during pull map archive..</param>
        /// <param name="cancelled">Whether the completed operation is cancelled by user.</param>
        /// <param name="userState">User defined operation state.</param>
        internal PullMapArchiveCompletedEventArgs(byte opcode,MapArchive result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            // Null for opcodes 5 and 6; for 2, 3 and 4 it carries the archive with the received
            // path set.
            this.Result = result;
            this.Opcode = opcode;
        }

        /// <summary>
        /// Gets the received map archive from remote device.
        /// </summary>
        public MapArchive Result { get; private set; }

        /// <summary>
        /// Gets the opcode from remote device.
        /// </summary>
        public byte Opcode { get; private set; }
    }
}
