using System;
using System.Collections.Generic;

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
    /// The checks each scenario applies before a transaction is sent. A sale needs an order id; a
    /// bill its bill and pay ids; a government payment its vouchers (at most MaxSaleId); the
    /// inquiry scenario carries multi-account sales, with at most MaxIban accounts.
    /// </summary>
    internal static class Config
    {
        private static readonly Dictionary<TransactionScenario, Dictionary<ConfigValueName, object>> Values = new Dictionary<TransactionScenario, Dictionary<ConfigValueName, object>>()
        {
            [TransactionScenario.Sale] = Scenario(orderId: true, billAndPayId: false, saleId: false, multiAccount: false),
            [TransactionScenario.Bill] = Scenario(orderId: false, billAndPayId: true, saleId: false, multiAccount: false),
            [TransactionScenario.Government] = Scenario(orderId: false, billAndPayId: false, saleId: true, multiAccount: false),
            [TransactionScenario.Inquiry] = Scenario(orderId: false, billAndPayId: false, saleId: false, multiAccount: true),
        };

        internal static T GetValue<T>(TransactionScenario scenario, ConfigValueName name)
        {
            return (T)Convert.ChangeType(Values[scenario][name], typeof(T));
        }

        private static Dictionary<ConfigValueName, object> Scenario(bool orderId, bool billAndPayId, bool saleId, bool multiAccount)
        {
            return new Dictionary<ConfigValueName, object>()
            {
                [ConfigValueName.IsAmountRequired] = true,
                [ConfigValueName.MinAmount] = 1000,
                [ConfigValueName.IsOrderIdRequired] = orderId,
                [ConfigValueName.IsBillIdRequired] = billAndPayId,
                [ConfigValueName.IsPayIdRequired] = billAndPayId,
                [ConfigValueName.IsSaleIdRequired] = saleId,
                [ConfigValueName.IsMultiSaleId] = saleId,
                [ConfigValueName.MaxSaleId] = 10,
                [ConfigValueName.IsMultiAccount] = multiAccount,
                [ConfigValueName.MaxIban] = 10,
            };
        }
    }
}
