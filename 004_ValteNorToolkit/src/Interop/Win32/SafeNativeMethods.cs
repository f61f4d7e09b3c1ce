using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ValteNor.Toolkit.Interop.Win32
{
    /// <summary>
    /// Provides native methods those do not require a full-trust environment.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical(SecurityCriticalScope.Explicit)]
    internal static class SafeNativeMethods
    {
        #region Constants, Structs & Enums

        /// <summary>
        /// Matches the fixed size of szDisplayName below.
        /// </summary>
        public const int MAX_PATH = 260;

        /// <summary>
        /// Bits combine with OR. LargeIcon is 0, so it is the default whenever SmallIcon is absent,
        /// and it cannot be tested as a set bit.
        /// </summary>
        [Flags]
        public enum SHGFI
        {
            /// <summary>
            /// get icon
            /// </summary>
            Icon = 0x000000100,

            /// <summary>
            /// get display name
            /// </summary>
            DisplayName = 0x000000200,

            /// <summary>
            /// get type name
            /// </summary>
            TypeName = 0x000000400,

            /// <summary>
            /// get attributes
            /// </summary>
            Attributes = 0x000000800,

            /// <summary>
            /// get icon location
            /// </summary>
            IconLocation = 0x000001000,

            /// <summary>
            /// return exe type
            /// </summary>
            ExeType = 0x000002000,

            /// <summary>
            /// get system icon index
            /// </summary>
            SysIconIndex = 0x000004000,

            /// <summary>
            /// put a link overlay on icon
            /// </summary>
            LinkOverlay = 0x000008000,

            /// <summary>
            /// show icon in selected state
            /// </summary>
            Selected = 0x000010000,

            /// <summary>
            /// get only specified attributes
            /// </summary>
            Attr_Specified = 0x000020000,

            /// <summary>
            /// get large icon
            /// </summary>
            LargeIcon = 0x000000000,

            /// <summary>
            /// get small icon
            /// </summary>
            SmallIcon = 0x000000001,

            /// <summary>
            /// get open icon
            /// </summary>
            OpenIcon = 0x000000002,

            /// <summary>
            /// get shell size icon
            /// </summary>
            ShellIconSize = 0x000000004,

            /// <summary>
            /// pszPath is a pidl
            /// </summary>
            PIDL = 0x000000008,

            /// <summary>
            /// use passed dwFileAttribute
            /// </summary>
            UseFileAttributes = 0x000000010,

            /// <summary>
            /// apply the appropriate overlays
            /// </summary>
            AddOverlays = 0x000000020,

            /// <summary>
            /// Get the index of the overlay
            /// </summary>
            OverlayIndex = 0x000000040,
        }

        // The CharSet must match the CharSet of the corresponding PInvoke signature
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            /// <summary>
            /// With the Icon flag, SHGetFileInfo returns an icon handle here that the caller must
            /// free with DestroyIcon. Pass Marshal.SizeOf of this struct as cbfileInfo.
            /// </summary>
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;

            /// <summary>
            /// Fixed inline buffers whose sizes follow the Win32 struct, 260 and 80 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
        #endregion Constants, Structs & Enums

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms633539.aspx
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [DllImport("User32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern bool SetForegroundWindow(HandleRef hWnd);

        /// <summary>
        /// http://www.pinvoke.net/default.aspx/shell32/SHGetFileInfo.html
        /// </summary>
        /// <param name="pszPath"></param>
        /// <param name="dwFileAttributes"></param>
        /// <param name="psfi"></param>
        /// <param name="cbfileInfo"></param>
        /// <param name="uFlags"></param>
        /// <returns></returns>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern UIntPtr SHGetFileInfo(
            string pszPath,
            int dwFileAttributes,
            out SHFILEINFO psfi,
            uint cbfileInfo,
            SHGFI uFlags);

        /// <summary>
        /// Frees a handle such as hIcon above; returns nonzero on success.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }
}
