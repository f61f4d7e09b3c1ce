/*
 * Turns a tray request into a RestoreCommand by reading a Bluetooth address structure from the
 * passed memory block. A block whose size differs from that structure yields null.
 */
using System;
using ValteNor.Infrastructure;
using ValteNor.Commands;
using CommApiInterop.TelriRio;
using CommApiInterop;

namespace ValteNor.Remoting
{
    class RestoreCommandMaker: ITrayRequestCommandMaker
    {
        public string Request
        {
            get { return "COPYDATA_ID_RESTORE"; }
        }

        public IAppCommand Process(IntPtr pdata, uint datasize)
        {

            if (CommApi.GetSizeOf<Win32.BLUETOOTH_ADDRESS>() != datasize)
            {
                return null;
            }

            Win32.BLUETOOTH_ADDRESS addr = CommApi.ToStructure<Win32.BLUETOOTH_ADDRESS>(pdata);

            return new RestoreCommand(addr);
        }
    }
}
