using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure
{
    /// <summary>
    /// Values shared by the message builders, the packager and the links to the terminal.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The TCP port of the terminal on the network link.
        /// </summary>
        public static int SSpPort { get; set; } = 1024;

        /// <summary>
        /// Smallest amount a purchase may carry; below it code "02" is raised.
        /// </summary>
        public const long MinimumAmount = 1000;

        /// <summary>
        /// Message type of every reply the terminal sends.
        /// </summary>
        public const string SSPMti = "0210";

        // Field 39 of a reply.
        public const string SSPAckRes = "00";
        public const string SSPNackRes = "05";
        public const string SSPCancleRes = "17";
        public const string SSPNoTransactionRes = "25";
        public const string SSPInvalidRes = "30";
        public const string SSPAccessRes = "58";

        // Field 3 of a reply.
        public const string SSPTimeout = "990000";
        public const string SSPNack = "990001";
        public const string SSPQRPurchaseIDResult = "310000";

        private static readonly Dictionary<string, string[]> Messages = new Dictionary<string, string[]>
        {
            // code, { Persian, English }
            { "00", new[] { "تراکنش موفق", "Transaction approved" } },
            { "02", new[] { "مبلغ کمتر از حداقل مجاز است", "Amount is below the minimum" } },
            { "03", new[] { "تراکنش دیگری در جریان است", "Another transaction is in progress" } },
            { "04", new[] { "اطلاعات ورودی نامعتبر است", "Invalid input data" } },
            { "05", new[] { "تراکنش توسط پوز رد شد", "Transaction declined by the terminal" } },
            { "08", new[] { "تراکنشی یافت نشد", "No transaction found" } },
            { "12", new[] { "شناسه خرید چندگانه نامعتبر است", "Invalid multi-account purchase ID" } },
            { "17", new[] { "تراکنش توسط کاربر لغو شد", "Transaction cancelled by the user" } },
            { "20", new[] { "پاسخ نامعتبر از پوز", "Invalid reply from the terminal" } },
            { "25", new[] { "تراکنشی در پوز ثبت نشده است", "The terminal holds no such transaction" } },
            { "30", new[] { "قالب پیام نامعتبر است", "Invalid message format" } },
            { "58", new[] { "این عملیات برای پایانه مجاز نیست", "Operation not permitted on this terminal" } },
            { "68", new[] { "پاسخی از پوز در زمان مقرر دریافت نشد", "The terminal did not answer in time" } },
            { "71", new[] { "شماره پایانه نامعتبر است", "Invalid terminal number" } },
            { "72", new[] { "پیام توسط پوز پذیرفته نشد", "The terminal rejected the message" } },
            { "73", new[] { "شماره شبا در فهرست یافت نشد", "IBAN not found in the repository" } },
            { "74", new[] { "شماره شبا یا مبلغ آن نامعتبر است", "Invalid IBAN or IBAN amount" } },
            { "75", new[] { "جمع مبالغ شبا با مبلغ کل برابر نیست", "IBAN amounts do not add up to the total" } },
            { "100", new[] { "خطا در پردازش نتیجه تراکنش", "Error while processing the result" } },
            { "-1", new[] { "نوع کسر کارمزد نامعتبر است", "Invalid fee flag" } },
        };

        /// <summary>
        /// The text of a response code in the given language; an unknown code gives an "unknown" text.
        /// </summary>
        public static string GetResponseMessage(ResponseLanguage language, string code)
        {
            int i = language == ResponseLanguage.Persian ? 0 : 1;
            if (code != null && Messages.TryGetValue(code, out string[] texts))
                return texts[i];
            return i == 0 ? "کد پاسخ نامشخص: " + code : "Unknown response code: " + code;
        }

        /// <summary>
        /// Field 57 lists the purchase types as "code:name" entries separated by ';'.
        /// </summary>
        public static Dictionary<string, string> ConvertPurchaseTypes(string purchaseTypes)
        {
            Dictionary<string, string> types = new Dictionary<string, string>();
            foreach (string entry in purchaseTypes.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = entry.IndexOf(':');
                if (colon < 0)
                    types[entry] = string.Empty;
                else
                    types[entry.Substring(0, colon)] = entry.Substring(colon + 1);
            }
            return types;
        }

        /// <summary>
        /// DES (ECB, PKCS7 padding) decryption with an 8-byte key.
        /// </summary>
        public static byte[] Decryption(byte[] data, byte[] key)
        {
            using (DES des = DES.Create())
            {
                des.Key = key;
                return des.DecryptEcb(data, PaddingMode.PKCS7);
            }
        }
    }
}
