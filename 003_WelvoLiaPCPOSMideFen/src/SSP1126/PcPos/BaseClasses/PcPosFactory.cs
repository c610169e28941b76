using System;
using System.Runtime.InteropServices;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Helper;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses
{
	/// <summary>
	/// COM-visible entry point for the checkout software. Exactly one connection is active at a
	/// time, chosen by the last SetCom or SetLan call. Every request is sent to that connection,
	/// and a request made before either call returns null, or TransactionType.None for
	/// GetTransactionType.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(IPcPosFactoryEventBase), typeof(IPcPosFactory))]
	[Guid("E34FF72F-040D-4EB7-BC9E-DE28ACF72EE8")]
	[ComVisible(true)]
	[ProgId("DDP1126.PcPosFactory")]
	public class PcPosFactory : IDisposable
	{
        /// <summary>
        /// Public and never read or written inside this class; it is exposed only for COM or
        /// outside callers.
        /// </summary>
        public string SSPQRFlag;
        internal WelvoLia.PCPOS.MideFen.RenvolioLogger.SimpleLogListener2 logListener;
        WelvoLia.PCPOS.MideFen.MessageEngine.LogEvent ev;

        #region Fields

        private SspNetwork _network;
		
		private SspCom _com;
		
		private ResponseLanguage _language;
		
		private int _timeout;
		
		private AsyncType _asyncType;
		
		private MediaType _mediaType;

		/// <summary>
		/// Never read or written inside this class.
		/// </summary>
		private int TransactionState;
		#endregion

        /// <summary>
        /// The logger and log event are created here and shared by all methods. No connection
        /// exists yet: SetCom or SetLan must be called before any request, otherwise _mediaType
        /// keeps its default value.
        /// </summary>
        public PcPosFactory()
        {
            logListener =  new WelvoLia.PCPOS.MideFen.RenvolioLogger.SimpleLogListener2();
            logListener.Folder = "PcPosFactory";
            ev = new WelvoLia.PCPOS.MideFen.MessageEngine.LogEvent("PcPosFactory");
        }
		#region Methods

		/// <summary>
		///     The method aims to send a balance request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult Balance ()
		{
            PosResult result;
			if ( _mediaType == MediaType.Com )
			{
				result = _com.Balance();
			}
			else if ( _mediaType == MediaType.Network )
			{
				result = _network.Balance();
			}
			else
			{
				result = null;
			}
            return result;
		}


		/// <summary>
		///     The method aims to send a bill payment request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult BillPayment ( string billId, string paymentId,string additionalData, string referenceData )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.BillPayment(billId, paymentId, additionalData, referenceData);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.BillPayment(billId, paymentId, additionalData, referenceData);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a bill request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult BillRequest ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.BillRequest();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.BillRequest();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a connection test 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult ConnectionTest ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.ConnectionTest();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.ConnectionTest();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     Disposes Socket or Com Object
		/// </summary>
		public void Dispose ()
		{
			// Check which one is Com, then dispose it
			if ( _mediaType == MediaType.Com )
			{
				_com.Dispose();
			}

			// Check if it is network instead, then dispose it 
			if ( _mediaType == MediaType.Network )
			{
				_network.Dispose();
            }
		}

		/// <summary>
		///     The method aims to send a GetAuthorizedOperations 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult GetAuthorizedOperations ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.GetAuthorizedOperations();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.GetAuthorizedOperations();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a GetBill Properties 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult GetBillProperties ( string billIds, string paymentIds )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.GetBillProperties(billIds, paymentIds);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.GetBillProperties(billIds, paymentIds);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a GenerateBill
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult GetGenerateBill ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.GetGenerateBill();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.GetGenerateBill();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a GetReport
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult GetReport ( ReportAction reportAction, ReportFilterType reportFilterType, string reportFromDate,
		                             string reportToDate, string serialId, string terminalPin, string fromTime,
		                             string toTime )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.GetReport(reportAction, reportFilterType, reportFromDate, reportToDate, serialId,
                                     terminalPin, fromTime, toTime);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.GetReport(reportAction, reportFilterType, reportFromDate, reportToDate, serialId,
                                     terminalPin, fromTime, toTime);
            }
            else
            {
                result = null;
            }
            return result;
		}
        
		/// <summary>
		///     The method aims to return the transaction type
		///     of the defined POS (Network/Com)
		/// </summary>
		public TransactionType GetTransactionType ()
		{
            // Returns the last transaction type held by the active connection object; it is read
            // locally and sends nothing to the terminal.
            TransactionType result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.SSPTransactionType;
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.SSPTransactionType;
            }
            else
            {
                result = TransactionType.None;
            }
            return result;
		}

		/// <summary>
		///     Initializes the SSP1126 Virtual POS
		/// </summary>
		public void Initialization ( ResponseLanguage language, int timeout, AsyncType asyncType )
		{
			// Values are kept in fields so that a later SetCom can pass them on again; with no
			// prior call they are the type defaults, a timeout of 0 and the first enum members.
			_language = language;
			_timeout = timeout;
			_asyncType = asyncType;
			// The active connection is the one the last SetCom or SetLan made.
			PcPos link = _network != null ? _network : _com;
			if ( link != null )
			{
				link.Initialization(_language, _timeout, _asyncType);
				// Removing before adding keeps exactly one subscription per handler, so calling
				// Initialization repeatedly does not make CardSwiped or PosResultReceived fire
				// more than once per terminal event.
				link.SSPCardSwiped -= OnCardSwiped;
				link.SSPCardSwiped += OnCardSwiped;
				link.SSPPosResultReceived -= OnPosResultReceived;
				link.SSPPosResultReceived += OnPosResultReceived;

                // The message is queued on the shared LogEvent and written by the log call below;
                // "10000" is passed through unchanged as the log code.
                ev.addMessage("Method : Initialization in " + _mediaType.ToString() + ", Timeout : " + _timeout.ToString() +", Language : " +  _language.ToString() +", AsyncType : " + _asyncType.ToString());
                logListener.log(ev, "10000");
            }
		}

        /// <summary>
        ///     The method aims to send a inquery request 
        ///     to the defined POS (Network/Com)
        /// </summary>
        public PosResult Inquiry(string rrnBuff)
        {
            PosResult posResult;
            if (_mediaType == MediaType.Com)
            {
                posResult = _com.Inquiry(rrnBuff);
            }
            else if (_mediaType == MediaType.Network)
            {
                posResult = _network.Inquiry(rrnBuff);
            }
            else
            {
                posResult = null;
            }
            return posResult;

        }
        /// <summary>
		///     The method aims to send a MCIBillInquery request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult MCIBillInquery ( string mciNumber,PhoneBillType mciBillType)
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.MCIBillInquery(mciNumber, mciBillType);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.MCIBillInquery(mciNumber, mciBillType);
            }
            else
            {
                result = null;
            }
            return result;
		}
        /// <summary>
		///     The method aims to send a MCIBillPayment request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult MCIBillPayment ( string mciNumber, PhoneBillType mciBillType,string additionalData, string referenceData )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.MCIBillPayment(mciNumber, mciBillType, additionalData, referenceData);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.MCIBillPayment(mciNumber, mciBillType, additionalData, referenceData);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a MCIBillRequest
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult MCIBillRequest ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.MCIBillRequest();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.MCIBillRequest();
            }
            else
            {
                result = null;
            }
            return result;
		}
 
		/// <summary>
		///     The method aims to send a PaymentService request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PaymentServiceRequest ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PaymentServiceRequest();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PaymentServiceRequest();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PaymentServiceSendAmount request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PaymentServiceSendAmount ( string mainAmount, string amounts,string additionalData, string referenceData )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PaymentServiceSendAmount(mainAmount, amounts, additionalData, referenceData);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PaymentServiceSendAmount(mainAmount, amounts, additionalData, referenceData);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PcStarterInquery_QR request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PcStarterInquery_QR(string QRCode)
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PcStarterinquery_QR(QRCode);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PcStarterinquery_QR(QRCode);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PcStarterPurchase request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PcStarterPurchase ( string mainAmount, string amounts, string additionalData,
		                                     string referenceData, String ValidTerminalID = null, String PurchaseID = null,String ReserveData = null, int ReserveFlag = -1, String Amount_Iban = null, long totalAmount = -1 )
		{
            PosResult result;
            // This placeholder is always overwritten before it is read, so a null from the
            // connection is not replaced by an empty result.
            PosResult posResult = new PosResult();
            if (_mediaType == MediaType.Com)
            {
                posResult = _com.PcStarterPurchase(mainAmount, amounts, additionalData, referenceData, ValidTerminalID, PurchaseID, ReserveData, ReserveFlag, Amount_Iban, totalAmount);
                // A null result from the connection is returned as it is, as on the Network path.
                if (posResult != null && !String.IsNullOrEmpty(posResult.TerminalId))
                {
                    ev.addMessage("Method : PcStarterPurchase Called and result = " + posResult.ToString());
                    logListener.log(ev, "10000");
                }
                result = posResult;
            }
            else if (_mediaType == MediaType.Network)
            {
                posResult = _network.PcStarterPurchase(mainAmount, amounts, additionalData, referenceData, ValidTerminalID, PurchaseID, ReserveData, ReserveFlag, Amount_Iban, totalAmount);
                if (posResult != null && !String.IsNullOrEmpty(posResult.TerminalId))
                {
                    ev.addMessage("Method : PcStarterPurchase Called and result = " + posResult.ToString());
                    logListener.log(ev, "10000");
                }
                result = posResult;
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PcStarterPurchase_QR request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PcStarterPurchase_QR ( string mainAmount, string amounts, string additionalData,
		                                        string referenceData, String QRCode, String ValidTerminalID = null, String PurchaseID = null )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PcStarterPurchase_QR(mainAmount, amounts, additionalData, referenceData,
                                                      QRCode, ValidTerminalID, PurchaseID);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PcStarterPurchase_QR(mainAmount, amounts, additionalData, referenceData,
                                                      QRCode, ValidTerminalID, PurchaseID);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PinCharge request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PinCharge ( string additionalData, string referenceData )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PinCharge(additionalData, referenceData);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PinCharge(additionalData, referenceData);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PosStarterPurchase request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PosStarterPurchase ( string mainAmount, string amounts, string additionalData,
                                              string referenceData, int purchaseType, String ValidTerminalID = null, String PurchaseID = null, String ReserveData = null, int ReserveFlag = -1, String Amount_Iban = null, long totalAmount = -1 )
		{
            PosResult posResult = new PosResult();
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                posResult = _com.PosStarterPurchase(mainAmount, amounts, additionalData, referenceData, purchaseType, ValidTerminalID, PurchaseID,ReserveData,ReserveFlag, Amount_Iban, totalAmount);
                // Both paths check for null before reading TerminalId, so a null result is
                // returned as it is.
                if (posResult != null)
                {
                    if (!String.IsNullOrEmpty(posResult.TerminalId))
                    {
                        ev.addMessage("Method : PosStarterPurchase Called and result = " + posResult.ToString());
                        logListener.log(ev, "10000");
                    }
                }
                result = posResult;
            }
            else if (_mediaType == MediaType.Network)
            {
                posResult = _network.PosStarterPurchase(mainAmount, amounts, additionalData, referenceData, purchaseType, ValidTerminalID, PurchaseID, ReserveData, ReserveFlag, Amount_Iban, totalAmount);
                if (posResult != null && !String.IsNullOrEmpty(posResult.TerminalId))
                {
                    ev.addMessage("Method : PosStarterPurchase Called and result = " + posResult.ToString());
                    logListener.log(ev, "10000");
                }
                result = posResult;
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PosStarterPurchase_QR request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PosStarterPurchase_QR ( string mainAmount, string amounts, string additionalData,
                                                 string referenceData, int purchaseType, String QRCode, String ValidTerminalID = null, String PurchaseID = null)
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PosStarterPurchase_QR(mainAmount, amounts, additionalData, referenceData,
                                                     purchaseType, QRCode, ValidTerminalID, PurchaseID);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PosStarterPurchase_QR(mainAmount, amounts, additionalData, referenceData,
                                                     purchaseType, QRCode, ValidTerminalID, PurchaseID);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PosStarterPurchaseInit request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PosStarterPurchaseInit ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PosStarterPurchaseInit();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PosStarterPurchaseInit();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PosStarterQR724Purchase request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PosStarterQR724Purchase ( string QRID )
		{
            PosResult result;
            PosResult posResult = new PosResult();
            if (_mediaType == MediaType.Com)
            {
                posResult = _com.PosStarterQR724Purchase(QRID);
                // Both paths read TerminalId without a null check, so a null result from either
                // connection throws here.
                if (!String.IsNullOrEmpty(posResult.TerminalId))
                {
                    ev.addMessage("Method : PosStarterQR724Purchase Called and result = " + posResult.ToString());
                    logListener.log(ev, "10000");
                }
                result = posResult;
            }
            else if (_mediaType == MediaType.Network)
            {
                posResult = _network.PosStarterQR724Purchase(QRID);
                if (!String.IsNullOrEmpty(posResult.TerminalId))
                {
                    ev.addMessage("Method : PosStarterQR724Purchase Called and result = " + posResult.ToString());
                    logListener.log(ev, "10000");
                }
                result = posResult;
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PosStarterQRInqueryInit request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PosStarterQRInqueryInit ( string QRID )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PosStarterQRInqueyInit(QRID);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PosStarterQRInqueyInit(QRID);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a PosStarterQRPurchaseInit request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult PosStarterQRPurchaseInit(string QRAmount)
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.PosStarterQRPurchaseInit(QRAmount);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.PosStarterQRPurchaseInit(QRAmount);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to wait for Card insertion result 
		///     to be returned
		/// </summary>
		public PosResult PosWaitForResult ()
		{
            // Blocks for as long as the active connection's WaitForResult does; the timeout set in
            // Initialization is the value passed to the network object.
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.WaitForResult();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.WaitForResult();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to print last reciept details of POS (Network/Com)
		/// </summary>
		public PosResult PrintLastReciept ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.printLastReciept();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.printLastReciept();
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to set common configuration communication port either Com
		///     or network to be utilized by POS
		/// </summary>
		public bool SetCom ( String comPort )
		{
			// Every port set through this factory is opened at 19200 baud; SetCom takes no rate of
			// its own, so a terminal needing another speed cannot be reached without changing this
			// value.
			int baudRate = 19200;
			bool isSetComCalledForTheFirstTime = false;
			// Switching to Com disposes the network object, which closes its socket, and drops the
			// reference; from here on every request goes only to _com.
			_network?.Dispose();
			_network = null;
			_mediaType = MediaType.Com;
			bool setComResponse = false;
			if ( _com == null )
			{
				_com = new SspCom(comPort, baudRate);
				setComResponse = true;
				// Passes the stored language, timeout and async type to the new port, which opens its
				// serial channel, and wires CardSwiped and PosResultReceived to it.
				Initialization(_language, _timeout, _asyncType);
				isSetComCalledForTheFirstTime = true;
			}

			else if ( _com != null )
			{
				// String.Compare here is ordinal-aware and case-sensitive, so "com3" and "COM3"
				// count as different ports and cause the open port to be disposed and reopened.
				bool isComPortSame = String.Compare(_com.PortName, comPort) == 0;
				if ( !isComPortSame )
				{
					// The old port is disposed before the new SspCom is built, so the two never
					// hold a serial port at the same moment; reversing this order could fail when
					// the name differs only in case and both refer to one device.
					_com.Dispose();
					_com = new SspCom(comPort, baudRate);
					Initialization(_language, _timeout, _asyncType);
				}
				// Calling SetCom again with the same port name keeps the existing connection
				// untouched and still reports true.
				setComResponse = true;
			}

            // _com is never null at this point, because both branches above leave it assigned or
            // throw, so the method returns true whenever the constructor did not throw; despite
            // the variable name, a repeat call also returns true.
            if ( _com != null )
            {
                isSetComCalledForTheFirstTime = setComResponse;
            }
            else
            {
                isSetComCalledForTheFirstTime = false;
            }
            return isSetComCalledForTheFirstTime;
		}

        /// <summary>
		///     The method aims to set common configuration communication port either Com
		///     or network to be utilized by POS
		/// </summary>
        public bool SetLan(String ip)
		{
			// Switching to Network disposes the Com object, which releases its serial port, and
			// drops the reference, so a later SetCom opens the port anew.
			_com?.Dispose();
			_com = null;
			_mediaType = MediaType.Network;
			bool setLanResonse = false;
			// A new SspNetwork is built only when none is held (first call, or after SetCom); later
			// calls keep the same object and its event subscriptions and only change its address.
			if ( _network == null )
			{
				// Initialization is not called here, so a caller must call Initialization after
				// the first SetLan for the language, timeout, async type and events to reach the
				// network object. Calling Initialization before SetLan only stores the values.
				_network = new SspNetwork(ip);
				setLanResonse = true;
			}
            else if (_network != null)
            {
                _network.SetIpPort(ip);
                setLanResonse = true;
            }
            // Always true when no exception is thrown, since both branches assign _network and set
            // the flag.
            return _network != null && setLanResonse;
		}

		/// <summary>
		///     The method aims to send a TCIBillInquery
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult TCIBillInquery ( string phoneNumber, PhoneBillType phoneBillType )
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.TCIBillInquery(phoneNumber, phoneBillType);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.TCIBillInquery(phoneNumber, phoneBillType);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a TCIBillPayment request 
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult TCIBillPayment (string phoneNumber,PhoneBillType phoneBillType, string additionalData, string referenceData)
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.TCIBillPayment(phoneNumber, phoneBillType, additionalData, referenceData);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.TCIBillPayment(phoneNumber, phoneBillType, additionalData, referenceData);
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		///     The method aims to send a TCIBillRequest
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult TCIBillRequest ()
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.TCIBillRequest();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.TCIBillRequest();
            }
            else
            {
                result = null;
            }
            return result;
		}
        /// <summary>
        /// Asks the active connection for the terminal number; the result comes back in a PosResult
        /// like the other requests, not as a plain string.
        /// </summary>
        public PosResult TerminalID()
        {
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.GetTerminalNumber();
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.GetTerminalNumber();
            }
            else
            {
                result = null;
            }

            return result;
        }
        /// <summary>
		///     The method aims to send a TopupCharge request
		///     to the defined POS (Network/Com)
		/// </summary>
		public PosResult TopupCharge(string mobileNumber,string additionalData, string referenceData)
		{
            PosResult result;
            if (_mediaType == MediaType.Com)
            {
                result = _com.TopupCharge(mobileNumber,additionalData,referenceData);
            }
            else if (_mediaType == MediaType.Network)
            {
                result = _network.TopupCharge(mobileNumber, additionalData, referenceData);
            }
            else
            {
                result = null;
            }
            return result;
		}
		#endregion

		#region Events

		/// <summary>
		///     Delegate to the event of Card Swiped event
		/// </summary>
		public event SSPCardSwipedDelegate
			CardSwiped;

		/// <summary>
		///     Delegate to the event of Pos Result event
		/// </summary>
		public event SSPPosResultReceivedDelegate
			PosResultReceived;

		/// <summary>
		///     Method to define call back method to be triggered  when CardSwiped event received
		/// </summary>
		private void OnCardSwiped ( PosResult posResult )
		{
            // The null check skips raising the event when no client has subscribed; the handler
            // runs on whatever thread the connection raises its event on.
            if (CardSwiped != null)
				CardSwiped(posResult);
		}

		/// <summary>
		///     Method to define call back method to be triggered  when PosResult event received
		/// </summary>
		private void OnPosResultReceived ( PosResult posResult )
		{
            // Forwards results that arrive asynchronously from the connection, which Initialization
            // wires on either path.
            if (PosResultReceived != null)
                PosResultReceived(posResult);
		}
		#endregion
	}
}
