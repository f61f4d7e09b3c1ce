/*
 * Serializable exception with only a parameterless constructor, carrying no data of its own.
 */
using System;

namespace ValteNor.Communication
{
    [Serializable]
    public class SendShortMessageAbortedException : Exception
    {
        public SendShortMessageAbortedException()
            : base()
        { }
    }
}
