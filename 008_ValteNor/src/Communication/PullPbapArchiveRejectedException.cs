/*
 * Exception that PbapClient places in the completion event's Error when a phonebook pull is
 * rejected.
 */
using System;

namespace ValteNor.Communication
{
    [Serializable]
    public class PullPbapArchiveRejectedException : Exception
    {
        public PullPbapArchiveRejectedException()
        {}
    }
}
