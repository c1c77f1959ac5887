/*
 * Defines the serializable exception that the licensing code throws with a numeric error code. The
 * code can be passed as a plain int or taken from the internal ErrorCodes enum, alongside the
 * usual message and inner-exception forms.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace Sysabex.Utilities.Licensing.ClientLicensing
{
    /// <summary>
    /// Represents a exception that will be thrown when a license is invalid.
    /// </summary>
    [Serializable]
    public class ClientLicensingException : Exception
    {
        /// <summary>
        /// Set once by whichever constructor runs and exposed read-only through ErrorCode.
        /// </summary>
        private int m_ErrorCode;

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public int ErrorCode
        {
            get { return m_ErrorCode; }
        }

        public ClientLicensingException(int errorCode) : base()
        {
            m_ErrorCode = errorCode;
        }
        public ClientLicensingException(int errorCode, string message) : base(message)
        {
            m_ErrorCode = errorCode;
        }
        public ClientLicensingException(int errorCode, string message, Exception inner) : base(message, inner)
        {
            m_ErrorCode = errorCode;
        }
        /// <summary>
        /// The ErrorCodes overloads cast the enum to int and delegate to the public constructors,
        /// so both forms store the same value.
        /// </summary>
        internal ClientLicensingException(ErrorCodes errorCode) : this((int)errorCode)
        {
        }
        internal ClientLicensingException(ErrorCodes errorCode, string message) : this((int)errorCode, message)
        {
        }
        internal ClientLicensingException(ErrorCodes errorCode, string message, Exception inner) : this((int)errorCode, message, inner)
        {
        }
        protected ClientLicensingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
