/*
 * Defines an exception that carries a BelrotorErrorCodes value through BaseExceptions; it has no
 * fields or logic, and every constructor simply chains to the base constructor with the same
 * arguments.
 */
using System;
using System.Runtime.Serialization;

namespace WelvoLia.PCPOS.Belrotor
{
    public class MinimumValueException : BaseExceptions
    {
        public MinimumValueException()
        {
        }

        public MinimumValueException(BelrotorErrorCodes responseCode) : base(responseCode)
        {
        }

        public MinimumValueException(string message, BelrotorErrorCodes responseCode) : base(message, responseCode)
        {
        }

        public MinimumValueException(string message, BelrotorErrorCodes responseCode, Exception innerException) : base(
            message, responseCode, innerException)
        {
        }

        /// <summary>
        /// Protected, so only derived types can call it; the serialization info, code and context
        /// go to the base unchanged.
        /// </summary>
        protected MinimumValueException(SerializationInfo info, BelrotorErrorCodes responseCode, StreamingContext context) :
            base(info, responseCode, context)
        {
        }
    }
}
