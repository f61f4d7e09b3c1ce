/*
 * Passed as the completion error when the native service reports a pull as rejected.
 */
namespace CommApiInterop.TelriRio
{
    using System;

    [Serializable]
    public class PullPbapArchiveRejectedException : Exception
    {
        public PullPbapArchiveRejectedException()
            : base()
        {
        }
    }
}
