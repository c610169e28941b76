namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به تعریف اطلاعات کالا
    /// </summary>
    public class netPLU
    {
        private string m_strName = "";
        
        /// <summary>
        /// Flag and unit bytes hold character codes: 66 and 65 mark a blank hot-key slot, while 69
        /// and 32 mark the empty database record.
        /// </summary>
        public byte attrib { get; set; }
        public string barcode { get; set; }
        public bool change_price { get; set; }
        public int discount { get; set; }

        /// <summary>
        /// شماره نمایشی در لیست کالاها
        /// </summary>
        public int memory
        {
            get { return plu_index + 1; }
            set { plu_index = value - 1; }
        }

        /// <summary>
        /// نام کالا
        /// </summary>
        public string name
        {
            get { return m_strName; }
            set
            {
                // A name is cut to 29 characters, MAX_NAME_LENGTH minus one. A null value throws
                // here.
                if (value.Length < Global.MAX_NAME_LENGTH)
                    m_strName = value;
                else
                    m_strName = value.Substring(0, (Global.MAX_NAME_LENGTH - 1));
            }
        }

        /// <summary>
        /// شماره ایندکس ذخیره سازی پشت سکتور در حافظه
        /// </summary>
        public int plu_index { get; set; }
        public int point_order { get; set; }
        /// <summary>
        /// قیمت به تومان
        /// </summary>
        public int price { get; set; }
        /// <summary>
        /// کد محصول که باید قابل شناسایی باشد
        /// </summary>
        public int prod_id { get; set; }
        public int purchase_price { get; set; }
        public byte reserve { get; set; }
        public int stock { get; set; }
        public byte tax { get; set; }
        public int total_discount { get; set; }
        /// <summary>
        /// فیمت کل (قیمت کالا * تعداد)
        /// </summary>
        public int total_price { get; set; }
        public int total_quantity { get; set; }
        public byte unit { get; set; }

        private static netPLU _empty;
        private static netPLU _blank;

        /// <summary>
        /// پرکردن کالای خالی را بر میگرداند
        /// </summary>
        /// <param name="hot_key">شماره ایندکس</param>
        /// <returns></returns>
        public static netPLU BlankPLU(int hot_key)
        {
            return new netPLU()
            {
                attrib = 66,
                barcode = "",
                name = "",
                plu_index = hot_key,
                price = 0,
                unit = 65,
                change_price = false,
                discount = 0,
                tax = 0,
                reserve = 0
            };
        }

        /// <summary>
        /// کالای خالی استفاده شده در دیتابیس را بر میگرداند
        /// </summary>
        /// <returns></returns>
        public static netPLU EmptyPLU()
        {
            _empty = new netPLU()
            {
                attrib = 69,
                barcode = "",
                name = "",
                plu_index = 0,
                price = 0,
                unit = 32,
                change_price = false,
                discount = 0,
                tax = 0,
                reserve = 0
            };

            return _empty;
        }
    }
}
