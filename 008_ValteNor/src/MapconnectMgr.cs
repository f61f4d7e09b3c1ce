/*
 * Holds one public static boolean flag; instances carry no state of their own.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using ValteNor.Toolkit;
using Microsoft.Win32;
using System.Windows.Shell;

namespace ValteNor
{
    public class MapconnectMgr
    {
        /// <summary>
        /// One value shared by all callers and instances, false until assigned.
        /// </summary>
        public static bool bMapConnect = false;

        public MapconnectMgr()
        {
        }
    }
}
