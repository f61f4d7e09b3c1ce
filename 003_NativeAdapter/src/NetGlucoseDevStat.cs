/*
 * Exposes a 16-bit status word in a native _GLUCOSE_DEV_STAT struct. Value reads or writes the
 * whole word, and each Boolean property tests a single bit from 0x0020 up to 0x8000. Dispose or
 * the finalizer hands the pointer to Module1.delete and then sets the field to null. Because
 * Dispose also suppresses finalization, that delete happens once.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
    public class NetGlucoseDevStat : IDisposable
    {
        /// <summary>
        /// Every property below dereferences this pointer and none checks it for null, so property
        /// reads after release fail.
        /// </summary>
        unsafe _GLUCOSE_DEV_STAT* valid_flag_ptr;

        /// <summary>
        /// Runs only if Dispose() was never called, because Dispose suppresses finalization;
        /// passing false sends the cleanup through Release.
        /// </summary>
        ~NetGlucoseDevStat()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Returns the raw pointer without giving up ownership; after Dispose this object no longer
        /// refers to it.
        /// </summary>
        public unsafe _GLUCOSE_DEV_STAT*  GetDataAddress()
        {
            return valid_flag_ptr;
        }
        public unsafe Boolean DeviceGenFault
        {
            get
            {
                // The UInt16 is cast to int before masking, and each property tests one bit; for
                // example stat 0x0060 makes both this property and SensorReadInterrupt (0x0040)
                // true.
                return ((((int)valid_flag_ptr->stat) & 0x0020) == 0x0020);
            }

        }
        public unsafe Boolean SensorReadInterrupt
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x0040) == 0x0040);
            }

        }
        public unsafe Boolean SensorTempTooLow
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x0080) == 0x0080);
            }

        }
        public unsafe Boolean SensorTempTooHigh
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x0100) == 0x0100);
            }

        }
        public unsafe Boolean SensorResultTooLow
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x0200) == 0x0200);
            }

        }
        public unsafe Boolean SensorResultTooHigh
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x0400) == 0x0400);
            }

        }
        public unsafe Boolean SensorStripTypeIncorrect
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x0800) == 0x0800);
            }

        }
        public unsafe Boolean SensorStripInsertion
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x1000) == 0x1000);
            }

        }
        public unsafe Boolean SensorSampleSizeInsufficient
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x2000) == 0x2000);
            }

        }
        public unsafe Boolean SensorMalfunction
        {
            get
            {
                return ((((int)valid_flag_ptr->stat) & 0x4000) == 0x4000);
            }

        }
        public unsafe Boolean DeviceBatteryLow
        {
            get
            {
                // This is the top bit of the 16-bit word; for example stat 0x8020 gives true here
                // and in DeviceGenFault.
                return ((((int)valid_flag_ptr->stat) & 0x8000) == 0x8000);
            }

        }
        /// <summary>
        /// All eleven flag properties read this one field, so setting it changes them all at once;
        /// bits 0x0001 through 0x0010 have no property.
        /// </summary>
        public unsafe UInt16 Value
        {
            set
            {
                valid_flag_ptr->stat = value;
            }

            get
            {
                return valid_flag_ptr->stat;
            }
        }

        /// <summary>
        /// Takes a local copy, hands it to Module1.delete only if it is non-null and then clears
        /// the field, so a second call does nothing.
        /// </summary>
        private unsafe void Release()
        {
            _GLUCOSE_DEV_STAT* tmp = this.valid_flag_ptr;

            if (tmp != null)
            {
                Module1.delete(tmp);
                this.valid_flag_ptr = null;
            }
        }

        /// <summary>
        /// Both branches give the same result: a non-null pointer goes to Module1.delete and the
        /// field is set to null. The disposing flag only chooses inline code or Release.
        /// </summary>
        protected virtual unsafe void Dispose(Boolean disposing)
        {
            _GLUCOSE_DEV_STAT* tmp = this.valid_flag_ptr;

            if (disposing)
            {
                if (tmp != null)
                {
                    Module1.delete(tmp);
                    this.valid_flag_ptr = null;
                }

            }
            else
            {
                this.Release();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            // Called after the delete so the finalizer cannot later run Dispose(false) on this
            // object.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
