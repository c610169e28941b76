// Part 002 example: a sale, a sale shared between two accounts by IBAN, and a report, against a
// card terminal on a serial port; the IBANs' row numbers come from the web service.
// Usage: dotnet run --project examples/WelvoLia.PCPOS.Belrotor.Example -- <serial port> <IBAN web service URL>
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

var report = pos.Report(5, ReportTransactionType.All);
Console.WriteLine($"report: status {report.PcPosStatusCode}, {report.Reports.Count} transactions");
foreach (var r in report.Reports)
    Console.WriteLine($"  {r.TransactionDate} {r.TransactionTime} order {r.OrderId} amount {r.Amount} card {r.CardNo} rrn {r.Rrn} code {r.ResponseCode}");

static void Print(string what, PosResult r) => Console.WriteLine(
    $"{what}: status {r.PcPosStatusCode}, response {r.ResponseCode}, amount {r.Amount}, card {r.CardNo}, rrn {r.Rrn}, approval {r.ApprovalCode}, terminal {r.TerminalId}, {r.TransactionDate} {r.TransactionTime}");
