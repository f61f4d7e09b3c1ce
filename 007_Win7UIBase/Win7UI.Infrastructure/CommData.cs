/*
 * Turns a Bluetooth class-of-device value into an icon name and a display kind. Both public
 * methods switch on the same major field from Major; GetImageName also looks at the minor field,
 * or at raw bits, to tell sub-kinds apart.
 */
namespace Win7UI.Infrastructure
{
    /// <summary>What a Bluetooth class of device says: its icon and its kind.</summary>
    public static class CommData
    {
        private static uint Major(uint classOfDevice)
        {
            // Takes bits 8 to 12, so it is 0 to 31. For example, 0x240404 & 0x1F00 gives 0x0400,
            // which shifts to 4.
            return (classOfDevice & 0x1F00) >> 8;
        }

        private static uint Minor(uint classOfDevice)
        {
            // Takes bits 2 to 7, so it is 0 to 63. For 0x240404, 0x04 shifts to 1.
            return (classOfDevice & 0xFC) >> 2;
        }

        /// <summary>The name of the device's icon under Resources/Icons; empty when the class is not known.</summary>
        public static string GetImageName(uint classOfDevice)
        {
            switch (Major(classOfDevice))
            {
                case 1: return "computer";
                case 2: return "phone";
                case 3: return "network";
                // With minor 1 or 2, as in 0x240404, the icon is "headset"; any other minor is
                // "audio".
                case 4: return Minor(classOfDevice) == 1 || Minor(classOfDevice) == 2 ? "headset" : "audio";
                // Only bits 4 and 5 of the minor count here: 0x10 gives keyboard and 0x20 gives
                // mouse, while 0x30 or 0 falls to "peripheral".
                case 5: return (Minor(classOfDevice) & 0x30) == 0x10 ? "keyboard" : (Minor(classOfDevice) & 0x30) == 0x20 ? "mouse" : "peripheral";
                // Bit 7 of the raw value wins over any other imaging bit.
                case 6: return (classOfDevice & 0x80) != 0 ? "printer" : "imaging";
                case 7: return "wearable";
                case 8: return "toy";
                case 9: return "health";
                default: return string.Empty;
            }
        }

        public static string GetDeviceTypeFromBtClass(uint classOfDevice)
        {
            switch (Major(classOfDevice))
            {
                case 1: return "Computer";
                case 2: return "Phone";
                case 3: return "Network access point";
                case 4: return "Audio/Video";
                case 5: return "Peripheral";
                case 6: return "Imaging";
                case 7: return "Wearable";
                case 8: return "Toy";
                case 9: return "Health";
                default: return "Unknown";
            }
        }
    }
}
