namespace CommApiInterop.TelriRio
{
    using System;

    /// <summary>
    /// Provides the functionality of audio client.
    /// </summary>
    public sealed class AudioClient : IDisposable
    {
        /// <summary>
        /// The audio UUID.
        /// </summary>
        public static readonly Guid AUDIO_GUID = new Guid("0E2E0181-E7D9-4F65-8F7F-B6DB6BA3068A");

        /// <summary>
        /// Kept alive in a field for as long as the native side can call back through it.
        /// </summary>
        private SafeNativeMethods.UIEventProcDelegate _action;

        /// <summary>
        /// The Audio event occurred.
        /// </summary>
        public event OnAudioEventDelegate OnAudioEvent;

        private Guid m_registerId;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioClient"/> class.
        /// </summary>
        public AudioClient()
        {
            SafeNativeMethods.CA_Initialize();
            _action = new SafeNativeMethods.UIEventProcDelegate(this.OnAuidoAgentEvent);
            m_registerId = SafeNativeMethods.CA_RegisterUIEvtCallback(_action);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AudioClient"/> class.
        /// </summary>
        ~AudioClient()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Send commed to audio agent.
        /// </summary>
        /// <param name="cmd">The command<see cref="AudioCmd"/>.</param>
        public void SendAudioCommand(AudioCmd cmd)
        {
            SafeNativeMethods.CA_OnUICommand(cmd);
        }

        /// <summary>
        /// Invoked on the native thread; data is only the native buffer pointer with its length,
        /// and the method always returns 0.
        /// </summary>
        private uint OnAuidoAgentEvent(IntPtr data, uint dataLen)
        {
            var handler = OnAudioEvent;
            if (handler != null)
            {
                handler(data, dataLen);
            }                

            return 0;
        }

        /// <summary>
        /// Releases the audio resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool _dispose = false;
        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>disposing</c>.</param>
        private void Dispose(bool disposing)
        {
            if (!_dispose)
            {                
                // The callback is deregistered with the id returned at registration before
                // uninitializing.
                SafeNativeMethods.CA_DeregisterUIEvtCallback(m_registerId);
                SafeNativeMethods.CA_Unintialize();
                _dispose = true;
            }
        }
    }

}
