/*
 * Provides two types: NetHeartRateRecord holds managed fields (values, sensor location, contact
 * status, an interval list) beside a public _HeartRateRecord pointer. NetHeartRateEx wraps a
 * caller-supplied _HeartRateEx pointer, mapping personId onto its first 16 bits without freeing
 * the block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
    /// <summary>
    /// <see cref="_HeartRateRecord" />
    /// </summary>
    public partial class NetHeartRateRecord
    {
        public ushort heartRateValue;
        public ushort energyExpended;
        public NetSensorLocation sensorLocation;
        public NetContactStatus contactStatus;
        public List<ushort> intervalList;

        public unsafe _HeartRateRecord* dataPtr;

        /// <summary>
        /// Hands all setup to FromData; unlike the parameterless constructor, it does not create
        /// intervalList itself.
        /// </summary>
        public unsafe NetHeartRateRecord(_HeartRateRecord* ptr)
        {
            FromData(ptr);
        }

        /// <summary>
        /// Starts with an empty interval list and a null dataPtr, so GetDataAddress returns null
        /// until that field is set.
        /// </summary>
        public NetHeartRateRecord()
        {
            intervalList = new List<ushort>();
        }

        public unsafe _HeartRateRecord* GetDataAddress()
        {
            return dataPtr;
        }

        public int MaxRRCount { get { return 10; } }
    }
    /// <summary>
    /// <see cref="_HeartRateEx" />
    /// </summary>
    public class NetHeartRateEx : IDisposable
    {
        unsafe private _HeartRateEx* dataPtr;

        unsafe public NetHeartRateEx(_HeartRateEx* pData)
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
        public unsafe _HeartRateEx* GetDataAddress()
        {
            return dataPtr;
        }

        unsafe public static int MaxHeartRateRecordCount = 4;

        /// <summary>
        /// Unsigned 16-bit access at offset 0 of the wrapped block, with no null check.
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
