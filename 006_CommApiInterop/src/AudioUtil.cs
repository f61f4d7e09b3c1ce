/*
 * Defines audio command codes, connection states and endpoint roles as static readonly values. The
 * state group and the role group use the same values 0x10, 0x20 and 0x30, so a value only has
 * meaning inside its own group.
 */
namespace CommApiInterop
{
    using System.Windows;
    using System.Windows.Interop;

    public class AudioUtil
    {
        public AudioUtil()
        {
        }

        #region AUDIO

        /// <summary>
        /// 0x1000 shares no bit with the command codes 0x100 to 0x102.
        /// </summary>
        public static readonly uint AUDIO_FLAG_UI = 0x1000;
        public static readonly uint AUDIO_CONNECT = 0x100;
        public static readonly uint AUDIO_DISCONNECT = 0x101;
        public static readonly uint AUDIO_GETSTATUS = 0x102;

        public static readonly uint AUDIO_CONNTECTED = 0x10;
        public static readonly uint AUDIO_DISCONNECTED = 0x20;
        public static readonly uint AUDIO_CONNECTING = 0x30;

        public static readonly uint AUDIO_SRC = 0x10;
        public static readonly uint AUDIO_SINK = 0x20;
        public static readonly uint AUDIO_HF_TERMINAL = 0x30;

        #endregion
    }
}
