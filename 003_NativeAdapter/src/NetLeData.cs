/*
 * Exposes native LE data through pointer wrappers. NetLeValidFlag treats the first 32-bit word of
 * a _LE_VALID_FLAG as four independent flag bits. NetLeDataEx reads and writes the first 16 bits
 * of a _LeDataEx block, and unlike NetLeValidFlag, it passes its pointer to delete from Release,
 * Dispose and its private cleanup helpers.
 */
using System;
using System.Runtime.InteropServices;
namespace NativeAdapter
{
    /// <summary>
    /// <see cref="_LE_VALID_FLAG" />
    /// </summary>
    public class NetLeValidFlag : IDisposable
    {
        /// <summary>
        /// Every property below reads or writes single bits of the first int at this address,
        /// without a null check.
        /// </summary>
        unsafe private _LE_VALID_FLAG * valid_flag_ptr;
        public unsafe NetLeValidFlag(_LE_VALID_FLAG * flag_ptr)
        {
            valid_flag_ptr = flag_ptr;
        }

        public void Release()
        {

        }

        unsafe void _Finalize()
        {
        }

        unsafe void _Dispose()
        {
        }
        public unsafe _LE_VALID_FLAG * GetDataAddress()
        {
            return valid_flag_ptr;
        }

        /// <summary>
        /// Bit 0 (mask 0x01) of the flag word.
        /// </summary>
        public unsafe bool Inquery
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((((int*)valid_flag_ptr)[0] & 0x01) == 0x01);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // x ^= (x ^ (flag << n)) & mask copies the new bit into position n and leaves the
                // rest alone: with x = 10 (1010) and true, (1010 ^ 0001) & 1 = 1, so x becomes 11
                // (1011).
                var flag = (value == false) ? 0 : 1;
                ((int*)valid_flag_ptr)[0] ^= (((int*)valid_flag_ptr)[0] ^ (flag << 0)) & 0x01;
            }
        }

        /// <summary>
        /// Bit 1 (mask 0x02).
        /// </summary>
        public unsafe bool SetValue
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((((int*)valid_flag_ptr)[0] & 0x02) == 0x02);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Same masked exchange at position 1: setting false on 1011 gives (0000 ^ 1011) &
                // 2 = 2, and 1011 ^ 0010 = 1001.
                var flag = (value == false) ? 0 : 1;
                ((int*)valid_flag_ptr)[0] ^= ((flag << 1) ^ ((int*)valid_flag_ptr)[0]) & 0x02;
            }
        }

        /// <summary>
        /// Bit 2 (mask 0x04).
        /// </summary>
        public unsafe bool IsConfigurable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((((int*)valid_flag_ptr)[0] & 0x04) == 0x04);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                var flag = (value == false) ? 0 : 1;
                ((int*)valid_flag_ptr)[0] ^= ((flag << 2) ^ ((int*)valid_flag_ptr)[0]) & 0x04;

            }
        }

        /// <summary>
        /// Bit 3 (mask 0x08); together the four properties use only the low four bits of the word.
        /// </summary>
        public unsafe bool IsValidData
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((((int*)valid_flag_ptr)[0] & 0x08) == 0x08);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                var flag = (value == false) ? 0 : 1;
                ((int*)valid_flag_ptr)[0] ^= ((flag << 3) ^ ((int*)valid_flag_ptr)[0]) & 0x08;
            }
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
    public partial class NetLeDataEx : IDisposable
    {
        /// <summary>
        /// Passed to delete by Release, _Finalize, _Dispose and both branches of Dispose(bool).
        /// </summary>
        unsafe private _LeDataEx * dataPtr;

        unsafe public void Release()
        {
            delete(dataPtr);
        }

        unsafe void _Finalize()
        {
            delete(dataPtr);
        }

        unsafe void _Dispose()
        {
            delete(dataPtr);
        }
        public unsafe _LeDataEx * GetDataAddress()
        {
            return dataPtr;
        }

        /// <summary>
        /// Reads the first 16 bits unsigned (0 to 65535) but writes through a short cast that keeps
        /// only the low 16 bits: -1 stores 0xFFFF and reads back as 65535, and 70000 reads back as
        /// 4464.
        /// </summary>
        public unsafe int lowValue
        {
             get
            {
                return ((ushort*)dataPtr)[0];
            }
            set{

                ((short*)dataPtr)[0] = (short)value;
            }
        }

        /// <summary>
        /// Same 16 bits and conversions as lowValue, so the two always return the same number.
        /// </summary>
        public unsafe int value
        {
            get
            {
                return ((ushort*)dataPtr)[0];
            }
            set
            {
                ((short*)dataPtr)[0] = (short)value;
            }
        }
        /// <summary>
        /// True exactly when those first 16 bits are zero; there is no setter.
        /// </summary>
        public unsafe bool StateCode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (((ushort*)dataPtr)[0]==0);
            }
        }

        public unsafe _LeDataEx * GetAddress()
        {
            return dataPtr;
        }


        /// <summary>
        /// Both branches pass dataPtr to delete: false through _Dispose, true directly.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (!disposing)
            {
                _Dispose();
            }
            else
            {
                delete(dataPtr);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
