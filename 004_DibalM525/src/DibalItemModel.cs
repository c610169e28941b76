/*
 * Holds one item's data, which DibalProtocol.BuildAgmRegister formats into a fixed-width AGM
 * command line.
 */
namespace DibalM525
{
    public sealed class DibalItemModel
    {
        public int Code { get; set; }
        public int DirectKey { get; set; }
        public int Price { get; set; }
        public string Description { get; set; } = string.Empty;
        public bool Weighed { get; set; }
        public bool PriceMustBeEntered { get; set; }
        public string Barcode { get; set; } = string.Empty;
        public int CategoryId { get; set; }
    }
}
