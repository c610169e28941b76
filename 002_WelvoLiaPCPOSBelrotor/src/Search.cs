using WelvoLia.PCPOS.Belrotor.MessageEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// The Search command, which searches the PC-POS’s transaction log based on a specific filter
    /// (search parameter). The command queries the transaction log of the Acquirer Application for
    /// one or more filters, represented by TLVs. For any single “filter”, an equality match is
    /// performed for the filter’s value in the associated transaction log records. The set of the
    /// search results matching all the specified search parameters (a logical AND operation for
    /// multiple filters) is returned to the calling application.
    /// </summary>
    internal class Search : PcPosActivity<PosReportResult>
    {
        /// <summary>
        /// The search starts with no filters. With an empty dictionary, OrderId reports an empty
        /// value.
        /// </summary>
        internal Search(IModem modem) : base(modem)
        {
            IsCanceled = false;
            SearchData = new Dictionary<WelvoLia.PCPOS.Belrotor.SearchParam, WelvoLia.PCPOS.Belrotor.TLV>();
        }

        /// <summary>
        /// Search data
        /// </summary>
        private Dictionary<SearchParam, TLV> SearchData { get; set; }
        /// <summary>
        /// Returns the TLV of OrderId
        /// </summary>
        private TLV OrderId
        {
            get
            {
                TLV orderIdTlv = new TLV("", "D2");
                // TryGetValue overwrites the initial TLV. This branch restores an empty D2 TLV
                // when the key is absent or maps to null, so callers never get null.
                if (!SearchData.TryGetValue(SearchParam.OrderId, out orderIdTlv) || orderIdTlv == null)
                {
                    orderIdTlv = new TLV("", "D2");
                }
                return orderIdTlv;
            }
        }
        /// <summary>
        /// Sets the search criteria
        /// </summary>
        /// <param name="searchData"><see cref="SearchParam"/></param>
        /// <returns></returns>
        internal Search SetSearchData(Dictionary<SearchParam, TLV> searchData)
        {
            // The filter set is replaced by reference. Edits to the dictionary after this call
            // reach both the request and OrderId.
            this.SearchData = searchData;
            return this;
        }
        /// <summary>
        /// Decodes POS response
        /// </summary>
        /// <param name="buffer">POS response</param>
        /// <returns></returns>
        internal override PosReportResult Deserialize(byte[] buffer)
        {
            try
            {
                /**
                 * Field name Format Required Max Length Comment
                   dataLen X(04) Mandatory
                   TransCount X(03) Mandatory Transaction Details
                   transType X(02) Mandatory
                   transAmt X(12) Mandatory 0.00
                   voucherNo X(06) Mandatory 000000
                   transDate X(08) Mandatory YYYYMMDD
                   transTime X(06) Mandatory HH:MM:SS
                   panNo X(12) Mandatory XXXXXX_XXXX_XXXX
                   rrNo X(12) Mandatory 0000_00_000000
                   responseCode X(02) Mandatory
                   lenOrderId X(02) Mandatory
                   orderId  X(18) Mandatory longest size<p>
                   panNo Optional
                   panNo: Card number that was used in the issued transaction which has not been masked.
                   The length of PAN is 16.<p>
                   termId X(08) Optional
                   Unique terminal identifier issued by Acquirer<p>
                   merchantId X(15) Optional
                   Unique merchant identifier issued by Acquirer
                 */
                var resultList = new List<PosReport>();
                var bufferChars = new List<char>();
                var i = 0;
                // Fields are cut at fixed offsets after ASCII decoding. A non-ASCII byte becomes
                // '?', which keeps one char per byte.
                bufferChars.AddRange(Encoding.ASCII.GetChars(buffer));

                new string(bufferChars.GetRange(i, 4).ToArray()).TrimEnd('\0');
                i += 4;
                var transactionCount = new string(bufferChars.GetRange(i, 3).ToArray()).TrimEnd('\0');
                i += 3;
                try
                {
                    // Each pass takes 62 fixed characters plus lenOrderID characters, then
                    // whichever optional fields fit. For example, lenOrderID "05" with all three
                    // optional fields moves i by 67 + 39 = 106.
                    while (i < int.Parse(transactionCount))
                    {
                        var posReport = new PosReport();
                        posReport.TransactionType = new string(bufferChars.GetRange(i, 2).ToArray()).TrimEnd('\0');
                        i += 2;
                        posReport.Amount = new string(bufferChars.GetRange(i, 12).ToArray()).TrimEnd('\0');
                        i += 12;
                        posReport.TransactionNo = new string(bufferChars.GetRange(i, 6).ToArray()).TrimEnd('\0');
                        i += 6;
                        posReport.TransactionDate = new string(bufferChars.GetRange(i, 8).ToArray()).TrimEnd('\0');
                        i += 8;
                        posReport.TransactionTime = new string(bufferChars.GetRange(i, 6).ToArray()).TrimEnd('\0');
                        i += 6;
                        posReport.CardNo = new string(bufferChars.GetRange(i, 12).ToArray()).TrimEnd('\0');
                        i += 12;
                        posReport.Rrn = new string(bufferChars.GetRange(i, 12).ToArray()).TrimEnd('\0');
                        i += 12;
                        posReport.ResponseCode = new string(bufferChars.GetRange(i, 2).ToArray()).TrimEnd('\0');
                        i += 2;
                        // If the reply is shorter than a declared width, GetRange throws
                        // ArgumentException. The outer catch logs it and rethrows.
                        var lenght = int.Parse(new string(bufferChars.GetRange(i, 2).ToArray()).TrimEnd('\0'));
                        i += 2;
                        posReport.OrderId = new string(bufferChars.GetRange(i, lenght).ToArray()).TrimEnd('\0');
                        i += lenght;

                        //Optional fields
                        try
                        {
                            // Each optional field is read only when the bound computed from
                            // transCnt leaves room for its full width: 16 for the unmasked PAN, 8
                            // for the terminal id, 15 for the merchant id.
                            if (int.Parse(transactionCount) + 4 + 3 >= i + 16)
                            {
                                posReport.Pan = new string(bufferChars.GetRange(i, 16).ToArray()).TrimEnd('\0');
                                i += 16;
                            }

                            if (int.Parse(transactionCount) + 4 + 3 >= i + 8)
                            {
                                posReport.TerminalId = new string(bufferChars.GetRange(i, 8).ToArray()).TrimEnd('\0');
                                i += 8;
                            }

                            if (int.Parse(transactionCount) + 4 + 3 >= i + 15)
                            {
                                posReport.MerchantId = new string(bufferChars.GetRange(i, 15).ToArray()).TrimEnd('\0');
                                i += 15;
                            }
                        }
                        catch
                        {
                            //ignored
                        }

                        // This is reached even when an optional read failed, since that failure is
                        // swallowed. The record keeps whatever optional fields were read before
                        // it.
                        resultList.Add(posReport);
                    }
                }
                catch
                {
                    throw;
                }
                // The list is stored in Result as well as returned, because Start reads Result and
                // not this return value.
                return Result = new PosReportResult(resultList);
            }
            catch (Exception ex)
            {
                // The failure is logged here and rethrown, so the caller still sees the parse
                // error.
                Utility.LogPcPos(ex);
                throw;
            }
        }
        /// <summary>
        /// Begins the request
        /// </summary>
        /// <param name="serialNo">Linking unique no for troubleshooting</param>
        /// <returns></returns>
        internal override PosReportResult Start(string serialNo)
        {
            var nonTransactionMessage = new NonTransactionMessage();
            try
            {
                CheckConfigPolicy();
                // 1) Connect to the PC-POS
                try
                {
                    Modem.Connect();
                }
                catch (Exception ex)
                {
                    Utility.LogPcPos(ex);
                    return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = (int)PcPosStatusCodes.NotConnected };
                }

                // The Inm frame uses the Belrotor version and the request below uses BelrotorV2.
                // Both closing Ack/Nack frames go out as Belrotor.
                nonTransactionMessage.SetPacketType(PacketType.Inm);
                nonTransactionMessage.SetVersion(FrameVersion.Belrotor);

                // 2) Send inm parameter to the PC-POS
                var data = Transmitter(nonTransactionMessage);

                // State after Transmitter decides the path. Anything other than Ack ends the
                // exchange with an empty report.
                if (State == PacketType.Ack)
                {
                    nonTransactionMessage = new NonTransactionMessage();
                    nonTransactionMessage.SetPacketType(PacketType.Request);
                    nonTransactionMessage.SetVersion(FrameVersion.BelrotorV2);
                    nonTransactionMessage.SetSerialNo(serialNo);
                    // Function code 0015 selects search, and every entry of SearchData is sent as
                    // a filter.
                    nonTransactionMessage.SetFunctionCode("0015"); //0015-search
                    nonTransactionMessage.SetSearchParam(SearchData);

                    data = Transmitter(nonTransactionMessage);

                    if (State == PacketType.Ack)
                    {
                        try
                        {
                            // The search result arrives as a separate frame after the request's
                            // Ack.
                            data = Modem.Receive();
                            Analyse(data);
                            if (State == PacketType.Response)
                            {
                                // Result is read only when Analyse has left State at Response. The
                                // order id and status code are copied onto it before it is
                                // returned.
                                var result = Result;
                                result.OrderId = OrderId.RawData;
                                result.PcPosStatusCode = PcPosStatusCode;

                                return result;
                            }
                            else
                            {
                                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = PcPosStatusCode };
                            }
                        }
                        finally
                        {
                            // This runs after the return value is chosen, so the device gets its
                            // Ack or Nack before Start returns. It is skipped once the activity is
                            // cancelled.
                            if (!IsCanceled)
                            {
                                // 8) Send the response to the PC-POS
                                nonTransactionMessage = new NonTransactionMessage();
                                if (State == PacketType.Response || State == PacketType.Eot)
                                {
                                    nonTransactionMessage.SetPacketType(PacketType.Ack);
                                }
                                else if (Modem.HasTimeoutError)
                                {
                                    nonTransactionMessage.SetPacketType(PacketType.Nack);
                                }

                                nonTransactionMessage.SetVersion(FrameVersion.Belrotor);
                                Modem.Send(nonTransactionMessage);
                            }
                        }
                    }
                    else // ends the transaction
                    {
                        return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = PcPosStatusCode };
                    }
                }
                else // ends the transaction
                {
                    return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = PcPosStatusCode };
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = (int)PcPosStatusCodes.NotConnected };
            }
            catch (System.IO.IOException ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = (int)PcPosStatusCodes.NotConnected };
            }
            catch (BaseExceptions ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = (int)PcPosStatusCodes.UnsuccessfulTransaction };
            }
            catch (Exception ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId.RawData, PcPosStatusCode = (int)PcPosStatusCodes.UnsuccessfulTransaction };
            }
            finally
            {
                // This runs on every path, including the early returns above.
                Modem.Disconnect();
            }
        }

        internal override void CheckConfigPolicy()
        {
        }
    }

}
