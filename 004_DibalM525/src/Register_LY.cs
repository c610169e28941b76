/*
 * Carries one LY sale record as raw fixed-width text slices filled by DibalRecordParser.ParseLY;
 * no field is converted to a number or date. The trailing numbers give field widths, and the XP
 * notes mark spans that have no property.
 */
namespace DibalM525
{
    public class Register_LY
    {
        public string? Initializer { get; set; } // 2
        public string? Key { get; set; } // 2
        public string? Group { get; set; } // 2
        public string? Key2 { get; set; } // 1
        public string? TicketNumber { get; set; } // 6
        public string? ClientKey { get; set; } // 5
        // XP 10
        public string? NumberOfSection { get; set; } // 2
        public string? NumberOfMessage { get; set; } // 3
        public string? SignofTotalAmounts { get; set; } // 1
        public string? TotalAmount { get; set; } // 9
        public string? Seller { get; set; } // 5
        // XP 5
        public string? PercentTotalDiscount { get; set; } // 2
        public string? SignOfRounding { get; set; } // 1
        public string? Rounding { get; set; } // 2
        public string? CentQuickAnimal2 { get; set; } // 1
        public string? CentQuickAnimal1 { get; set; } // 1
        public string? ItemCode { get; set; } // 6
        public string? Weight { get; set; } // 6
        public string? Sign { get; set; } // 1
        public string? Amount { get; set; } // 9
        public string? Price { get; set; } // 7
        public string? OperationKind { get; set; } // 1
        public string? VATKind { get; set; } // 4
        public string? DiscountPercent { get; set; } // 2
        // 13
        public string? LinkOfTheAnimal1 { get; set; } // 2
        /// <summary>
        /// Holds the whole raw 38-character slice. Article2 holds the same slice split into fields,
        /// and stays null when the slice, after zeros are stripped from both ends, is empty or
        /// whitespace.
        /// </summary>
        public string? LineArticle2 { get; set; } // 38
        public string? DateTimeString { get; set; } // 10
        public LineArticle2? Article2 { get; set; } // 38
    }
}
