using WelvoLia.PCPOS.MideFen.MessageEngine.ISOFields;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// This class holds the ISO 8583 field layout used to pack and unpack PC-POS messages, and
    /// turns decoded messages into PosResult objects.
    /// </summary>
    class HypercomPackager : ISOBasePackager
    {
        /// <summary>
        /// The array position is the ISO 8583 field number: entry 0 is the MTI and entry 1 the
        /// bitmap. Adding or removing an entry therefore shifts every later field onto the wrong
        /// packager. Entries exist for fields 0 through 127 only.
        /// </summary>
        protected ISOFieldPackager[] fld = new ISOFieldPackager[]{
        /*000     MESSAGE TYPE INDICATOR*/new IFB_NUMERIC (4, "MESSAGE TYPE INDICATOR", true),
        /*001     BITMAP */				new IFB_BITMAP  (16,"BIT MAP"),
        /*002     PAN - PRIMARY ACCOUNT NUMBER*/	new IFB_LLNUM   (20, "PAN - PRIMARY ACCOUNT NUMBER", true),
        /*003     PROCESSING CODE*/		new IFB_NUMERIC (6,  "PROCESSING CODE", true),
        /*004     AMOUNT, TRANSACTION*/		new IFB_NUMERIC (12, "AMOUNT, TRANSACTION", true),
        /*005     AMOUNT, SETTLEMENT*/		new IFB_NUMERIC (12, "AMOUNT, SETTLEMENT", true),
        /*006     AMOUNT, CARDHOLDER BILLING*/	new IFB_NUMERIC (12, "AMOUNT, CARDHOLDER BILLING", true),
        /*007     TRANSMISSION DATE AND TIME*/	new IFB_NUMERIC (10, "TRANSMISSION DATE AND TIME", true),
        /*008     AMOUNT, CARDHOLDER BILLING FEE*/new IFB_NUMERIC (8,  "AMOUNT, CARDHOLDER BILLING FEE", true),
        /*009     CONVERSION RATE, SETTLEMENT*/	new IF_CHAR     (8,  "CONVERSION RATE, SETTLEMENT"),
        /*010     CONVERSION RATE, CARDHOLDER BILLING*/new IF_CHAR  (8,  "CONVERSION RATE, CARDHOLDER BILLING"),
        /*011     SYSTEM TRACE AUDIT NUMBER*/	new IFB_NUMERIC (6,  "SYSTEM TRACE AUDIT NUMBER", true),
        /*012     TIME, LOCAL TRANSACTION*/	new IFB_NUMERIC (6,  "TIME, LOCAL TRANSACTION", true),
        /*013     DATE, LOCAL TRANSACTION*/	new IFB_NUMERIC (4,  "DATE, LOCAL TRANSACTION", true),
        /*014     DATE, EXPIRATION*/		new IFB_NUMERIC (4,  "DATE, EXPIRATION", true),
        /*015     DATE, SETTLEMENT*/		new IFB_NUMERIC (4,  "DATE, SETTLEMENT", true),
        /*016     DATE, CONVERSION*/		new IFB_NUMERIC (4,  "DATE, CONVERSION", true),
        /*017     DATE, CAPTURE*/			new IFB_NUMERIC (4,  "DATE, CAPTURE", true),
        /*018     MERCHANTS TYPE*/			new IFB_NUMERIC (4,  "MERCHANTS TYPE", true),
        /*019     ACQUIRING INSTITUTION COUNTRY CODE*/new IFB_NUMERIC (3,"ACQUIRING INSTITUTION COUNTRY CODE", true),
        /*020     PAN EXTENDED COUNTRY CODE*/	 new IFB_NUMERIC (3, "PAN EXTENDED COUNTRY CODE", true),
        /*021     FORWARDING INSTITUTION COUNTRY CODE*/ new IFB_NUMERIC (3,"FORWARDING INSTITUTION COUNTRY CODE", true),
        /*022     POINT OF SERVICE ENTRY MODE*/ new IFB_NUMERIC (3, "POINT OF SERVICE ENTRY MODE", true),
        /*023     CARD SEQUENCE NUMBER*/	 new IFB_NUMERIC (3, "CARD SEQUENCE NUMBER", true),
        /*024     NETWORK INTERNATIONAL IDENTIFIEER*/ new IFB_NUMERIC (3, "NETWORK INTERNATIONAL IDENTIFIEER",true),
        /*025     POINT OF SERVICE CONDITION CODE*/ new IFB_NUMERIC (2, "POINT OF SERVICE CONDITION CODE", true),
        /*026     POINT OF SERVICE PIN CAPTURE CODE*/ new IFB_NUMERIC (2, "POINT OF SERVICE PIN CAPTURE CODE", true),
        /*027     AUTHORIZATION IDENTIFICATION RESP LEN*/ new IFB_NUMERIC (1, "AUTHORIZATION IDENTIFICATION RESP LEN", true),
        /*028     AMOUNT, TRANSACTION FEE*/ new IFB_AMOUNT (9, "AMOUNT, TRANSACTION FEE", true),
        /*029     AMOUNT, SETTLEMENT FEE*/	 new IFB_AMOUNT (9, "AMOUNT, SETTLEMENT FEE", true),
        /*030     AMOUNT, TRANSACTION PROCESSING FEE*/ new IFB_AMOUNT (9, "AMOUNT, TRANSACTION PROCESSING FEE", true),
        /*031     AMOUNT, SETTLEMENT PROCESSING FEE*/ new IFB_AMOUNT (9, "AMOUNT, SETTLEMENT PROCESSING FEE", true),
        /*032     ACQUIRING INSTITUTION IDENT CODE*/ new IFB_LLNUM (11, "ACQUIRING INSTITUTION IDENT CODE", pad),
        /*033     FORWARDING INSTITUTION IDENT CODE*/ new IFB_LLNUM (11, "FORWARDING INSTITUTION IDENT CODE", pad),
        /*034     PAN EXTENDED*/		 new IFB_LLCHAR (28, "PAN EXTENDED"),
        /*035     TRACK 2 DATA*/		 new IFB_LLNUM(37, "TRACK 2 DATA",   pad, true),
        /*036     TRACK 3 DATA*/          new IFB_LLLCHAR (104, "TRACK 3 DATA"),
        /*037     RETRIEVAL REFERENCE NUMBER*/ new IF_CHAR (12, "RETRIEVAL REFERENCE NUMBER", false),
        /*038     AUTHORIZATION IDENTIFICATION RESPONSE*/ new IF_CHAR (6,  "AUTHORIZATION IDENTIFICATION RESPONSE"),
        /*039     RESPONSE CODE*/		 new IF_CHAR (2,  "RESPONSE CODE", true),
        /*040     SERVICE RESTRICTION CODE*/	 new IF_CHAR (3,  "SERVICE RESTRICTION CODE"),
        /*041     CARD ACCEPTOR TERMINAL IDENTIFICACION*/ new IF_CHAR (8, "CARD ACCEPTOR TERMINAL IDENTIFICACION", true),
        /*042     CARD ACCEPTOR IDENTIFICATION CODE*/ new IF_CHAR (15, "CARD ACCEPTOR IDENTIFICATION CODE"),
        /*043     CARD ACCEPTOR NAME/LOCATION*/ new IF_CHAR (40, "CARD ACCEPTOR NAME/LOCATION"),
        /*044     ADITIONAL RESPONSE DATA*/	 new IFB_LLCHAR (99,  "ADITIONAL RESPONSE DATA"),
        /*045     TRACK 1 DATA*/		 new IFB_LLCHAR (76, "TRACK 1 DATA"),
        /*046     ADITIONAL DATA - ISO*/	 new IFB_LLLCHAR(999, "ADITIONAL DATA - ISO"),
        /*047     ADITIONAL DATA - NATIONAL*/new IFB_LLLCHAR (999, "ADITIONAL DATA - NATIONAL"),
        /*048     ADITIONAL DATA - PRIVATE*/new IFB_LLLCHAR (999, "ADITIONAL DATA - PRIVATE"),
        /*049     CURRENCY CODE, TRANSACTION*/new IF_CHAR (3,  "CURRENCY CODE, TRANSACTION"),
        /*050     CURRENCY CODE, SETTLEMENT*/ new IF_CHAR (3,  "CURRENCY CODE, SETTLEMENT"),
        /*051     CURRENCY CODE, CARDHOLDER BILLING*/  new IF_CHAR (3, "CURRENCY CODE, CARDHOLDER BILLING"),
        /*052     PIN DATA*/		 new IFB_BINARY (8, "PIN DATA"),
        /*053     SECURITY RELATED CONTROL INFORMATION*/ new IFB_NUMERIC (16,"SECURITY RELATED CONTROL INFORMATION", true),
        /*054     ADDITIONAL AMOUNTS*/		 new IFB_LLLCHAR(120, "ADDITIONAL AMOUNTS"),
        /*055     RESERVED ISO */		 new IFB_LLLCHAR(999, "RESERVED ISO"),
        /*056     RESERVED ISO */		 new IFB_LLLCHAR(999, "RESERVED ISO"),
        /*057     RESERVED NATIONAL */		 new IFB_LLLCHAR(999, "RESERVED NATIONAL"),
        /*058     RESERVED NATIONAL */		 new IFB_LLLCHAR(999, "RESERVED NATIONAL"),
        /*059     RESERVED NATIONAL */		 new IFB_LLLCHAR(999, "RESERVED NATIONAL"),
        /*060     RESERVED PRIVATE */		 new IFB_LLLCHAR(999, "RESERVED PRIVATE"),
        /*061     RESERVED PRIVATE */		 new IFB_LLLCHAR(999, "RESERVED PRIVATE"),
        /*062     RESERVED PRIVATE */		 new IFB_LLLCHAR(999, "RESERVED PRIVATE"),
        /*063     RESERVED PRIVATE */		 new IFB_LLLCHAR(999, "RESERVED PRIVATE"),
        /*064     MESSAGE AUTHENTICATION CODE FIELD*/ new IFB_BINARY (8, "MESSAGE AUTHENTICATION CODE FIELD"),
        /*065     BITMAP, EXTENDED*/ new IFB_BINARY (1, "BITMAP, EXTENDED"),
        /*066     SETTLEMENT CODE*/ new IFB_NUMERIC (1, "SETTLEMENT CODE", true),
        /*067     EXTENDED PAYMENT CODE*/ new IFB_NUMERIC (2, "EXTENDED PAYMENT CODE", true),
        /*068     RECEIVING INSTITUTION COUNTRY CODE*/ new IFB_NUMERIC (3, "RECEIVING INSTITUTION COUNTRY CODE", true),
        /*069     SETTLEMENT INSTITUTION COUNTRY CODE*/ new IFB_NUMERIC (3, "SETTLEMENT INSTITUTION COUNTRY CODE", true),
        /*070     NETWORK MANAGEMENT INFORMATION CODE*/ new IFB_NUMERIC (3, "NETWORK MANAGEMENT INFORMATION CODE", true),
        /*071     MESSAGE NUMBER*/ new IFB_NUMERIC (4, "MESSAGE NUMBER", true),
        /*072     MESSAGE NUMBER LAST*/ new IFB_NUMERIC (4, "MESSAGE NUMBER LAST", true),
        /*073     DATE ACTION*/ new IFB_NUMERIC (6, "DATE ACTION", true),
        /*074     CREDITS NUMBER*/ new IFB_NUMERIC (10, "CREDITS NUMBER", true),
        /*075     CREDITS REVERSAL NUMBER*/ new IFB_NUMERIC (10, "CREDITS REVERSAL NUMBER", true),
        /*076     DEBITS NUMBER*/ new IFB_NUMERIC (10, "DEBITS NUMBER", true),
        /*077     DEBITS REVERSAL NUMBER*/ new IFB_NUMERIC (10, "DEBITS REVERSAL NUMBER", true),
        /*078     TRANSFER NUMBER*/ new IFB_NUMERIC (10, "TRANSFER NUMBER", true),
        /*079     TRANSFER REVERSAL NUMBER*/ new IFB_NUMERIC (10, "TRANSFER REVERSAL NUMBER", true),
        /*080     INQUIRIES NUMBER*/ new IFB_NUMERIC (10, "INQUIRIES NUMBER", true),
        /*081     AUTHORIZATION NUMBER*/ new IFB_NUMERIC (10, "AUTHORIZATION NUMBER", true),
        /*082     CREDITS, PROCESSING FEE AMOUNT*/ new IFB_NUMERIC (12, "CREDITS, PROCESSING FEE AMOUNT", true),
        /*083     CREDITS, TRANSACTION FEE AMOUNT*/ new IFB_NUMERIC (12, "CREDITS, TRANSACTION FEE AMOUNT", true),
        /*084     DEBITS, PROCESSING FEE AMOUNT*/ new IFB_NUMERIC (12, "DEBITS, PROCESSING FEE AMOUNT", true),
        /*085     DEBITS, TRANSACTION FEE AMOUNT*/ new IFB_NUMERIC (12, "DEBITS, TRANSACTION FEE AMOUNT", true),
        /*086     CREDITS, AMOUNT*/ new IFB_NUMERIC (16, "CREDITS, AMOUNT", true),
        /*087     CREDITS, REVERSAL AMOUNT*/ new IFB_NUMERIC (16, "CREDITS, REVERSAL AMOUNT", true),
        /*088     DEBITS, AMOUNT*/ new IFB_NUMERIC (16, "DEBITS, AMOUNT", true),
        /*089     DEBITS, REVERSAL AMOUNT*/ new IFB_NUMERIC (16, "DEBITS, REVERSAL AMOUNT", true),
        /*090     ORIGINAL DATA ELEMENTS*/ new IFB_NUMERIC (42, "ORIGINAL DATA ELEMENTS", true),
        /*091     FILE UPDATE CODE*/ new IF_CHAR (1, "FILE UPDATE CODE"),
        /*092     FILE SECURITY CODE*/ new IF_CHAR (2, "FILE SECURITY CODE"),
        /*093     RESPONSE INDICATOR*/ new IF_CHAR (6, "RESPONSE INDICATOR"),
        /*094     SERVICE INDICATOR*/ new IF_CHAR (7, "SERVICE INDICATOR"),
        /*095     REPLACEMENT AMOUNTS*/ new IF_CHAR (42, "REPLACEMENT AMOUNTS"),
        /*096     MESSAGE SECURITY CODE*/ new IFB_BINARY (16, "MESSAGE SECURITY CODE"),
        /*097     AMOUNT, NET SETTLEMENT*/ new IFB_AMOUNT (17, "AMOUNT, NET SETTLEMENT", pad),
        /*098     PAYEE*/ new IF_CHAR (25, "PAYEE"),
        /*099     SETTLEMENT INSTITUTION IDENT CODE*/ new IFB_LLNUM (11, "SETTLEMENT INSTITUTION IDENT CODE", pad),
        /*100     RECEIVING INSTITUTION IDENT CODE*/ new IFB_LLNUM (11, "RECEIVING INSTITUTION IDENT CODE", pad),
        /*101     FILE NAME*/ new IFB_LLCHAR (17, "FILE NAME"),
        /*102     ACCOUNT IDENTIFICATION 1*/ new IFB_LLCHAR (28, "ACCOUNT IDENTIFICATION 1"),
        /*103     ACCOUNT IDENTIFICATION 2*/ new IFB_LLNUM (99, "ACCOUNT IDENTIFICATION 2", true),
        /*104     TRANSACTION DESCRIPTION*/ new IFB_LLLCHAR (100, "TRANSACTION DESCRIPTION"),
        /*105     RESERVED ISO USE*/ new IFB_LLLCHAR (999, "RESERVED ISO USE"),
        /*106     RESERVED ISO USE*/ new IFB_LLLCHAR (999, "RESERVED ISO USE"),
        /*107     RESERVED ISO USE*/ new IFB_LLLCHAR (999, "RESERVED ISO USE"),
        /*108     RESERVED ISO USE*/ new IFB_LLLCHAR (999, "RESERVED ISO USE"),
        /*109     RESERVED ISO USE*/ new IFB_LLLCHAR (999, "RESERVED ISO USE"),
        /*110     RESERVED ISO USE*/ new IFB_LLLCHAR (999, "RESERVED ISO USE"),
        /*111     RESERVED ISO USE*/ new IFB_LLLCHAR (999, "RESERVED ISO USE"),
        /*112     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*113     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*114     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*115     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*116     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*117     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*118     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*119     RESERVED NATIONAL USE*/ new IFB_LLLCHAR (999, "RESERVED NATIONAL USE"),
        /*120     RESERVED PRIVATE USE*/ new IFB_LLLCHAR (999, "RESERVED PRIVATE USE"),
        /*121     RESERVED PRIVATE USE*/ new IFB_LLLCHAR (999, "RESERVED PRIVATE USE"),
        /*122     RESERVED PRIVATE USE*/ new IFB_LLLCHAR (999, "RESERVED PRIVATE USE"),
        /*123     RESERVED PRIVATE USE*/ new IFB_LLLCHAR (999, "RESERVED PRIVATE USE"),
        /*124     RESERVED PRIVATE USE*/ new IFB_LLLCHAR (999, "RESERVED PRIVATE USE"),
        /*125     RESERVED PRIVATE USE*/ new IFB_LLLCHAR (999, "RESERVED PRIVATE USE"),
        /*126     RESERVED PRIVATE USE*/ new IFB_LLLCHAR (999, "RESERVED PRIVATE USE"),
        /*127     RESERVED PRIVATE USE MAC 2*/ new IFB_BINARY (8, "MAC 2")
        };



        private static bool pad;
        public byte[] DecodeBuffer2 { get; set; }
        internal HypercomPackager()
        {
            // The field initializer has already filled fld before this body runs, so the full
            // layout is registered before any message is packed or unpacked.
            setFieldPackager(fld);
        }

        internal PosResult ConvertMsgToResult(PcPosMsg pcPosMsg, ResponseLanguage language)
        {
            // Each property is filled only when its field is present in the message. Absent fields
            // leave the PosResult default, so callers cannot tell "not sent" from "sent empty" by
            // the property alone.
            PosResult res = new PosResult();
            // Field 6 maps to AffectiveAmount and field 5 to SettelAmount. The mapping is by field
            // number, not by the ISO names in the layout above.
            if (pcPosMsg.hasField(6))
                res.AffectiveAmount = pcPosMsg.getString(6);
            if (pcPosMsg.hasField(5))
                res.SettelAmount = pcPosMsg.getString(5);
            if (pcPosMsg.hasField(11))
                res.SerialId = pcPosMsg.getString(11);
            if (pcPosMsg.hasField(37))
                res.RRN = pcPosMsg.getString(37);
            // Field 38 is stored as TraceNumber and field 11 as SerialId, not under their ISO
            // names.
            if (pcPosMsg.hasField(38))
                res.TraceNumber = pcPosMsg.getString(38);
            if (pcPosMsg.hasField(39))
            {
                res.ResponseCode = pcPosMsg.getString(39);
                // The description is looked up from the response code in the requested language.
                // It is set only when field 39 is present.
                res.ResponseDescription = Common.GetResponseMessage(language, res.ResponseCode);
            }
            if (pcPosMsg.hasField(41))
                res.TerminalId = pcPosMsg.getString(41);
            // Fields 46 and 47 are declared as LLL character data above, and here they are taken
            // as the transaction date and the POS version string.
            if (pcPosMsg.hasField(46))
                res.TxnDate = pcPosMsg.getString(46);
            if (pcPosMsg.hasField(47))
                res.POS_Version = pcPosMsg.getString(47);
            if (pcPosMsg.hasField(54))
                res.ReqAmount = pcPosMsg.getString(54);
            if (pcPosMsg.hasField(57))
            {
                // Field 57 means different things depending on the processing code. When field 3
                // equals the QR purchase-id result code, field 57 is QR text. Otherwise it is the
                // purchase-type list, kept both raw and parsed into a dictionary.
                if (pcPosMsg.hasField(3) && pcPosMsg.getString(3) == Common.SSPQRPurchaseIDResult)
                    res.QRIDText = pcPosMsg.getString(57);
                else
                {
                    res.PurchaseTypes = pcPosMsg.getString(57);
                    res.PurchaseTypesDictionary = Common.ConvertPurchaseTypes(pcPosMsg.getString(57));
                }
            }
            if (pcPosMsg.hasField(58))
                res.ChargePin = pcPosMsg.getString(58);
            if (pcPosMsg.hasField(59))
                res.ChargeSerial = pcPosMsg.getString(59);
            if (pcPosMsg.hasField(60))
            {
                // Field 60 is likewise chosen by processing code. Only the last four digits of
                // field 3 are tested, so a six-digit code such as 120003 selects the SHA-2 card
                // hash. Any other code, or a missing field 3, selects the charge emergency number.
                if (pcPosMsg.hasField(3) && pcPosMsg.getString(3).EndsWith("0003"))
                    res.CardNumberHash_Sha2 = pcPosMsg.getString(60);
                else
                    res.ChargeEmergencyNumber = pcPosMsg.getString(60);
            }
            if (pcPosMsg.hasField(61))
            {
                // Key placeholder: supply the real key here.
                byte[] b = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                int i = 0;
                // Field 61 is read as decimal byte values separated by '-'. For example,
                // "12-0-255" gives the three bytes {12, 0, 255}.
                string[] nbrs = pcPosMsg.getString(61).Split('-');
                byte[] Data = new byte[nbrs.Length];

                foreach (string nbr in nbrs)
                {
                    // byte.Parse throws on a token that is empty, non-numeric or outside 0..255,
                    // and the exception leaves this method. An empty field 61 splits into one
                    // empty token and so throws.
                    Data[i++] = byte.Parse(nbr);
                }
                string s = System.Text.Encoding.ASCII.GetString(Common.Decryption(Data, b));
            }
            if (pcPosMsg.hasField(62))
                res.CardNumberMask = pcPosMsg.getString(62);
            if (pcPosMsg.hasField(63))
                res.CardNumberHash_Sha1 = pcPosMsg.getString(63);
            return res;

        }
        /// <summary>
        /// This method validates a decoded message against the known SSP response cases and builds
        /// the matching PosResult. Recognized replies are either converted in full or reduced to a
        /// fixed response code.
        /// </summary>
        internal PosResult ConvertValidatedPosResult(PcPosMsg pcPosMsg, ResponseLanguage language)
        {
            // A null message yields null rather than a result, so callers must check for it.
            if (pcPosMsg == null)
                return null;
            // The order of these checks matters, because the first match wins. A cancel response
            // is tested before the timeout, NACK and no-transaction cases, and those three are
            // tested before any generic acknowledgement on field 39. Moving a branch can change
            // which result a message produces. String == compares contents here, not references.
            if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(39) == Common.SSPCancleRes)
                return ConvertMsgToResult(pcPosMsg, language);
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(3) == Common.SSPTimeout)
            {
                // Timeout, NACK and no-transaction replies produce a result carrying only a fixed
                // response code and its localized description. No other fields are copied from the
                // message, so amounts, RRN and terminal id stay unset.
                PosResult res = new PosResult
                {
                    ResponseCode = "68",
                    ResponseDescription = Common.GetResponseMessage(language, "68")
                };
                return res;
            }
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(3) == Common.SSPNack)
            {
                PosResult res = new PosResult
                {
                    ResponseCode = "72",
                    ResponseDescription = Common.GetResponseMessage(language, "72")
                };
                return res;
            }
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(39) == Common.SSPNoTransactionRes)
            {
                PosResult res = new PosResult
                {
                    ResponseCode = "08",
                    ResponseDescription = Common.GetResponseMessage(language, "08")
                };
                return res;
            }
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(3) != null && pcPosMsg.getString(3).EndsWith("0003"))
                return ConvertMsgToResult(pcPosMsg, language);
            if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(39) == Common.SSPAckRes)
                return ConvertMsgToResult(pcPosMsg, language);
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(39) == Common.SSPNackRes)
                return ConvertMsgToResult(pcPosMsg, language);
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(39) == Common.SSPInvalidRes)
                return ConvertMsgToResult(pcPosMsg, language);
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(39) == Common.SSPAccessRes)
                return ConvertMsgToResult(pcPosMsg, language);
            else if (pcPosMsg.getMTI() == Common.SSPMti && pcPosMsg.getString(39) == Common.SSPNoTransactionRes)
                return ConvertMsgToResult(pcPosMsg, language);
            else if (pcPosMsg.hasField(3))
                return ConvertMsgToResult(pcPosMsg, language);
            else
            {
                // This is the fallback for messages that matched nothing above; it carries
                // response code "20" and its description.
                PosResult res = new PosResult
                {
                    ResponseCode = "20"
                };
                res.ResponseDescription = Common.GetResponseMessage(language, res.ResponseCode);
                return res;
            }


        }
    }
}
