/*
 * Holds one terminal reply as string-valued public properties plus one string-keyed dictionary,
 * which callers set field by field; nothing here parses or checks the values, and ToString writes
 * the whole object out as JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure
{
    /// <summary>
    /// The outcome of one terminal request, filled from the reply's fields or from an error code.
    /// </summary>
    public class PosResult
    {
        public string AffectiveAmount { get; set; }
        public string SettelAmount { get; set; }
        public string SerialId { get; set; }
        public string RRN { get; set; }
        public string TraceNumber { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseDescription { get; set; }
        public string TerminalId { get; set; }
        public string TxnDate { get; set; }
        public string POS_Version { get; set; }
        public string ReqAmount { get; set; }
        public string QRIDText { get; set; }
        public string PurchaseTypes { get; set; }
        public Dictionary<string, string> PurchaseTypesDictionary { get; set; }
        public string ChargePin { get; set; }
        public string ChargeSerial { get; set; }
        public string CardNumberHash_Sha2 { get; set; }
        public string ChargeEmergencyNumber { get; set; }
        public string CardNumberMask { get; set; }
        public string CardNumberHash_Sha1 { get; set; }

        public override string ToString()
        {
            // Newtonsoft's default settings write every public property under its own name, so
            // unset properties appear as null and PurchaseTypesDictionary becomes a nested JSON
            // object; no indentation is applied.
            return JsonConvert.SerializeObject(this);
        }
    }
}
