/*
 * Serializable exception with a single parameterless constructor and no extra fields.
 */
using System;

namespace ValteNor.Communication
{
    [Serializable]
    public class SppCommandErrorException : Exception
    {
        public SppCommandErrorException()
            : base()
        { }
    }
}
