/*
 * Handles a tray request to send files to a Bluetooth device. Process copies the device address
 * out of the request buffer and shows a multi-select file dialog. It returns a SendFilesCommand
 * with the chosen paths and the raw address bytes, or null when the dialog is not confirmed.
 * TopMostWindow wraps the handle returned by GetTopWindow as an IWin32Window.
 */
using System;
using CommApiInterop;
using ValteNor.Commands;
using ValteNor.Infrastructure;
using System.Diagnostics;
using static CommApiInterop.Win32;
using System.Windows.Forms;
using System.Windows.Threading;

namespace ValteNor.Remoting
{
    /// <summary>
    /// This class is supposed to process opening the OPEN file DIALOG CMD.
    /// </summary>
    class SendFileFromBtContext : ITrayRequestCommandMaker
    {        
        public string Request
        { 
            get { return "WM_SENDFILE_TO_DEVICE"; }
        }

        public IAppCommand Process(IntPtr pdata, uint datasize)
        {
            BLUETOOTH_ADDRESS addr = CommApi.ToStructure<BLUETOOTH_ADDRESS>(pdata);
            
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;

            Logging.Info("Try to open file dialog!");

            // ShowDialog blocks this call until the user closes the dialog; any result other than
            // OK, including Cancel, ends with null and no command.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                Logging.Info("Successfully show dialog, will send the file soon!");
                // FileNames holds every selected path because Multiselect is on, so one command
                // can carry several files for the same address.
                return new SendFilesCommand(openFileDialog.FileNames, addr.rgBytes);
            }
            else
            {
                Logging.Info("Fail to ShowDialog!");
                return null;
            }
        }
    }

    class TopMostWindow : IWin32Window
    {
        public static IWin32Window Current
        {
            get
            {
                // Each read builds a new wrapper around whatever GetTopWindow returns at that
                // moment; nothing is cached.
                return new TopMostWindow(Win32.GetTopWindow(IntPtr.Zero));
            }
        }

        protected TopMostWindow(IntPtr hwnd)
        {
            this.Handle = hwnd;
        }

        public IntPtr Handle
        {
            get;
            private set;
        }
    }
}
