/*
 * Reads and writes a DWORD flag named RunSpeedTest under the current user's registry key held in
 * sKey.
 */
using System;
using Microsoft.Win32;

namespace NetworkManager.Utilities
{
    //------------------------------------------------
    internal class Settings
    {
        private const string sRoot = "HKEY_CURRENT_USER";
        private const string sSubKey = "Software\\Talvavan\\QUARALOR";
        private const string sKey = "HKEY_CURRENT_USER\\Software\\Talvavan\\QUARALOR";

        //-------------------------------------------------------
        public static bool HasRunInitialSpeedTest()
        {
            bool bRun = false;
            try
            {
                // Registry.GetValue returns null when the key is missing, so the cast throws and
                // the result is false. A missing value returns the default 0, and a value that is
                // not a DWORD fails the cast the same way.
                int iValue = (int)Registry.GetValue(sKey, "RunSpeedTest", 0);
                bRun = iValue != 0;
            }
            catch (Exception)
            {
                bRun = false;
            }
            return bRun;
        }

        //-------------------------------------------------------
        public static void SetRunInitialSpeedTest(bool _bRun)
        {
            int iValue;
            if (_bRun)
            {
                iValue = 1;
            }
            else
            {
                iValue = 0;
            }
            // SetValue creates the key when it does not exist yet.
            Registry.SetValue(sKey, "RunSpeedTest", iValue, RegistryValueKind.DWord);
        }

        public Settings()
        {
        }
    }
}
