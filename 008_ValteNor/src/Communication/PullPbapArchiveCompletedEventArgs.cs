/*
 * Carries a finished pull to PullArchiveCompleted handlers: the archive in Result, plus the error,
 * cancelled flag and user state from AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using System.Net.Mime;

namespace ValteNor.Communication
{
    public class PullPbapArchiveCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal PullPbapArchiveCompletedEventArgs(PbapArchive result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Result = result;
        }

        public PbapArchive Result { get; private set; }
    }
}
