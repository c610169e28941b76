using System;
using System.Runtime.Serialization;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Error codes of the SDK itself. The numeric value is reported as the text of
    /// <see cref="PosResult.ResponseCode"/>.
    /// </summary>
    public enum BelrotorErrorCodes
    {
        InvalidTerminalId = 1,
        InvalidAccountId = 2,
        ConnectionException = 3,
        InvalidAmount = 4,
        InvalidOrderId = 5,
        InvalidBillId = 6,
        InvalidPayId = 7,
        InvalidSaleOrInquiryId = 8,
        SaleOrInquiryIdLengthMaxExceed = 9,
        MultiAccountCount = 10,
        UnallowableAccountRowIndex = 11,
        MultiAccountInvalidData = 12,
        InvalidIban = 13,
    }

    /// <summary>
    /// Base of the SDK's exceptions; carries the <see cref="BelrotorErrorCodes"/> reported to the caller.
    /// </summary>
    public class BaseExceptions : Exception
    {
        public BaseExceptions()
        {
        }

        public BaseExceptions(BelrotorErrorCodes responseCode)
        {
            ResponseCode = responseCode;
        }

        public BaseExceptions(string message, BelrotorErrorCodes responseCode) : base(message)
        {
            ResponseCode = responseCode;
        }

        public BaseExceptions(string message, BelrotorErrorCodes responseCode, Exception innerException) : base(message, innerException)
        {
            ResponseCode = responseCode;
        }

        protected BaseExceptions(SerializationInfo info, BelrotorErrorCodes responseCode, StreamingContext context) : base(info, context)
        {
            ResponseCode = responseCode;
        }

        public BelrotorErrorCodes ResponseCode { get; }
    }

    /// <summary>
    /// Handles <see cref="Installer.AfterInstall"/>.
    /// </summary>
    public delegate void InstallEventHandler(object sender, InstallEventArgs e);
}
