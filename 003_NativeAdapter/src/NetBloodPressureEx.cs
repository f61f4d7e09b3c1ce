/*
 * Wraps a caller-supplied _BloodPressureEx pointer and reads and writes the block's first 16-bit
 * field as personId. The constructor only stores the address and no member frees it, so whoever
 * supplies the memory must keep it alive while this wrapper is used.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
    /// <summary>
    /// <see cref="_BloodPressureEx" />
    /// </summary>
    public class NetBloodPressureEx : IDisposable
    {
        unsafe private _BloodPressureEx* dataPtr;
        public unsafe NetBloodPressureEx(_BloodPressureEx* pData)
        {
            dataPtr = pData;
        }
        public void Release()
        {

        }

        unsafe void _Finalize()
        {
        }



        unsafe void _Dispose()
        {
        }
        public unsafe _BloodPressureEx* GetDataAddress()
        {
            return dataPtr;
        }

        public static int MaxBloodPressureRecordCount = 25;

        /// <summary>
        /// Reads the first two bytes as an unsigned 16-bit value; the pointer is not checked for
        /// null first.
        /// </summary>
        public unsafe ushort personId
        {
            get
            {
                return ((ushort*)dataPtr)[0];
            }
            set
            {
                 ((ushort*)dataPtr)[0] = value ;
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
