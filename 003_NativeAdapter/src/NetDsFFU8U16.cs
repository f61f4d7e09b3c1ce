/*
 * Stores a DS_FFU8U16 pointer as given and exposes its distance field.
 */
namespace NativeAdapter
{
    public class NetDsFFU8U16
    {
        private unsafe DS_FFU8U16* dataPtr;

        public unsafe NetDsFFU8U16(DS_FFU8U16* pData)
        {
            dataPtr = pData;
        }

        public unsafe DS_FFU8U16* GetDataAddress()
        {
            return this.dataPtr;
        }

        /// <summary>
        /// Reads and writes the native field through the pointer each time with no null check, so a
        /// null pointer fails on first access.
        /// </summary>
        public unsafe float distance
        {
            set
            {
                dataPtr->distance = value;
            }

            get
            {
                return dataPtr->distance;
            }
        }
    }
}
