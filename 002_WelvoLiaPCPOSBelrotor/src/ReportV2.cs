using WelvoLia.PCPOS.Belrotor.MessageEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Sets the Report parameters
    /// </summary>
    internal class ReportParam
    {
        /// <summary>
        /// Sets the Count and the <see cref="ReportTransactionType"/>
        /// </summary>
        /// <param name="count">How many recent transactions</param>
        /// <param name="reportTransactionType"><see cref="ReportTransactionType"/></param>
        public ReportParam(int count, ReportTransactionType reportTransactionType)
        {
            Count = count;
            ReportTransactionType = reportTransactionType;
        }
        /// <summary>
        /// Represents how many transactions in log and returns the client
        /// </summary>
        internal int Count { get; set; }

        /// <summary>
        /// Sets the <see cref="ReportTransactionType"/>
        /// </summary>
        public ReportTransactionType ReportTransactionType { get; set; }
    }

    /// <summary>
    /// Reads the terminal's recent transaction log with one Inm handshake, one 0013 request
    /// carrying ReportParam, and one framed reply that becomes PosReport records.
    /// </summary>
    internal class ReportV2 : PcPosActivity<PosReportResult>
    {
        /// <summary>
        /// Sets the modem to used for operation
        /// </summary>
        /// <param name="modem">Option to selected modem</param>
        internal ReportV2(IModem modem) : base(modem)
        {
            IsCanceled = false;
            // Until a setter runs, the request asks for zero transactions of every type.
            ReportParam = new ReportParam(0, ReportTransactionType.All);
        }

        /// <summary>
        /// Sets the param contains <see cref="ReportTransactionType"/> and Count
        /// </summary>
        private ReportParam ReportParam { get; set; }

        /// <summary>
        /// Sets the OrderId
        /// </summary>
        private string OrderId { get; set; }

        /// <summary>
        /// Sets the OrderId parameter
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        internal ReportV2 SetOrderId(string orderId)
        {
            this.OrderId = orderId;
            return this;
        }

        /// <summary>
        /// Values to fetch transactions log
        /// </summary>
        /// <param name="logCount">Count of transaction should be returned</param>
        /// <param name="logTransactionType">Sets transactions type </param>
        /// <returns></returns>
        internal ReportV2 SetReportParam(int logCount, ReportTransactionType logTransactionType)
        {
            // This overload changes the current ReportParam in place. An object passed earlier to
            // the other overload is changed with it.
            ReportParam.Count = logCount;
            ReportParam.ReportTransactionType = logTransactionType;
            return this;
        }
        /// <summary>
        /// Sets the <see cref="ReportParam"/>
        /// </summary>
        /// <param name="reportParam">param has <see cref="ReportTransactionType"/> and Count</param>
        /// <returns></returns>
        internal ReportV2 SetReportParam(ReportParam reportParam)
        {
            // The caller's reference is kept, so later calls to the count/type overload write into
            // this same object.
            ReportParam = reportParam;
            return this;
        }

        /// <summary>
        /// Decodes response from POS
        /// </summary>
        /// <param name="buffer">POS response to be decoded</param>
        /// <returns></returns>
        internal override PosReportResult Deserialize(byte[] buffer)
        {
            try
            {
                /**
                 * Field Name	        Format	Required	Max Length	Comment
                    dataLen	            X(04)	Optional		  
                    transCnt            X(03)	Mandatory		  
                    transType           X(02)   Mandatory           
                    transAmt	        X(12)	Mandatory		    0.00
                    voucherNo	        X(6)	Mandatory		    000000
                    transDate	        X(8)	Mandatory		    YYYYMMDD
                    transTime	        X(6)	Mandatory		    HH:MM:SS
                    panNo	            X(12)	Mandatory		    XXXXXX_XXXX_XXXX
                    rrNo	            X(12)	Mandatory		    0000_00_000000
                    responseCode	    X(2)	Mandatory		   
                    lenOrderID	        X(2)	Mandatory		   
                    orderID	            X(18)	Mandatory		    Longest Size
                 */
                var resultList = new List<PosReport>();
                // Fields are cut at fixed offsets after ASCII decoding. A non-ASCII byte becomes
                // '?', which keeps one char per byte, so the offsets still line up.
                var bufferChars = new List<char>();
                var i = 0;
                bufferChars.AddRange(Encoding.ASCII.GetChars(buffer));

                // Data length
                new string(bufferChars.GetRange(i, 4).ToArray()).TrimEnd('\0');
                i += 4;
                //The value of this field is fixed to the value “001”, 
                //indicating one or more following “Transaction Details”.
                var transactionCount = new string(bufferChars.GetRange(i, 3).ToArray()).TrimEnd('\0');
                i += 3;
                try
                {
                    // transCnt tells no record count, so the records run to the end of the reply.
                    while (i < bufferChars.Count)
                    {
                        // Each pass takes 62 fixed characters (2+12+6+8+6+12+12+2 for the fields,
                        // plus 2 for lenOrderID), then lenOrderID characters of order id. For
                        // example, lenOrderID "05" moves i forward by 67.
                        PosReport posReport = new PosReport();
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
        /// Starts the transaction
        /// </summary>
        /// <param name="serialNo">Using for linking and troubleshooting in support materials</param>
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
                    // If the port cannot be opened, the call ends here with an empty report and
                    // status 0. Disconnect in the outer finally still runs.
                    Modem.Connect();
                }
                catch (Exception ex)
                {
                    Utility.LogPcPos(ex);
                    return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = (int)PcPosStatusCodes.NotConnected };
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
                    nonTransactionMessage.SetFunctionCode("0013"); //0013-Report
                    nonTransactionMessage.SetReportData(ReportParam);

                    // 5) Transit the request
                    data = Transmitter(nonTransactionMessage);

                    if (State == PacketType.Ack)
                    {
                        try
                        {
                            // The report arrives as a separate frame after the request's Ack.
                            data = Modem.Receive();
                            Analyse(data);
                            if (State == PacketType.Response)
                            {
                                // Result is read only when Analyse has left State at Response. The
                                // order id and status code are copied onto it before it is
                                // returned.
                                var result = Result;
                                result.OrderId = OrderId;
                                result.PcPosStatusCode = PcPosStatusCode;

                                return result;
                            }
                            else
                            {
                                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = PcPosStatusCode };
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
                        return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = PcPosStatusCode };
                    }
                }
                else // ends the transaction
                {
                    return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = PcPosStatusCode };
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = (int)PcPosStatusCodes.NotConnected };
            }
            catch (System.IO.IOException ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = (int)PcPosStatusCodes.NotConnected };
            }
            catch (BaseExceptions ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = (int)PcPosStatusCodes.UnsuccessfulTransaction };
            }
            catch (Exception ex)
            {
                Utility.LogPcPos(ex);
                return new PosReportResult(new List<PosReport>()) { OrderId = OrderId, PcPosStatusCode = (int)PcPosStatusCodes.UnsuccessfulTransaction };
            }
            finally
            {
                // This runs on every path, including the early returns above.
                Modem.Disconnect();
            }
        }
        /// <summary>
        /// Checks configuration file
        /// </summary>
        internal override void CheckConfigPolicy()
        {
        }
    }

}
