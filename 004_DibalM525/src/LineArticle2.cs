/*
 * Holds the second-article part of an LY sale record as raw text slices; the trailing numbers give
 * each field's width.
 */
namespace DibalM525
{
    public class LineArticle2
    {
        // NL 38
        public string? ItemCode { get; set; }        // 6
        public string? Weight { get; set; }          // 6
        public string? Amount { get; set; }          // 10
        public string? Price { get; set; }           // 7
        public string? OperationKind { get; set; }   // 1
        // XP 4
        // Reserved 5
    }
}
