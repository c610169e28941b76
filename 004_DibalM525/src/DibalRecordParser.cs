using System;

namespace DibalM525
{
    public static class DibalRecordParser
    {
        /// <summary>
        /// Each field starts where the one before ends, so the record needs at least 130 characters,
        /// or Substring throws ArgumentOutOfRangeException. The receiver always passes 130
        /// characters with nulls already turned into spaces.
        /// </summary>
        public static Register_LY ParseLY(string raw)
        {
            // M515 sends fixed/padded string, make sure to extract correctly
            // This is a crucial implementation detail, assuming fixed string positions from the PDF.
            
            // Position 1-2 (Index in C# is 0 to 1)
            var record = new Register_LY
            {
                Initializer = raw.Substring(0, 2),
                Key = raw.Substring(2, 2),
                Group = raw.Substring(4, 2),
                Key2 = raw.Substring(6, 1),
                TicketNumber = raw.Substring(7, 6),
                ClientKey = raw.Substring(13, 5),
                NumberOfSection = raw.Substring(18, 2),
                NumberOfMessage = raw.Substring(20, 2),
                SignofTotalAmounts = raw.Substring(22, 1),
                TotalAmount = raw.Substring(23, 9),
                Seller = raw.Substring(32, 5),
                PercentTotalDiscount = raw.Substring(37, 2),
                SignOfRounding = raw.Substring(39, 1),
                Rounding = raw.Substring(40, 2),
                CentQuickAnimal2 = raw.Substring(42, 1),
                CentQuickAnimal1 = raw.Substring(43, 1),
                ItemCode = raw.Substring(44, 6),
                Weight = raw.Substring(50, 6),
                Sign = raw.Substring(56, 1),
                Amount = raw.Substring(57, 9),
                Price = raw.Substring(66, 7),
                OperationKind = raw.Substring(73, 1),
                VATKind = raw.Substring(74, 4),
                DiscountPercent = raw.Substring(78, 2),
                LinkOfTheAnimal1 = raw.Substring(80, 2),
                LineArticle2 = raw.Substring(82, 38),
                DateTimeString = raw.Substring(120, 10),
            };


            var formated_article2 = record.LineArticle2;
            // A second article is built only when the 38-character block holds something other
            // than zeros and whitespace; otherwise Article2 stays null.
            if (!string.IsNullOrWhiteSpace(formated_article2.Trim('0')))
            {
                record.Article2 = new LineArticle2
                    {
                        ItemCode = formated_article2.Substring(1, 6),
                        Weight = formated_article2.Substring(7, 6),
                        Amount = formated_article2.Substring(13, 10),
                        Price = formated_article2.Substring(23, 7),
                        OperationKind = formated_article2.Substring(30, 1),
                    };
            }

            return record;
        }
    }
}
