using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ValteNor.Infrastructure;

using CommApiInterop.TelriRio;
using CommApiInterop;

namespace ValteNor.Commands
{
    /// <summary>
    /// the command to send files
    /// </summary>
    internal sealed class SendFilesCommand : IAppCommand
    {
        //Source files to send
        private IEnumerable<string> _sources;
        //Bluetooth address of remote device in raw 8 byte form
        private byte[] _raw8BluetoothAddress;

        /// <summary>
        /// With no sources, Execute only opens the transfer manager.
        /// </summary>
        public SendFilesCommand()
        {
            //This ctor does nothing,just used to send the message "show transfer manageer".
        }

        public SendFilesCommand(IEnumerable<string> sources)
        {
            _sources = sources;
        }

        public SendFilesCommand(IEnumerable<string> sources, byte[] raw8BluetoothAddress)
        {
            _sources = sources;
            _raw8BluetoothAddress = raw8BluetoothAddress;
        }

        public SendFilesCommand(IEnumerable<string> sources,string target)
        {
            _sources = sources;
            _raw8BluetoothAddress = (target == null) ? null : CommApi.ToRaw8BloothAddress(target);
        }

        public bool DeleteFilesAfterComplete { get; set; }

        public void Execute()
        {

            if (_sources == null)
            {
              //This command will show transfer manager;
                ShowTransferManager();
                return;
            }

            // Only checks whether the sequence has any element, so an empty list returns without
            // opening the manager.
            if (!_sources.Any())
            {
                Logging.Info("There is no files need to send");
                return;
            }

            // No address, or an all-zero one, means no target was given, so the user is asked to
            // choose a device; if the choice is cancelled nothing is sent.
            byte[] emptyAddress = { 0, 0, 0, 0, 0, 0, 0, 0 };
            if (_raw8BluetoothAddress == null || _raw8BluetoothAddress.SequenceEqual(emptyAddress))
            {
                Win32.BLUETOOTH_ADDRESS address = new Win32.BLUETOOTH_ADDRESS();
                if (!CommApi.SelectBluetoothDevice(ref address))
                {
                    Logging.Info("No device was chosen to send the files to");
                    return;
                }
                _raw8BluetoothAddress = address.rgBytes;
            }

            // The manager is shown before files are added so the transfer appears in an open
            // window.
            var manager = ShowTransferManager();
            manager.AddFiles(_sources, _raw8BluetoothAddress, DeleteFilesAfterComplete);
        }

        private FileTaskManagerViewModel ShowTransferManager()
        {
            var controller = ServiceLocator.GetInstance<FileTransferController>();
            return controller.ShowTransferManager();
        }
    }
}
