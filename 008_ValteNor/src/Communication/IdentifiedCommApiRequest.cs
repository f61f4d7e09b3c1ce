/*
 * Pairs a new random Guid with a device's raw address so that later CommApi notifications for that
 * request can be matched by id.
 */
using System;

namespace ValteNor.Communication
{
    public class IdentifiedCommApiRequest
    {
        public IdentifiedCommApiRequest(byte[] raw8BluetoothAddress)
        {
            Id = System.Guid.NewGuid();
            Raw8BluetoothAddress = raw8BluetoothAddress;
        }

        public Guid Id { get; private set; }
        public byte[] Raw8BluetoothAddress { get; private set; }
    }
}
