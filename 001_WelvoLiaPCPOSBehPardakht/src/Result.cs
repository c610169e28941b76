namespace WelvoLia.PCPOS.BehPardakht
{
    /// <summary>
    /// Plain holder of a transaction's fields; every string starts as empty rather than null, and
    /// ReturnCode defaults to 0.
    /// </summary>
    public class Result
    {
        public string ReqID
        {
            get { return m_ReqID; }
            set { m_ReqID = value; }
        }

        public string SerialTransaction
        {
            get { return m_SerialTransaction; }
            set { m_SerialTransaction = value; }
        }

        public string TraceNumber
        {
            get { return m_TraceNumber; }
            set { m_TraceNumber = value; }
        }

        public string TerminalNo
        {
            get { return m_TerminalNo; }
            set { m_TerminalNo = value; }
        }

        public string TransactionDate
        {
            get { return m_TransactionDate; }
            set { m_TransactionDate = value; }
        }

        public string TransactionTime
        {
            get { return m_TransactionTime; }
            set { m_TransactionTime = value; }
        }

        public string PAN
        {
            get { return m_PAN; }
            set { m_PAN = value; }
        }

        public string AccountNo
        {
            get { return m_AccountNo; }
            set { m_AccountNo = value; }
        }

        public string ReasonCode
        {
            get { return m_ReasonCode; }
            set { m_ReasonCode = value; }
        }

        public int ReturnCode
        {
            get { return m_ReturnCode; }
            set { m_ReturnCode = value; }
        }

        public string PcID
        {
            get { return m_PcId; }
            set { m_PcId = value; }
        }

        public string RequestId
        {
            get { return m_RequestId; }
            set { m_RequestId = value; }
        }

        public string Amount
        {
            get { return m_Amount; }
            set { m_Amount = value; }
        }

        public string AccountSaleCreadit
        {
            get { return m_AccountSaleCredit; }
            set { m_AccountSaleCredit = value; }
        }

        public string TotalAmount
        {
            get { return m_TotalAmount; }
            set { m_TotalAmount = value; }
        }

        public string DiscountAmount
        {
            get { return m_DiscountAmount; }
            set { m_DiscountAmount = value; }
        }

        public string EsfRecordCharge
        {
            get { return m_EsfRecordCharge; }
            set { m_EsfRecordCharge = value; }
        }

        public string SnapAmount
        {
            get { return m_SnapAmount; }
            set { m_SnapAmount = value; }
        }

        public string SnapLen
        {
            get { return m_SnapLen; }
            set { m_SnapLen = value; }
        }

        public string AdditionalData
        {
            get { return m_AdditionalData; }
            set { m_AdditionalData = value; }
        }

        public string HashCard
        {
            get { return m_HashCard; }
            set { m_HashCard = value; }
        }


        private string m_ReqID = "";
        private string m_SerialTransaction = "";
        private string m_TraceNumber = "";
        private string m_TerminalNo = "";
        private string m_TransactionDate = "";
        private string m_TransactionTime = "";
        private string m_PAN = "";
        private string m_AccountNo = "";
        private string m_ReasonCode = "";
        private int m_ReturnCode;
        private string m_PcId = "";
        private string m_RequestId = "";
        private string m_Amount = "";
        private string m_AccountSaleCredit = "";
        private string m_TotalAmount = "";
        private string m_DiscountAmount = "";
        private string m_EsfRecordCharge = "";
        private string m_SnapAmount = "";
        private string m_SnapLen = "";
        private string m_AdditionalData = "";
        private string m_HashCard = "";

        /// <summary>
        /// Terminal result codes; 100 is success, and 177 is also a success value carrying a
        /// request id.
        /// </summary>
        public enum return_codes
        {
            RET_OK = 100,
            ERR_PC_INVALID_REC_SIZE = 101,			// اندازه نادرست پارامتر دريافتي از پوزپک
            ERR_POS_INVALID_DATA = 102,			// اندازه داده آماده ارسال از پوزپک به پوزفيزيکي
            ERR_PC_INVALID_REC_PROCESS_CODE = 103,			// نوع تراکنش فريب است
            ERR_PC_INVALID_AMOUNT = 104,			// مبلخ فريب است
            ERR_PC_INVALID_INPUT_PAYERID = 105,			// آدرس شماره پرداخت کننده فريب
            ERR_PC_INVALID_INPUT_TIMEOUT = 106,			// مقدار تايم اوت ورودي فريب است
            ERR_PC_PORT_TIMEOUT_FOR_REC = 107,			// خطا در دريافت داده
            ERR_POS_RESPONSE_RECEIVED_TOO_LATE = 108,			// پاسخ درخواست از طريق شبکه عمومی انتقال داده با تاخير دريافت شده است، احتمال پرداخت وجه وجود دارد.
            ERR_POS_FAILED_TRANSACTION = 109,			// ناموفق بودن تراکنش به هر علت از جمله موجودی ناکافی بودن دارنده کارت، خارج شدن تراکنش از سقف مجاز و ...
            ERR_POS_PRINTER = 110,			// خطای چاپگر پوزفيزيکي
            ERR_POS_COMMUNICATION = 111,			// پوزفيزيکي با مرکز پرداخت آخرين تراکنش خود را تاييد نکرده است. د اين صورت بايد از طريق گزينه آخرين تراکنش از صحت انجام تراکنش آخر اطلاع حاصل شود
            ERR_POS_TO_SEND_TRANSACTION = 112,			// ارسال تراکنش به پوزفيزيکي با خطا مواجه شده است
            ERR_PC_INVALID_INPUT_PORTNAME = 113,			// نام درگاه پوزفيزيکي فريب است
            ERR_POS_USER_ABORT = 114,			// لغو عمليات از طريق صفحه کليد پوزفيزيکي
            ERR_PC_INVALID_INPUT_BILLID = 115,			// شماره قبض فريب است
            ERR_PC_INVALID_INPUT_PAYID = 116,			//شماره پرداخت فريب است
            ERR_PC_PORT_OPEN_FAILED = 117,			// خطا در بازکردن درگاه
            ERR_PC_PORT_ACCESS_FAILED = 118,			// خطا در دستيابي
            ERR_PC_INVALID_PORT_STATE = 119,			// درگاه داده شده آزاد نيست
            ERR_PC_INVALID_PORT_PARAMETERS = 120,			// آدرس پارامترهاي درگاه فريب است
            ERR_PC_INVALID_PORT_NAME = 121,			// شماره درگاه مشخص شده فريب است
            ERR_PC_NULL_STR_TO_WRITE_IN_PORT = 122,			// ارسال رشته تهي
            ERR_PC_PORT_TIMEOUT_FOR_SEND = 123,			// خطا در ارسال داده
            ERR_POS_CARD_SWIPE_FAILED = 124,			// خواندن اطلاعات کارت از نوار مغنطيسي با خطا مواجه شده است
            ERR_PC_INVALID_INPUT_ACCOUNTID = 125,			// شماره حساب فيريب از سمت درخواست دهنده
            ERR_POS_INVALID_INPUT_ACCOUNTID = 126,			// شماره حساب فيريب از سمت دستگاه
            ERR_POS_INVALID_INPUT_PAYERID = 127,			// شماره پرداختکننده فيريب از سمت دستگاه
            ERR_POS_INVALID_INPUT_AMOUNT = 128,			// مبلغ فيريب از سمت دستگاه
            ERR_POS_INVALID_INPUT_REFRENCE_NUMBER = 129,			// شماره رفرنس فيريب از سمت دستگاه
            ERR_POS_INVALID_INPUT_BILL_ID = 130,			//شماره قبض فيريب از سمت دستگاه
            ERR_POS_INVALID_INPUT_PAYMENT_ID = 131,			// شماره پرداخت فيريب از سمت دستگاه
            ERR_POS_INVALID_INPUT_ADDITIONALDATA = 132,			// اطلاعات اضافه فيريخ از سمت دستگاه
            ERR_POS_INVALID_MULTI_PAYMENT_AMOUNT = 133,			// مجموع مبالغ تراکنش چند پرداختي با مبلغ اصلي مغايرت دارد
            ERR_POS_UNCONFIRM_REC_DATA = 134,			// داده دريافتي از پوزفيزيکي تاييد نشده است
            ERR_INVALID_RECIVE_DATA_LENGTH = 135,			// declared length of the reply differs from the bytes received
            ERRR_INVALID_RECIVE_DATA_CRC = 136,			// the reply's CRC could not be calculated
            ERR_BUY_CRCERROR = 137,			// the reply's CRC does not match its body
            ERR_TRANSRESULT_INVALID_PSRVCODE = 138,			// the reply's processing code differs from the request's
            ERR_POS_INVALID_VERSION = 139,			// the reply could not be parsed
            ERR_PC_INVALID_INPUT_MULTI_PAYMENT_REQUEST_LIST = 161,			// ليست چند پرداختي فريب است
            ERR_PC_INVALID_INPUT_MULTI_PAYMENT_AMOUNT = 162,			// مبلغ چند پرداختي فريب است
            ERR_PC_INVALID_INPUT_REFERENCE_NUMBER = 163,			// شماره رفرنس فريب
            ERR_POS_PC_CRCERROR_INVALID_DATA = 164,			// خطا در کنترل CRC
            ERR_PC_INVALID_POSPC_COMMUNICATION_TYPE = 165,			// نوع ارتباط با پوزفيزيکي فريب است
            ERR_PC_INVALID_INPUT_TCP_SOCKET_PORT = 166,			// شماره پورت دريافت داده در ارتباط شبکه فريب است
            ERR_PC_INVALID_INPUT_TCP_SOCKET_RECEIVED_TIMEOUT = 167,			// زمان دريافت داده در ارتباط شبکه فريب است
            ERR_PC_TCP_SOCKET_FAILED = 168,			// ساخت TCP socket با خطا مواجه شده است
            ERR_PC_TCP_SOCKET_SEND_MSG_FAILED = 169,			// ارسال داده با خطا مواجه شده است
            ERR_PC_TCP_SOCKET_RECEIVED_MSG_FAILED = 170,			// دريافت داده با خطا مواجه شده است
            ERR_PC_INVALID_INPUT_MERCHANT_MESSAGE = 171,			// عبارت پيغام ورودي فريب است
            ERR_PC_PREPARE_TLV_MSG_FAILED = 172,			// خطا در فرمت کردن تلگرام TLV براي ارسال به پوز فيزيکي
            ERR_PC_PORT_EXCEPTION_FOR_REC = 173,			// خطا در دريافت داده از پوز فيزيکي کسر حساب
            ERR_PC_NULL_STR_IN_READ_PORT = 174,			// دريافت داده نتهي از پوز فيزيکي
            ERR_PC_CALCULATE_CRC_ERROR = 175,			// خطا در محاسبه کنترل CRC
            ERR_PC_INVALID_INPUT_MERCHANT_FIELD = 176,			// حوزه دلخواه شماره پذيرنده فيريب
            RET_OK_RequestID = 177,			// رسيد نهايي من پايداري تشخيص داده نشده است با کد پيگيري
            RET_POS_Busy = 178,			// دستگاه در حال اجراي عمليات
            ERR_PC_INVALID_STR = 179,			// ساختار داده ورودي نادرست
            ERR_POS_PC_OTHER = 200,			// خطاهاي ديگر پوز پک با پوزفيزيکي
            ERR_POS_TRANSACTION_NOT_FOUND = 211,			// کد رهگيري در سيستم ثبت نشده است
        }
    }
}
