/*
 * Wraps a _PulseOximeterEx pointer handed in by the caller and maps personId onto its first
 * unsigned 16-bit field. Release and Dispose leave the block alone, so the code that supplied the
 * pointer must keep the memory valid.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
    /// <summary>
    /// <see cref="_PulseOximeterEx" />
    /// </summary>
    public class NetPulseOximeterEx : IDisposable
    {
        unsafe private _PulseOximeterEx* dataPtr;

        unsafe public NetPulseOximeterEx(_PulseOximeterEx* pData)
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

        public unsafe _PulseOximeterEx* GetDataAddress()
        {
            return dataPtr;
        }

        unsafe public static int MaxPulseOximeterRecordCount = 25;

        /// <summary>
        /// Reads and writes offset 0 directly as a ushort; the pointer is used without a null
        /// check.
        /// </summary>
        public unsafe ushort personId
        {
            get { return ((ushort*)dataPtr)[0]; }
            set { ((ushort*)dataPtr)[0] = value; }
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
