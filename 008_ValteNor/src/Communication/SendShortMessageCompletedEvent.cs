/*
 * Result of a short message send: the recipient, the text and any error. Only this assembly can
 * create one, and Error cannot be set from outside.
 */
using System;

namespace ValteNor.Communication
{
    public class SendShortMessageCompletedEvent
    {
        internal SendShortMessageCompletedEvent(string recipient, string message, Exception error)
        {
            Recipient = recipient;
            Message = message;                       
            Error = error;
        }

        public string Recipient { get; set; }
        public string Message { get; set; }
        public Exception Error { get; private set; }
    }
    
}
