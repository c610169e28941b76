// Part 002 example: a sale, a sale shared between two accounts by IBAN, a report and a search of
// the terminal's log for the sale, against a card terminal on a serial port; the IBANs' row
// numbers come from the web service. Given a UDP port, it also searches for terminals announcing
// themselves there.
// Usage: dotnet run --project examples/WelvoLia.PCPOS.Belrotor.Example -- <serial port> <IBAN web service URL> [UDP port]
using System;
using System.Collections.Generic;
using WelvoLia.PCPOS.Belrotor;

PcPosBusiness.URL = args[1];
var pos = new PcPosBusiness(DeviceType.Other, args[0]);

var sale = pos.Sale(250_000, "EX-1");
Print("sale", sale);

var accounts = new List<MultiAccountPosDividerEx>
{
    new() { Iban = "IR120170000000111111111111", Value = "70000" },
    new() { Iban = "IR340170000000222222222222", Value = "30000" },
};
Print("multi-account sale", pos.MultiAccountSale(100_000, "EX-2", sale.TerminalId, sale.MerchantId, accounts, MultiAccountMode.AmountNew));

PrintReport("report", pos.Report(5, ReportTransactionType.All, "EX-3"));
PrintReport("search", pos.Search(new Dictionary<SearchParam, string> { [SearchParam.OrderId] = "EX-1" }));

if (args.Length > 2)
{
    // The search closes its socket itself once done.
    var found = new PcPosDiscovery().SearchPcPos(int.Parse(args[2]), 3000, PcPosOperationMode.Sync);
    Console.WriteLine($"terminals found: {found.Count}");
    foreach (var d in found)
        Console.WriteLine($"  {d.IpAddress}:{d.Port} terminal {d.TerminalId}, merchant {d.MerchantId} {d.MerchantName}, {d.BrandModel}");
}

static void Print(string what, PosResult r) => Console.WriteLine(
    $"{what}: status {r.PcPosStatusCode}, response {r.ResponseCode}, amount {r.Amount}, card {r.CardNo}, rrn {r.Rrn}, approval {r.ApprovalCode}, terminal {r.TerminalId}, {r.TransactionDate} {r.TransactionTime}");

static void PrintReport(string what, PosReportResult report)
{
    Console.WriteLine($"{what}: status {report.PcPosStatusCode}, order {report.OrderId}, {report.Reports.Count} transactions");
    foreach (var r in report.Reports)
        Console.WriteLine($"  {r.TransactionDate} {r.TransactionTime} order {r.OrderId} amount {r.Amount} card {r.CardNo} rrn {r.Rrn} code {r.ResponseCode}");
}
