/*
 * Extension methods that turn each Bluetooth profile operation into a single
 * ICommApiDispatcher.Invoke call. Each call passes a CommApi service id, an operation name and,
 * for most operations, a payload structure built from the arguments. Every method first throws
 * ArgumentNullException for a null dispatcher. The file-sending methods also check that the path
 * exists. The raw address bytes are wrapped in a BLUETOOTH_ADDRESS as given, with no length or
 * null check in this class.
 */
using System;
using System.IO;

namespace CommApiInterop
{
    public static class CommApiDispatcherExtensions
    {
        /// <summary>
        /// The caller's requestId goes into guidTask, so the same Guid travels with the phonebook
        /// pull message to the PBAP service.
        /// </summary>
        public static void InvokePbapPullPhonebook(this ICommApiDispatcher dispatcher, Guid requestId, byte[] raw8BluetoothAddress)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            CommApi.PBAP_PHONEBOOK_MSG msg = new CommApi.PBAP_PHONEBOOK_MSG();
            msg.message = CommApi.PHONEBOOKTASKMSG.PULL_PBAP_REQUEST;
            msg.guidTask = requestId;
            msg.address = new Win32.BLUETOOTH_ADDRESS() { rgBytes = raw8BluetoothAddress };
            dispatcher.Invoke(CommApi.PbapServiceId, "PullPhoneBook", msg);
        }

        /// <summary>
        /// The path is checked for null and then for an existing file before anything is
        /// dispatched; a missing file throws FileNotFoundException with no message.
        /// </summary>
        public static void InvokeBipSendFile(this ICommApiDispatcher dispatcher, string path, byte[] raw8BluetoothAddress)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // File.Exists is only checked here, at call time; the file can still change before the
            // BIP service reads it.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }

            CommApi.BIPFileInfo bfi = new CommApi.BIPFileInfo();
            bfi.FullPath = path;
            bfi.TargetAddress.rgBytes = raw8BluetoothAddress;
            dispatcher.Invoke(CommApi.BipServiceId, "WM_BIP_SENDFILE", bfi);
        }

        /// <summary>
        /// Cancel uses the Invoke overload with no payload, unlike pause and resume, which pass 0.
        /// </summary>
        public static void InvokeBipCancelSendingFile(this ICommApiDispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            dispatcher.Invoke(CommApi.BipServiceId, "WM_BIP_CANCEL");
        }

        /// <summary>
        /// Connect and Disconnect build the same SPPPARMS holding only BtAddr; only the operation
        /// name differs.
        /// </summary>
        public static void InvokeSppConnect(this ICommApiDispatcher dispatcher, byte[] raw8BluetoothAddress)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            CommApi.SPPPARMS parms = new CommApi.SPPPARMS();
            parms.BtAddr = new Win32.BLUETOOTH_ADDRESS() { rgBytes = raw8BluetoothAddress };
            dispatcher.Invoke(CommApi.SppServiceId, "Connect", parms);
        }

        public static void InvokeSppDisconnect(this ICommApiDispatcher dispatcher, byte[] raw8BluetoothAddress)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            CommApi.SPPPARMS parms = new CommApi.SPPPARMS();
            parms.BtAddr = new Win32.BLUETOOTH_ADDRESS() { rgBytes = raw8BluetoothAddress };
            dispatcher.Invoke(CommApi.SppServiceId, "Disconnect", parms);
        }

        /// <summary>
        /// recipient and message go unchecked into the SMSDATA constructor along with the target
        /// address.
        /// </summary>
        public static void InvokeSppSendShortMessage(this ICommApiDispatcher dispatcher, string recipient, string message, byte[] raw8BluetoothAddress)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            CommApi.SPPPARMS parms = new CommApi.SPPPARMS();
            parms.Sdata = new CommApi.SMSDATA(recipient, message);
            parms.BtAddr = new Win32.BLUETOOTH_ADDRESS() { rgBytes = raw8BluetoothAddress };
            dispatcher.Invoke(CommApi.SppServiceId, "SendShortMessage", parms);
        }

        /// <summary>
        /// Same shape as the PBAP pull: requestId is placed in guidTask and the message is sent to
        /// the SAP service.
        /// </summary>
        public static void InvokeSapGetSimContacts(this ICommApiDispatcher dispatcher, Guid requestId, byte[] raw8BluetoothAddress)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            CommApi.SAP_TASK_MSG msg = new CommApi.SAP_TASK_MSG();
            msg.message = CommApi.SAPTASKMSG.PULL_SAP_REQUEST;
            msg.guidTask = requestId;
            msg.address = new Win32.BLUETOOTH_ADDRESS() { rgBytes = raw8BluetoothAddress };
            dispatcher.Invoke(CommApi.SapServiceId, "GetSIMContacts", msg);
        }

        /// <summary>
        /// Mirrors InvokeBipSendFile, with the same path checks, but fills a FileTransferTask_t and
        /// targets the OPP service.
        /// </summary>
        public static void InvokeOppSendFile(this ICommApiDispatcher dispatcher, string path, byte[] raw8BluetoothAddress)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException();
            }

            CommApi.FileTransferTask_t ft = new CommApi.FileTransferTask_t();
            ft.FullPath = path;
            ft.TargetAddress.rgBytes = raw8BluetoothAddress;
            dispatcher.Invoke(CommApi.OppServiceId, "WM_SENDFILE_OPP", ft);
        }

        public static void InvokeOppCancelSendingFile(this ICommApiDispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            dispatcher.Invoke(CommApi.OppServiceId, "WM_SENDFILE_OPP_CANCEL");
        }

        /// <summary>
        /// Pause and resume send a literal 0 as their payload to the OPP service.
        /// </summary>
        public static void InvokeOppPauseSendingFile(this ICommApiDispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            dispatcher.Invoke(CommApi.OppServiceId, "WM_TASK_PAUSE", 0);
        }

        public static void InvokeOppResumeSendingFile(this ICommApiDispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            dispatcher.Invoke(CommApi.OppServiceId, "WM_TASK_CONTINUE", 0);
        }
    }
}
