/*
 * Stores a DS_U16FFU8U16 pointer as given and exposes its activity field.
 */
using System;

namespace NativeAdapter
{
    public class NetDsU16FFU8U16
    {
        private unsafe DS_U16FFU8U16* dataPtr;

        public unsafe NetDsU16FFU8U16(DS_U16FFU8U16* pData)
        {
            dataPtr = pData;
        }

        public unsafe DS_U16FFU8U16* GetDataAddress()
        {
            return this.dataPtr;
        }

        /// <summary>
        /// Reads and writes the native struct through the pointer on every access with no null
        /// check, so changes are visible to all who hold that pointer.
        /// </summary>
        public unsafe UInt16 activity
        {
            set
            {
                dataPtr->activity = value;
            }

            get
            {
                return dataPtr->activity;
            }
        }
    }
}
