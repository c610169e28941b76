// Part 003 example: a purchase, a bill payment and a top-up on a card terminal over the LAN.
// Usage: dotnet run --project examples/WelvoLia.PCPOS.MideFen.Example -- <terminal ip> <terminal port>
using System;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

Common.SSpPort = int.Parse(args[1]);
using var pos = new PcPosFactory();
pos.SetLan(args[0]);
pos.Initialization(ResponseLanguage.English, 30, AsyncType.Sync);
pos.CardSwiped += card => Console.WriteLine($"card swiped: {card.CardNumberMask}");

Print("purchase", pos.PcStarterPurchase("150000", null, "", ""));
Print("bill payment", pos.BillPayment("1111111111111", "1200160", "", ""));
Print("top-up", pos.TopupCharge("09121234567", "", ""));

static void Print(string job, PosResult? r) => Console.WriteLine(r == null ? job + ": no result"
    : $"{job}: {r.ResponseCode} {r.ResponseDescription}, amount {r.AffectiveAmount}, serial {r.SerialId}, RRN {r.RRN}, terminal {r.TerminalId}, card {r.CardNumberMask}");
