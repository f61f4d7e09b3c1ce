/*
 * Event-argument types for this namespace. One carries the raw address bytes of the handsfree
 * device behind an Open event. The other reports a finished file send, adding a Suspended flag to
 * the error, cancelled and user-state values.
 */
using System;
using System.ComponentModel;

namespace CommApiInterop.TelriRio
{
    public class HandsfreeOpenEventArgs : EventArgs
    {
        public HandsfreeOpenEventArgs(byte[] raw8BluetoothAddress)
        {
            this.Raw8BluetoothAddress = raw8BluetoothAddress;
        }

        public byte[] Raw8BluetoothAddress { get; private set; }
    }

    public class SendFileCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal SendFileCompletedEventArgs(Exception error, bool suspended, bool cancelled, object userState = null)
            : base(error, cancelled, userState)
        {
            this.Suspended = suspended;
        }

        public bool Suspended { get; private set; }
    }
}
