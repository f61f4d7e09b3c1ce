/*
 * Forwards native icon notifications, each carrying two index values, to the OnIconEvent
 * subscribers. The constructor only builds the callback delegate. Initialize must be called with a
 * device address to start the native side and register it. Uninitialize unregisters it by passing
 * null before shutting the native side down.
 */
namespace CommApiInterop.TelriRio
{
    /// <summary>
    /// Provides the functionality of IconClient. 
    /// </summary>
    public sealed class IconClient
    {
        private SafeNativeMethods.NotificationDelegate _action;

        /// <summary>
        /// Occurs when the Icon Event received.
        /// </summary>
        public event OnIconEventDelegate OnIconEvent;

        /// <summary>
        /// Provides a IconClient instance.
        /// </summary>
        public IconClient()
        {
            _action = new SafeNativeMethods.NotificationDelegate(this.OnIconAgentEvent);
        }

        public void Initialize(Win32.BLUETOOTH_ADDRESS addr)
        {
            SafeNativeMethods.Initialize(addr);
            SafeNativeMethods.RegisterNotification(_action);
        }

        public void Uninitialize()
        {
            SafeNativeMethods.RegisterNotification(null);
            SafeNativeMethods.Uninitialize();
        }

        private void OnIconAgentEvent(int centerIndex, int rssIndex)
        {
           if (OnIconEvent != null)
           {
               OnIconEvent(centerIndex, rssIndex);
           }
        }
    }

}
