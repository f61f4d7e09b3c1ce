/*
 * Turns a tray request that carries a raw Bluetooth address into a dial command. Process copies
 * the address structure out of the request buffer, formats it as colon-separated hex text and
 * wraps that text in a DialPhoneCommand.
 */
using System;
using ValteNor.Infrastructure;
using static CommApiInterop.Win32;
using CommApiInterop;
using ValteNor.Commands;

namespace ValteNor.Remoting
{
    class DialPhoneCommandMaker : ITrayRequestCommandMaker
    {
        public string Request
        {
            get { return "PROCESS_PHONE_COMMAND"; }
        }

        public IAppCommand Process(IntPtr pdata, uint datasize)
        {
            // A buffer whose size differs from the address structure yields null instead of a
            // command, and nothing is read from pdata in that case; callers must treat null as a
            // rejected request.
            if (CommApi.GetSizeOf<BLUETOOTH_ADDRESS>() != datasize)
            {
                return null;
            }
            BLUETOOTH_ADDRESS addr = CommApi.ToStructure<BLUETOOTH_ADDRESS>(pdata);
            return new DialPhoneCommand(ToString(addr,":"));
        }
        static string ToString(BLUETOOTH_ADDRESS addr, string separator)
        {
            // Prints the six bytes in reverse order, as two-digit lowercase hex joined by separator;
            // bytes 01..06 at index 0..5 give "06:05:04:03:02:01".
            string format = "{0:x2}" + separator + "{1:x2}" + separator + "{2:x2}" + separator +
            "{3:x2}" + separator + "{4:x2}" + separator + "{5:x2}";
            return String.Format(format, addr.rgBytes[5], addr.rgBytes[4],
                addr.rgBytes[3], addr.rgBytes[2], addr.rgBytes[1], addr.rgBytes[0]);
        
        }
    }
}
