using System;
using System.Globalization;
using System.Text;

namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به هدر فاکتور فروش
    /// </summary>
    public class netReceiptHeader
    {
        /// <summary>
        /// مبلغ نهایی با اعمال تخفیف و اضافه طلب
        /// </summary>
        public int Discount_supercharge { get; set; }

        /// <summary>
        /// نام کیوسک که فاکتور از روی آن ثبت شده است
        /// </summary>
        public string Gorfeh_name { get; set; }

        /// <summary>
        /// نوع فاکتور (برگشتی یا فروش)
        /// </summary>
        public byte Invoice_type { get; set; }

        /// <summary>
        /// شماره فاکتور
        /// </summary>
        public int Receipt_no { get; set; }

        /// <summary>
        /// زمان ثبت فاکتور
        /// </summary>
        public DateTime Receipt_time { get; set; }

        /// <summary>
        /// شماره سریالی که شامل شماره کیوسک و اطلاعات کیوسک است
        /// </summary>
        public int Serial_no { get; set; }

        /// <summary>
        /// مالیات
        /// </summary>
        public byte Tax { get; set; }

        /// <summary>
        /// مجموع قیمت تمام اقلام فاکتور
        /// </summary>
        public int Total_amounts { get; set; }

        public byte Total_item_from_plu { get; set; }

        /// <summary>
        /// تعداد اقلام فاکتور
        /// </summary>
        public int Total_items { get; set; }

        /// <summary>
        /// مجموع مالیات فاکتور
        /// </summary>
        public int Total_tax { get; set; }

        /// <summary>
        /// وزن کالاها
        /// </summary>
        public int Total_weights { get; set; }

        /// <summary>
        /// نام کاربری که فاکتور توسط ایشان ثبت شده است
        /// </summary>
        public string User_name { get; set; }

        /// <summary>
        /// نام برچسب کیوسک مذکور
        /// </summary>
        public int Workstation_number { get; set; }

        public netReceiptHeader(){}
        /// <summary>
        /// این متد وظیفه دریافت اطلاعات مربوط به خصوصیات فاکتور را دارد
        /// </summary>
        /// <param name="header"></param>
        /// <param name="user"></param>
        /// <param name="serial_no"></param>
        /// <param name="receipt_no"></param>
        /// <param name="dateTime"></param>
        /// <param name="workstation_name"></param>
        /// <param name="wirkstation_number"></param>
        /// <param name="discount_supercharge"></param>
        /// <param name="total_amounts"></param>
        /// <param name="total_weight"></param>
        /// <param name="total_items"></param>
        /// <param name="total_tax"></param>
        /// <param name="tax"></param>
        /// <param name="Total_Item_from_PLU"></param>
        /// <param name="invoiceType"></param>
        public static void Create(ref netReceiptHeader header, string user, string serial_no, string receipt_no, DateTime dateTime,
            string workstation_name, string wirkstation_number, string discount_supercharge, string total_amounts,
            string total_weight, string total_items, string total_tax, string tax, string Total_Item_from_PLU, string invoiceType)
        {
            header.User_name = user;
            header.Serial_no = Convert.ToInt32(serial_no);
            header.Receipt_no = Convert.ToInt32(receipt_no);
            header.Receipt_time = dateTime;
            header.Gorfeh_name = workstation_name;
            header.Workstation_number = Convert.ToInt16(wirkstation_number);
            header.Discount_supercharge = Convert.ToInt32(discount_supercharge);
            header.Total_amounts = Convert.ToInt32(total_amounts);
            header.Total_weights = Convert.ToInt32(total_weight);
            header.Total_items = Convert.ToInt32(total_items);
            header.Total_tax = Convert.ToInt32(total_tax);
            header.Tax = Convert.ToByte(tax);
            header.Total_item_from_plu = Convert.ToByte(Total_Item_from_PLU);
            // The invoice type is taken from the first digit character, so '0' gives 0, which is
            // shown as a sale. A non-digit gives an out-of-range byte.
            header.Invoice_type = (byte)(invoiceType[0] - '0');
        }

        /// <summary>
        /// ایجاد هدر موردنیاز در تهیه فایل گزارش فروش
        /// </summary>
        /// <returns></returns>
        public static string GetHeaderComma()
        {
            // The column order must match GetWithComma on the header.
            return "شماره سریال\tشماره فاکتور\tجمع کل\tتخفیف کل\tجمع وزن\tتعداد\tتعدادکالااز حافظه\tتاریخ\tساعت\tمالیات\tجمع مالیات کالا\tنوع فاکتور";
        }

        /// <summary>
        /// بازگشت اطلاعات فاکتور درون یک متغیر به منظور نمایش
        /// </summary>
        /// <returns></returns>
        public string GetWithComma()
        {
            PersianCalendar pc = new PersianCalendar();
            StringBuilder sb = new StringBuilder();

            sb.Append(this.Serial_no.ToString());
            sb.Append("\t");
            sb.Append(this.Receipt_no.ToString());
            sb.Append("\t");
            sb.Append(this.Total_amounts.ToString());
            sb.Append("\t");
            sb.Append(this.Discount_supercharge.ToString());
            sb.Append("\t");
            sb.Append(this.Total_weights.ToString());
            sb.Append("\t");
            sb.Append(this.Total_items.ToString());
            sb.Append("\t");
            sb.Append(this.Total_item_from_plu.ToString());
            sb.Append("\t");
            // The date is shown in the Persian calendar, followed by the Gregorian date in
            // parentheses. The time uses the short format of the current culture.
            sb.Append(string.Format("{0}/{1:00}/{2:00} ({3})", pc.GetYear(this.Receipt_time), pc.GetMonth(this.Receipt_time)
                , pc.GetDayOfMonth(this.Receipt_time), this.Receipt_time.ToString("yyyy/MM/dd")));
            sb.Append("\t");
            sb.Append(this.Receipt_time.ToShortTimeString());
            sb.Append("\t");
            sb.Append(this.Tax.ToString());
            sb.Append("\t");
            sb.Append(this.Total_tax.ToString());
            sb.Append("\t");
            sb.Append((this.Invoice_type == 0) ? "فروش" : "برگشتی");

            return sb.ToString();
        }

        /// <summary>
        /// این متد وظیفه جدا کردن اطلاعات مربوط به فاکتور فروش با جداکننده خط جدید را دارد
        /// </summary>
        /// <param name="header"></param>
        /// <param name="content"></param>
        /// <param name="lastReceiptNo"></param>
        /// <returns></returns>
        public static bool Parse(ref netReceiptHeader header, string content, out int lastReceiptNo)
        {
            try
            {
                char[] seperator = { '\n' };
                string[] sData = content.Split(seperator);
                Create(ref header, sData[1], sData[2], sData[3], TextToDate(sData[4]), sData[5], sData[6],
                    sData[7], sData[8], sData[9], sData[10], sData[11], sData[12], sData[13], sData[15]);
                lastReceiptNo = Convert.ToInt32(sData[14]);
                return true;
            }
            catch (Exception)
            {
                lastReceiptNo = -1;
                return false;
            }
        }

        /// <summary>
        /// این متد وظیفه تبدیل قالب تاریخ و زمان به نمایش مرسوم را دارد
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private static DateTime TextToDate(string date)
        {
            // The date text is a Persian year/month/day followed by hour:minute, for example
            // "1402/05/10,14:30". Seconds are always 0.
            string[] parts = date.Split('/', ':', ',');
            PersianCalendar pc = new PersianCalendar();
            int year = Convert.ToInt16(parts[0]);
            int month = Convert.ToInt16(parts[1]);
            int day = Convert.ToInt16(parts[2]);
            int hour = Convert.ToInt16(parts[3]);
            int minute = Convert.ToInt16(parts[4]);
            return pc.ToDateTime(year, month, day, hour, minute, 0, 0);
        }
    }
}
