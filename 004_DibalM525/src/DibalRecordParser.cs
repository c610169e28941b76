using System;

namespace DibalM525
{
    public static class DibalRecordParser
    {
        /// <summary>
        /// Needs at least 64 characters, or Substring throws ArgumentOutOfRangeException. The
        /// receiver always passes 130 characters with nulls already turned into spaces.
        /// </summary>
        public static Register_LY ParseLY(string raw)
        {
            // M515 sends fixed/padded string, make sure to extract correctly
            // This is a crucial implementation detail, assuming fixed string positions from the PDF.
            
            // Position 1-2 (Index in C# is 0 to 1)
            var obj = new Register_LY
            {
                Initializer = raw.Substring(0, 2),
                Key = raw.Substring(1, 2),
                Group = raw.Substring(2, 2),
                Key2 = raw.Substring(3, 1),
                TicketNumber = raw.Substring(4, 6),
                ClientKey = raw.Substring(5, 5),
                NumberOfSection = raw.Substring(6, 2),
                NumberOfMessage = raw.Substring(7, 2),
                SignofTotalAmounts = raw.Substring(8, 1),
                TotalAmount = raw.Substring(9, 9),
                Seller = raw.Substring(10, 5),
                PercentTotalDiscount = raw.Substring(11, 2),
                SignOfRounding = raw.Substring(12, 1),
                Rounding = raw.Substring(13, 2),
                CentQuickAnimal2 = raw.Substring(14, 1),
                CentQuickAnimal1 = raw.Substring(15, 1),
                ItemCode = raw.Substring(16, 6),
                Weight = raw.Substring(17, 6),
                Sign = raw.Substring(18, 1),
                Amount = raw.Substring(19, 9),
                Price = raw.Substring(20, 7),
                OperationKind = raw.Substring(21, 1),
                VATKind = raw.Substring(22, 4),
                DiscountPercent = raw.Substring(23, 2),
                LinkOfTheAnimal1 = raw.Substring(24, 2),
                LineArticle2 = raw.Substring(25, 38),
                DateTimeString = raw.Substring(26, 10),
            };


            var formated_article2 = obj.LineArticle2;
            // A second article is built only when the 38-character block holds something other
            // than zeros and whitespace; otherwise Article2 stays null.
            if (!string.IsNullOrWhiteSpace(formated_article2.Trim('0')))
            {
                obj.Article2 = new LineArticle2
                    {
                        ItemCode = formated_article2.Substring(1, 6),
                        Weight = formated_article2.Substring(2, 6),
                        Amount = formated_article2.Substring(3, 10),
                        Price = formated_article2.Substring(4, 7),
                        OperationKind = formated_article2.Substring(5, 1),
                    };
            }

            return obj;
        }
    }
}
