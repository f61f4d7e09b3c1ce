/*
 * Forwards a byte pointer to the two-argument N2MData, passing 8.
 */
using System;

namespace NativeAdapter
{
    public partial class Utility
    {
        public static unsafe Byte[] N2MData(byte* ptr)
        {
            return N2MData(ptr, 8);
        }
    }
}
