using System;

namespace ValteNor.Communication
{
    /// <summary>
    /// The state of the SMS link. A link that ended (Pending) is not connected, so it can be
    /// connected again.
    /// </summary>
    public enum SppStatus
    {
        NotConnected,
        Connecting,
        Waiting,
        Executing,
        Disconnecting,
        Pending = NotConnected,
    }

    public interface ISppObserver
    {
        void OnSppConnected();
        void OnSppConnectError(Exception error);
        void OnSppDisconnected();
        void OnSppDisconnectError(Exception error);
        void OnSendShortMessageCompleted(SendShortMessageCompletedEvent e);
    }
}
