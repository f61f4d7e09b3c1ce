/*
 * Turns a PROCESS_AUDIO_COMMAND request payload into an AudioCommand. Process returns null unless
 * datasize equals the AudioCmd structure size; otherwise it marshals the structure from pdata and
 * wraps it.
 */
using System;
using ValteNor.Commands;
using ValteNor.Infrastructure;
using CommApiInterop;

namespace ValteNor.Remoting
{
    class ProcessAudioCommandCommandMaker : ITrayRequestCommandMaker
    {
        #region ITrayRequestCommandMaker Members

        public string Request
        {
            get { return "PROCESS_AUDIO_COMMAND"; }
        }

        public IAppCommand Process(IntPtr pdata, uint datasize)
        {
            if (CommApi.GetSizeOf<AudioCmd>() != datasize)
            {
                return null;
            }
            var cmd = CommApi.ToStructure<AudioCmd>(pdata);

            return new AudioCommand(cmd);

        }

        #endregion
    }
}
