using System.IO;
using Newtonsoft.Json.Linq;

namespace WelvoLia.PCPOS.Belrotor.Models.Configurations
{
    public enum TransactionScenario
    {
        Sale,
        Bill,
        Government,
        Inquiry,
    }

    public enum ConfigValueName
    {
        IsAmountRequired,
        MinAmount,
        IsOrderIdRequired,
        IsBillIdRequired,
        IsPayIdRequired,
        IsSaleIdRequired,
        IsMultiSaleId,
        MaxSaleId,
        IsMultiAccount,
        MaxIban,
    }

    /// <summary>
    /// The checks each scenario applies before a transaction is sent, read from pcposconfig.json
    /// beside the assembly each time a value is asked, so an installation changes them by editing
    /// the file. A sale needs an order id; a bill its bill and pay ids; a government payment its
    /// vouchers (at most MaxSaleId), or one sale id when its IsMultiSaleId is off; the inquiry
    /// scenario carries multi-account sales, with at most MaxIban accounts.
    /// </summary>
    internal static class Config
    {
        internal static readonly string FilePath = Path.Combine(Path.GetDirectoryName(typeof(Config).Assembly.Location), "pcposconfig.json");

        internal static T GetValue<T>(TransactionScenario scenario, ConfigValueName name)
        {
            return JObject.Parse(File.ReadAllText(FilePath))[scenario.ToString()][name.ToString()].ToObject<T>();
        }
    }
}
