/*
 * Builds, validates and runs one card-payment request against a terminal reached through an
 * IModem, and decodes a terminal reply buffer into a PosResult. Callers chain the Set methods to
 * fill private fields, then call Start. Start runs CheckConfigPolicy on those fields, connects,
 * sends an Inm packet and, on Ack, sends the 0200 request message built from the fields. After an
 * Ack to the request it receives and analyses the reply, acknowledges it unless canceled, and
 * disconnects. Multi-account data is encoded into a string when it is set, and exceptions inside
 * Start's request flow come back as PosResult status values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelvoLia.PCPOS.Belrotor.MessageEngine;
using WelvoLia.PCPOS.Belrotor.Models.Configurations;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Holds the request fields as private settable properties. Each Set method overwrites only its
    /// own fields, so values from earlier calls on the same instance stay in effect.
    /// </summary>
    class Transaction : PcPosActivity<PosResult>
    {
        /// <summary>
        /// Starts with IsCanceled false, so the closing acknowledgement in Start is sent;
        /// dllVersion is passed unchanged into each request message.
        /// </summary>
        internal Transaction(IModem modem, string dllVersion) : base(modem)
        {
            IsCanceled = false;
            DllVersion = dllVersion;
        }

        private string DllVersion { get; set; }
        private decimal Amount { get; set; }
        private string SaleId { get; set; }
        /// <summary>
        /// Used for the request only when SaleId is null or empty; Start and CheckConfigPolicy read
        /// it as a list of indexed sale ids.
        /// </summary>
        private SaleIdProvider MultiSaleId { get; set; }
        private string OrderId { get; set; }
        /// <summary>
        /// Encoded divider string built by SetMultiAccount at set time and sent as it stands; it
        /// stays null if no multi-account call stored one.
        /// </summary>
        private string MultiAccountInfo { get; set; }
        private string CardInfo { get; set; }
        /// <summary>
        /// Holds billId and payId joined by a comma; CheckConfigPolicy splits it again on the
        /// comma.
        /// </summary>
        private string BillInfo { get; set; }

        /// <summary>
        /// These three are sent only when all lie in range (1 to 999, 1 to 9999, 1 to 999), as
        /// checked in Start.
        /// </summary>
        private int ProviderId { get; set; }
        private int ServiceCode { get; set; }
        private int Count { get; set; }

        /// <summary>
        /// Set by whichever of SetSaleId, SetFixedDuty or SetBillInfo ran last; it selects the
        /// config scenario in CheckConfigPolicy and is sent as a six-digit number.
        /// </summary>
        private ProcessingCode ProcessingCode { get; set; }
        private MultiAccountMode _multiAccountMode { get; set; }
        /// <summary>
        /// Each SetMultiAccount call fills only one of these two lists. CheckConfigPolicy validates
        /// _multiAccountValue when it is non-null and otherwise requires _multiAccountValueEx.
        /// </summary>
        private List<MultiAccountPosDivider> _multiAccountValue { get; set; }
        private List<MultiAccountPosDividerEx> _multiAccountValueEx { get; set; }
        private string AdvertisementText { get; set; }

        //***********************************************************
        internal Transaction SetAmount(decimal amount)
        {
            // Amount is sent as given and checked against the config limits only when Start runs.
            Amount = amount;
            return this;
        }

        /// <summary>
        /// Sets the processing code together with the id, so a later SetBillInfo or SetFixedDuty
        /// replaces it.
        /// </summary>
        internal Transaction SetSaleId(string saleId, ProcessingCode processingCode)
        {
            SaleId = saleId;
            ProcessingCode = processingCode;
            return this;
        }

        /// <summary>
        /// Defaults to MultiSaleIdGovernment, which CheckConfigPolicy maps to the Government
        /// scenario. SaleId is left untouched, and Start prefers a non-empty SaleId over this
        /// provider.
        /// </summary>
        internal Transaction SetSaleId(SaleIdProvider multiSaleId, ProcessingCode processingCode = ProcessingCode.MultiSaleIdGovernment)
        {
            MultiSaleId = multiSaleId;
            ProcessingCode = processingCode;
            return this;
        }

        /// <summary>
        /// Out-of-range values are stored but never sent, because Start skips SetFixedDuty on the
        /// request in that case. FixedDuty processing also exempts SaleId from the 40-digit checks.
        /// </summary>
        internal Transaction SetFixedDuty(int providerId, int serviceCode, int count, ProcessingCode processingCode = ProcessingCode.FixedDuty)
        {
            ProviderId = providerId;
            ServiceCode = serviceCode;
            Count = count;
            ProcessingCode = processingCode;
            return this;
        }

        /// <summary>
        /// The encoded string starts with the mode's numeric value and a two-digit item count, then
        /// one fixed-layout entry per item. The layout depends on the mode and on whether items
        /// carry a row index or an IBAN.
        /// </summary>
        internal Transaction SetMultiAccount<T>(List<T> multiAccountValue, MultiAccountMode multiAccountMode) where T : IMultiAccountProvider
        {
            string multiAccountInfo = "";
            _multiAccountMode = multiAccountMode;
            // Keeps a typed copy of the list for CheckConfigPolicy. The test is on the list's
            // runtime type, so a List<MultiAccountPosDividerEx>, or any other list, lands in the
            // else branch.
            if (multiAccountValue is List<MultiAccountPosDivider>)
                _multiAccountValue = multiAccountValue.
                    ConvertAll(x => x as MultiAccountPosDivider);
            else
                _multiAccountValueEx = multiAccountValue.
                    ConvertAll(x => x as MultiAccountPosDividerEx);
            if (multiAccountValue is List<MultiAccountPosDivider>)
            {
                List<MultiAccountPosDivider> dividers = multiAccountValue as List<MultiAccountPosDivider>;
                try
                {
                    switch (multiAccountMode)
                    {
                        case MultiAccountMode.PercentOld:
                            // Convert.ToByte yields the enum's numeric value, appended as decimal
                            // text. The count uses {0,2:00}, so 3 becomes 03, while 100 or more
                            // keeps all its digits.
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.PercentOld);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            // Old percent layout is a two-digit index, then the value padded to
                            // two characters. For example, items (1, "40") and (2, "60") add 0140
                            // then 0260. PadLeft never shortens, so a longer value such as "100"
                            // widens the entry.
                            foreach (MultiAccountPosDivider item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("{0,2:00}", item.Index));
                                sb.Append(item.Value.PadLeft(2, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        case MultiAccountMode.AmountOld:
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.AmountOld);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            foreach (MultiAccountPosDivider item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("{0,2:00}", item.Index));
                                // Old amount layout pads the value to 12 characters, matching the
                                // 12-digit upper bound in CheckConfigPolicy. Index 3 with value
                                // 250000 adds 03000000250000.
                                sb.Append(item.Value.PadLeft(12, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        case MultiAccountMode.PercentNew:
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.PercentNew);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            foreach (MultiAccountPosDivider item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                // New percent layout is a literal 1, a four-digit index, then the
                                // value padded to three, so index 7 with "25" adds 10007025.
                                sb.Append(1);
                                sb.Append(string.Format("{0,4:0000}", item.Index));
                                sb.Append(item.Value.PadLeft(3, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        case MultiAccountMode.AmountNew:
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.AmountNew);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            foreach (MultiAccountPosDivider item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(1);
                                sb.Append(string.Format("{0,4:0000}", item.Index));
                                // New amount layout is a literal 1, a four-digit index and a
                                // 12-character value.
                                sb.Append(item.Value.PadLeft(12, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        // An unknown mode throws before MultiAccountInfo is assigned, but
                        // _multiAccountMode and the typed list above are already stored.
                        default:
                            throw new ArgumentOutOfRangeException("multiAccountMode", multiAccountMode, string.Format("Parameter {0} is null or invalid,", nameof(multiAccountMode)));
                    }

                    return this;
                }
                catch (Exception ex)
                {
                    // Logs and rethrows, so the exception still reaches the caller of the Set
                    // chain rather than becoming a PosResult.
                    Utility.LogPcPos(ex);
                    throw;
                }
            }
            else if (multiAccountValue is List<MultiAccountPosDividerEx>)
            {
                List<MultiAccountPosDividerEx> dividers = multiAccountValue as List<MultiAccountPosDividerEx>;
                try
                {
                    switch (multiAccountMode)
                    {
                        case MultiAccountMode.PercentOld:
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.PercentOld);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            foreach (MultiAccountPosDividerEx item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                // IBAN variants write the IBAN text as given, unpadded, where the
                                // indexed variants write the index, followed by the same value
                                // padding.
                                sb.Append(item.Iban);
                                sb.Append(item.Value.PadLeft(2, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        case MultiAccountMode.AmountOld:
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.AmountOld);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            foreach (MultiAccountPosDividerEx item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(item.Iban);
                                sb.Append(item.Value.PadLeft(12, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        case MultiAccountMode.PercentNew:
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.PercentNew);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            foreach (MultiAccountPosDividerEx item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                // New IBAN layouts start each entry with a literal 3 instead of
                                // the 1 used for indexed entries.
                                sb.Append(3);
                                sb.Append(item.Iban);
                                sb.Append(item.Value.PadLeft(3, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        case MultiAccountMode.AmountNew:
                            multiAccountInfo += Convert.ToByte(MultiAccountMode.AmountNew);
                            multiAccountInfo += string.Format("{0,2:00}", multiAccountValue.Count);
                            foreach (MultiAccountPosDividerEx item in dividers)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(3);
                                sb.Append(item.Iban);
                                sb.Append(item.Value.PadLeft(12, '0'));
                                multiAccountInfo += sb.ToString();
                            }
                            MultiAccountInfo = multiAccountInfo;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("multiAccountMode", multiAccountMode, string.Format("Parameter {0} is null or invalid,", nameof(multiAccountMode)));
                    }
                }
                catch (Exception ex)
                {
                    Utility.LogPcPos(ex);
                    throw;
                }
            }
            // Also reached when the list is neither divider type, which leaves MultiAccountInfo as
            // it was.
            return this;
        }

        /// <summary>
        /// Resolves IBANs to row numbers through the web service, then encodes them as indexed
        /// dividers. As a result, CheckConfigPolicy later validates the row indexes and sums of
        /// _multiAccountValue, not the IBAN format.
        /// </summary>
        internal Transaction SetMultiAccount(
            string terminalId,
            string merchantId,
            List<MultiAccountPosDividerEx> multiAccountValueEx,
            MultiAccountMode multiAccountMode)
        {
            try
            {
                // Both identifiers are checked before any request; an empty one throws
                // PcPosBadInputException straight to the caller.
                if (string.IsNullOrEmpty(terminalId))
                    throw new PcPosBadInputException(nameof(terminalId), BelrotorErrorCodes.InvalidTerminalId);
                if (string.IsNullOrEmpty(merchantId))
                    throw new PcPosBadInputException(nameof(merchantId), BelrotorErrorCodes.InvalidAccountId);

                List<MultiAccountPosDivider> dividers = new List<MultiAccountPosDivider>();

                List<string> ibans = new List<string>();
                multiAccountValueEx.ForEach(divider =>
                {
                    ibans.Add(divider.Iban);
                });

                // Request body carries the merchant id, the terminal id and the IBANs in input
                // order.
                string jsonTxt = JsonConvert.SerializeObject(
                    new IbanRowNumberRequest()
                    {
                        inp_Acq = merchantId,
                        inp_TerminalId = terminalId,
                        ibans = ibans.ToArray()
                    });

                BelrotorWebResponse response = Utility.RequestPcPosWebService<BelrotorWebResponse>(PcPosBusiness.URL, jsonTxt);
                // Rows are paired with input values by position, so Output[i] is taken as the row
                // for the i-th IBAN; the loop length follows the response, not the input list.
                for (int i = 0; i < response.Output.Length; i++)
                {
                    dividers.Add(
                        new MultiAccountPosDivider()
                        {
                            Index = response.Output[i].RowNo,
                            Value = multiAccountValueEx[i].Value
                        });
                }
                // The explicit type argument sends the converted list through the indexed branch
                // of the generic overload.
                return SetMultiAccount<MultiAccountPosDivider>(dividers, multiAccountMode);
            }
            catch
            {
                throw;
            }
        }

        internal Transaction SetBillInfo(string billId, string payId)
        {
            // Example: billId 123 and payId 45 store "123,45". This also sets ProcessingCode to
            // Bill, replacing one chosen by an earlier SetSaleId or SetFixedDuty call.
            BillInfo = string.Format("{0},{1}", billId, payId);
            ProcessingCode = ProcessingCode.Bill;
            return this;
        }

        internal Transaction SetCardInfo(string cardInfo)
        {
            // Passed to the request unchanged; no rule in CheckConfigPolicy reads it.
            CardInfo = cardInfo;
            return this;
        }
        internal Transaction SetOrderId(string orderId)
        {
            // Echoed into every PosResult that Start returns, including connection and validation
            // error results.
            OrderId = orderId;
            return this;
        }

        /// <summary>
        /// Null or empty input sends an empty advertisement. Otherwise the text starts with the
        /// pair count, followed by each key and each value prefixed by its length.
        /// </summary>
        internal Transaction SetAdvertisement(List<KeyValuePair<string, string>> AdvertisementData)
        {
            if (AdvertisementData == null || AdvertisementData.Count == 0)
            {
                AdvertisementText = "";
            }
            else
            {
                string _advertisementData = "";

                foreach (KeyValuePair<string, string> item in AdvertisementData)
                {
                    // Lengths are written as plain decimal text without padding. For example, the
                    // single pair ("ab", "xyz") gives 2ab3xyz. A null Key or Value throws here.
                    _advertisementData += string.Format("{0}{1}{2}{3}", item.Key.Length, item.Key, item.Value.Length, item.Value);
                }
                // The pair count is also unpadded, so the example above becomes 12ab3xyz.
                AdvertisementText = AdvertisementData.Count.ToString() + _advertisementData;
            }
            return this;
        }

        //************************************************************
        internal override PosResult Deserialize(byte[] buffer)
        {
            // Decodes the buffer as UTF-16 little-endian, two bytes per char, and reads fields at
            // fixed char widths in order: 4, 13, 17, 7 and 7, then 6 skipped chars, 8 for the
            // date, then 13, 7, 9, 16 and 30. That is 137 chars, or 274 bytes, in all. A shorter
            // buffer makes GetRange throw, which is logged and rethrown.
            try
            {
                // Result is replaced on each call, so it reflects only the latest buffer.
                Result = new PosResult();
                List<char> message = new List<char>();
                message.AddRange(Encoding.Unicode.GetChars(buffer));
                int currentIndex = 0;

                // TrimEnd removes only trailing NUL padding; spaces and other characters stay.
                Result.ResponseCode = new string(message.GetRange(currentIndex, 4).ToArray()).TrimEnd('\0');
                currentIndex += 4;

                Result.Amount = new string(message.GetRange(currentIndex, 13).ToArray()).TrimEnd('\0');
                currentIndex += 13;

                Result.CardNo = new string(message.GetRange(currentIndex, 17).ToArray()).TrimEnd('\0');
                currentIndex += 17;

                Result.ProcessingCode = new string(message.GetRange(currentIndex, 7).ToArray()).TrimEnd('\0');
                currentIndex += 7;

                Result.TransactionNo = new string(message.GetRange(currentIndex, 7).ToArray()).TrimEnd('\0');
                currentIndex += 7;

                byte[] dateBytes = new byte[16];

                // Skips six chars that no field reads, so the date block starts at char 54.
                currentIndex += 6;

                string dateTime = new string(message.GetRange(currentIndex, 8).ToArray());
                // An all-NUL date block means no date was sent, so the PC's own current date and
                // time from Utility are used instead.
                if (dateTime.Trim('\0').Length == 0)
                {
                    Result.TransactionDate = Utility.GetPersianPcDate();
                    Result.TransactionTime = Utility.GetPersianPcTime();
                }
                else
                {
                    // The date is taken from the raw bytes, not the decoded chars. Char index 54
                    // is byte offset 108, and its 16 bytes are read as eight 16-bit values.
                    Array.Copy(buffer, currentIndex * 2, dateBytes, 0, 16);
                    PosDateTime persianPosDate = Utility.GetPersianPosDate(Utility.ByteArrayToInt16Array(dateBytes));

                    Result.TransactionDate = persianPosDate.Date;
                    Result.TransactionTime = persianPosDate.Time;
                }
                // Advances past the date block on both branches so the later fields stay aligned.
                currentIndex += 8;

                Result.Rrn = new string(message.GetRange(currentIndex, 13).ToArray()).TrimEnd('\0');
                currentIndex += 13;

                Result.ApprovalCode = new string(message.GetRange(currentIndex, 7).ToArray()).TrimEnd('\0');
                currentIndex += 7;

                Result.TerminalId = new string(message.GetRange(currentIndex, 9).ToArray()).TrimEnd('\0');
                currentIndex += 9;

                Result.MerchantId = new string(message.GetRange(currentIndex, 16).ToArray()).TrimEnd('\0');
                currentIndex += 16;

                Result.OptionalField = new string(message.GetRange(currentIndex, 30).ToArray()).TrimEnd('\0');
                currentIndex += 30;

                // Set to Successful whenever parsing finishes, whatever ResponseCode holds.
                Result.PcPosStatusCode = (int)PcPosStatusCodes.Successful;

                return Result;
            }
            catch (Exception ex)
            {
                Utility.LogPcPos(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs the full exchange for one request. Exceptions are mapped to PosResult values in the
        /// catch blocks below, and the outer finally disconnects the modem on every exit path,
        /// including the early return after a failed Connect.
        /// </summary>
        internal override PosResult Start(string serialNo)
        {
            TransactionMessage requestMessage = new TransactionMessage();
            try
            {
                byte[] buffer;
                try
                {
                    // Validation runs inside the try, before connecting, so invalid input never
                    // opens the port. A PcPosBadInputException is reported through the
                    // BaseExceptions handler, as it derives from BaseExceptions. A FormatException from
                    // parsing multi-account values falls to the general handler as
                    // UnsuccessfulTransaction.
                    CheckConfigPolicy();
                    try
                    {
                        // A connect failure returns NotConnected with ConnectionException as the
                        // response code.
                        Modem.Connect();
                    }
                    catch (Exception ex)
                    {
                        Utility.LogPcPos(ex);
                        return new PosResult()
                        {
                            OrderId = OrderId,
                            PcPosStatusCode = (int)PcPosStatusCodes.NotConnected,
                            ResponseCode = ((int)BelrotorErrorCodes.ConnectionException).ToString(),
                        };
                    }
                    // The Inm packet goes first. The sale request is sent only if State is Ack
                    // after it; any other state returns a fallback result with empty card fields.
                    requestMessage.SetPacketType(PacketType.Inm);
                    requestMessage.SetVersion(FrameVersion.Belrotor);

                    // State is read right after Transmitter returns, so the send must come before
                    // the check; the returned buffer is not used here.
                    buffer = Transmitter(requestMessage);
                    if (State == PacketType.Ack)
                    {
                        requestMessage = new TransactionMessage();
                        requestMessage.SetPacketType(PacketType.Request);
                        requestMessage.SetVersion(FrameVersion.Belrotor);
                        requestMessage.SetMessageType("0200");
                        // The processing code goes out as its enum number padded to six digits, so
                        // a value of 5 becomes 000005.
                        requestMessage.SetProcessingCode(((int)ProcessingCode).ToString().PadLeft(6, '0'));
                        requestMessage.SetSerialNo(serialNo);
                        requestMessage.SetDllVersion(DllVersion);
                        requestMessage.SetAmount(Amount);

                        // A non-empty SaleId wins. Otherwise MultiSaleId is passed, which is null
                        // when no provider was set.
                        if (!string.IsNullOrEmpty(SaleId))
                        {
                            requestMessage.SetSaleId(SaleId);
                        }
                        else
                        {
                            requestMessage.SetSaleId(MultiSaleId);
                        }

                        // Fixed-duty data is added only when all three values are set and in
                        // range; otherwise the request carries none, and no error is raised.
                        if (ProviderId > 0 && ServiceCode > 0 && Count > 0 && ProviderId <= 999 && ServiceCode <= 9999 && Count <= 999)
                        {
                            requestMessage.SetFixedDuty(ProviderId, ServiceCode, Count);
                        }

                        requestMessage.SetOrderId(OrderId);
                        requestMessage.SetMultiAccount(MultiAccountInfo);
                        requestMessage.SetCardInfo(CardInfo);
                        requestMessage.SetBillInfo(BillInfo);
                        requestMessage.SetAdvertisement(AdvertisementText);

                        // Logging the serialized request is best-effort, and a serialization or
                        // logger failure is swallowed so it cannot stop the transaction.
                        try
                        {
                            Logger.Info(JsonConvert.SerializeObject(requestMessage));
                        }
                        catch
                        {
                        }

                        buffer = Transmitter(requestMessage);
                        if (State == PacketType.Ack)
                        {
                            try
                            {
                                // After the request is acknowledged, the reply is read with a
                                // separate Receive and interpreted by Analyse; State is checked
                                // only after Analyse.
                                buffer = Modem.Receive();
                                Analyse(buffer);

                                if (State == PacketType.Response)
                                {
                                    // SaleId in the result repeats the caller's input. That is the
                                    // single id, or the multi ids joined with commas such as
                                    // 11,22, or empty when neither was set.
                                    Result.SaleId = !string.IsNullOrEmpty(SaleId) ? SaleId : MultiSaleId != null ? string.Join(",", MultiSaleId.SaleIds.ConvertAll(s => s.SaleId).ToArray()) : "";
                                    Result.OrderId = OrderId;
                                    Result.PcPosStatusCode = PcPosStatusCode;
                                    return Result;
                                }
                                else
                                {
                                    // Any state other than Response returns a result built from
                                    // local values, carrying PcPosStatusCode as it stands after
                                    // Analyse.
                                    return new PosResult()
                                    {
                                        Amount = Amount.ToString(),
                                        TransactionDate = Utility.GetPersianPcDate(),
                                        TransactionTime = Utility.GetPersianPcTime(),
                                        ApprovalCode = "",
                                        CardNo = "",
                                        MerchantId = "",
                                        SaleId = !string.IsNullOrEmpty(SaleId) ? SaleId : MultiSaleId != null ? string.Join(",", MultiSaleId.SaleIds.ConvertAll(s => s.SaleId).ToArray()) : "",
                                        OrderId = OrderId,
                                        PcPosStatusCode = PcPosStatusCode,
                                    };
                                }
                            }
                            finally
                            {
                                // Runs after either return above and before the outer finally
                                // disconnects. Unless canceled, it sends Ack for Response or Eot,
                                // and Nack when the modem reports a timeout.
                                if (!IsCanceled)
                                {
                                    requestMessage = new TransactionMessage();
                                    if (State == PacketType.Response || State == PacketType.Eot)
                                        requestMessage.SetPacketType(PacketType.Ack);
                                    else if (Modem.HasTimeoutError)
                                        requestMessage.SetPacketType(PacketType.Nack);
                                    requestMessage.SetVersion(FrameVersion.Belrotor);
                                    Modem.Send(requestMessage);
                                }
                            }
                        }
                        else
                        {
                            // Request not acknowledged: local values are returned without a
                            // Receive, and no closing acknowledgement is sent on this path.
                            return new PosResult()
                            {
                                Amount = Amount.ToString(),
                                TransactionDate = Utility.GetPersianPcDate(),
                                TransactionTime = Utility.GetPersianPcTime(),
                                ApprovalCode = "",
                                CardNo = "",
                                MerchantId = "",
                                SaleId = !string.IsNullOrEmpty(SaleId) ? SaleId : MultiSaleId != null ? string.Join(",", MultiSaleId.SaleIds.ConvertAll(s => s.SaleId).ToArray()) : "",
                                OrderId = OrderId,
                                PcPosStatusCode = PcPosStatusCode,
                            };
                        }
                    }
                    else
                    {
                        // Inm not acknowledged: the same fallback is returned, and the sale
                        // request itself was never sent.
                        return new PosResult()
                        {
                            Amount = Amount.ToString(),
                            TransactionDate = Utility.GetPersianPcDate(),
                            TransactionTime = Utility.GetPersianPcTime(),
                            ApprovalCode = "",
                            CardNo = "",
                            MerchantId = "",
                            SaleId = !string.IsNullOrEmpty(SaleId) ? SaleId : MultiSaleId != null ? string.Join(",", MultiSaleId.SaleIds.ConvertAll(s => s.SaleId).ToArray()) : "",
                            OrderId = OrderId,
                            PcPosStatusCode = PcPosStatusCode,
                        };
                    }
                }
                catch (System.Net.Sockets.SocketException socketEx)
                {
                    // Socket and IO errors anywhere in the flow are reported as NotConnected with
                    // ConnectionException, the same as a failed Connect.
                    Utility.LogPcPos(socketEx);
                    return new PosResult()
                    {
                        OrderId = OrderId,
                        PcPosStatusCode = (int)PcPosStatusCodes.NotConnected,
                        ResponseCode = ((int)BelrotorErrorCodes.ConnectionException).ToString(),
                    };
                }
                catch (System.IO.IOException ioEx)
                {
                    Utility.LogPcPos(ioEx);
                    return new PosResult()
                    {
                        OrderId = OrderId,
                        PcPosStatusCode = (int)PcPosStatusCodes.NotConnected,
                        ResponseCode = ((int)BelrotorErrorCodes.ConnectionException).ToString(),
                    };
                }
                catch (BaseExceptions be)
                {
                    // BaseExceptions keep their own ResponseCode. This catch must stay ahead of
                    // the general one, or those codes would be lost.
                    Utility.LogPcPos(be);
                    return new PosResult()
                    {
                        OrderId = OrderId,
                        PcPosStatusCode = (int)PcPosStatusCodes.UnsuccessfulTransaction,
                        ResponseCode = ((int)be.ResponseCode).ToString(),
                    };
                }
                catch (Exception ex)
                {
                    // Anything else gives UnsuccessfulTransaction and leaves ResponseCode unset.
                    Utility.LogPcPos(ex);
                    return new PosResult()
                    {
                        OrderId = OrderId,
                        PcPosStatusCode = (int)PcPosStatusCodes.UnsuccessfulTransaction,
                    };
                }
            }
            finally
            {
                // Disconnects on every exit, including returns from inside the inner blocks.
                Modem.Disconnect();
            }
        }

        //********************************************************

        internal override void CheckConfigPolicy()
        {
            // Maps ProcessingCode to a config scenario. FixedDuty and any unlisted code fall back
            // to Sale, so they follow the Sale rules.
            TransactionScenario type = TransactionScenario.Sale;
            switch (ProcessingCode)
            {
                case ProcessingCode.Bill: type = TransactionScenario.Bill; break;
                case ProcessingCode.MultiSaleIdGovernment:
                case ProcessingCode.Government: type = TransactionScenario.Government; break;
                case ProcessingCode.Inquired: type = TransactionScenario.Inquiry; break;
                case ProcessingCode.Normal: type = TransactionScenario.Sale; break;
                default: break;
            }
            // Amount must lie between the scenario's MinAmount and 999,999,999,999, the largest
            // 12-digit value, with both bounds inclusive.
            if (Config.GetValue<bool>(type, ConfigValueName.IsAmountRequired))
            {
                if (Amount < Config.GetValue<int>(type, ConfigValueName.MinAmount))
                    throw new MinimumValueException(PcPosActivity.ResourceSet.GetString("SmallAmountException"), BelrotorErrorCodes.InvalidAmount);
                if (Amount > 999999999999)
                    throw new MaximumValueException(PcPosActivity.ResourceSet.GetString("BigAmountException"), BelrotorErrorCodes.InvalidAmount);
            }
            //*******************************************
            if (Config.GetValue<bool>(type, ConfigValueName.IsOrderIdRequired)
                    && string.IsNullOrEmpty(OrderId))
            {
                // This rule checks only that OrderId is present, not its format.
                throw new PcPosBadInputException(BelrotorErrorCodes.InvalidOrderId);
            }
            //*******************************************
            if (Config.GetValue<bool>(type, ConfigValueName.IsBillIdRequired))
            {
                string billId = string.Empty;
                try
                {
                    // A null BillInfo makes Split throw. The empty catch turns that into an empty
                    // billId, so the rule below reports InvalidBillId instead of a
                    // NullReferenceException.
                    billId = BillInfo.Split(',')[0];
                }
                catch
                {
                }

                if (string.IsNullOrEmpty(billId))
                    throw new PcPosBadInputException(BelrotorErrorCodes.InvalidBillId);
                // The bill id must be all digits: "123" passes and "12a" fails.
                if (!Regex.IsMatch(billId, @"^\d+$"))
                    throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("InvalidBillIdException"), BelrotorErrorCodes.InvalidBillId);
            }
            //*******************************************
            if (Config.GetValue<bool>(type, ConfigValueName.IsPayIdRequired))
            {
                string payId = string.Empty;
                try
                {
                    // A BillInfo with no comma makes index 1 throw. The catch leaves payId empty,
                    // which gives InvalidPayId.
                    payId = BillInfo.Split(',')[1];
                }
                catch
                {
                }

                if (string.IsNullOrEmpty(payId))
                    throw new PcPosBadInputException(BelrotorErrorCodes.InvalidPayId);
                if (!Regex.IsMatch(payId, @"^\d+$"))
                    throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("InvalidPayIdException"), BelrotorErrorCodes.InvalidPayId);
            }
            //*******************************************
            if (Config.GetValue<bool>(type, ConfigValueName.IsSaleIdRequired))
            {
                if (Config.GetValue<bool>(type, ConfigValueName.IsMultiSaleId))
                {
                    // The limit comes from the Government scenario, whatever type was mapped
                    // above.
                    int maxSaleIdCount = Config.GetValue<int>(TransactionScenario.Government, ConfigValueName.MaxSaleId);
                    // A missing provider, or a count of zero or above the limit, fails. Each sale
                    // id must then have at most 40 chars, contain only digits, and carry an index
                    // from 1 to 9999. These checks run in that order, so the first failing rule
                    // sets the error code.
                    if (MultiSaleId == null || MultiSaleId.Count <= 0 || MultiSaleId.Count > maxSaleIdCount)
                        throw new PcPosBadInputException(BelrotorErrorCodes.InvalidSaleOrInquiryId);
                    //*******************************************
                    if (!MultiSaleId.SaleIds.TrueForAll(sid => sid.SaleId.Length <= 40))
                        throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("BigSaleIdException"), BelrotorErrorCodes.SaleOrInquiryIdLengthMaxExceed);
                    //*******************************************
                    if (!MultiSaleId.SaleIds.TrueForAll(sid => Regex.IsMatch(sid.SaleId, @"^\d+$")))
                        throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("InvalidSaleIdException"), BelrotorErrorCodes.InvalidSaleOrInquiryId);
                    //*******************************************
                    if (!MultiSaleId.SaleIds.TrueForAll(sid => sid.Index > 0 && sid.Index < 10000))
                        throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("InvalidSaleIdException"), BelrotorErrorCodes.InvalidSaleOrInquiryId);
                }
                else
                {
                    // An empty single SaleId fails even under FixedDuty.
                    if (string.IsNullOrEmpty(SaleId))
                        throw new PcPosBadInputException(BelrotorErrorCodes.InvalidSaleOrInquiryId);
                    // FixedDuty skips the length and digit rules below.
                    if (ProcessingCode != ProcessingCode.FixedDuty)
                    {
                        if (SaleId.Length > 40)
                            throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("BigSaleIdException"), BelrotorErrorCodes.SaleOrInquiryIdLengthMaxExceed);
                        if (!Regex.IsMatch(SaleId, @"^\d+$"))
                            throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("InvalidSaleIdException"), BelrotorErrorCodes.InvalidSaleOrInquiryId);
                    }
                }
            }
            else if (ProcessingCode != ProcessingCode.FixedDuty && !string.IsNullOrEmpty(SaleId))
            {
                // When sale ids are not required, a supplied SaleId must still meet the same
                // length and digit rules, except under FixedDuty. MultiSaleId is not checked on
                // this path.
                if (SaleId.Length > 40)
                    throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("BigSaleIdException"), BelrotorErrorCodes.SaleOrInquiryIdLengthMaxExceed);
                if (!Regex.IsMatch(SaleId, @"^\d+$"))
                    throw new PcPosBadInputException(PcPosActivity.ResourceSet.GetString("InvalidSaleIdException"), BelrotorErrorCodes.InvalidSaleOrInquiryId);
            }
            //*******************************************
            if (Config.GetValue<bool>(type, ConfigValueName.IsMultiAccount))
            {
                // The IBAN count limit is read from the Sale scenario for every type.
                var maxIban = Config.GetValue<int>(TransactionScenario.Sale, ConfigValueName.MaxIban);

                // Indexed dividers are checked first, and the IBAN list is validated only when no
                // indexed list was stored.
                if (_multiAccountValue != null)
                {
                    if (_multiAccountValue.Count <= 0 || _multiAccountValue.Count > maxIban)
                        throw new PcPosBadInputException("Multi-Account must be set and the count must be between 1 to 10.", BelrotorErrorCodes.MultiAccountCount);
                    if (_multiAccountValue.Exists(divider => divider.Index <= 0 || divider.Index >= 10000))
                        throw new PcPosBadInputException("Index must be between 1 to 9999", BelrotorErrorCodes.UnallowableAccountRowIndex);
                    // Values are parsed as decimals and summed. Percent modes need exactly 100,
                    // for example 40 and 60. Amount modes need exactly Amount, for example 100000
                    // and 50000 for an Amount of 150000.
                    decimal sum = 0;
                    _multiAccountValue.ForEach(divider =>
                    {
                        sum += decimal.Parse(divider.Value);
                    });
                    if (_multiAccountMode == MultiAccountMode.PercentOld || _multiAccountMode == MultiAccountMode.PercentNew)
                    {
                        if (sum != 100)
                        {
                            throw new PcPosBadInputException("Multi-Account data is not valid.", BelrotorErrorCodes.MultiAccountInvalidData);
                        }
                    }
                    else if (sum != Amount)
                    {
                        throw new PcPosBadInputException("Multi-Account data is not valid.", BelrotorErrorCodes.MultiAccountInvalidData);
                    }
                }
                else
                {
                    // Multi-account enabled in config with no list stored by SetMultiAccount gives
                    // MultiAccountInvalidData.
                    if (_multiAccountValueEx == null)
                    {
                        throw new PcPosBadInputException("Multi-Account data is not declared.", BelrotorErrorCodes.MultiAccountInvalidData);
                    }

                    if (_multiAccountValueEx.Count <= 0 || _multiAccountValueEx.Count > maxIban)
                        throw new PcPosBadInputException("Multi-Account must be set and the count must be between 1 to 10.", BelrotorErrorCodes.MultiAccountCount);
                    // Each IBAN must start with IR in any letter case and be exactly 26 chars
                    // long.
                    if (_multiAccountValueEx.Exists(divider => (!divider.Iban.StartsWith("IR", StringComparison.InvariantCultureIgnoreCase)) || (divider.Iban.Length != 26)))
                        throw new PcPosBadInputException("IBANs must be start with IR and their length must be 26", BelrotorErrorCodes.InvalidIban);
                    // The same sum rule applies as for indexed dividers.
                    decimal sum = 0;
                    _multiAccountValueEx.ForEach(divider =>
                    {
                        sum += decimal.Parse(divider.Value);
                    });
                    if (_multiAccountMode == MultiAccountMode.PercentOld || _multiAccountMode == MultiAccountMode.PercentNew)
                    {
                        if (sum != 100)
                        {
                            throw new PcPosBadInputException("Multi-Account data is not valid.", BelrotorErrorCodes.MultiAccountInvalidData);
                        }
                    }
                    else if (sum != Amount)
                    {
                        throw new PcPosBadInputException("Multi-Account data is not valid.", BelrotorErrorCodes.MultiAccountInvalidData);
                    }
                }
            }
        }
    }
}
