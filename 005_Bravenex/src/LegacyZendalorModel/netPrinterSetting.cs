/*
 * Holds printer settings and turns them into one command string. The string starts with
 * Start_Bytes followed by 'h', and each field follows on its own line.
 */
using System.Text;

namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به تنظیمات چاپگر
    /// </summary>
    public class netPrinterSetting
    {
        public byte ColorLevel { get; set; }

        public string[] FooterTitle { get; set; }

        public byte HeaderFontSize { get; set; }

        public string[] HeaderTitle { get; set; }

        public bool PrintBarcode { get; set; }

        public byte PrintCount { get; set; }

        public byte TitleFontSize { get; set; }

        public netPrinterSetting()
        {
            // GetCommandString reads exactly 4 header and 3 footer entries, so shorter arrays
            // would make it throw. The entries start as null, and string formatting writes a null
            // entry as an empty line.
            HeaderTitle = new string[4];
            FooterTitle = new string[3];
        }

        /// <summary>
        /// ست کردن مقادیر تنظیمات چاپگر برای ارسال در پروتکل
        /// </summary>
        /// <returns></returns>
        public string GetCommandString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendFormat("{0}{1}", Global.Start_Bytes, 'h');
            strBuilder.AppendFormat("\n{0}", HeaderFontSize.ToString());
            strBuilder.AppendFormat("\n{0}", TitleFontSize.ToString());
            strBuilder.AppendFormat("\n{0}", ColorLevel);
            strBuilder.AppendFormat("\n{0}", PrintCount);
            // The bool is written as its text form, "True" or "False".
            strBuilder.AppendFormat("\n{0}", PrintBarcode);

            int i = 0;
            for (i = 0; i < 4; i++)
            {
                strBuilder.AppendFormat("\n{0}", HeaderTitle[i]);
            }

            for (i = 0; i < 3; i++)
            {
                strBuilder.AppendFormat("\n{0}", FooterTitle[i]);
            }

            return strBuilder.ToString();
        }
    }
}
