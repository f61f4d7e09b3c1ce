/*
 * Keeps a DS_FaU8U16 pointer exactly as passed in and returns it on request, never freeing it.
 */
namespace NativeAdapter
{
    public class NetDsFaU8U16
    {
        private unsafe DS_FaU8U16* dataPtr;

        public unsafe NetDsFaU8U16(DS_FaU8U16* pData)
        {
            dataPtr = pData;
        }

        public unsafe DS_FaU8U16* GetDataAddress()
        {
            return this.dataPtr;
        }
    }
}
