/*
 * Wraps a _PHD_DATA_EX block held by pointer, exposing its first 32-bit word as dwCmd and its
 * address as an IntPtr. Unlike the per-measurement wrappers, its cleanup acts on the block:
 * Release, both Dispose paths and the private helpers pass a non-null pointer to delete and then
 * null the field.
 */
using System;
using System.Runtime.InteropServices;
namespace NativeAdapter
{
    /// <summary>
    /// <see cref="_PHD_DATA_EX" />
    /// </summary>
    public partial class Phd_UI_I_EX : IDisposable
    {
        unsafe private _PHD_DATA_EX* phdDataEx;

        private NetBloodPressureEx netBloodPressureExObj;
        private NetBodyThermometerEx netBodyThermometerExObj;
        private NetBodyWeightEx netBodyWeightExObj;
        private NetCardioFitnessEx netCardioFitnessExObj;
        private NetGlucoseMeterEx netGlucoseMeterObj;
        private NetPulseOximeterEx netPulseOximeterExObj;
        private NetHeartRateEx netHeartRateExObj;



        /// <summary>
        /// Stored as int and read back as uint, which keeps all 32 bits: setting 4294967295 writes
        /// -1 and reads back as 4294967295.
        /// </summary>
        public unsafe uint dwCmd
        {
            get
            {
                return (uint)((int*)phdDataEx)[0];
            }
            set
            {
                ((int*)phdDataEx)[0] = (int)value;
            }
        }


        public NetHeartRateEx HeartRate
        {
            set
            {

            }
        }

        unsafe void _Finalize()
        {
            // Taking a local copy, deleting only when non-null and then nulling the field means a
            // second cleanup call finds null and skips delete.
            _PHD_DATA_EX* t = phdDataEx;
            if (t != null)
            {
                delete(t);
            }
            phdDataEx = null;

        }

        unsafe void _Dispose()
        {
            _PHD_DATA_EX* t = phdDataEx;
            if (t != null)
            {
                delete(t);
            }
            phdDataEx = null;
        }

        /// <summary>
        /// Converts the IntPtr to a raw pointer and defers to the pointer overload.
        /// </summary>
        unsafe public void FromDataBlock(IntPtr ptr)
        {
            FromDataBlock(ptr.ToPointer());
        }



        unsafe public IntPtr GetAddress()
        {
            return (IntPtr)phdDataEx;
        }



        unsafe void Release()
        {
            _PHD_DATA_EX* t = phdDataEx;
            if (t != null)
            {
                delete(t);
            }
            phdDataEx = null;
        }



        /// <summary>
        /// Both branches clean up the same way: false goes through _Dispose, true repeats its null
        /// check, delete and reset inline.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if(!disposing)
            {
                _Dispose();
            }
            else
            {
                _PHD_DATA_EX* t2= phdDataEx;
                if(t2 != null)
                {
                    delete(t2);
                }
                phdDataEx =null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
