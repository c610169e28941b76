namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به جزئیات گزارش روزانه
    /// </summary>
    public class netDailyReportDetail
    {
        /// <summary>
        /// شماره شناسایی کالا که به طور خاص در نظر گرفته می شود
        /// </summary>
        public int Product_id { get; set; }

        /// <summary>
        /// نام کالا
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// مجموع فروش این کالا در سطر فاکتور تکراری
        /// </summary>
        public int Weight_quantity { get; set; }

        /// <summary>
        /// قیمت کالا در این سطر فاکتور
        /// </summary>
        public int Price { get; set; }

        /// <summary>
        /// واحد شمارش کالا
        /// </summary>
        public byte Unit { get; set; }

        /// <summary>
        /// تخفیف اعمال شده برای این کالا
        /// </summary>
        public int Discount { get; set; }
    }
}
