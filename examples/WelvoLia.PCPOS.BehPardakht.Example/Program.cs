// Part 001 example: one purchase at a terminal speaking the framed protocol, one at a terminal speaking JSON.
// Usage: dotnet run --project examples/WelvoLia.PCPOS.BehPardakht.Example -- <framed host> <framed port> <JSON host> <JSON port> [amount]
using System;
using System.Threading;
using WelvoLia.PCPOS.BehPardakht;

var amount = args.Length > 4 ? long.Parse(args[4]) : 125000;

var framed = new Transaction().Purchase(args[0], int.Parse(args[1]), amount, "PC01", 30000);
Console.WriteLine($"framed purchase: ReturnCode {framed.ReturnCode} ({(Result.return_codes)framed.ReturnCode}) reason '{framed.ReasonCode}' amount {framed.Amount} "
    + $"serial {framed.SerialTransaction} trace {framed.TraceNumber} PAN {framed.PAN} terminal {framed.TerminalNo} account {framed.AccountNo} "
    + $"date {framed.TransactionDate} {framed.TransactionTime} PcID {framed.PcID}");

var json = await new NewMellatClient(args[2], int.Parse(args[3]), TimeSpan.FromSeconds(30))
    .PurchaseAsync(amount, CancellationToken.None, "PC01");
Console.WriteLine($"JSON purchase: ReturnCode {json.ReturnCode} reason '{json.ReasonCode}' amount {json.Amount} serial {json.SerialTransaction} "
    + $"trace {json.TraceNumber} PAN {json.Pan} terminal {json.TerminalNumber} account {json.AccountNumber} "
    + $"date {json.TransactionDate} {json.TransactionTime} PcID {json.PcId} request {json.RequestId}");
