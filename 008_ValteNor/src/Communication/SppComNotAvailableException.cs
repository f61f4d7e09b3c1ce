/*
 * Serializable exception type with no message or data of its own.
 */
using System;

namespace ValteNor.Communication
{
    [Serializable]
    public class SppComNotAvailableException : Exception
    {
        public SppComNotAvailableException()
            : base()
        { }
    }
}
