/*
 * Stores a pointer to a _GlucoseMeterEx block given by the caller and reads and writes personId at
 * the block's first 16 bits. No member allocates or releases the memory, so the block must stay
 * valid for as long as this wrapper is in use.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
    /// <summary>
    /// <see cref="_GlucoseMeterEx" />
    /// </summary>
    public class NetGlucoseMeterEx : IDisposable
    {
        unsafe private _GlucoseMeterEx* dataPtr;

        unsafe public NetGlucoseMeterEx(_GlucoseMeterEx* pData)
        {
            dataPtr = pData;
        }

        public void Release()
        {

        }

        unsafe private void _Finalize()
        {
        }

        unsafe private void _Dispose()
        {
        }

        public unsafe _GlucoseMeterEx* GetDataAddress()
        {
            return dataPtr;
        }

        unsafe public static int MaxGlucoseMeterRecordCount = 25;

        /// <summary>
        /// Unsigned 16-bit access at offset 0; a write changes the native block at once, and the
        /// pointer must not be null.
        /// </summary>
        public unsafe ushort personId
        {
             get
            {
                return ((ushort*)dataPtr)[0];
            }
            set
            {
                ((ushort*)dataPtr)[0] =value;
            }
        }


        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
