/*
 * Wraps a _SESSION_DATA pointer and views the same address as a _SUB_SESSION_DATA, so
 * NetSessionData.Value reaches the leading sub-session through the session's own memory. A
 * sub-session counts as present only while its first 16-bit handle is nonzero; otherwise Value
 * returns null. Neither class allocates or frees the native blocks it points at.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeAdapter
{
    /// <summary>
    ///  <see cref="_SUB_SESSION_DATA" />
    /// </summary>
    unsafe public partial class NetSubSessionData : IDisposable
    {
        unsafe private _SUB_SESSION_DATA* dataPtr;
        private NetCFData netCfData;

        public void Release()
        {

        }

        unsafe private void _Finalize()
        {
        }

        unsafe private void _Dispose()
        {
        }
        public unsafe _SUB_SESSION_DATA* GetDataAddress()
        {
            return dataPtr;
        }

        /// <summary>
        /// First two bytes of the sub-session block as an unsigned value; zero here is what makes
        /// NetSessionData.Value return null.
        /// </summary>
        public unsafe ushort handle
        {
            get { return ((ushort*)dataPtr)[0]; }
            set { ((ushort*)dataPtr)[0] = value; }
        }

        /// <summary>
        /// Returns the stored NetCFData object; reading it does not touch the native block.
        /// </summary>
        public NetCFData CFData
        {
            get { return netCfData;  }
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

    /// <summary>
    /// <see cref="_SESSION_DATA">
    /// </summary>
    unsafe public class NetSessionData : IDisposable
    {
        unsafe private _SESSION_DATA* dataPtr;

        /// <summary>
        /// Created once in the constructor over the session's address; Value hands back this same
        /// instance whenever it is non-null.
        /// </summary>
        private NetSubSessionData netSubSessionData;

        unsafe public static int MaxSubSessionCount = 32;

        unsafe public NetSessionData(_SESSION_DATA* pData)
        {
            dataPtr = pData;
            // we can point the same region by treat it as first struct instance.
            netSubSessionData = new NetSubSessionData((_SUB_SESSION_DATA*)pData);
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
        public unsafe _SESSION_DATA* GetDataAddress()
        {
            return dataPtr;
        }

        public NetSubSessionData Value
        {
            get
            {
                var t = netSubSessionData;
                // The handle is read on each access, so Value follows the current memory: 0 gives
                // null, any other value returns the shared wrapper.
                if (t.handle == 0)
                {
                    return null;
                }
                return t;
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

}
