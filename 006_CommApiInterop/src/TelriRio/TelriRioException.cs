using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CommApiInterop.TelriRio
{
    /// <summary>
    /// Exception used by TelriRioClient
    /// </summary>
    [Serializable]
    public class TelriRioException : Exception
    {
        /// <summary>
        /// The code is kept as its enum name rather than the numeric value.
        /// </summary>
        internal TelriRioException(string message, SafeNativeMethods.FUN_RETURN_CODE errorCode)
            : base(message)
        {
            ErrorCode = errorCode.ToString();
        }

        /// <summary>
        /// No message is given, so the base default message is used.
        /// </summary>
        internal TelriRioException(SafeNativeMethods.FUN_RETURN_CODE errorCode)
        {
            ErrorCode = errorCode.ToString();
        }

        /// <summary>
        /// Gets a value indicating error code
        /// </summary>
        public string ErrorCode
        {
            get;
            private set;
        }

        /// <summary>
        /// Sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">
        /// The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown. 
        /// </param>
        /// <param name="context">
        /// The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic). </exception>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // ErrorCode is added under this key; a deserializer must read the same key.
            info.AddValue("ErrorCode", ErrorCode);
        }
    }
}
