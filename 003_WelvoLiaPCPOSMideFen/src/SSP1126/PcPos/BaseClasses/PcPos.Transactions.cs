using System;
using System.Collections.Generic;
using System.Threading;
using WelvoLia.PCPOS.MideFen.MessageEngine;
using WelvoLia.PCPOS.MideFen.RenvolioLogger;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Helper;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses
{
    /// <summary>
    /// State, lifecycle and the requests that follow one pattern: a request goes out on Channel, the
    /// terminal's reply comes back through SSPSerialResultReceived, and in Sync mode the call blocks
    /// until the reply or the timeout. The message layout is in PcPosBuilders.cs.
    /// </summary>
    internal abstract partial class PcPos
    {
        #region State

        internal PosResult SSPPosResult;
        internal MsgState SSPMsgState;
        internal TransactionType SSPTransactionType;
        internal MultiPurchaseID SSPpurchaseType;
        internal MediaType SSPMediaType;
        internal Dictionary<int, string> ShebaRepository;
        internal ISOChannel Channel;
        internal HypercomPackager Pack;
        internal LogEvent ev;
        internal SimpleLogListener2 logListener;
        internal ResponseLanguage _language;
        internal AsyncType _asyncType;
        internal AsyncType AsyncType { get { return _asyncType; } }
        internal volatile bool DataReceived;
        internal bool ReInitialization;

        /// <summary>
        /// Runs once per request: the channel restarts it on each send, a card swipe restarts it, and
        /// the end of the transaction stops it. When it elapses the terminal has not answered in time.
        /// </summary>
        internal System.Timers.Timer SepTimer;

        internal event SSPCardSwipedDelegate SSPCardSwiped;
        internal event SSPPosResultReceivedDelegate SSPPosResultReceived;

        #endregion

        #region Lifecycle

        internal void Creation()
        {
            Pack = new HypercomPackager();
            ev = new LogEvent(GetType().Name);
            logListener = new SimpleLogListener2();
            logListener.Folder = GetType().Name;
            SSPPosResult = new PosResult();
            ShebaRepository = new Dictionary<int, string>();
            SepTimer = new System.Timers.Timer() { AutoReset = false };
            SSPMsgState = MsgState.Start;
        }

        /// <summary>
        /// timeout is in seconds; 0 or less waits without a limit.
        /// </summary>
        public virtual void Initialization(ResponseLanguage language, int timeout, AsyncType asyncType)
        {
            _language = language;
            _asyncType = asyncType;
            SepTimer.Interval = timeout > 0 ? Math.Min(timeout * 1000.0, int.MaxValue) : int.MaxValue;
            SepTimer.Elapsed -= SepTimerElapsed;
            SepTimer.Elapsed += SepTimerElapsed;
        }

        /// <summary>
        /// Ends the running transaction and detaches the timer; Pack and the last result are kept.
        /// </summary>
        internal virtual void Dispose()
        {
            SepTimer.Elapsed -= SepTimerElapsed;
            EndOfTransaction();
        }

        #endregion

        #region Transaction flow

        /// <summary>
        /// Starts a transaction that waits for the given state. A transaction may start when none is
        /// running (Start or End), after a card swipe (purchase init followed by the purchase), or when
        /// the state is already the one asked for; otherwise a result is pending and false is returned.
        /// </summary>
        internal bool TransactionInitialization(MsgState state)
        {
            if (SSPMsgState != MsgState.Start && SSPMsgState != MsgState.End && SSPMsgState != MsgState.CardSwiped && SSPMsgState != state)
            {
                ev.addMessage("transaction refused in state " + SSPMsgState.ToString());
                logListener.log(ev, "10000");
                return false;
            }
            if (SSPPosResult == null)
            {
                SSPPosResult = new PosResult();
            }
            DataReceived = false;
            SSPMsgState = MsgState.Start;
            return true;
        }

        /// <summary>
        /// In Sync mode blocks until the final reply (or the timeout) has been put in SSPPosResult; with
        /// sendReceipt false a card swipe also ends the wait. A final reply ends the transaction, and
        /// endTransaction ends it after a card swipe too. In Async mode returns at once: the reply is
        /// raised through SSPPosResultReceived.
        /// </summary>
        internal void DoSyncOperation(bool sendReceipt, bool endTransaction)
        {
            if (_asyncType == AsyncType.Async)
                return;
            while (!DataReceived && (sendReceipt || SSPMsgState != MsgState.CardSwiped))
            {
                Thread.Sleep(10);
            }
            if (DataReceived || endTransaction)
                EndOfTransaction();
        }

        /// <summary>
        /// The reply is used up with the transaction, so the next request waits for its own even when
        /// it skips TransactionInitialization (the reprint).
        /// </summary>
        internal void EndOfTransaction()
        {
            SepTimer.Stop();
            SSPMsgState = MsgState.End;
            DataReceived = false;
        }

        /// <summary>
        /// Waits for the final result of a transaction started by an init call.
        /// </summary>
        internal PosResult WaitForResult()
        {
            DoSyncOperation(sendReceipt: true, endTransaction: false);
            return SSPPosResult;
        }

        /// <summary>
        /// Handler of the channel's incoming messages. A card-swipe notice raises SSPCardSwiped and
        /// gives the rest of the transaction a full timeout; any other message is the final reply.
        /// </summary>
        internal void SSPSerialResultReceived(PcPosMsg posMsg)
        {
            if (posMsg.getMTI() == SSPCardSwipedMti)
            {
                SSPPosResult = Pack.ConvertMsgToResult(posMsg, _language);
                SSPMsgState = MsgState.CardSwiped;
                SepTimer.Stop();
                SepTimer.Start();
                if (SSPCardSwiped != null)
                    SSPCardSwiped(SSPPosResult);
                return;
            }
            if (_asyncType == AsyncType.Async)
            {
                PosResultReceived(posMsg, true);
                return;
            }
            SepTimer.Stop();
            SSPPosResult = Pack.ConvertValidatedPosResult(posMsg, _language);
            SSPMsgState = MsgState.ResultReceived;
            DataReceived = true;
        }

        private void SepTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // In Sync mode RaiseTimeoutPcPosMsg only releases the wait, so the timeout result is put
            // in place first.
            if (_asyncType != AsyncType.Async && !DataReceived)
                SSPPosResult = Pack.ConvertValidatedPosResult(CreateTimeoutPcPosMsg(Pack), _language);
            RaiseTimeoutPcPosMsg();
        }

        /// <summary>
        /// Sends one request and, in Sync mode, waits for its final reply. A refused start gives "03".
        /// </summary>
        private PosResult SendTransaction(TransactionType transactionType, MsgState state, Func<PcPosMsg> createMsg)
        {
            SSPTransactionType = transactionType;
            if (!TransactionInitialization(state))
            {
                return SSPRaiseError("03");
            }
            PcPosMsg posmsg = createMsg();
            try
            {
                Channel.send(posmsg);
            }
            catch (Exception ex)
            {
                ev.addMessage("exception occured in sending " + transactionType.ToString() + " = " + ex.Message);
                logListener.log(ev, "10000");
                SSPPosResult.ResponseDescription = ex.Message;
                return SSPPosResult;
            }
            DoSyncOperation(sendReceipt: true, endTransaction: false);
            if (!string.IsNullOrEmpty(SSPPosResult.TerminalId))
            {
                ev.addMessage(transactionType.ToString() + " is : " + SSPPosResult.ToString());
                logListener.log(ev, "10000");
            }
            return SSPPosResult;
        }

        #endregion

        #region Checks

        /// <summary>
        /// A multi-account purchase ID is a ';' list of purchase IDs of 1 to 30 characters each. Gives 0
        /// when valid, otherwise the 1-based position of the first bad ID.
        /// </summary>
        internal int CheckPurchaseID(string purchaseID)
        {
            string[] ids = purchaseID.Split(';');
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i].Trim() == string.Empty || ids[i].Length > 30)
                    return i + 1;
            }
            return 0;
        }

        /// <summary>
        /// amountIban holds "IBAN;amount" pairs, separated by ';' as well. Each IBAN must be valid and
        /// each amount a positive number ("74" otherwise), and the amounts must add up to totalAmount
        /// ("75" otherwise). On success iban receives the pairs, upper-cased and trimmed, and 0 is given.
        /// </summary>
        internal int amountIBanValidityCheck(string amountIban, long totalAmount, ref string iban)
        {
            string[] parts = amountIban.Split(';');
            if (parts.Length % 2 != 0)
                return 74;
            long total = 0;
            for (int q = 0; q < parts.Length; q += 2)
            {
                parts[q] = parts[q].Trim().ToUpperInvariant();
                parts[q + 1] = parts[q + 1].Trim();
                if (!IbanHelper.IsValid(parts[q]) || !long.TryParse(parts[q + 1], out long amount) || amount <= 0)
                    return 74;
                total += amount;
            }
            if (total != totalAmount)
                return 75;
            iban = string.Join(";", parts);
            return 0;
        }

        #endregion

        #region Requests

        internal PosResult Balance()
        {
            return SendTransaction(TransactionType.Balance, MsgState.CardSwiped, CreateBalance);
        }

        internal PosResult BillPayment(string billId, string paymentId, string additionalData, string referenceData)
        {
            return SendTransaction(TransactionType.BillPay, MsgState.ResultReceived, () => CreateBillPayment(billId, paymentId, additionalData, referenceData));
        }

        internal PosResult BillRequest()
        {
            return SendTransaction(TransactionType.BillRequest, MsgState.CardSwiped, CreateBillRequest);
        }

        /// <summary>
        /// Sends an echo request; the reply carries the terminal's response code and id.
        /// </summary>
        internal PosResult ConnectionTest()
        {
            return SendTransaction(TransactionType.EchoTest, MsgState.ResultReceived, CreateConnectionTest);
        }

        internal PosResult GetAuthorizedOperations()
        {
            return SendTransaction(TransactionType.GetAuthorizedOperations, MsgState.ResultReceived, CreateGetAuthorizedOperations);
        }

        /// <summary>
        /// billIds and paymentIds are ',' lists of the same length; the reply gives the amount due.
        /// </summary>
        internal PosResult GetBillProperties(string billIds, string paymentIds)
        {
            return SendTransaction(TransactionType.BillPay, MsgState.ResultReceived, () => CreateGetBillProperties(billIds, paymentIds));
        }

        internal PosResult GetGenerateBill()
        {
            return SendTransaction(TransactionType.BillRequest, MsgState.ResultReceived, CreateGetGenerateBill);
        }

        internal PosResult GetReport(ReportAction reportAction, ReportFilterType reportFilterType, string reportFromDate, string reportToDate, string serialId, string terminalPin, string fromTime, string toTime)
        {
            return SendTransaction(TransactionType.GetReport, MsgState.ResultReceived,
                () => CreateGetReport(reportAction, reportFilterType, reportFromDate, reportToDate, serialId, terminalPin, fromTime, toTime));
        }

        internal PosResult GetTerminalNumber()
        {
            return SendTransaction(TransactionType.getTerminalID, MsgState.ResultReceived, CreateGetTerminalNumber);
        }

        /// <summary>
        /// Asks for the transaction with the given retrieval reference number.
        /// </summary>
        internal PosResult Inquiry(string rrnBuff)
        {
            return SendTransaction(TransactionType.Inquiry, MsgState.ResultReceived, () => CreateInquiry(rrnBuff));
        }

        internal PosResult MCIBillInquery(string mciNumber, PhoneBillType mciBillType)
        {
            return SendTransaction(TransactionType.MCIBillInquery, MsgState.ResultReceived, () => CreateMCIBillInquery(mciNumber, mciBillType));
        }

        internal PosResult MCIBillPayment(string mciNumber, PhoneBillType mciBillType, string additionalData, string referenceData)
        {
            return SendTransaction(TransactionType.MCIBillPay, MsgState.ResultReceived, () => CreateMCIBillPayment(mciNumber, mciBillType, additionalData, referenceData));
        }

        internal PosResult MCIBillRequest()
        {
            return SendTransaction(TransactionType.MCIBillRequest, MsgState.CardSwiped, CreateMCIBillRequest);
        }

        internal PosResult TCIBillInquery(string phoneNumber, PhoneBillType phoneBillType)
        {
            return SendTransaction(TransactionType.TCIBillInquery, MsgState.ResultReceived, () => CreateTCIBillInquery(phoneNumber, phoneBillType));
        }

        internal PosResult TCIBillPayment(string phoneNumber, PhoneBillType phoneBillType, string additionalData, string referenceData)
        {
            return SendTransaction(TransactionType.TCIBillPay, MsgState.ResultReceived, () => CreateTCIBillPayment(phoneNumber, phoneBillType, additionalData, referenceData));
        }

        internal PosResult TCIBillRequest()
        {
            return SendTransaction(TransactionType.TCIBillRequest, MsgState.CardSwiped, CreateTCIBillRequest);
        }

        internal PosResult PaymentServiceRequest()
        {
            return SendTransaction(TransactionType.PaymentService, MsgState.CardSwiped, CreatePaymentServiceRequest);
        }

        internal PosResult PaymentServiceSendAmount(string mainAmount, string amounts, string additionalData, string referenceData)
        {
            return SendTransaction(TransactionType.PaymentService, MsgState.ResultReceived, () => CreatePaymentServiceSendAmount(mainAmount, amounts, additionalData, referenceData));
        }

        internal PosResult PcStarterinquery_QR(string QRCode)
        {
            return SendTransaction(TransactionType.QRInqueryTransaction, MsgState.ResultReceived, () => CreatePcStarterInquery_QR(QRCode));
        }

        internal PosResult TopupCharge(string mobileNumber, string additionalData, string referenceData)
        {
            return SendTransaction(TransactionType.TopupCarge, MsgState.CardSwiped, () => CreateTopupCharge(mobileNumber, additionalData, referenceData));
        }

        #endregion
    }
}
