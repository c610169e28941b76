/*
 * Decodes one reply frame into a Result, and holds two static text tests that the parser does not
 * call. ExtractReceiveBytes checks a four-digit ASCII length prefix against the frame size and
 * verifies a trailing two-byte CRC16 over the bytes between them. It then walks that payload as
 * tag, length, value records and keeps each decoded field in a local string. After the walk the
 * locals are normalised into the Result, the echoed processing code and late-reply case are
 * checked, and the first two characters of the C0 field pick the return code. Length, CRC and
 * processing-code failures return early with their own codes, and exceptions that escape the inner
 * handlers end as ERR_POS_INVALID_VERSION.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WelvoLia.PCPOS.BehPardakht
{
    public partial class Transaction
    {
        /// <summary>
        /// Frame layout expected here: bytes 0-3 are the total frame length as ASCII decimal
        /// digits, the last two bytes are the CRC, and everything in between is a sequence of
        /// one-byte tag, one-byte length, value records. inTransPCode is the processing code of the
        /// request, compared against tag A2 and tested for "ff" near the end.
        /// </summary>
        private Result ExtractReceiveBytes(byte[] inRecData, string inTransPCode, string inTransSendAmount)
        {
            // These placeholders are what the caller sees on every early return (bad length, bad
            // CRC, processing-code mismatch, outer exception), because those paths set only
            // ReturnCode before returning.
            Result trResult = new Result();
            trResult.SerialTransaction = "000000";
            trResult.TraceNumber = "0000000000000";
            trResult.TransactionDate = "0000000000";
            trResult.TransactionTime = "00000";
            trResult.PAN = "000000***0000";
            trResult.TerminalNo = "00000000";
            trResult.AccountNo = "00000000000000";
            trResult.ReasonCode = "";
            trResult.RequestId = "";
            trResult.Amount = "";
            trResult.AccountSaleCreadit = "";
            // Per-field defaults used when a tag is absent from the reply. The all-zero ones parse
            // to "0" in the Int64.Parse calls after the loop. The empty ones either skip an
            // optional Result field or make a later parse throw into the outer catch.
            string TransSerialTransaction = "000000";
            string TransTraceNumber = "000000000000";
            string TransTransactionDate = "0000000000";
            string TransTransactionTime = "00000";
            string TransPAN = "";
            string TransPANEnd = "0000";
            string TransTerminalNo = "00000000";
            string TransAccountNo = "00000000000000";
            string TransPcID = "00000000000000";
            string TransResult = "";
            string TransAmount = "";
            string TransRequestId = "";
            string TransAccountSaleCreadit = "";
            string TransDiscountAmount = "";
            string SnapLen = "";
            string TransSnapAmount = "";
            string TransAdditionalData = "";
            string HashCard = "";
            string TransFields = "";

            // Stays ERR_POS_PC_OTHER when the result code is "NO", "FS" or a number outside 1..99
            // that none of the branches below picks.
            Result.return_codes func_ret = Result.return_codes.ERR_POS_PC_OTHER;

            int len = 0;

            try
            {
                //طول بيوت ارسالي تا بيوت چاك سام بعدي
                byte[] RecData_All = new byte[inRecData.Length];
                // The whole parse reads from this copy, RecData_All, and never from inRecData
                // itself.
                for (int i = 0; i < inRecData.Length; i++)
                {
                    RecData_All[i] = inRecData[i];
                }
                string sLintBegin = "";
                // Fewer than four bytes throws IndexOutOfRangeException, and non-digit characters
                // make Convert.ToInt32 throw FormatException. Both go to the outer catch and come
                // back as ERR_POS_INVALID_VERSION.
                for (int i = 0; i <= 3; i++)
                    sLintBegin += Convert.ToChar(RecData_All[i]);
                len = Convert.ToInt32(sLintBegin);

                // The prefix counts the whole frame, including itself and the CRC. For example,
                // bytes '0','0','2','5' give 25, so the array must hold exactly 25 bytes.
                if (len != RecData_All.Length)
                {
                    trResult.ReturnCode = (int)Result.return_codes.ERR_INVALID_RECIVE_DATA_LENGTH;
                    return trResult;
                }
                else
                {
                    byte[] receiveData_crc = new byte[2];
                    //يافتن چك سام
                    int j = 0;
                    // The received CRC is the last two bytes, kept in their wire order for the
                    // byte-by-byte comparison below.
                    for (int i = len - 2; i < len; i++)
                    {
                        receiveData_crc[j] = RecData_All[i];
                        j++;
                    }

                    byte[] calculated_crc = new byte[2];
                    try
                    {
                        //يافتن دستي چك سام
                        CRCTool crc = new CRCTool();
                        // For a 25-byte frame this is 25 - 4 - 2 = 19 bytes, indices 4 to 22, with
                        // the CRC at 23 and 24. A frame shorter than 6 bytes gives a negative
                        // size, and the array allocation throws into the catch below.
                        var effectiveDatalen = RecData_All.Length - 4 - 2;//بابت چک سام 2بیت بابت قبل ترا طول 4بیت اضافه و کم شده است
                        var effectiveData = new byte[effectiveDatalen];
                        j = 4;
                        for (int i = 0; i < effectiveDatalen; i++)
                        {
                            effectiveData[i] = RecData_All[j];
                            j++;
                        }
                        crc.Init(CRCTool.CRCCode.CRC16);
                        // BitConverter writes the ushort in the host's byte order, low byte first
                        // on little-endian machines. The frame's two CRC bytes must therefore
                        // appear in that same order to match.
                        calculated_crc = BitConverter.GetBytes((ushort)crc.crctablefast(effectiveData));

                    }
                    catch (Exception)
                    {
                        // Any failure while building the payload or computing the CRC ends here
                        // with the CRC error code, not the outer ERR_POS_INVALID_VERSION.
                        trResult.ReturnCode = (int)Result.return_codes.ERRR_INVALID_RECIVE_DATA_CRC;//error in calculating crc
                        return trResult;
                    }

                    try
                    {
                        if (calculated_crc.Length != receiveData_crc.Length)
                        {
                            trResult.ReturnCode = (int)Result.return_codes.ERR_BUY_CRCERROR;
                            return trResult;
                        }
                        else
                        {
                            // The first differing byte stops the check. A frame whose CRC matches
                            // with its bytes swapped is still rejected.
                            for (int i = 0; i < calculated_crc.Length; i++)
                            {
                                if (calculated_crc[i] != receiveData_crc[i])
                                {
                                    trResult.ReturnCode = (int)Result.return_codes.ERR_BUY_CRCERROR;
                                    return trResult;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        trResult.ReturnCode = (int)Result.return_codes.ERR_BUY_CRCERROR;
                        return trResult;
                    }


                    //********* اکنون نوبت به خوانش دیتای اصلی است که بین چک سام و طول است
                    //effectiveData 
                    var _effectiveDatalen = RecData_All.Length - 4 - 2;//بابت چک سام 2بیت بابت قبل ترا طول 4بیت اضافه و کم شده است
                    // Same payload slice as the CRC input, rebuilt here for the tag walk.
                    var _effectiveData = new byte[_effectiveDatalen];
                    j = 4;
                    for (int i = 0; i < _effectiveDatalen; i++)
                    {
                        _effectiveData[i] = RecData_All[j];
                        j++;
                    }

                    j = 0;

                    // j is the read cursor into the payload. Each case reads its length byte and
                    // that many value bytes, advancing j past them. A length that runs past the
                    // end throws IndexOutOfRangeException into the outer catch. A tag byte that
                    // matches no case is skipped alone, and the next byte is read as a tag.
                    for (;;)
                    {
                        if (j >= _effectiveData.Length)
                            break;

                        byte first = _effectiveData[j];
                        j++;
                        switch (first)
                        {
                            // C0 holds the result code as ASCII. Only its first two characters are
                            // used later, and a reply without C0 leaves TransResult empty, so the
                            // Substring below throws.
                            case 0xC0:
                                byte secondC0 = _effectiveData[j];
                                j++;
                                string RecData_C0 = "";
                                for (int i = 0; i < secondC0; i++)
                                {
                                    RecData_C0 += Convert.ToChar(_effectiveData[j]);
                                    j++;
                                }

                                // TransFields collects a "tag:value" summary of everything
                                // decoded. Only C0 is written without a leading comma.
                                TransFields += "C0:" + RecData_C0;
                                TransResult = RecData_C0;

                                break;
                            case 0xC1:
                                byte secondC1 = _effectiveData[j];
                                j++;
                                byte[] RecData_C1 = new byte[secondC1];
                                for (int i = 0; i < secondC1; i++)
                                {
                                    RecData_C1[i] = _effectiveData[j];
                                    j++;
                                }

                                // BCD2ByteArray unpacks the packed field. Each element of its
                                // result is then appended as a decimal number, so {0, 0, 1, 2}
                                // becomes "0012", and leading zeros survive until the Int64.Parse
                                // after the loop.
                                byte[] tSerial = BCD2ByteArray(RecData_C1);

                                string tmpC1 = "";
                                for (int i = 0; i < tSerial.Length; i++)
                                    tmpC1 += Convert.ToUInt16(tSerial[i]);

                                TransFields += ",C1:" + tmpC1;
                                TransSerialTransaction = tmpC1;
                                break;
                            case 0xC2:
                                byte secondC2 = _effectiveData[j];
                                j++;
                                byte[] RecData_C2 = new byte[secondC2];
                                for (int i = 0; i < secondC2; i++)
                                {
                                    RecData_C2[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tTrace = BCD2ByteArray(RecData_C2);

                                string tmpC2 = "";
                                for (int i = 0; i < tTrace.Length; i++)
                                    tmpC2 += Convert.ToUInt16(tTrace[i]);

                                TransFields += ",C2:" + tmpC2;
                                TransTraceNumber = tmpC2;
                                break;
                            case 0xC3:
                                byte secondC3 = _effectiveData[j];
                                j++;
                                string RecData_C3 = "";
                                for (int i = 0; i < secondC3; i++)
                                {
                                    RecData_C3 += Convert.ToChar(_effectiveData[j]);
                                    j++;
                                }

                                TransFields += ",C3:" + RecData_C3;
                                TransTransactionDate = RecData_C3;
                                break;
                            case 0xC4:
                                byte secondC4 = _effectiveData[j];
                                j++;
                                string RecData_C4 = "";
                                for (int i = 0; i < secondC4; i++)
                                {
                                    RecData_C4 += Convert.ToChar(_effectiveData[j]);
                                    j++;
                                }

                                TransFields += ",C4:" + RecData_C4;
                                TransTransactionTime = RecData_C4;
                                break;
                            case 0xC5:
                                byte secondC5 = _effectiveData[j];
                                j++;

                                byte[] RecData_C5 = new byte[secondC5];
                                for (int i = 0; i < secondC5; i++)
                                {
                                    RecData_C5[i] = _effectiveData[j];
                                    j++;
                                }

                                // Appending a byte to a string uses the byte's decimal text, so
                                // this builds the same digit string as the Convert.ToUInt16 loops
                                // in the other BCD cases.
                                byte[] tPanEnd = BCD2ByteArray(RecData_C5);
                                string tmpRecData_C5 = "";
                                for (int i = 0; i < tPanEnd.Length; i++)
                                    tmpRecData_C5 += tPanEnd[i];

                                TransFields += ",C5:" + tmpRecData_C5;
                                TransPANEnd = tmpRecData_C5;
                                break;
                            case 0xC6:
                                byte secondC6 = _effectiveData[j];
                                j++;
                                // The leading card digits become the part of PAN before the "***"
                                // mask. TransPAN starts empty, so a reply without C6 gives a PAN
                                // that begins with "***".
                                byte[] RecData_C6 = new byte[secondC6];
                                for (int i = 0; i < secondC6; i++)
                                {
                                    RecData_C6[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tPan = BCD2ByteArray(RecData_C6);

                                string tmpC6 = "";
                                for (int i = 0; i < tPan.Length; i++)
                                    tmpC6 += tPan[i].ToString();

                                TransFields += ",C6:" + tmpC6;
                                TransPAN = tmpC6;
                                break;
                            case 0xC7:
                                byte secondC7 = _effectiveData[j];
                                j++;
                                byte[] RecData_C7 = new byte[secondC7];
                                for (int i = 0; i < secondC7; i++)
                                {
                                    RecData_C7[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tTerminalNo = BCD2ByteArray(RecData_C7);

                                string tmpC7 = "";
                                for (int i = 0; i < tTerminalNo.Length; i++)
                                    tmpC7 += Convert.ToUInt16(tTerminalNo[i]);

                                TransFields += ",C7:" + tmpC7;
                                TransTerminalNo = tmpC7;
                                break;
                            case 0xC8:
                                byte secondC8 = _effectiveData[j];
                                j++;
                                byte[] RecData_C8 = new byte[secondC8];
                                for (int i = 0; i < secondC8; i++)
                                {
                                    RecData_C8[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tAccountNo = BCD2ByteArray(RecData_C8);

                                string tmpC8 = "";
                                for (int i = 0; i < tAccountNo.Length; i++)
                                    tmpC8 += Convert.ToUInt16(tAccountNo[i]);

                                TransFields += ",C8:" + tmpC8;
                                TransAccountNo = tmpC8;
                                break;
                            case 0xC9:
                                byte secondC9 = _effectiveData[j];
                                j++;
                                byte[] RecData_C9 = new byte[secondC9];
                                for (int i = 0; i < secondC9; i++)
                                {
                                    RecData_C9[i] = _effectiveData[j];
                                    j++;
                                }
                                // C9 is kept as raw bytes shown in hex by ToHex, not unpacked as
                                // BCD. It reaches the Result only when non-empty.
                                HashCard = ToHex(RecData_C9);
                                TransFields += ",C9:" + HashCard;

                                break;
                            case 0xCA:
                                byte secondCA = _effectiveData[j];
                                j++;
                                byte[] RecData_CA = new byte[secondCA];
                                for (int i = 0; i < secondCA; i++)
                                {
                                    RecData_CA[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tDiscount = BCD2ByteArray(RecData_CA);

                                string tmpCA = "";
                                for (int i = 0; i < tDiscount.Length; i++)
                                    tmpCA += Convert.ToUInt16(tDiscount[i]);

                                TransFields += ",CA:" + tmpCA;
                                // Int64.Parse drops leading zeros, so "000150" is stored as "150".
                                // A zero-length field gives "" and throws FormatException, and
                                // more than 19 digits throws OverflowException. Both go to the
                                // outer catch.
                                TransDiscountAmount = Int64.Parse(tmpCA).ToString();
                                break;
                            case 0xCB:
                                byte secondCB = _effectiveData[j];
                                j++;
                                byte[] RecData_CB = new byte[secondCB];
                                for (int i = 0; i < secondCB; i++)
                                {
                                    RecData_CB[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tSaleCredit = BCD2ByteArray(RecData_CB);

                                string tmpCB = "";
                                for (int i = 0; i < tSaleCredit.Length; i++)
                                    tmpCB += Convert.ToUInt16(tSaleCredit[i]);

                                TransFields += ",CB:" + tmpCB;
                                TransAccountSaleCreadit = Int64.Parse(tmpCB).ToString();
                                break;
                            case 0xD0:
                                byte secondD0 = _effectiveData[j];
                                j++;
                                string RecData_D0 = "";
                                for (int i = 0; i < secondD0; i++)
                                {
                                    RecData_D0 += Convert.ToChar(_effectiveData[j]);
                                    j++;
                                }

                                TransFields += ",D0:" + RecData_D0;
                                SnapLen = RecData_D0;
                                // NUL characters in the ASCII value are turned into '0'
                                // characters, so "\0\05" becomes "005".
                                SnapLen = SnapLen.Replace("\0", "0");
                                break;
                            case 0xD1:
                                byte secondD1 = _effectiveData[j];
                                j++;
                                byte[] RecData_D1 = new byte[secondD1];
                                for (int i = 0; i < secondD1; i++)
                                {
                                    RecData_D1[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tlenamount = BCD2ByteArray(RecData_D1);

                                string tmpD1 = "";
                                for (int i = 0; i < tlenamount.Length; i++)
                                    tmpD1 += Convert.ToUInt16(tlenamount[i]);

                                TransFields += ",D1:" + tmpD1;
                                // The D1 amount is what later decides whether SnapAmount and
                                // SnapLen are copied into the Result. D0 on its own is never
                                // copied.
                                TransSnapAmount = Int64.Parse(tmpD1).ToString();



                                break;
                            case 0xA4:
                                byte secondA4 = _effectiveData[j];
                                j++;
                                string RecData_A4 = "";
                                for (int i = 0; i < secondA4; i++)
                                {
                                    RecData_A4 += Convert.ToChar(_effectiveData[j]);
                                    j++;
                                }
                                TransFields += ",A4:" + RecData_A4;
                                // A4 is kept verbatim as ASCII, with no numeric normalisation, so
                                // any padding in it reaches trResult.PcID unchanged.
                                TransPcID = RecData_A4;

                                break;
                            case 0xA2:
                                byte secondA2 = _effectiveData[j];
                                j++;
                                byte[] RecData_A2 = new byte[secondA2];
                                for (int i = 0; i < secondA2; i++)
                                {
                                    RecData_A2[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tPSrvCode = BCD2ByteArray(RecData_A2);

                                string tmpA2 = "";
                                // ToString("X") writes each element without zero padding, so {1,
                                // 2} becomes "12". An empty A2 gives "", and UInt16.Parse throws
                                // into the outer catch.
                                for (int i = 0; i < tPSrvCode.Length; i++)
                                    tmpA2 += tPSrvCode[i].ToString("X");

                                // A2 echoes the processing code of the request. A mismatch means
                                // the reply answers a different request and stops the parse. Both
                                // codes are read as hex digits, so "ff" compares as well as "00".
                                if (UInt16.Parse(inTransPCode, NumberStyles.HexNumber) != UInt16.Parse(tmpA2, NumberStyles.HexNumber))
                                {
                                    trResult.ReturnCode = (int)Result.return_codes.ERR_TRANSRESULT_INVALID_PSRVCODE;
                                    return trResult;
                                }
                                break;

                            case 0xB0:
                                byte secondB0 = _effectiveData[j];
                                j++;

                                byte[] RecData_B0 = new byte[secondB0];
                                for (int i = 0; i < secondB0; i++)
                                {
                                    RecData_B0[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tamount = BCD2ByteArray(RecData_B0);

                                string tmpB0 = "";
                                for (int i = 0; i < tamount.Length; i++)
                                    tmpB0 += Convert.ToUInt16(tamount[i]);

                                TransFields += ",B0:" + tmpB0;

                                TransAmount = Int64.Parse(tmpB0).ToString();
                                // TotalAmount is set as soon as B0 is seen, so it is filled even
                                // if a later tag or check ends the parse.
                                trResult.TotalAmount = Int64.Parse(TransAmount).ToString();

                                break;
                            // Tags B1 to B9 consume only the tag byte and not a length or value.
                            // The byte after the tag is read next as if it were a tag.
                            case 0xB1:
                                break;
                            case 0xB2:

                                break;
                            case 0xB3:

                                break;
                            case 0xB4:

                                break;
                            case 0xB5:

                                break;
                            case 0xB6:

                                break;
                            case 0xB7:

                                break;
                            case 0xB8:
                                break;
                            case 0xB9:
                                break;

                            case 0xBA:
                                byte secondBA = _effectiveData[j];
                                j++;
                                string RecData_BA = "";
                                for (int i = 0; i < secondBA; i++)
                                {
                                    RecData_BA += Convert.ToChar(_effectiveData[j]);
                                    j++;
                                }
                                TransFields += ",BA:" + RecData_BA;
                                // BA is the request id as ASCII, copied to trResult.RequestId as
                                // is, including an empty string when BA is absent.
                                TransRequestId = RecData_BA;
                                break;


                            case 0xBB:
                                byte secondBB = _effectiveData[j];
                                j++;
                                string RecData_BB = "";
                                for (int i = 0; i < secondBB; i++)
                                {
                                    RecData_BB += Convert.ToChar(_effectiveData[j]);
                                    j++;
                                }
                                TransFields += ",BB:" + RecData_BB;
                                // BB is free-form ASCII and is copied to AdditionalData only when
                                // non-empty.
                                TransAdditionalData = RecData_BB;
                                break;

                            // Like B1 to B9, tags BC to BF consume only their tag byte.
                            case 0xBC:

                                break;
                            case 0xBD:

                                break;

                            case 0xBE:

                                break;

                            case 0xBF:

                                break;

                            case 0xE4:
                                byte secondE4 = _effectiveData[j];
                                j++;

                                byte[] RecData_E4 = new byte[secondE4];
                                for (int i = 0; i < secondE4; i++)
                                {
                                    RecData_E4[i] = _effectiveData[j];
                                    j++;
                                }

                                byte[] tReqID = BCD2ByteArray(RecData_E4);

                                string tmpE4 = "";
                                for (int i = 0; i < tReqID.Length; i++)
                                    tmpE4 += Convert.ToUInt16(tReqID[i]);

                                TransFields += ",E4:" + tmpE4;
                                // E4 is the only tag that sets ReqID. A non-empty ReqID later
                                // combines with processing code "ff" to force the too-late result.
                                trResult.ReqID = Int64.Parse(tmpE4).ToString();
                                break;


                        }
                    }

                    // Absent serial or trace tags leave the zero defaults, which parse to "0". An
                    // empty C1 or C2 value throws into the outer catch.
                    trResult.SerialTransaction = Int64.Parse(TransSerialTransaction).ToString();
                    trResult.TraceNumber = Int64.Parse(TransTraceNumber).ToString();
                    trResult.PcID = TransPcID;
                    trResult.TransactionDate = TransTransactionDate;
                    trResult.TransactionTime = TransTransactionTime;
                    // The PAN is rebuilt as first digits, mask, last digits. For example, C6
                    // "603799" and C5 "1234" give "603799***1234", and a reply with neither gives
                    // "***0000".
                    trResult.PAN = TransPAN + "***" + TransPANEnd;
                    trResult.RequestId = TransRequestId;

                    // Optional fields overwrite the Result only when their tag supplied a value.
                    // Otherwise whatever the Result held before stays.
                    if (TransDiscountAmount != "")
                        trResult.DiscountAmount = TransDiscountAmount;
                    if (HashCard != "")
                        trResult.HashCard = HashCard;
                    if (TransAdditionalData != "")
                        trResult.AdditionalData = TransAdditionalData;

                    // SnapLen is copied only together with a D1 amount. A D0 without D1 is
                    // dropped.
                    if (TransSnapAmount != "")
                    {
                        trResult.SnapAmount = Int64.Parse(TransSnapAmount).ToString();
                        trResult.SnapLen = SnapLen;
                    }

                    // A non-zero trace number requires a B0 amount. Without it TransAmount is "",
                    // and Int64.Parse throws into the outer catch. With trace "0", Amount keeps
                    // its empty placeholder.
                    if (trResult.TraceNumber != "0")
                        trResult.Amount = Int64.Parse(TransAmount).ToString();

                    trResult.AccountNo = Int64.Parse(TransAccountNo).ToString();
                    trResult.TerminalNo = Int64.Parse(TransTerminalNo).ToString();

                    // AccountSaleCreadit keeps its empty placeholder unless CB was present.
                    if (TransAccountSaleCreadit.Length > 0)
                        trResult.AccountSaleCreadit = Int64.Parse(TransAccountSaleCreadit).ToString();

                    // This test runs before the result code is read, so it wins over any C0 value.
                    // The comparison with "ff" is exact and case-sensitive, so "FF" does not match
                    // here.
                    if (trResult.ReqID.Length > 0 && inTransPCode == "ff")
                    {
                        trResult.ReturnCode = Convert.ToInt32(Result.return_codes.ERR_POS_RESPONSE_RECEIVED_TOO_LATE);
                        return trResult;
                    }

                    // The branch is chosen by the first two characters of C0 only, so "00xyz"
                    // counts as success. A C0 shorter than two characters makes Substring throw
                    // into the outer catch.
                    if (TransResult.Substring(0, 2) == "00")
                        func_ret = Result.return_codes.RET_OK; //Successful
                    else if (TransResult.Substring(0, 2) == "OK")
                        func_ret = Result.return_codes.RET_OK; //Successful 
                    else if (TransResult.Substring(0, 2) == "NO") //nothing 
                        func_ret = Result.return_codes.ERR_POS_PC_OTHER;
                    else if (TransResult.Substring(0, 2) == "FE") //Invild Data
                        func_ret = Result.return_codes.ERR_POS_INVALID_DATA;
                    else if (TransResult.Substring(0, 2) == "FB") //مبلغ معتبر نمی باشد
                        func_ret = Result.return_codes.ERR_POS_INVALID_INPUT_AMOUNT;
                    else if (TransResult.Substring(0, 2) == "FT") //مبلغ اقساط معتبر نمی باشد
                        func_ret = Result.return_codes.ERR_POS_INVALID_MULTI_PAYMENT_AMOUNT;
                    else if (TransResult.Substring(0, 2) == "FC") //شناسه پرداخت کننده نا معتبر است
                        func_ret = Result.return_codes.ERR_POS_INVALID_INPUT_PAYERID;
                    else if (TransResult.Substring(0, 2) == "FI") //اطلاعات تکمیلی نا معتبر است
                        func_ret = Result.return_codes.ERR_POS_INVALID_INPUT_ADDITIONALDATA;
                    else if (TransResult.Substring(0, 2) == "FL") //خوانده نشدن ديتاي دريافتي
                        func_ret = Result.return_codes.ERR_POS_UNCONFIRM_REC_DATA;
                    else if (TransResult.Substring(0, 2) == "FU") //لغو توسط کاربر
                        func_ret = Result.return_codes.ERR_POS_USER_ABORT;
                    else if (TransResult.Substring(0, 2) == "FD") //پاسخ درجواب تراکنش اشتباه می باشد
                        func_ret = Result.return_codes.ERR_POS_TO_SEND_TRANSACTION;
                    else if (TransResult.Substring(0, 2) == "FA") //عدم امكان برقراري ارتباط در زنجيره تراکنشها
                        func_ret = Result.return_codes.ERR_POS_COMMUNICATION;
                    else if (TransResult.Substring(0, 2) == "FF") //پاسخ تراکنش بعداز خاتمه زمان آن دريافت گرديده
                        func_ret = Result.return_codes.ERR_POS_RESPONSE_RECEIVED_TOO_LATE;
                    else if (TransResult.Substring(0, 2) == "FH") //نوع حساب مبدا نا معتبر است
                        func_ret = Result.return_codes.ERR_POS_INVALID_INPUT_ACCOUNTID;
                    else if (TransResult.Substring(0, 2) == "FG") //شناسه قبض نا معتبر است
                        func_ret = Result.return_codes.ERR_POS_INVALID_INPUT_BILL_ID;
                    else if (TransResult.Substring(0, 2) == "FP") //شناسه پرداخت نا معتبر است
                        func_ret = Result.return_codes.ERR_POS_INVALID_INPUT_PAYMENT_ID;
                    else if (TransResult.Substring(0, 2) == "FR") //رخداد خطاي داخلي سيستم
                        func_ret = Result.return_codes.ERR_POS_PC_CRCERROR_INVALID_DATA;
                    else if (TransResult.Substring(0, 2) == "FM") //شماره مرجع نا معتبر است
                        func_ret = Result.return_codes.ERR_POS_INVALID_INPUT_REFRENCE_NUMBER;
                    else if (TransResult.Substring(0, 2) == "FS") //شماره سريال خريد ارسالي و رسيد شماره فېشهاي يکسان نمي باشند
                        func_ret = Result.return_codes.ERR_POS_PC_OTHER;
                    else if (TransResult.Substring(0, 2) == "BB") //پايانه مشغول انجام تراکنش قبلي مي باشد
                        func_ret = Result.return_codes.RET_POS_Busy;
                    else if (TransResult.Substring(0, 2) == "FN") //شماره فيش خريد در بانک موجود نمي باشد
                        func_ret = Result.return_codes.ERR_POS_TRANSACTION_NOT_FOUND;
                    else //نتیجه تراکنش بانک در صورت تایید
                    {
                        try
                        {
                            // Numeric codes from 1 to 99 are passed to the caller in ReasonCode
                            // with ERR_POS_FAILED_TRANSACTION. For example, "51" sets ReasonCode
                            // "51". A numeric value outside that range leaves func_ret at its
                            // initial value.
                            if (Convert.ToInt16(TransResult.Substring(0, 2)) > 0 && Convert.ToInt16(TransResult.Substring(0, 2)) < 100) //شماره خطا بانک از طرف مقابل
                            {
                                trResult.ReasonCode = TransResult.Substring(0, 2);
                                func_ret = Result.return_codes.ERR_POS_FAILED_TRANSACTION;
                            }
                        }
                        catch (Exception err)
                        {
                            // Two non-numeric characters that match no branch above, such as "XY",
                            // make Convert.ToInt16 throw. They are logged and reported as
                            // ERR_POS_PC_OTHER.
                            _logger.Error(MethodBase.GetCurrentMethod().Name + " (Catch TransResult) : " + err.Message + " ");
                            func_ret = Result.return_codes.ERR_POS_PC_OTHER;
                        }
                    }

                    trResult.ReturnCode = Convert.ToInt32(func_ret);
                    return trResult;
                }
            }
            catch (Exception err)
            {
                // This catch covers the length parse, every tag case, the field normalisation and
                // the result-code read. Any exception there is logged by message only and reported
                // as ERR_POS_INVALID_VERSION, with the Result's fields as they stood.
                _logger.Error(MethodBase.GetCurrentMethod().Name + " (Catch Total) : " + err.Message + " ");
                trResult.ReturnCode = Convert.ToInt32(Result.return_codes.ERR_POS_INVALID_VERSION);
                return trResult;
            }
        }

        public static bool ContainsPunctuation(string text)
        {
            // Returns true as soon as any character of the Punctuation array occurs anywhere in
            // text. A null text throws NullReferenceException.
            return (text.IndexOfAny(Punctuation) >= 0);
        }

        // ------------------------------Persian Check Method-------------------------------------
        public static bool isPersian(string text)
        {
            // The method returns true when any of the three patterns matches the whole string. The
            // first pattern accepts any non-empty text made only of characters from U+0600 to
            // U+06FF, which takes in the Persian letters and the digits U+06F0 to U+06F9. An empty
            // string matches none of the three, and Regex.IsMatch throws on null.
            Regex myregex_arabic_test = new Regex(@"^[\u0600-\u06FF]+$");
            Regex myregex_letters = new Regex(@"^[آابپتثجچحخدذرزژسشصضطظعغفقکگلمنوهی] +$ ");
            Regex myregex_no = new Regex(@"^[\u06F0-\u06F9] +$");
            return (myregex_arabic_test.IsMatch(text) || myregex_letters.IsMatch(text) || myregex_no.IsMatch(text));
        }
    }
}
