/*
 * Wraps a caller-supplied _CardioFitnessEx pointer and exposes personId as the unsigned 16-bit
 * value at its start. No member frees the block, and Release and Dispose leave it as is, so its
 * owner must keep it alive.
 */
using System;
using System.Runtime.InteropServices;
namespace NativeAdapter
{
    /// <summary>
    /// <see cref="_CardioFitnessEx" />
    /// </summary>
    unsafe public class NetCardioFitnessEx:IDisposable
    {
        unsafe private _CardioFitnessEx* dataPtr;

        unsafe public NetCardioFitnessEx(_CardioFitnessEx* pData)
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
        public unsafe _CardioFitnessEx* GetDataAddress()
        {
            return dataPtr;
        }

        unsafe public static int MaxSessionCount = 4;

        /// <summary>
        /// Each access goes straight to the first two bytes of the block; no null check is made.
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
