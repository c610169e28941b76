/*
 * Declares an exception derived from BaseExceptions that adds no members of its own; each
 * constructor passes its message, BelrotorErrorCodes value, inner exception or serialization data
 * straight to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

namespace WelvoLia.PCPOS.Belrotor
{
    public class MaximumValueException : BaseExceptions
    {
        /// <summary>
        /// Calls the parameterless base constructor, so no error code or message is supplied here.
        /// </summary>
        public MaximumValueException()
        {
        }

        public MaximumValueException(BelrotorErrorCodes responseCode) : base(responseCode)
        {
        }

        public MaximumValueException(string message, BelrotorErrorCodes responseCode) : base(message, responseCode)
        {
        }

        public MaximumValueException(string message, BelrotorErrorCodes responseCode, Exception innerException) : base(
            message, responseCode, innerException)
        {
        }

        protected MaximumValueException(SerializationInfo info, BelrotorErrorCodes responseCode, StreamingContext context) :
            base(info, responseCode, context)
        {
        }
    }
}
