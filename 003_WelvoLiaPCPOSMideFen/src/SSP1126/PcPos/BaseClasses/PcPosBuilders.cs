using WelvoLia.PCPOS.MideFen.MessageEngine;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

// Message layout between the PC and the terminal; every message is packed by HypercomPackager.
//
// Requests (PC -> terminal): MTI 0200, field 3 the processing code of the request, and its arguments in
// these fields, each present only when given:
//     4 amount (main amount, QR amount)         41 terminal id (at most 8 digits)
//    37 RRN of the transaction asked about      48 additional data
//    54 split amounts, a ',' list               55 purchase id (a ';' list for a multi-account purchase)
//    58 reserve data                            59 reserve flag (0 seller pays the fee, 1 buyer)
//    60 purchase type                           61 IBAN/amount pairs, "IBAN;amount;IBAN;amount..."
//    62 QR code or QR id                        63 reference data
//   102 phone or mobile number                 105 bill id(s), a ',' list
//   106 payment id(s), a ',' list              107 phone bill type (1 periodic, 2 full-time)
//   109 report criteria "action;filter;fromDate;toDate;serialId;terminalPin;fromTime;toTime"
//
// Processing codes (purchases end in 0003: their replies carry the card hash in field 60):
//   000003 PC-started purchase        010003 PC-started QR purchase     020003 POS-started purchase
//   030003 POS-started QR purchase    040003 purchase init *            050003 QR 724 purchase
//   110000 balance *                  120000 bill payment               130000 bill request *
//   140000 bill properties            150000 generate bill              160000 MCI bill inquiry
//   170000 MCI bill payment           180000 MCI bill request *         190000 TCI bill inquiry
//   200000 TCI bill payment           210000 TCI bill request *         220000 PIN charge *
//   230000 top-up charge *            240000 payment service request *  250000 payment service amount
//   260000 report                     270000 authorized operations      280000 inquiry by RRN
//   290000 connection test            300000 terminal id                310000 QR purchase init
//   320000 QR inquiry init            330000 PC-started QR inquiry      340000 print last receipt
//   350000 PC side closing (no reply)
// (* the terminal first sends a card-swipe notice, then the final reply.)
//
// Replies (terminal -> PC): MTI 0210 with field 3 echoed and 39 the response code, and as they apply
// 5 settled amount, 6 affective amount, 11 serial, 37 RRN, 38 trace number, 41 terminal id, 46 date,
// 47 POS version, 54 requested amount, 57 purchase types "code:name;..." (the QR id for 310000),
// 58 charge PIN, 59 charge serial, 60 card hash SHA-2 for purchases or the charge emergency number,
// 62 card number mask, 63 card hash SHA-1. A card-swipe notice has MTI 0220, field 3 echoed and the
// card fields (62, 63). A reply with field 3 990001 is the terminal's nack; 990000 marks a timeout
// made on the PC side.
namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses
{
    internal abstract partial class PcPos
    {
        internal const string SSPRequestMti = "0200";
        internal const string SSPCardSwipedMti = "0220";

        private static PcPosMsg CreateRequest(string processingCode)
        {
            PcPosMsg posmsg = new PcPosMsg(SSPRequestMti);
            posmsg.set(3, processingCode);
            return posmsg;
        }

        private static void SetIfGiven(PcPosMsg posmsg, int fldno, string value)
        {
            if (!string.IsNullOrEmpty(value))
                posmsg.set(fldno, value);
        }

        private static PcPosMsg CreatePurchase(string processingCode, string mainAmount, string amounts, string additionalData, string referenceData, string ValidTerminalID, string PurchaseID)
        {
            PcPosMsg posmsg = CreateRequest(processingCode);
            SetIfGiven(posmsg, 4, mainAmount);
            SetIfGiven(posmsg, 54, amounts);
            SetIfGiven(posmsg, 48, additionalData);
            SetIfGiven(posmsg, 63, referenceData);
            SetIfGiven(posmsg, 41, ValidTerminalID?.Trim());
            SetIfGiven(posmsg, 55, PurchaseID);
            return posmsg;
        }

        private static void SetReserve(PcPosMsg posmsg, string ReserveData, int ReserveFlag, string iban)
        {
            SetIfGiven(posmsg, 58, ReserveData);
            if (ReserveFlag != -1)
                posmsg.set(59, ReserveFlag.ToString());
            SetIfGiven(posmsg, 61, iban);
        }

        private PcPosMsg CreatePcStarterPurchase(string mainAmount, string amounts, string additionalData, string referenceData, string ValidTerminalID, string PurchaseID, string ReserveData, int ReserveFlag, string iban)
        {
            PcPosMsg posmsg = CreatePurchase("000003", mainAmount, amounts, additionalData, referenceData, ValidTerminalID, PurchaseID);
            SetReserve(posmsg, ReserveData, ReserveFlag, iban);
            return posmsg;
        }

        private PcPosMsg CreatePcStarterPurchase_QR(string mainAmount, string amounts, string additionalData, string referenceData, string QRCode, string ValidTerminalID, string PurchaseID)
        {
            PcPosMsg posmsg = CreatePurchase("010003", mainAmount, amounts, additionalData, referenceData, ValidTerminalID, PurchaseID);
            SetIfGiven(posmsg, 62, QRCode);
            return posmsg;
        }

        private PcPosMsg CreatePosStarterPurchase(string mainAmount, string amounts, string additionalData, string referenceData, int purchaseType, string ValidTerminalID, string PurchaseID, string ReserveData, int ReserveFlag, string iban)
        {
            PcPosMsg posmsg = CreatePurchase("020003", mainAmount, amounts, additionalData, referenceData, ValidTerminalID, PurchaseID);
            posmsg.set(60, purchaseType.ToString());
            SetReserve(posmsg, ReserveData, ReserveFlag, iban);
            return posmsg;
        }

        private PcPosMsg CreatePosStarterPurchase_QR(string mainAmount, string amounts, string additionalData, string referenceData, int purchaseType, string QRCode, string ValidTerminalID, string PurchaseID)
        {
            PcPosMsg posmsg = CreatePurchase("030003", mainAmount, amounts, additionalData, referenceData, ValidTerminalID, PurchaseID);
            posmsg.set(60, purchaseType.ToString());
            SetIfGiven(posmsg, 62, QRCode);
            return posmsg;
        }

        private PcPosMsg CreatePurchaseInit()
        {
            return CreateRequest("040003");
        }

        private PcPosMsg CreatePosStarterQR724Purchase(string QRID)
        {
            PcPosMsg posmsg = CreateRequest("050003");
            SetIfGiven(posmsg, 62, QRID);
            return posmsg;
        }

        private PcPosMsg CreatePinCharge(string additionalData, string referenceData)
        {
            return CreateWithData("220000", additionalData, referenceData);
        }

        private static PcPosMsg CreateWithData(string processingCode, string additionalData, string referenceData)
        {
            PcPosMsg posmsg = CreateRequest(processingCode);
            SetIfGiven(posmsg, 48, additionalData);
            SetIfGiven(posmsg, 63, referenceData);
            return posmsg;
        }

        private PcPosMsg CreateBalance()
        {
            return CreateRequest("110000");
        }

        private PcPosMsg CreateBillPayment(string billId, string paymentId, string additionalData, string referenceData)
        {
            PcPosMsg posmsg = CreateWithData("120000", additionalData, referenceData);
            SetIfGiven(posmsg, 105, billId);
            SetIfGiven(posmsg, 106, paymentId);
            return posmsg;
        }

        private PcPosMsg CreateBillRequest()
        {
            return CreateRequest("130000");
        }

        private PcPosMsg CreateGetBillProperties(string billIds, string paymentIds)
        {
            PcPosMsg posmsg = CreateRequest("140000");
            SetIfGiven(posmsg, 105, billIds);
            SetIfGiven(posmsg, 106, paymentIds);
            return posmsg;
        }

        private PcPosMsg CreateGetGenerateBill()
        {
            return CreateRequest("150000");
        }

        private static PcPosMsg CreatePhoneBill(string processingCode, string phoneNumber, PhoneBillType phoneBillType, string additionalData, string referenceData)
        {
            PcPosMsg posmsg = CreateWithData(processingCode, additionalData, referenceData);
            SetIfGiven(posmsg, 102, phoneNumber);
            posmsg.set(107, ((int)phoneBillType).ToString());
            return posmsg;
        }

        private PcPosMsg CreateMCIBillInquery(string mciNumber, PhoneBillType mciBillType)
        {
            return CreatePhoneBill("160000", mciNumber, mciBillType, null, null);
        }

        private PcPosMsg CreateMCIBillPayment(string mciNumber, PhoneBillType mciBillType, string additionalData, string referenceData)
        {
            return CreatePhoneBill("170000", mciNumber, mciBillType, additionalData, referenceData);
        }

        private PcPosMsg CreateMCIBillRequest()
        {
            return CreateRequest("180000");
        }

        private PcPosMsg CreateTCIBillInquery(string phoneNumber, PhoneBillType phoneBillType)
        {
            return CreatePhoneBill("190000", phoneNumber, phoneBillType, null, null);
        }

        private PcPosMsg CreateTCIBillPayment(string phoneNumber, PhoneBillType phoneBillType, string additionalData, string referenceData)
        {
            return CreatePhoneBill("200000", phoneNumber, phoneBillType, additionalData, referenceData);
        }

        private PcPosMsg CreateTCIBillRequest()
        {
            return CreateRequest("210000");
        }

        private PcPosMsg CreateTopupCharge(string mobileNumber, string additionalData, string referenceData)
        {
            PcPosMsg posmsg = CreateWithData("230000", additionalData, referenceData);
            SetIfGiven(posmsg, 102, mobileNumber);
            return posmsg;
        }

        private PcPosMsg CreatePaymentServiceRequest()
        {
            return CreateRequest("240000");
        }

        private PcPosMsg CreatePaymentServiceSendAmount(string mainAmount, string amounts, string additionalData, string referenceData)
        {
            return CreatePurchase("250000", mainAmount, amounts, additionalData, referenceData, null, null);
        }

        private PcPosMsg CreateGetReport(ReportAction reportAction, ReportFilterType reportFilterType, string reportFromDate, string reportToDate, string serialId, string terminalPin, string fromTime, string toTime)
        {
            PcPosMsg posmsg = CreateRequest("260000");
            posmsg.set(109, string.Join(";", (int)reportAction, (int)reportFilterType, reportFromDate, reportToDate, serialId, terminalPin, fromTime, toTime));
            return posmsg;
        }

        private PcPosMsg CreateGetAuthorizedOperations()
        {
            return CreateRequest("270000");
        }

        private PcPosMsg CreateInquiry(string rrn)
        {
            PcPosMsg posmsg = CreateRequest("280000");
            SetIfGiven(posmsg, 37, rrn);
            return posmsg;
        }

        private PcPosMsg CreateConnectionTest()
        {
            return CreateRequest("290000");
        }

        private PcPosMsg CreateGetTerminalNumber()
        {
            return CreateRequest("300000");
        }

        private PcPosMsg CreateQRPurchaseInit(string QRAmount)
        {
            PcPosMsg posmsg = CreateRequest(Common.SSPQRPurchaseIDResult);
            posmsg.set(4, QRAmount);
            return posmsg;
        }

        private PcPosMsg CreateQRInqueryInit(string QRID)
        {
            PcPosMsg posmsg = CreateRequest("320000");
            posmsg.set(62, QRID);
            return posmsg;
        }

        private PcPosMsg CreatePcStarterInquery_QR(string QRCode)
        {
            PcPosMsg posmsg = CreateRequest("330000");
            SetIfGiven(posmsg, 62, QRCode);
            return posmsg;
        }

        private PcPosMsg CreateLastRecieptPrint()
        {
            return CreateRequest("340000");
        }

        /// <summary>
        /// The message the PC side sends when it closes the link; the terminal does not answer it.
        /// </summary>
        internal static PcPosMsg CreateDisposePcPosMsg(HypercomPackager pack)
        {
            PcPosMsg posmsg = pack.createISOMsg();
            posmsg.setMTI(SSPRequestMti);
            posmsg.set(3, "350000");
            return posmsg;
        }

        /// <summary>
        /// A reply standing for a terminal that did not answer in time; it converts to code "68".
        /// </summary>
        internal static PcPosMsg CreateTimeoutPcPosMsg(HypercomPackager pack)
        {
            PcPosMsg posmsg = pack.createISOMsg();
            posmsg.setMTI(Common.SSPMti);
            posmsg.set(3, Common.SSPTimeout);
            return posmsg;
        }
    }
}
