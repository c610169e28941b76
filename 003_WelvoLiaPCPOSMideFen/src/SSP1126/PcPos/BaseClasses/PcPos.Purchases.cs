using System;
using System.Linq;
using System.Net.Sockets;
using WelvoLia.PCPOS.MideFen.MessageEngine;
using WelvoLia.PCPOS.MideFen.RenvolioLogger;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;
using System.Threading;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses
{
    internal abstract partial class PcPos
    {
        #region Pos Methods



        /// <summary>
        /// آغاز تراکنش پرداخت در درگاه شتاب برای پذیرنده های اینترنتی با تعیین مسیر چند گانه و با قابلیت تعیین شماره ترمینال برای پذیرنده های ریالی
        /// </summary>
        /// <param name="mainAmount">مبلغ می باشد        </param>
        /// <param name="amounts">در صورتی که مسیر چند گانه استفاده شود این مبلغ تقسیم شده بین هر شماره شبا می باشد که جمع آن بایدمبلغ را تشکیل دهد</param>
        /// <param name="additionalData"> اطلاعات تکمیلی</param>
        /// <param name="referenceData"> اطلاعات مرجع</param>
        /// <param name="ValidTerminalID">شماره ترمینال جهت انتخاب دستگاه پوز</param>
        /// <param name="PurchaseID">شماره خرید جهت واریز حسابهای مسیر های چند گانه</param>
        /// <param name="ReserveData">مسیر خرید در صورت وجود چند گانه</param>
        /// <param name="ReserveFlag">نوع کسر کارمزد که میتوان آن را به تراکنشها اضافه نمود صفر یعنی به عهده فروشنده و یک یعنی به عهده خریدار</param>
        /// <param name="Amount_Iban">شماره شبا و مبلغ واریز به آن که توسط خریدار در برنامه انتخاب می شود</param>
        /// <param name="totalAmount">مبلغ پرداختی توسط خریدار جهت ارسال به دستگاه پوز در کنار مبالغ واریز به شبا های مختلف جهت اعتبار سنجی</param>
        internal PosResult PcStarterPurchase(string mainAmount,string amounts, string additionalData, string referenceData, string ValidTerminalID = null, string PurchaseID = null, string ReserveData = null, int ReserveFlag = -1, string Amount_Iban = null, Int64 totalAmount = -1)
        {

            int ValidTid;
            SSPTransactionType = TransactionType.Purchase;


            // Filled by amountIBanValidityCheck only when Amount_Iban is given; otherwise it stays
            // empty and is still passed to CreatePcStarterPurchase.
            string iban = string.Empty;
            // PurchaseID is checked before the amount and before TransactionInitialization, so a
            // bad ID fails without starting a transaction. Up to 30 characters it is classed as a
            // single purchase ID, and anything longer is treated as a multi-route ID.
            if (!string.IsNullOrEmpty(PurchaseID))
            {
                if (PurchaseID.Length <= 30)
                {
                    SSPpurchaseType = MultiPurchaseID.PurchaseMD;
                }
                else
                {
                    SSPpurchaseType = MultiPurchaseID.MultiPurchadeMID;
                    // A multi-route ID must contain at least one ';'. For example "a;b" splits
                    // into 2 parts and 2 - 1 = 1 passes, while a 31-character ID with no ';' gives
                    // 1 part and fails with code 12.
                    if (PurchaseID.Split(';').Count() - 1 < 1)
                    {
                        return SSPRaiseError("12");
                    }

                    // Any nonzero return from CheckPurchaseID is reported as code 04; the specific
                    // value it returned is not passed on.
                    if (CheckPurchaseID(PurchaseID)!=0)
                    {
                        return SSPRaiseError("04");
                    }
                }
            }
            // A null or empty mainAmount skips everything below and falls through to code 04 at
            // the end of the method.
            if (!string.IsNullOrEmpty(mainAmount))
            {
                // Int64.Parse throws on non-digit text, on empty parts and on values beyond the
                // long range. The catch turns any such failure in this block into code 04.
                try
                {
                    long parsedTotalAmount = Int64.Parse(mainAmount);
                    if (parsedTotalAmount < Common.MinimumAmount)
                    {
                        ev.addMessage("minimum amount not acepted in PcStarterPurchase");
                        logListener.log(ev, "10000");
                        return SSPRaiseError("02");
                    }
                    // The comma-separated form of amounts is checked here only when
                    // ShebaRepository is empty; when the repository has entries, the ';' pair form
                    // is checked after initialization instead. Example: mainAmount "1000" with
                    // amounts "600,400" sums to 1000 and passes, while "600,300" sums to 900 and
                    // fails with 04.
                    if (!string.IsNullOrEmpty(amounts) && ShebaRepository.Count <= 0)
                    {
                        string[] MsgThirdAmounts = amounts.Split(',');

                        long totall = 0;
                        for (int q = 0; q < MsgThirdAmounts.Length; q++)
                        {
                            totall = totall + Int64.Parse(MsgThirdAmounts[q]);
                        }
                        if (totall != parsedTotalAmount)
                        {
                            ev.addMessage("total amount is wrong in PcStarterPurchase");
                            logListener.log(ev, "10000");
                            return SSPRaiseError("04");
                        }
                        if (totall < Common.MinimumAmount)
                        {
                            return SSPRaiseError("02");
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached for a parse failure in mainAmount or in any amounts part, including
                    // the empty parts produced by ",," or by a trailing comma.
                    ev.addMessage("SSP Error in exception PcStarterPurchase");
                    logListener.log(ev, "10000");
                    return SSPRaiseError("04");
                }
                // The transaction is initialized only after the amounts pass, with ResultReceived
                // as the expected state. If initialization fails, the method returns null without
                // setting an error code itself.
                if (TransactionInitialization(MsgState.ResultReceived))
                {
                    // A null or blank ValidTerminalID means no terminal is chosen. Any other value
                    // must parse as an int and be at most eight characters long. Example:
                    // "12345678" passes, "123456789" fails on length and "12A4" fails on parsing.
                    bool isValidTerminalId = int.TryParse(ValidTerminalID, out ValidTid);
                    if (ValidTerminalID != null && ValidTerminalID.Trim() != string.Empty && (!isValidTerminalId || ValidTerminalID.Length > 8))
                    {
                        ev.addMessage("Terminal Number is wrong in PcStarterPurchase");
                        logListener.log(ev, "10000");
                        // The error result is discarded and null is returned, so a synchronous
                        // caller gets null here while code 71 stays in SSPPosResult.
                        SSPRaiseError("71");
                        return null;
                    }
                    // In this branch amounts holds ';'-separated pairs, each a repository value
                    // followed by its amount. They are rewritten into one comma-separated amount
                    // per repository slot, ordered by key.
                    if (!string.IsNullOrEmpty(amounts) && ShebaRepository.Count > 0)
                    {
                        try
                        {
                            long totall = 0;
                            long parsedTotalAmount = Int64.Parse(mainAmount);
                            string[] MsgThirdAmounts = amounts.Split(';');
                            string[] shebaAmounts = new string[ShebaRepository.Count];
                            // Every slot starts as "0", so repository entries not named in amounts
                            // are still sent with a zero amount.
                            for (int q = 0; q < shebaAmounts.Length; q++)
                            {
                                shebaAmounts[q] = "0";
                            }
                            // Example: repository {0:"A", 1:"B", 2:"C"} with amounts "C;700;A;300"
                            // and mainAmount "1000" fills slots 2 and 0 and leaves slot 1 at "0".
                            // The result is "300,0,700" with a total of 1000, which matches.
                            for (int q = 0; q < MsgThirdAmounts.Length;)
                            {
                                // SingleOrDefault throws when two entries hold the same value, and
                                // CompareTo is a culture-sensitive string comparison. When no
                                // entry matches, the default pair comes back with a null Value and
                                // leads to code 73 below.
                                var shebaEntry = ShebaRepository.SingleOrDefault(x => x.Value.CompareTo(MsgThirdAmounts[q]) == 0);

                                if (shebaEntry.Value != null && shebaEntry.Value != string.Empty)
                                {
                                    // An odd token count makes q + 1 run past the array, and a key
                                    // outside the slot array fails the assignment. Both
                                    // exceptions, like a non-numeric amount, land in the catch and
                                    // give code 73.
                                    totall = totall + Int64.Parse(MsgThirdAmounts[q + 1]);
                                    // A value named twice keeps only its last amount in its slot,
                                    // but both amounts are added to totall.
                                    shebaAmounts[shebaEntry.Key] = MsgThirdAmounts[q + 1];
                                    q = q + 2;
                                }
                                else
                                {
                                    SSPRaiseError("73");
                                    return null;
                                }

                            }
                            // amounts is replaced before the total check, so the rewritten comma
                            // form is what reaches CreatePcStarterPurchase.
                            amounts = string.Join(",", shebaAmounts);
                            // Unlike the other failures in this block, a total mismatch returns
                            // SSPRaiseError's result rather than null.
                            if (totall != parsedTotalAmount)
                            {
                                return SSPRaiseError("04");
                            }
                        }
                        catch (Exception)
                        {
                            SSPRaiseError("73");
                            return null;
                        }
                    }
                    // -1 is the default and means no flag was given; it is passed on unchanged.
                    // Any other value must be 0 or 1, and anything else is reported with response
                    // code "-1".
                    if (ReserveFlag != -1)
                    {
                        if (ReserveFlag != 0 && ReserveFlag != 1)
                        {
                            ev.addMessage("reserve flag is wrong in PcStarterPurchase");
                            logListener.log(ev, "10000");
                            SSPRaiseError("-1");
                            return null;
                        }
                    }
                    // amountIBanValidityCheck returns 0 on success and fills iban by reference.
                    // Any other return value is used directly as the response code.
                    if (!string.IsNullOrEmpty(Amount_Iban))
                    {
                        int errorCode = -1;

                        errorCode = amountIBanValidityCheck(Amount_Iban, totalAmount, ref iban);
                        if (errorCode != 0)
                        {
                            ev.addMessage("Amount_Iban is wrong in PcStarterPurchase");
                            logListener.log(ev, "10000");
                            SSPRaiseError(errorCode.ToString());
                            return null;
                        }
                    }
                    PcPosMsg posmsg = CreatePcStarterPurchase(mainAmount, amounts, additionalData, referenceData, ValidTerminalID, PurchaseID, ReserveData, ReserveFlag, iban);

                    try
                    {
                        // A send failure keeps whatever code SSPPosResult already holds and only
                        // replaces its description with the exception text. DoSyncOperation is
                        // skipped on that path.
                        Channel.send(posmsg);
                    }
                    catch (Exception ex)
                    {
                        SSPPosResult.ResponseDescription = ex.Message;
                        ev.addMessage("exception occured in sending message in PcStarterPurchase = " + ex.Message);
                        logListener.log(ev, "10000");
                        return SSPPosResult;
                    }

                    // DoSyncOperation is called with sendReceipt true and endTransaction false.
                    // SSPPosResult is read after it returns and is logged only when it carries a
                    // TerminalId.
                    DoSyncOperation(sendReceipt: true, endTransaction: false);

                    if (!string.IsNullOrEmpty(SSPPosResult.TerminalId))
                    {
                        ev.addMessage("PcStarterPurchase is : " + SSPPosResult.ToString());
                        logListener.log(ev, "10000");
                    }

                    return SSPPosResult;
                }

                // Reached when TransactionInitialization refuses to start; this method sets no
                // error code in that case.
                return null;
            }

            ev.addMessage("main amount is null in PcStarterPurchase");
            logListener.log(ev, "10000");
            return SSPRaiseError("04");
        }


        /// <summary>
        /// آغاز تراکنش پرداخت در درگاه شتاب برای پذیرنده های اینترنتی با تعیین مسیر چند گانه و با قابلیت تعیین شماره ترمینال برای پذیرنده های ریالی
        /// </summary>
        /// <param name="mainAmount">مبلغ می باشد        </param>
        /// <param name="amounts">در صورتی که مسیر چند گانه استفاده شود این مبلغ تقسیم شده بین هر شماره شبا می باشد که جمع آن بایدمبلغ را تشکیل دهد</param>
        /// <param name="additionalData"> اطلاعات تکمیلی</param>
        /// <param name="referenceData"> اطلاعات مرجع</param>
        /// <param name="ValidTerminalID">شماره ترمینال جهت انتخاب دستگاه پوز</param>
        /// <param name="PurchaseID">شماره خرید جهت واریز حسابهای مسیر های چند گانه</param>
        internal PosResult PcStarterPurchase_QR(string mainAmount, string amounts, string additionalData, string referenceData, string QRCode, string ValidTerminalID = null, string PurchaseID = null)
        {
            // Follows the same flow as PcStarterPurchase without the PurchaseID classification,
            // the ReserveFlag and Amount_Iban checks, or any logging. QRCode and PurchaseID are
            // passed to CreatePcStarterPurchase_QR unchecked.
            SSPTransactionType = TransactionType.Purchase;

            int ValidTid;
            if (!string.IsNullOrEmpty(mainAmount))
            {
                try
                {
                    long parsedTotalAmount = Int64.Parse(mainAmount);
                    if (parsedTotalAmount < Common.MinimumAmount)
                    {
                        return SSPRaiseError("02");
                    }
                    // With an empty ShebaRepository the comma parts must sum exactly to
                    // mainAmount; for example "250,750" against "1000" passes.
                    if (!string.IsNullOrEmpty(amounts) && ShebaRepository.Count <= 0)
                    {
                        string[] MsgThirdAmounts = amounts.Split(',');

                        long totall = 0;
                        for (int q = 0; q < MsgThirdAmounts.Length; q++)
                        {
                            totall = totall + Int64.Parse(MsgThirdAmounts[q]);
                        }
                        if (totall != parsedTotalAmount)
                        {
                            return SSPRaiseError("04");
                        }
                        if (totall < Common.MinimumAmount)
                        {
                            return SSPRaiseError("02");
                        }
                    }
                }
                catch (Exception)
                {
                    return SSPRaiseError("04");
                }
                // Initialization comes after the amount checks, so amount errors are raised
                // without a transaction being started.
                if (TransactionInitialization(MsgState.ResultReceived))
                {
                    bool isValidTerminalId = int.TryParse(ValidTerminalID, out ValidTid);
                    // Same terminal rule as in PcStarterPurchase: blank means none, otherwise an
                    // int-parseable value of at most eight characters. A failure returns null and
                    // leaves code 71 in SSPPosResult.
                    if (ValidTerminalID != null && ValidTerminalID.Trim() != string.Empty && (!isValidTerminalId || ValidTerminalID.Length > 8))
                    {
                        SSPRaiseError("71");
                        return null;
                    }
                    // As in PcStarterPurchase, this branch is entered only when amounts is given
                    // and the repository has entries.
                    if (!string.IsNullOrEmpty(amounts) && ShebaRepository.Count > 0)
                    {
                        try
                        {
                            long totall = 0;
                            long parsedTotalAmount = Int64.Parse(mainAmount);
                            string[] MsgThirdAmounts = amounts.Split(';');
                            string[] shebaAmounts = new string[ShebaRepository.Count];
                            for (int q = 0; q < shebaAmounts.Length; q++)
                            {
                                shebaAmounts[q] = "0";
                            }
                            for (int q = 0; q < MsgThirdAmounts.Length;)
                            {
                                // Each token pair is matched against the repository values. A
                                // missing or duplicated value, a bad amount or an odd token count
                                // ends with code 73 and a null return.
                                var shebaEntry = ShebaRepository.SingleOrDefault(x => x.Value.CompareTo(MsgThirdAmounts[q]) == 0);

                                if (shebaEntry.Value != null && shebaEntry.Value != string.Empty)
                                {
                                    totall = totall + Int64.Parse(MsgThirdAmounts[q + 1]);
                                    shebaAmounts[shebaEntry.Key] = MsgThirdAmounts[q + 1];
                                    q = q + 2;
                                }
                                else
                                {
                                    SSPRaiseError("73");
                                    return null;
                                }

                            }
                            // The rewritten per-slot comma form replaces amounts before the total
                            // is compared with mainAmount.
                            amounts = string.Join(",", shebaAmounts);
                            if (totall != parsedTotalAmount)
                            {
                                return SSPRaiseError("04");
                            }
                        }
                        catch (Exception)
                        {
                            SSPRaiseError("73");
                            return null;
                        }
                    }
                    PcPosMsg posmsg = CreatePcStarterPurchase_QR(mainAmount, amounts, additionalData, referenceData, QRCode, ValidTerminalID, PurchaseID);

                    try
                    {
                        // On a send exception only the description is replaced and DoSyncOperation
                        // is skipped.
                        Channel.send(posmsg);
                    }
                    catch (Exception ex)
                    {
                        SSPPosResult.ResponseDescription = ex.Message;
                        return SSPPosResult;
                    }

                    DoSyncOperation(sendReceipt: true, endTransaction: false);
                    return SSPPosResult;
                }
                // Returned when TransactionInitialization fails.
                return null;
            }
            else { return SSPRaiseError("04"); }
        }

        /// <summary>
        /// فعال سازی عملیات پرداخت با کارت شارژ رایتل در شبکه شتاب
        /// </summary>
        /// <param name="additionalData"> اطلاعات تکمیلی</param>
        /// <param name="referenceData"> اطلاعات مرجع</param>
        internal PosResult PinCharge(string additionalData, string referenceData)
        {
            SSPTransactionType = TransactionType.PinCharge;
            // This method expects the CardSwiped state rather than ResultReceived, and reports
            // code 03 when initialization is refused.
            if (TransactionInitialization(MsgState.CardSwiped))
            {
                // No input is validated; additionalData and referenceData go straight into
                // CreatePinCharge.
                PcPosMsg posmsg = CreatePinCharge(additionalData, referenceData);
                try
                {
                    Channel.send(posmsg);
                }
                catch (Exception ex)
                {
                    SSPPosResult.ResponseDescription = ex.Message;
                    return SSPPosResult;
                }
                DoSyncOperation(sendReceipt: true, endTransaction: false);
                return SSPPosResult;
            }
            return SSPRaiseError("03");
        }
        #endregion

        #region Pos Helper Methods

        /// <summary>
        /// پردازش نتایج تراکنش های پوز
        /// </summary>
        internal PosResult PosResultReceived(PcPosMsg posMsg, bool convert)
        {
            // SSPRaiseError calls this in async mode with convert false, when SSPPosResult already
            // holds the error. RaiseTimeoutPcPosMsg calls it with convert true to process the
            // timeout message.
            try
            {
                // Without Pack nothing is converted, raised or ended, and the method returns null.
                if (Pack != null)
                {
                    if (convert)
                        SSPPosResult = Pack.ConvertValidatedPosResult(posMsg, _language);

                    // The event is raised before EndOfTransaction, so handlers run while the
                    // transaction is still open. An exception thrown from a handler reaches the
                    // catch below and EndOfTransaction is then not called.
                    if (SSPPosResultReceived != null)
                        SSPPosResultReceived(SSPPosResult);
                    EndOfTransaction();

                    if (!string.IsNullOrEmpty(SSPPosResult.TerminalId))
                    {
                        ev.addMessage("result is : " + SSPPosResult.ToString());
                        logListener.log(ev, "10000");
                    }
                    // convert false marks a result built by SSPRaiseError, so it is logged even
                    // when it has no TerminalId.
                    if (!convert)
                    {
                        ev.addMessage("SSPRaiseError : " + SSPPosResult.ToString());
                        logListener.log(ev, "10000");
                    }

                    return SSPPosResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                ev.addMessage("exception occured in pos result : " + ex.Message);
                logListener.log(ev, "10000");
                // On any exception the shared result is replaced with code 100 and its localized
                // text, but null is returned. Callers must read the code from SSPPosResult, not
                // from the return value.
                SSPPosResult = new PosResult() { ResponseCode = "100", ResponseDescription = Common.GetResponseMessage(_language, "100") };
                return null;
            }
        }

        /// <summary>
        /// فعال سازی عملیات پرداخت در شبکه شتاب برای پذیرنده های اینترنتی با تعیین مسیر چند گانه و با قابلیت تعیین شماره ترمینال برای پذیرنده های ریالی
        /// </summary>
        /// <param name="mainAmount">مبلغ می باشد</param>
        /// <param name="amounts">در صورتی که مسیر چند گانه استفاده شود این مبلغ تقسیم شده بین هر شماره شبا می باشد که جمع آن بایدمبلغ را تشکیل دهد</param>
        /// <param name="additionalData">اطلاعات تکمیلی</param>
        /// <param name="referenceData">اطلاعات مرجع</param>
        /// <param name="purchaseType">نوع خرید در نظر گرفته شده جهت تراکنشهای اینترنتی می باشد که مقادیر آن عبارتند از 1. فردی 2.واریز به شماره حساب (IBAN) 3.واریز مستقیم به شماره حساب 4.سایر</param>
        /// <param name="ValidTerminalID">شماره ترمینال جهت انتخاب دستگاه پوز</param>
        /// <param name="PurchaseID">شماره خرید جهت واریز حسابهای مسیر های چند گانه</param>
        /// <param name="ReserveData">مسیر خرید در صورت وجود چند گانه</param>
        /// <param name="ReserveFlag">نوع کسر کارمزد که میتوان آن را به تراکنشها اضافه نمود صفر یعنی به عهده فروشنده و یک یعنی به عهده خریدار</param>
        /// <param name="Amount_Iban">شماره شبا و مبلغ واریز به آن که توسط خریدار در برنامه انتخاب می شود</param>
        /// <param name="totalAmount">مبلغ پرداختی توسط خریدار جهت ارسال به دستگاه پوز در کنار مبالغ واریز به شبا های مختلف جهت اعتبار سنجی</param>
        internal PosResult PosStarterPurchase(string mainAmount, string amounts, string additionalData, string referenceData, int purchaseType, string ValidTerminalID = null, string PurchaseID = null, string ReserveData = null, int ReserveFlag = -1, string Amount_Iban = null, Int64 totalAmount = -1)
        {
            int ValidTid;
            SSPTransactionType = TransactionType.Purchase;

            string iban = string.Empty;
            // PurchaseID handling matches PcStarterPurchase. Up to 30 characters is a single ID;
            // longer ones need a ';' (code 12 otherwise) and a zero result from CheckPurchaseID
            // (code 04 otherwise).
            if (!string.IsNullOrEmpty(PurchaseID))
            {
                if (PurchaseID.Length <= 30)
                {
                    SSPpurchaseType = MultiPurchaseID.PurchaseMD;
                }
                else
                {
                    SSPpurchaseType = MultiPurchaseID.MultiPurchadeMID;
                    if (PurchaseID.Split(';').Count() - 1 < 1)
                    {
                        return SSPRaiseError("12");
                    }
                    if (CheckPurchaseID(PurchaseID)!=0)
                    {
                        return SSPRaiseError("04");
                    }
                }
            }
            if (!string.IsNullOrEmpty(mainAmount))
            {
                try
                {
                    long parsedTotalAmount = Int64.Parse(mainAmount);
                    if (parsedTotalAmount < Common.MinimumAmount)
                    {
                        ev.addMessage("minimum amount is wrong in PosStarterPurchase");
                        logListener.log(ev, "10000");
                        return SSPRaiseError("02");
                    }
                    // Unlike PcStarterPurchase, the comma-separated amounts are always summed
                    // against mainAmount here, whatever ShebaRepository holds. The ';' pair form
                    // is not handled; a ';' in amounts fails parsing and gives 04.
                    if (!string.IsNullOrEmpty(amounts))
                    {
                        string[] MsgThirdAmounts = amounts.Split(',');

                        long totall = 0;
                        for (int q = 0; q < MsgThirdAmounts.Length; q++)
                        {
                            totall = totall + Int64.Parse(MsgThirdAmounts[q]);
                        }
                        if (totall != parsedTotalAmount)
                        {
                            ev.addMessage("total amount is wrong in PosStarterPurchase");
                            logListener.log(ev, "10000");
                            return SSPRaiseError("04");
                        }
                        if (totall < Common.MinimumAmount)
                        {
                            return SSPRaiseError("02");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ev.addMessage("exception occured in PosStarterPurchase = " + ex.Message);
                    logListener.log(ev, "10000");
                    return SSPRaiseError("04");
                }

                // A state left at End, such as after printLastReciept sets it, is moved back to
                // Start before TransactionInitialization checks it.
                if (SSPMsgState == MsgState.End)
                    SSPMsgState = MsgState.Start;
                if (TransactionInitialization(MsgState.ResultReceived))
                {
                    bool isValidTerminalId = int.TryParse(ValidTerminalID, out ValidTid);
                    if (ValidTerminalID != null && ValidTerminalID.Trim() != string.Empty && (!isValidTerminalId || ValidTerminalID.Length > 8))
                    {
                        ev.addMessage("terminal number is wrong in PosStarterPurchase");
                        logListener.log(ev, "10000");
                        SSPRaiseError("71");
                        return null;
                    }
                    // ReserveFlag is not range-checked in this method and reaches
                    // CreatePosStarterPurchase as given, including the default -1.
                    if (!string.IsNullOrEmpty(Amount_Iban))
                    {
                        int errorCode = -1;
                        // As in PcStarterPurchase, a nonzero result becomes the response code, and
                        // iban is filled only on this path.
                        errorCode = amountIBanValidityCheck(Amount_Iban, totalAmount, ref iban);
                        if (errorCode != 0)
                        {
                            ev.addMessage("Amount_Iban is wrong in PosStarterPurchase");
                            logListener.log(ev, "10000");
                            SSPRaiseError(errorCode.ToString());
                            return null;
                        }
                    }
                    // purchaseType is passed through without checks.
                    PcPosMsg posmsg = CreatePosStarterPurchase(mainAmount, amounts, additionalData, referenceData, purchaseType, ValidTerminalID, PurchaseID, ReserveData, ReserveFlag, iban);
                    try
                    {
                        Channel.send(posmsg);
                    }
                    catch (Exception ex)
                    {
                        ev.addMessage("exception occured in sending in PosStarterPurchase = " + ex.Message);
                        logListener.log(ev, "10000");

                        SSPPosResult.ResponseDescription = ex.Message;
                        return SSPPosResult;
                    }
                    // The send failure above returns before this call. Otherwise the result is
                    // logged only when it carries a TerminalId.
                    DoSyncOperation(sendReceipt: true, endTransaction: false);

                    if (!string.IsNullOrEmpty(SSPPosResult.TerminalId))
                    {
                        ev.addMessage("PosStarterPurchase is : " + SSPPosResult.ToString());
                        logListener.log(ev, "10000");
                    }

                    return SSPPosResult;
                }
                // Returned when TransactionInitialization fails, with no error code from this
                // method.
                return null;
            }
            ev.addMessage("main amount is wrong in PosStarterPurchase");
            logListener.log(ev, "10000");
            return SSPRaiseError("04");
        }

        /// <summary>
        /// فعال سازی عملیات پرداخت درون برنامه ای در شبکه شتاب برای پذیرنده های اینترنتی با تعیین مسیر چند گانه و با قابلیت تعیین شماره ترمینال برای پذیرنده های ریالی
        /// </summary>
        /// <param name="mainAmount">مبلغ می باشد</param>
        /// <param name="amounts">در صورتی که مسیر چند گانه استفاده شود این مبلغ تقسیم شده بین هر شماره شبا می باشد که جمع آن بایدمبلغ را تشکیل دهد</param>
        /// <param name="additionalData">اطلاعات تکمیلی</param>
        /// <param name="referenceData">اطلاعات مرجع</param>
        /// <param name="purchaseType">نوع خرید در نظر گرفته شده جهت تراکنشهای اینترنتی می باشد که مقادیر آن عبارتند از 1. فردی 2.واریز به شماره حساب (IBAN) 3.واریز مستقیم به شماره حساب 4.سایر</param>
        /// <param name="ValidTerminalID">شماره ترمینال جهت انتخاب دستگاه پوز</param>
        /// <param name="PurchaseID">شماره خرید جهت واریز حسابهای مسیر های چند گانه</param>
        internal PosResult PosStarterPurchase_QR(string mainAmount, string amounts, string additionalData, string referenceData, int purchaseType, string QRCode, string ValidTerminalID = null, string PurchaseID = null)
        {
            // A reduced form of PosStarterPurchase: it keeps the same amount and terminal checks
            // and the End-to-Start reset. It has no PurchaseID, ReserveFlag or Amount_Iban
            // handling and no logging.
            SSPTransactionType = TransactionType.Purchase;

            int ValidTid;

            if (!string.IsNullOrEmpty(mainAmount))
            {
                try
                {
                    long parsedTotalAmount = Int64.Parse(mainAmount);
                    if (parsedTotalAmount < Common.MinimumAmount)
                    {
                        return SSPRaiseError("02");
                    }
                    // The comma parts must sum exactly to mainAmount whatever ShebaRepository
                    // holds; "600,300" against "1000" fails with 04.
                    if (!string.IsNullOrEmpty(amounts))
                    {
                        string[] MsgThirdAmounts = amounts.Split(',');

                        long totall = 0;
                        for (int q = 0; q < MsgThirdAmounts.Length; q++)
                        {
                            totall = totall + Int64.Parse(MsgThirdAmounts[q]);
                        }
                        if (totall != parsedTotalAmount)
                        {
                            return SSPRaiseError("04");
                        }
                        if (totall < Common.MinimumAmount)
                        {
                            return SSPRaiseError("02");
                        }
                    }
                }
                catch (Exception)
                {
                    return SSPRaiseError("04");
                }
                if (SSPMsgState == MsgState.End)
                    SSPMsgState = MsgState.Start;
                if (TransactionInitialization(MsgState.ResultReceived))
                {
                    bool isValidTerminalId = int.TryParse(ValidTerminalID, out ValidTid);
                    if (ValidTerminalID != null && ValidTerminalID.Trim() != string.Empty && (!isValidTerminalId || ValidTerminalID.Length > 8))
                    {
                        SSPRaiseError("71");
                        return null;
                    }
                    // QRCode, purchaseType and PurchaseID reach the message builder without
                    // checks.
                    PcPosMsg posmsg = CreatePosStarterPurchase_QR(mainAmount, amounts, additionalData, referenceData, purchaseType, QRCode, ValidTerminalID, PurchaseID);
                    try
                    {
                        Channel.send(posmsg);
                    }
                    catch (Exception ex)
                    {
                        SSPPosResult.ResponseDescription = ex.Message;
                        return SSPPosResult;
                    }
                    DoSyncOperation(sendReceipt: true, endTransaction: false);

                    return SSPPosResult;
                }
                return null;
            }
            return SSPRaiseError("04");
        }

        /// <summary>
        /// آغاز فرایند دریافت خرید از پوز
        /// </summary>
        internal PosResult PosStarterPurchaseInit()
        {


            SSPTransactionType = TransactionType.Purchase;

            // This method expects the CardSwiped state and fails with code 03 when initialization
            // is refused.
            if (TransactionInitialization(MsgState.CardSwiped))
            {
                PcPosMsg posmsg = CreatePurchaseInit();
                try
                {
                    Channel.send(posmsg);
                }
                catch (Exception ex)
                {
                    SSPPosResult.ResponseDescription = ex.Message;
                    return SSPPosResult;
                }
                // DoSyncOperation is called with sendReceipt false, followed by a fixed 200 ms
                // pause on the calling thread before the shared result is returned.
                DoSyncOperation(sendReceipt: false, endTransaction: false);
                Thread.Sleep(200);
                return SSPPosResult;
            }
            return SSPRaiseError("03");
        }


        /// <summary>
        /// Starts a QR724 payment for QRID without checking it. A finished End state is reset to
        /// Start, and null is returned when initialization with ResultReceived fails.
        /// </summary>
        internal PosResult PosStarterQR724Purchase(string QRID)
        {
            SSPTransactionType = TransactionType.QR724StartPayment;

            if (SSPMsgState == MsgState.End)
                SSPMsgState = MsgState.Start;
            if (TransactionInitialization(MsgState.ResultReceived))
            {
                 
                PcPosMsg posmsg = CreatePosStarterQR724Purchase(QRID);
                // A fixed 100 ms pause between building and sending the message, which blocks the
                // calling thread.
                Thread.Sleep(100);
                try
                {
                    Channel.send(posmsg);
                }
                catch (Exception ex)
                {
                    ev.addMessage("exception occured in sending in PosStarterQR724Purchase = " + ex.Message);
                    logListener.log(ev, "10000");

                    SSPPosResult.ResponseDescription = ex.Message;
                    return SSPPosResult;
                }
                DoSyncOperation(sendReceipt: true, endTransaction: false);

                if (!string.IsNullOrEmpty(SSPPosResult.TerminalId))
                {
                    ev.addMessage("PosStarterQR724Purchase is : " + SSPPosResult.ToString());
                    logListener.log(ev, "10000");
                }

                return SSPPosResult;
            }
            return null;
        }
        /// <summary>
        /// Unlike the other methods, the transaction type is set only after
        /// TransactionInitialization succeeds, so initialization runs while SSPTransactionType
        /// still holds the previous request's type.
        /// </summary>
        internal PosResult PosStarterQRInqueyInit(string QRID)
        {
            if (SSPMsgState == MsgState.End)
                SSPMsgState = MsgState.Start;

            if (TransactionInitialization(MsgState.ResultReceived))
            {
                SSPTransactionType = TransactionType.QR724Inquery;

                // The state is forced to ResultReceived after initialization, whatever
                // TransactionInitialization left it at.
                SSPMsgState = MsgState.ResultReceived;
                if (!string.IsNullOrEmpty(QRID))
                {
                    PcPosMsg posmsg = CreateQRInqueryInit(QRID);
                    try
                    {
                        Channel.send(posmsg);
                    }
                    catch (Exception ex)
                    {
                        SSPPosResult.ResponseDescription = ex.Message;
                        return SSPPosResult;
                    }
                    DoSyncOperation(sendReceipt: false, endTransaction: false);
                    Thread.Sleep(200);
                    return SSPPosResult;
                }
                else
                {
                    // An empty QRID sends nothing. It only replaces the description with a fixed
                    // Persian message and keeps the response code left from earlier.
                    SSPPosResult.ResponseDescription = "شناسه وارد نشده است";
                    return SSPPosResult;
                }
            }
            return null;
        }
        internal PosResult PosStarterQRPurchaseInit(string QRAmount)
        {
            SSPTransactionType = TransactionType.QR724Transaction;

            // The state is set to CardSwiped immediately before TransactionInitialization is asked
            // for that same state.
            SSPMsgState = MsgState.CardSwiped;

            if (!TransactionInitialization(MsgState.CardSwiped))
            {
                return SSPRaiseError("03");
            }
            if (!string.IsNullOrEmpty(QRAmount))
            {
                PcPosMsg posmsg = CreateQRPurchaseInit(QRAmount);
                try
                {
                    Channel.send(posmsg);
                }
                catch (Exception ex)
                {
                    SSPPosResult.ResponseDescription = ex.Message;
                    return SSPPosResult;
                }
                DoSyncOperation(sendReceipt: false, endTransaction: false);
                Thread.Sleep(200);


                return SSPPosResult;
            }
            else
            {
                // An empty QRAmount sends nothing although the transaction was already
                // initialized. Only the description is replaced with a fixed message, and the old
                // code is kept.
                SSPPosResult.ResponseDescription = "مبلغ وارد نشده است";
                return SSPPosResult;
            }
        }

        /// <summary>
        /// درخواست آخرین پیغام جهت چاپ از پوز
        /// </summary>
        internal PosResult printLastReciept()
        {
            SSPTransactionType = TransactionType.printLastReciept;
            // TransactionInitialization is not called here. A missing Channel gives null, and on a
            // network medium a closed connection is reopened before sending.
            if (Channel != null)
            {
                if (SSPMediaType == MediaType.Network && !Channel.isConnected())
                {
                    Channel.connect();
                }
                // The state is set to End before sending, which is the value the PosStarter
                // methods reset to Start.
                SSPMsgState = Infrastructure.MsgState.End;
                PcPosMsg posmsg = CreateLastRecieptPrint();
                try
                {
                    Channel.send(posmsg);
                }
                catch (Exception ex)
                {
                    SSPPosResult.ResponseDescription = ex.Message;
                    return SSPPosResult;
                }
                // DoSyncOperation is called with sendReceipt true and endTransaction false.
                DoSyncOperation(sendReceipt: true, endTransaction: false);
                return SSPPosResult;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region PcPOS helper methods

        /// <summary>
        /// تولید یک پیغام نوع پوز که با خطای زمانبندی همراه بوده است
        /// </summary>
        internal void RaiseTimeoutPcPosMsg()
        {
            PcPosMsg posmsg = CreateTimeoutPcPosMsg(Pack);
            // This branch reads the _asyncType field, while SSPRaiseError switches on the
            // AsyncType member. Outside async mode only DataReceived is set and the timeout
            // message is not passed on. In async mode the message goes through PosResultReceived
            // with conversion, so Pack builds the timeout result.
            if (_asyncType != AsyncType.Async)
            {
                DataReceived = true;
            }
            else
            {
                PosResultReceived(posmsg, true);
            }
        }
        #endregion

        /// <summary>
        /// Writes the response code and its localized text from Common.GetResponseMessage into
        /// SSPPosResult, creating the object first if needed. In sync mode the result is logged and
        /// returned. In async mode it is delivered through PosResultReceived, which raises the
        /// event and ends the transaction, and null is returned. Any other mode returns null
        /// without delivering anything.
        /// </summary>
        private PosResult SSPRaiseError(string responseCode)
        {
            if (SSPPosResult == null)
            {
                SSPPosResult = new PosResult();
            }
            SSPPosResult.ResponseCode = responseCode;
            SSPPosResult.ResponseDescription = Common.GetResponseMessage(_language, SSPPosResult.ResponseCode);

            switch (AsyncType)
            {
                case AsyncType.Sync:
                    ev.addMessage("SSPRaiseError : " + SSPPosResult.ToString());
                    logListener.log(ev, "10000");

                    return SSPPosResult;

                case AsyncType.Async:
                    // The message argument is null; with convert false PosResultReceived does not
                    // read it and delivers the SSPPosResult filled in above.
                    PosResultReceived(null, false);
                    return null;
                default:
                    return null;
            }
        }
    }
}
