/*
 * Turns a shell-transfer buffer, laid out as one BD_ADDR followed by packed SHELL_FILE_INFO
 * records, into a SendFilesCommand that sends those file names to that address.
 */
using System;
using ValteNor.Commands;
using ValteNor.Infrastructure;
using static CommApiInterop.ValteNorService;
using CommApiInterop;

namespace ValteNor.Remoting
{
    class SendFilesFromShellCommandMaker : ITrayRequestCommandMaker
    {
        public string Request => "COPYDATA_ID_SHELL_TRANSFER";

        public IAppCommand Process(IntPtr pdata, uint datasize)
        {
            var addrSize = CommApi.GetSizeOf<CommApi.BD_ADDR>();
            // A null pointer or a buffer smaller than one address yields null, so no command runs.
            if (pdata == IntPtr.Zero || datasize < addrSize)
            {
                Logging.Warn("Invalid shell transfer data received!");
                return null;
            }
            var receiveAddress = CommApi.ToStructure<CommApi.BD_ADDR>(pdata);
            pdata += (int)addrSize;
            datasize -= addrSize;

            var shellInfoSize = CommApi.GetSizeOf<SHELL_FILE_INFO>();
            // Integer division ignores a trailing partial record; a remainder of 2.5 record sizes
            // gives two files.
            var count = datasize/shellInfoSize;
            var files = new string[count];
            for (var i = 0; i < count; i++)
            {
                var shellFileInfo = CommApi.ToStructure<SHELL_FILE_INFO>(pdata);
                files[i] = shellFileInfo.FileName;
                pdata += (int)shellInfoSize;
            }

            Logging.Info("Begin to send files from shell command!");
            return new SendFilesCommand(files,CommApi.ToRaw8BloothAddress(receiveAddress.addr));
        }
    }
}
