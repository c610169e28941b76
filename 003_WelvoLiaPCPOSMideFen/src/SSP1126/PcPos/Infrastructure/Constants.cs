/*
 * Defines the enums and delegates shared by the point-of-sale code: request options, report
 * filters, transaction kinds, and internal message, transaction and acknowledgement states. It
 * also defines the PosResult callback delegates.
 */
namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure
{
    public enum AsyncType
    {
        Sync,
        Async
    }

    public enum ResponseLanguage
    {
        Persian,
        English
    }

    /// <summary>
    /// Numbering starts at 1, so Purchase through Sum are 1 to 5. PaymentService is pinned to 7,
    /// which leaves 6 unused.
    /// </summary>
    public enum ReportAction
    {
        Purchase = 1,
        Bill,
        PinCharge,
        TopupCarge,
        Sum,
        PaymentService = 7
    }

    /// <summary>
    /// Values run implicitly from 0 for None, so inserting a member shifts the number of every
    /// later member.
    /// </summary>
    public enum TransactionType
    {
        None,
        Balance,
        Purchase,
        BillPay,
        BillRequest,
        MCIBillInquery,
        MCIBillPay,
        MCIBillRequest,
        PinCharge,
        TopupCarge,
        GetReport,
        GetAuthorizedOperations,
        EchoTest,
        TCIBillInquery,
        TCIBillPay,
        TCIBillRequest,
        PaymentService,
        TransactionInquery,
        QRTransaction,
        QRInqueryTransaction,
        Inquiry,
        printLastReciept,
        getTerminalID,
        QR724Transaction,
        QR724StartPayment,
        QR724Inquery,
    }

    public enum AccountType
    {
        Single,
        Share,
        ShareByIban
    }

    public enum PhoneBillType
    {
        Periodic = 1,
        FullTime
    }

    public enum MediaType
    {
        Com = 1,
        Network
    }

    public enum ReportFilterType
    {
        BySerial = 1,
        ByDate,
        ByTime
    }

    public enum MultiPurchaseID
    {
        PurchaseMD = 0,
        MultiPurchadeMID   
    }

    public enum Alignment
    {
        Right,
        Left,
        Center
    }

    public enum ReceiptType
    {
        Customer,
        Merchant,
        Both
    }

    /// <summary>
    /// Start is 1, CardSwiped is 2 and ResultReceived is 3. End is pinned to 6, which leaves 4 and
    /// 5 unused.
    /// </summary>
    internal enum MsgState
    {
        Start = 1,
        CardSwiped,
        ResultReceived,
        End = 6
    }

    /// <summary>
    /// The limit is held as an enum member, so it must be cast to int before it can be compared
    /// with a length.
    /// </summary>
    internal enum Limitations
    {
        ReferenceDataLength = 150
    }

    internal enum TransactionState
    {
        Startable = 1,
        NonStartable
    }

    internal enum AckTimeoutValue
    {
        ACK_Time_Min = 5000,
        ACK_Time_Max = 10000
    }

    /// <summary>
    /// Has the same signature as CardSwiped and PosResultReceived in IPcPosFactoryEventBase.
    /// </summary>
    public delegate void SSPCardSwipedDelegate(PosResult posResult);

    public delegate void SSPPosResultReceivedDelegate(PosResult posResult);

    internal delegate void SSPPosTimeoutDelegate();
}
