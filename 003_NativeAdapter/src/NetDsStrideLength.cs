/*
 * Stores a DS_StrideLength pointer as given and exposes its valueType field.
 */
using System;

namespace NativeAdapter
{
    public class NetDsStrideLength
    {
        private unsafe DS_StrideLength* dataPtr;

        public unsafe NetDsStrideLength(DS_StrideLength* pData)
        {
            dataPtr = pData;
        }

        public unsafe DS_StrideLength* GetDataAddress()
        {
            return this.dataPtr;
        }

        /// <summary>
        /// Each get and set goes straight to the native struct with no null check, so every holder
        /// of that pointer sees the change at once.
        /// </summary>
        public unsafe UInt16 valueType
        {
            set
            {
                dataPtr->valueType = value;
            }

            get
            {
                return dataPtr->valueType;
            }
        }
    }
}
