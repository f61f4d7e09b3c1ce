/*
 * Stores a DS_U16FU8U16 pointer as given and exposes its flag field.
 */
using System;

namespace NativeAdapter
{
    public class NetDsU16FU8U16
    {
        private unsafe DS_U16FU8U16* dataPtr;

        public unsafe NetDsU16FU8U16(DS_U16FU8U16* pData)
        {
            dataPtr = pData;
        }

        public unsafe DS_U16FU8U16* GetDataAddress()
        {
            return this.dataPtr;
        }

        /// <summary>
        /// Each get and set dereferences the stored pointer directly with no null check, so writes
        /// land in the native struct at once.
        /// </summary>
        public unsafe UInt16 flag
        {
            set
            {
                dataPtr->flag = value;
            }

            get
            {
                return dataPtr->flag;
            }
        }
    }
}
