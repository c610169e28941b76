using System;
using System.Text;

namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به تعریف هر قلم کالا
    /// </summary>
    public class netReceiptDetail
    {
        /// <summary>
        /// مبلغ تخفیف
        /// </summary>
        public int Discount { get; set; }

        /// <summary>
        /// نام محصول
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// آیتم مربوط به مالیات کالا
        /// </summary>
        public int Plu_tax { get; set; }

        /// <summary>
        /// قیمت هر قلم
        /// </summary>
        public int Price { get; set; }

        /// <summary>
        /// آی دی عددی محصول
        /// </summary>
        public int Product_id { get; set; }

        /// <summary>
        /// کد آیتم
        /// </summary>
        public string ItemCode { get; set; }

        /// <summary>
        /// شماره فاکتور مربوط به هر قلم کالا
        /// </summary>
        public int Receipt_no { get; set; }

        /// <summary>
        /// شماره سریال مربوط به وضعیت لیست کالاهای فروخته شده
        /// </summary>
        public int Serial_no { get; set; }

        /// <summary>
        /// آیتم حاوی مالیت هر قلم کالا
        /// </summary>
        public int Total_detail_tax { get; set; }

        /// <summary>
        /// تخفیف کل برای هر قلم کالا
        /// </summary>
        public int Total_discount { get; set; }

        /// <summary>
        /// آیتم حاوی قیمت کل کالاهای فروخته شده
        /// </summary>
        public int Total_price { get; set; }

        /// <summary>
        /// واحد شمارش کالا
        /// </summary>
        public byte Unit { get; set; }

        /// <summary>
        /// وزن هر قلم کالا
        /// </summary>
        public int Weight_quantity { get; set; }

        /// <summary>
        /// This overload keeps the product code as text in ItemCode and, when it is a number, in
        /// Product_id; other codes leave Product_id at 0. The
        /// format check in the catch block covers everything except Serial_no, which throws out of
        /// the constructor when it is not numeric.
        /// </summary>
        public netReceiptDetail(int receipt_no, string serial_no, string product_id, string name, string price, string weight_quantity
            , string unit, string discount, string tax, string total_detail_tax)
        {
            this.Serial_no = Convert.ToInt32(serial_no);
            this.Receipt_no = receipt_no;
            try
            {
                this.ItemCode = product_id;
                if (int.TryParse(product_id, out var productId))
                    this.Product_id = productId;
                this.Discount = Convert.ToInt32(discount);
                this.Name = name;
                this.Price = Convert.ToInt32(price);
                this.Weight_quantity = Convert.ToInt32(weight_quantity);
                // For weighed items marked 'W', quantity is in thousandths. For example, 1500 at a
                // price of 20000 gives 30000. For counted items, quantity times price is used as
                // it is. The weighed product is computed in long before the division; the counted
                // one in int, so very large values can overflow.
                if (unit[0] == 'W')
                {
                    this.Total_price = (int)(((long)this.Weight_quantity * this.Price) / 1000);
                    this.Total_discount = (int)(((long)this.Weight_quantity * this.Discount) / 1000);
                }
                else
                {
                    this.Total_price = (this.Weight_quantity * this.Price);
                    this.Total_discount = (this.Weight_quantity * this.Discount);
                }

                // Unit stores the character code of the first character, so an empty unit string
                // fails here and falls into the catch.
                this.Unit = Convert.ToByte(unit[0]);
                this.Plu_tax = Convert.ToInt32(tax);
                this.Total_detail_tax = Convert.ToInt32(total_detail_tax);
            }
            catch (Exception)
            {
                Product_id = -2;
                Name = "#Bad Format#";
                Weight_quantity = 0;
                Price = 0;
                Total_price = 0;
                Total_discount = 0;
                Unit = 0;
            }
        }

        /// <summary>
        /// This overload produces the same totals as the other one, but it copies the number
        /// product_id into Product_id.
        /// </summary>
        public netReceiptDetail(int receipt_no, string serial_no, int product_id, string name, string price, string weight_quantity
            , string unit, string discount, string tax, string total_detail_tax)
        {
            this.Serial_no = Convert.ToInt32(serial_no);
            this.Receipt_no = receipt_no;
            try
            {
                this.Product_id = product_id;
                this.Discount = Convert.ToInt32(discount);
                this.Name = name;
                this.Price = Convert.ToInt32(price);
                this.Weight_quantity = Convert.ToInt32(weight_quantity);
                this.Total_price = (this.Weight_quantity * this.Price);
                this.Total_discount = (this.Weight_quantity * this.Discount);
                if (unit[0] == 'W')
                {
                    this.Total_price = (int)(((long)this.Weight_quantity * this.Price) / 1000);
                    this.Total_discount = (int)(((long)this.Weight_quantity * this.Discount) / 1000);
                }
                this.Unit = Convert.ToByte(unit[0]);
                this.Plu_tax = Convert.ToInt32(tax);
                this.Total_detail_tax = Convert.ToInt32(total_detail_tax);
            }
            catch (Exception)
            {
                Product_id = -2;
                Name = "#Bad Format#";
                Weight_quantity = 0;
                Price = 0;
                Total_price = 0;
                Total_discount = 0;
                Unit = 0;
            }
        }

        /// <summary>
        /// ایجاد اطلاعات هر قلم کالا
        /// </summary>
        /// <param name="receipt_no"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static netReceiptDetail Create(int receipt_no, string content)
        {
            char[] seperator = { '\n' };
            string[] sData = content.Split(seperator);

            if (sData.Length != 9)
                return null;

            return new netReceiptDetail(receipt_no, sData[0], sData[1], sData[2], sData[3], sData[4], sData[5], sData[6], sData[7], sData[8]);
        }

        /// <summary>
        /// ایجاد هدر دیتای هر قلم کالا و جمع کل
        /// </summary>
        /// <returns></returns>
        public static string GetHeaderComma()
        {
            // The column order must match GetWithComma.
            return "شماره سریال\tشماره فاکتور\tنام کالا\tکد کالا\tوزن/تعداد\tقیمت\tقیمت کل\tتخفیف\tتخفیف کل\tواحد\tمالیات\tمالیات کل خط";
        }

        /// <summary>
        /// بازگشت اطلاعات هر قلم کالا درون یک متغیر
        /// </summary>
        /// <returns></returns>
        public string GetWithComma()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.Serial_no.ToString());
            sb.Append("\t");
            sb.Append(this.Receipt_no.ToString());
            sb.Append("\t");
            sb.Append(this.Name);
            sb.Append("\t");
            sb.Append(this.Product_id.ToString());
            sb.Append("\t");
            sb.Append(this.Weight_quantity.ToString("N0"));
            sb.Append("\t");
            sb.Append(this.Price.ToString("N0"));
            sb.Append("\t");
            sb.Append(this.Total_price.ToString("N0"));
            sb.Append("\t");
            if (this.Discount != 0)
            {
                sb.Append("(" + this.Discount.ToString("N0") + ")");
                sb.Append("\t");
                sb.Append("(" + this.Total_discount.ToString("N0") + ")");
                sb.Append("\t");
            }
            else
            {
                // These literals contain a real tab character, which keeps the column count equal
                // to the header.
                sb.Append("0	");
                sb.Append("0	");
            }
            // Unit is written back as its character, for example 'W'.
            sb.Append(((char)this.Unit).ToString());
            sb.Append("\t");
            if (this.Plu_tax != 0)
            {
                sb.Append("(" + this.Plu_tax.ToString("N0") + ")");
                sb.Append("\t");
                sb.Append("(" + this.Total_detail_tax.ToString("N0") + ")");
                sb.Append("\t");
            }
            else
            {
                sb.Append("0	");
                sb.Append("0	");
            }

            return sb.ToString();
        }
    }
}
