using System.Text;

namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به اطلاعات سیستم
    /// </summary>
    public class netSystemSetting
    {
        /// <summary>
        /// آیا ورودی اتومات سیستم مجاز است یا خیر
        /// </summary>
        public bool AutoLogin { get; set; }

        /// <summary>
        /// دریافت نوع عملکرد در ریست فاکتور (تنظیم خودکار یا دستی)
        /// </summary>
        public byte AutoManualInvoiceReset { get; set; }

        /// <summary>
        /// فعال سازی صدای بیپ
        /// </summary>
        public bool Beep { get; set; }
        
        /// <summary>
        /// دریافت نوع پول استفاده شده
        /// </summary>
        public byte Currency { get; set; }
        
        /// <summary>
        /// نام کیوسک
        /// </summary>
        public string GorfehName { get; set; }
        
        /// <summary>
        /// آیا سیستم قادر به محاسبه مالیات است
        /// </summary>
        public bool Tax { get; set; }
        
        /// <summary>
        /// مقدار مالیت اعمال شده بر روی محصولات
        /// </summary>
        public byte TaxAmount { get; set; }

        /// <summary>
        /// تعیین نام برچسب کیوسک
        /// </summary>
        public int WorkstationNumber { get; set; }

        /// <summary>
        /// ست کردن مقادیر تنظیمات سیستمی جهت ارسال به پروتکل
        /// </summary>
        /// <returns></returns>
        public string GetCommandString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendFormat("{0}{1}", Global.Start_Bytes, 'g');
            strBuilder.AppendFormat("\n{0}", GorfehName);
            strBuilder.AppendFormat("\n{0}", WorkstationNumber);
            strBuilder.AppendFormat("\n{0}", AutoLogin);
            strBuilder.AppendFormat("\n{0}", Beep);
            strBuilder.AppendFormat("\n{0}", Tax);
            strBuilder.AppendFormat("\n{0}", TaxAmount);
            strBuilder.AppendFormat("\n{0}", AutoManualInvoiceReset);
            strBuilder.AppendFormat("\n{0}", Currency);
            return strBuilder.ToString();
        }
    }
}
