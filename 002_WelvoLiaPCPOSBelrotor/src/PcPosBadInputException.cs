/*
 * Provides an exception type, derived from BaseExceptions, that can be thrown with an optional
 * message, BelrotorErrorCodes value and inner exception; the class holds no state and each
 * constructor delegates directly to its base counterpart.
 */
using System;
using System.Runtime.Serialization;

namespace WelvoLia.PCPOS.Belrotor
{
    public class PcPosBadInputException : BaseExceptions
    {
        public PcPosBadInputException()
        {
        }

        public PcPosBadInputException(BelrotorErrorCodes responseCode) : base(responseCode)
        {
        }

        public PcPosBadInputException(string message, BelrotorErrorCodes responseCode) : base(message, responseCode)
        {
        }

        /// <summary>
        /// Of these constructors, only this one forwards an inner exception to the base.
        /// </summary>
        public PcPosBadInputException(string message, BelrotorErrorCodes responseCode, Exception innerException) : base(
            message, responseCode, innerException)
        {
        }

        protected PcPosBadInputException(SerializationInfo info, BelrotorErrorCodes responseCode,
                                         StreamingContext context) : base(info, responseCode, context)
        {
        }
    }
}
