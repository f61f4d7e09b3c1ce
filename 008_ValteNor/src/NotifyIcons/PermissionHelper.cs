using System;
using System.Linq;
using System.Text;
using System.IO;

using System.Runtime.InteropServices;
using Microsoft.Win32;

using CommApiInterop;
using ValteNor.Infrastructure;

namespace ValteNor.NotifyIcons
{
    /// <summary>
    /// Helper class is used for notifying ui to response the status changes event.
    /// </summary>
    internal class PermissionHelper
    {
        #region Fields
        /// <summary>
        /// ResouceId represent  the  ResouceId in the Locale file Multiple.xml.
        /// </summary>
        private const string RESOURCE_ID = "PermissionNotify";

        /// <summary>
        /// Bit orders of "Permission" ProcessPermissionCommand to call to notify UI.
        /// </summary>
        public const int NOTIFY_EVENT_PERMISSION = 0;
        /// <summary>
        /// Bit orders of "Connected" ProcessPermissionCommand to call to notify UI.
        /// </summary>
        public const int NOTIFY_EVENT_CONNECTED = 1;
        /// <summary>
        /// Bit orders of "Completed" ProcessPermissionCommand to call to notify UI.
        /// </summary>
        public const int NOTIFY_EVENT_COMPLETE = 2;
        /// <summary>
        /// Bit orders of "Radio" ProcessPermissionCommand to call to notify UI.
        /// </summary>
        public const int NOTIFY_EVENT_RADIO = 3;
        /// <summary>
        /// Priority used for "Permission" ProcessPermissionCommand.
        /// </summary>
        public const int NOTIFY_PRIORITY_PERMISSION = 4;
        /// <summary>
        /// Priority used for "Completed" ProcessPermissionCommand.
        /// </summary>
        public const int NOTIFY_PRIORITY_COMPLETE = 3;
        /// <summary>
        /// Priority used for "Connected" ProcessPermissionCommand.
        /// </summary>
        public const int NOTIFY_PRIORITY_STATUS = 2;

        /// <summary>
        /// Define the process permission command was bind to the remote object PodDispatcher object.
        /// </summary>
        private const string PermissionCommand = "ProcessPermissionCommand";
    
        /// <summary>
        /// Zero addr.
        /// </summary>
        private static readonly byte[] EMPTY_ADDR = new byte[6];
        #endregion

        #region Public Methods

        /// <summary>
        /// Write permission value to register for ui to read.
        /// </summary>
        /// <param name="addr">
        /// the target addr.
        /// </param>
        /// <param name="uuid">
        /// the uuid of target profile.
        /// </param>
        /// <param name="val">
        /// the permiss value.
        /// </param>
        public static void WritePermission(CommApi.BD_ADDR localAddr, CommApi.BD_ADDR addr, long uuid, long val)
        {
            // Writing is skipped when the local radio address is all zeros, since the path would
            // not name a real adapter.
            if (Enumerable.SequenceEqual(localAddr.addr, EMPTY_ADDR)) return;

            try
            {
                string path = GetRegistryPath(localAddr, addr);
                // The value name is the UUID in lowercase hex, such as "111e" for 0x111E; the time
                // value uses the same name with "_time" appended.
                string key = string.Format("{0:x}", uuid);
                RegistryKey usrKey = Registry.CurrentUser;
                using (RegistryKey targetKey = usrKey.CreateSubKey(path))
                {
                    // A DWord takes a 32-bit value, so val must fit that range or SetValue
                    // throws, which the catch turns into a console message.
                    targetKey.SetValue(key, val, RegistryValueKind.DWord);
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error when write permission with " + ex.Message);
            }
        }


        /// <summary>
        /// Write the time to register for the uuid 
        /// </summary>
        /// <param name="localAddr">
        /// local address
        /// </param>
        /// <param name="addr">
        /// device address
        /// </param>
        /// <param name="uuid">
        /// uuid value
        /// </param>
        /// <param name="time">
        /// time value
        /// </param>
        public static void WritePermissionTime(CommApi.BD_ADDR localAddr, CommApi.BD_ADDR addr, long uuid, ulong time)
        {
            
            if(Enumerable.SequenceEqual(localAddr.addr, EMPTY_ADDR)) return;
            
            try
            {
            	string path = GetRegistryPath(localAddr, addr);
                string key = string.Format("{0:x}_time", uuid);
                RegistryKey usrKey = Registry.CurrentUser;
                using (RegistryKey targetKey = usrKey.CreateSubKey(path))
                {
                    targetKey.SetValue(key, time, RegistryValueKind.QWord);
                }
            }
            catch(System.Exception ex)
            {
                Console.WriteLine("Error when write permission with " + ex.Message);
            }
        }

        /// <summary>
        /// Read permission from register.
        /// This method is invoked mainly by addon.
        /// </summary>
        /// <param name="localAddr">
        /// local address
        /// </param>
        /// <param name="addr">
        /// device address
        /// </param>
        /// <param name="uuid">
        /// uuid value
        /// </param>
        /// <param name="time">
        /// time value, use ulong timestamp
        /// </param>
        /// <returns>
        /// true when success, false when failed.
        /// </returns>
        public static bool ReadPermission(CommApi.BD_ADDR localAddr, CommApi.BD_ADDR addr, long uuid, ref ulong time)
        {
            try
            {
                string path = GetRegistryPath(localAddr, addr);
                string key = string.Format("{0:x}_time", uuid);
                RegistryKey usrKey = Registry.CurrentUser;
                RegistryKey targetKey = usrKey.OpenSubKey(path);
                time = 0;
                if(null == targetKey) {
                    return false;
                }
                string [] valueNames = targetKey.GetValueNames();
                int i;
                int matchIndex = -1;
                for(i = 0; i < valueNames.Length; i++) {
                    // A value name that merely contains the key also matches, but the value read
                    // below is still looked up by the exact key.
                    matchIndex = valueNames[i].IndexOf(key);
                    if(matchIndex >= 0) {
                        break;
                    }
                }
                if(matchIndex >= 0) {
                    // The QWord is read back as a signed long and cast back unchecked, so stored
                    // times above long.MaxValue come back unchanged.
                    time = unchecked((ulong)Convert.ToInt64(targetKey.GetValue(key)));
                }
                
                // A missing or zero time counts as no permission stored.
                if(0 == time) {
                    return false;
                }
                
                return true;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error when read permission with " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Get the register path to store permission of the target is.
        /// </summary>
        /// <param name="localAddr">
        /// the local addr.
        /// </param>
        /// <param name="addr">
        /// the target addr.
        /// </param>
        /// <returns>
        /// the path of operation target.
        /// </returns>
        private static string GetRegistryPath(CommApi.BD_ADDR localAddr, CommApi.BD_ADDR addr)
        {
            string format = @"SOFTWARE\Pritebex\VistaAddOn\Devices\";

            StringBuilder path = new StringBuilder(format, format.Length + 40);
            // Both addresses go through the raw 8-byte form so the path uses the same printable
            // format as elsewhere in the tray.
            path.Append(CommApi.ToBloothAddress(CommApi.ToRaw8BloothAddress(localAddr.addr)));
            path.Append(@"\");
            path.Append(CommApi.ToBloothAddress(CommApi.ToRaw8BloothAddress(addr.addr)));
            
            return path.ToString();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Get permission event name.
        /// </summary>
        /// <param name="uuid">
        /// Uuid value.
        /// </param>
        /// <returns>
        /// The event name.
        /// </returns>
        protected static string GetPermissionEventName(long uuid)
        {
            // The "Local\\" prefix places the name in the session namespace, one per service UUID.
            return string.Format("Local\\UIPermissionMutex_{0:x}", uuid);
        }

        #endregion

        /// <summary>
        /// Notify permission info, which means that the permission status in register has been ready.
        /// </summary>
        /// <param name="addr">
        /// The address of target device.
        /// </param>
        /// <param name="uuid">
        /// The uuid of service need permit
        /// </param>
        public static void NotifyPermissionInfoReady(CommApi.BD_ADDR addr, long uuid)
        {
            // An unmapped UUID yields Guid.Empty, since Array.Find returns the default struct when
            // nothing matches.
            Guid moduleId = GetModuleIdFromUuid(uuid);

            // Notify
            Win32.PermissionFeedback feedback = new Win32.PermissionFeedback();
            feedback.m_addr = addr;
            feedback.m_uuid = uuid;

            CommApi.Dispatcher.Invoke<Win32.PermissionFeedback>(moduleId, PermissionCommand, feedback);
        }

        /// <summary>
        /// Get module guid from uuid
        /// </summary>
        /// <param name="uuid">
        /// Uuid.
        /// </param>
        /// <returns>
        /// The module guid.
        /// </returns>
        public static Guid GetModuleIdFromUuid(long uuid)
        {
             // A map between the uuid and the guid
            UuidGuidMap[] maps =
            {
                new UuidGuidMap(0x111E, new Guid("78E5F12C-A3E7-FE99-CE34-E83FB081F13E")),
                new UuidGuidMap(0x111F, new Guid("78E5F12C-A3E7-FE99-CE34-E83FB081F13E")),
                new UuidGuidMap(0x1112, new Guid("78E5F12C-A3E7-FE99-CE34-E83FB081F13E")),
                new UuidGuidMap(0x111B, new Guid("05B14E2D-B4FD-47EC-8535-E55DDE5BE6A4")),
                new UuidGuidMap(0x1123, new Guid("9100C70A-4BFB-4B57-84D3-4F83565E63F8")),
                new UuidGuidMap(0x1104, new Guid("5E15597F-C113-47C1-99CD-F41C6C6C6ADA")),
                new UuidGuidMap(0x1106, new Guid("E3BDAA04-8B9F-4CCA-B98B-6D976F8630B9")),
                new UuidGuidMap(0x1105, new Guid("71652846-36DB-4570-80DF-E556D2ADD5FC"))
            };
            
            // Find the right guid 
            UuidGuidMap map = Array.Find<UuidGuidMap>(maps, delegate(UuidGuidMap guidMap) { return guidMap.Uuid == uuid; });

            // Several handsfree and headset UUIDs share one module id, so they are all dispatched
            // to the same module.
            return map.Guid;
        }

        #region Resource
        /// <summary>
        /// Get device name
        /// </summary>
        /// <param name="addr">
        /// Device address
        /// </param>
        /// <returns>
        /// Device name, if it is in the database of tray, else return the printable address
        /// </returns>
        public static string GetDeviceName(CommApi.BD_ADDR addr)
        {
            string name = string.Empty;
            try
            {
                BluetoothDeviceInfo info = CommApi.GetBluetoothDeviceInfo(CommApi.ToRaw8BloothAddress(addr.addr));
                name = info.Name;
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException falls back to the printable address; other
                // failures propagate to the caller.
                name = CommApi.ToBloothAddress(CommApi.ToRaw8BloothAddress(addr.addr));
            }
            return name;
        }



        /// <summary>
        /// Get notify info
        /// </summary>
        /// <param name="addr">
        /// The device address
        /// </param>
        /// <param name="uuid">
        /// The uuid
        /// </param>
        /// <returns>
        /// notify info from the resource (because of resource may be refreshed,, can not use the cache)
        /// </returns>
        public static string GetNotifyInfo(CommApi.BD_ADDR addr, long uuid)
        {
            string name = GetDeviceName(addr);

            UuidNameMap[] nameMaps =
            {
                new UuidNameMap(0x111E, "PermitHFTM"),
                new UuidNameMap(0x111F, "PermitHFAG"),
                new UuidNameMap(0x1112, "PermitHSAG"),
                new UuidNameMap(0x111B, "PermitBip"),
                new UuidNameMap(0x1123, "PermitBpp"),
                new UuidNameMap(0x1104, "PermitSync"),
                new UuidNameMap(0x1106, "PermitFtp"),
                new UuidNameMap(0x1105, "PermitOpp")
            };
            UuidNameMap map = Array.Find<UuidNameMap>(nameMaps,
                delegate(UuidNameMap nameMap) { return nameMap.Uuid == uuid; });

            // A default struct from Array.Find has Uuid 0, which means no text is mapped and the
            // bare device name is returned.
            if (0 != map.Uuid)
            {
                string localized = ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID,
                                                                                                         map.Name);
                // The name is cut so the formatted text stays near MaxInfoSize, 177 characters.
                // For a 40-character template a name may take 137; a longer one keeps 134
                // characters plus "...".
                int infoSize = MaxInfoSize - localized.Length;
                if (name.Length > infoSize)
                {
                    var builder = new StringBuilder(name.Substring(0, infoSize - 3));
                    builder.Append("...");
                    name = builder.ToString();
                }

                name = string.Format(localized, name);

            }

            return name;
        }


        public static string GetConnectedNotifyInfo(CommApi.BD_ADDR addr, long uuid)
        {
            string name = GetDeviceName(addr);

            UuidNameMap[] nameMaps =
            {
                new UuidNameMap(0x111E, "ConnectedHFTM"),
                new UuidNameMap(0x111F, "ConnectedHFAG"),
                new UuidNameMap(0x1112, "ConnectedHSAG"),
                new UuidNameMap(0x111B, "ConnectedBip"),
                new UuidNameMap(0x1123, "ConnectedBpp"),
                new UuidNameMap(0x1104, "ConnectedSync"),
                new UuidNameMap(0x110B, "ConnectedA2dpSink"),
                new UuidNameMap(0x110A, "ConnectedA2dpSource"),
                new UuidNameMap(0x1105, "ConnectedOpp")
            };
            UuidNameMap map = Array.Find<UuidNameMap>(nameMaps,
                delegate(UuidNameMap nameMap) { return nameMap.Uuid == uuid; });

            if (0 != map.Uuid)
            {
                string localized = ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID,
                                                                                                         map.Name);
                // The same size rule as GetNotifyInfo: a name is cut to fit beside the template
                // within MaxInfoSize.
                int infoSize = MaxInfoSize - localized.Length;
                if (name.Length > infoSize)
                {
                    var builder = new StringBuilder(name.Substring(0, infoSize - 3));
                    builder.Append("...");
                    name = builder.ToString();
                }

                name = string.Format(localized, name);

            }

            return name;
        }

        /// <summary>
        /// Get completed notify info
        /// </summary>
        /// <param name="trayInfo">the cached trayInfo</param>
        /// <returns>The completed notify info</returns>
        public static string GetCompletedNotifyInfo(CommApi.TrayInfo trayInfo, uint uuid)
        {
            string name = GetDeviceName(trayInfo.addr);
            
            UuidNameMap[] nameMaps =
            {
                new UuidNameMap(0x111B, "CompletedBip"),
                new UuidNameMap(0x1106, "CompletedFtp"),
                new UuidNameMap(0x1105, "CompletedOpp"),
                new UuidNameMap(0x1123, "CompletedBpp"),
                new UuidNameMap(0x1104, "CompleteSync"),
                new UuidNameMap(0x1105, "CompletedBip"),
                new UuidNameMap(0x1124, "CompletedHuman")
            };
            UuidNameMap map = Array.Find<UuidNameMap>(nameMaps, 
            delegate (UuidNameMap nameMap) { return nameMap.Uuid == uuid; });

            if (0 != map.Uuid)
            {
                string localized = ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID,
                                                                                                         map.Name);
                int infoSize = MaxInfoSize - localized.Length;
                if (name.Length > infoSize)
                {
                    // Here the name is cut harder, to a third of the room less four, leaving space
                    // for the file name and path.
                    var builder = new StringBuilder(name.Substring(0, (infoSize / 3) - 4));
                    builder.Append("...");
                    name = builder.ToString();
                }
                string nameNoPath = Path.GetFileName(trayInfo.fileName);
                string path = trayInfo.pathName;
                if (nameNoPath.Length + path.Length > infoSize - name.Length - 2)
                {
                    // File name and path each get half the room left after the name and two
                    // separator characters, less three for the ellipsis, and none when no room is left.
                    int spaceRemain = Math.Max(3, (infoSize - name.Length - 2) / 2);
                    var builder = new StringBuilder(nameNoPath.Substring(0, Math.Min(nameNoPath.Length, spaceRemain-3)));
                    builder.Append("...");
                    nameNoPath = builder.ToString();
                    builder = new StringBuilder(path.Substring(0, Math.Min(path.Length, spaceRemain-3)));
                    builder.Append("...");
                    path = builder.ToString();
                }


                // Format argument 0 is the device name, 1 the file name, 2 the path and 3 a line
                // break for the template to use.
                name = string.Format(localized, name, nameNoPath, path, Environment.NewLine);
            }
            
            return name;
        }


        /// <summary>
        /// Get bluetooth infomation title
        /// </summary>
        /// <returns>
        /// The notifyicon tip of bluetooth radio is powered off
        /// </returns>
        public static string GetBluetoothInfoTitle()
        {
            return ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID,
                                                                                                         "BluetoothInfoTitle");
        }

        /// <summary>
        /// Get bluetooth radio unsearch notify tip
        /// </summary>
        /// <returns>
        /// The notifyicon tip of bluetooth radio unsearch
        /// </returns>
        public static string GetBluetoothRadioUndiscoverableTip()
        {
            return ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID,
                                                                                                         "BluetoothRadioUndiscoverable");
        }


        /// <summary>
        /// Get notify  title
        /// </summary>
        /// <returns>The notify balloon tip </returns>
        public static string GetNotifyTitle()
        {
            return ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID, 
                                                                                                               "PermitRequest");
        }

        /// <summary>
        /// Get notify connected title
        /// </summary>
        /// <returns>
        /// The notify connected tip
        /// </returns>
        public static string GetConnectedNotifyTitle()
        {
            return ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID,
                                                                                                               "ConnectedTitle");
        }

        /// <summary>
        /// Get the Complete notify title
        /// </summary>
        /// <returns>The notify Complete tip </returns>
        public static string GetCompleteNotifyTitle()
        {
            return ResourceManager.Current.GetLocalizationResource<string>(RESOURCE_ID,
                                                                                                               "CompleteTitle");
        }
        #endregion


        /// <summary>
        /// Get the current ulong value time
        /// </summary>
        /// <returns>
        /// Get the time used for notify icon. 
        /// </returns>
        public static ulong GetTime()
        {
            Win32.FileTime ft = new Win32.FileTime();
            Win32.GetSystemTimeAsFileTime(ref ft);
            // The casts to uint stop sign extension, so the two FILETIME halves join into a 64-bit
            // count of 100-nanosecond intervals.
            return ((ulong)(uint)ft.dwHightDateTime << 32) | (uint)ft.dwLowDateTime;
        }

        #region Struct data member
        protected struct UuidNameMap
        {
            public long Uuid;
            public string Name;
            /// <summary>
            /// Initialize a new instance of the <see cref="UuidNameMap"/> structure.
            /// </summary>
            /// <param name="uuid">
            /// The Uuid value
            /// </param>
            /// <param name="name">
            /// The notify text
            /// </param>
            public UuidNameMap(long uuid, string name)
            {
                Uuid = uuid;
                Name = name;
            }
        }

        protected struct UuidGuidMap
        {
            public long Uuid;
            public Guid Guid;
            /// <summary>
            /// Initialize a new instance of the <see cref="UuidGuidMap"/> structure.
            /// </summary>
            /// <param name="uuid">
            /// The profile uuid
            /// </param>
            /// <param name="guid">
            /// The profile module Id
            /// </param>
            public UuidGuidMap(long uuid, Guid guid)
            {
                Uuid = uuid;
                Guid = guid;
            }
        }
        
        /// <summary>
        /// The maximum size of a notify info text.
        /// </summary>
        private static int MaxInfoSize = 177;
        #endregion
    }
}
