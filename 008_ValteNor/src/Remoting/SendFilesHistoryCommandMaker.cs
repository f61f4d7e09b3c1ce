/*
 * Maps the COPYDATA_ID_HISTORY_TRANSFER tray request to a new SendFilesCommand, ignoring the
 * request's data pointer and size.
 */
using System;
using ValteNor.Infrastructure;
using ValteNor.Commands;
namespace ValteNor.Remoting
{
    class SendFilesHistoryCommandMaker : ITrayRequestCommandMaker
    {
        public string Request { get { return "COPYDATA_ID_HISTORY_TRANSFER"; } }

        public IAppCommand Process(IntPtr pdata, uint datasize)
        {
            return new SendFilesCommand();
        }
    }
}
