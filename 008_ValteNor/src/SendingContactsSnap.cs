using System.Collections;
using System.Collections.Generic;
using ValteNor.Toolkit.Commands;
using CommApiInterop;

namespace ValteNor
{
    /// <summary>
    /// An object represents a snap of users information who will send to another
    /// remote bluetooth device.
    /// </summary>
    public class SendingContactsSnap
    {
        /// <summary>
        /// Instantiate an <see cref="SendingContactsSnap"/> instance.
        /// </summary>
        /// <param name="deviceInfo">The target <see cref="BluetoothDeviceInfo"/>.</param>
        /// <param name="contacts">The contact collection which corresponds to the current snap.</param>
        public SendingContactsSnap(BluetoothDeviceInfo deviceInfo, IList contacts)
        {
            // The device and contact list are stored as given and are not copied, so later changes
            // to the list are seen through this snapshot.
            Target = deviceInfo;
            Contacts = contacts;
        }

        /// <summary>
        /// The target <see cref="BluetoothDeviceInfo"/> instance.
        /// </summary>
        public BluetoothDeviceInfo Target
        {
            get;
            private set;
        }

        /// <summary>
        /// The contact collection.
        /// </summary>
        public IList Contacts
        {
            get;
            private set;
        }
    }
}
