/*
 * Completion data for a phonebook pull: Result holds the archive on success and is null when Error
 * is set, and reading it never throws.
 */
using System;
using System.ComponentModel;

namespace CommApiInterop.TelriRio
{
    public class PullPbapArchiveCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal PullPbapArchiveCompletedEventArgs(PbapArchive result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            Result = result;
        }

        public PbapArchive Result
        {
            get;
            private set;
        }
    }
}
