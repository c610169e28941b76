/*
 * Declares the COM-visible set of point-of-sale operations: choosing a COM port or LAN IP,
 * initialization, purchases, bill and phone-bill inquiries and payments, charges, reports, and
 * connection tests. Most operations return a PosResult, a few return bool, and GetTransactionType
 * returns a TransactionType.
 */
using System;
using System.Runtime.InteropServices;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses
{
    /// <summary>
    /// ComVisible with a fixed Guid exposes this interface to COM clients under a stable identity.
    /// Changing the Guid breaks clients bound to the old one.
    /// </summary>
    [ComVisible(true)]
    [Guid("43437E8F-B796-4BB5-8FBB-E34513202C91")]
    public interface IPcPosFactory
    {
        /// <summary>
        /// DispId fixes the dispatch number that late-bound COM callers use for each member.
        /// Members are listed alphabetically, so the numbers run out of order, and they must stay
        /// unchanged if members are moved.
        /// </summary>
        [DispId(103)]
        PosResult Balance();
        [DispId(105)]
        PosResult BillPayment(string billId, string paymentId, string additionalData, string referenceData);
        [DispId(106)]
        PosResult BillRequest();
        [DispId(120)]
        bool ConnectionTest();
        [DispId(122)]
        bool Dispose();
        [DispId(119)]
        PosResult GetAuthorizedOperations();
        [DispId(104)]
        PosResult GetBillProperties(string billIds, string paymentIds);
        /// <summary>
        /// reportFilterType is BySerial, ByDate or ByTime. All date, time and serial filters are
        /// passed as strings.
        /// </summary>
        [DispId(118)]
        PosResult GetReport(ReportAction reportAction, ReportFilterType reportFilterType, string reportFromDate, string reportToDate, string serialId, string terminalPin, string fromTime, string toTime);
        [DispId(121)]
        TransactionType GetTransactionType();
        [DispId(100)]
        void Initialization(ResponseLanguage language, int timeout, AsyncType asyncType);
        [DispId(108)]
        PosResult MCIBillInquery(string mciNumber, PhoneBillType mciBillType);
        [DispId(107)]
        PosResult MCIBillPayment(string mciNumber, PhoneBillType mciBillType, string additionalData, string referenceData);
        [DispId(109)]
        PosResult MCIBillRequest();
        [DispId(117)]
        PosResult PcStarterPurchase(string mainAmount, string amounts, string additionalData, string referenceData);
        [DispId(113)]
        PosResult PinCharge(string additionalData, string referenceData);
        [DispId(116)]
        PosResult PosStarterPurchase(string mainAmount, string amounts, string additionalData, string referenceData, int purchaseType);
        [DispId(115)]
        PosResult PosStarterPurchaseInit();
        [DispId(101)]
        bool SetCom(string comPort);
        [DispId(102)]
        bool SetLan(string ip);
        [DispId(111)]
        PosResult TCIBillInquery(string phoneNumber, PhoneBillType phoneBillType);
        [DispId(110)]
        PosResult TCIBillPayment(string phoneNumber, PhoneBillType phoneBillType, string additionalData, string referenceData);
        [DispId(112)]
        PosResult TCIBillRequest();
        [DispId(114)]
        PosResult TopupCharge(string mobileNumber, string additionalData, string referenceData);
    }
}
