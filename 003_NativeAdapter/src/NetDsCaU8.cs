/*
 * Stores a DS_CaU8 pointer as given, with no copying, freeing or null check, and returns it
 * unchanged.
 */
namespace NativeAdapter
{
    public class NetDsCaU8
    {
        private unsafe DS_CaU8* dataPtr;

        public unsafe NetDsCaU8(DS_CaU8* pData)
        {
            dataPtr = pData;
        }

        public unsafe DS_CaU8* GetDataAddress()
        {
            return this.dataPtr;
        }
    }
}
