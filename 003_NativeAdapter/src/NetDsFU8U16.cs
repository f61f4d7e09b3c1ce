/*
 * Stores a DS_FU8U16 pointer as given and reads or writes its value field through it, caching
 * nothing.
 */
namespace NativeAdapter
{
    public class NetDsFU8U16
    {
        private unsafe DS_FU8U16* dataPtr;

        public unsafe NetDsFU8U16(DS_FU8U16* pData)
        {
            dataPtr = pData;
        }

        public unsafe DS_FU8U16* GetDataAddress()
        {
            return this.dataPtr;
        }

        public unsafe float value
        {
            set
            {
                // Inside this setter, value is the implicit parameter, not the property, so the
                // assignment does not recurse.
                dataPtr->value = value;
            }

            get
            {
                return dataPtr->value;
            }
        }
    }
}
