/*
 * Builds a NOTIFYICONDATA through write-only setters and passes it to Shell_NotifyIcon to add,
 * modify or delete a tray icon and its balloon. Set the fields first, then call ShowNotifyIcon;
 * ModifyNotifyIcon and HideNotifyIcon send the same stored struct again, with the hwnd and uID set
 * before. The static overloads do the same for a struct the caller owns.
 */
using System.Text;

namespace CommApiInterop
{
    public class SystemTrayIcon
    {
        /// <summary>
        /// Maximum character counts of the info and title buffers, including the terminating null.
        /// </summary>
        /// <summary>The NOTIFYICONDATA members a call sets (uFlags).</summary>
        public enum TRAY_ICON_MASKS
        {
            NIF_MESSAGE = 0x01,
            NIF_ICON = 0x02,
            NIF_TIP = 0x04,
            NIF_INFO = 0x10,
        }

        /// <summary>The balloon's icon (dwInfoFlags).</summary>
        public enum NOTIFY_ICON_INFOTIP_FLAGS
        {
            NIIF_NONE = 0x00,
            NIIF_INFO = 0x01,
            NIIF_WARNING = 0x02,
            NIIF_ERROR = 0x03,
        }

        private static readonly int IconInfoSize = 178;
        private static readonly int IconTitleSize = 64;

        private Win32.NOTIFYICONDATA m_notifyData;

        public SystemTrayIcon()
        {
            m_notifyData = new Win32.NOTIFYICONDATA();
            // cbSize tells the shell which layout of the structure it is given; it is set once
            // here from the marshalled size.
            m_notifyData.cbSize = (int)CommApi.GetSizeOf<Win32.NOTIFYICONDATA>();
        }

        public nint MessageHandler
        {
            set { m_notifyData.hwnd = value; }
        }

        /// <summary>
        /// Takes TRAY_ICON_MASKS values combined with bitwise OR, such as NIF_ICON | NIF_TIP giving
        /// 0x06.
        /// </summary>
        public int NotifyFlags
        {
            set { m_notifyData.uFlags = value; }
        }

        public int NotifyId
        {
            set { m_notifyData.uID = value; }
        }

        public int NotifyMessageId
        {
            set { m_notifyData.uCallbackMessage = value; }
        }

        public nint NotifyIcon
        {
            set { m_notifyData.hIcon = value; }
        }

        public string NotifyInfo
        {
            set
            {
                string info = value;
                // Text longer than IconInfoSize - 1 characters is cut to its first 174 plus "...",
                // 177 in all; a 200-character string loses its last 26 characters and gains the
                // ellipsis. The value must not be null, since Length is read first.
                if (info.Length > IconInfoSize - 1)
                {
                    StringBuilder sb = new StringBuilder(info.Substring(0, IconInfoSize - 4));
                    sb.Append("...");
                    info = sb.ToString();
                }
                m_notifyData.szInfo = info;
            }
        }

        public int NotifyInfoFlags
        {
            set { m_notifyData.dwInfoFlags = value; }
        }

        public int NotifyTimeout
        {
            set { m_notifyData.uTimeoutAndVersion = value; }
        }

        public string NotifyInfoTitle
        {
            set
            {
                string info = value;
                // Same truncation with IconTitleSize: a title over 63 characters becomes its first
                // 60 plus "...", 63 in all.
                if (info.Length > IconTitleSize - 1)
                {
                    StringBuilder sb = new StringBuilder(info.Substring(0, IconTitleSize - 4));
                    sb.Append("...");
                    info = sb.ToString();
                }
                m_notifyData.szInfoTitle = info;
            }
        }

        public bool ShowNotifyIcon()
        {
            // The first argument is the Shell_NotifyIcon message: 0 adds the icon, 1 modifies it
            // and 2 deletes it, as in the methods below.
            return Win32.Shell_NotifyIcon(0, ref m_notifyData);
        }

        public static bool ShowNotifyIcon(ref Win32.NOTIFYICONDATA notifyData)
        {
            return Win32.Shell_NotifyIcon(0, ref notifyData);
        }

        public bool ModifyNotifyIcon()
        {
            return Win32.Shell_NotifyIcon(1, ref m_notifyData);
        }

        public static bool ModifyNotifyIcon(ref Win32.NOTIFYICONDATA notifyData)
        {
            return Win32.Shell_NotifyIcon(1, ref notifyData);
        }

        public bool HideNotifyIcon()
        {
            return Win32.Shell_NotifyIcon(2, ref m_notifyData);
        }

        public static bool HideNotifyIcon(ref Win32.NOTIFYICONDATA notifyData)
        {
            return Win32.Shell_NotifyIcon(2, ref notifyData);
        }
    }
}
