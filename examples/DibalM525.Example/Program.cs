// Part 004 example: sends two items to a scale and prints the sales it sends back.
// Usage: dotnet run --project examples/DibalM525.Example -- <scale host> <scale port> <receiver port> [seconds]
using System;
using System.Threading;
using DibalM525;

var scale = new DibalScaleEndpoint(args[0], int.Parse(args[1]));
var items = new[]
{
    new DibalItemModel { Code = 1001, DirectKey = 1, Price = 125000, Description = "Apple (red)", Weighed = true, Barcode = "2001001", CategoryId = 3 },
    new DibalItemModel { Code = 1002, DirectKey = 2, Price = 45000, Description = "Bread", Barcode = "2001002", CategoryId = 4 },
};
foreach (var item in items)
    Console.WriteLine($"item {item.Code}: {await DibalProtocol.SendAgmRegisterAsync(scale, DibalProtocol.BuildAgmRegister(item))}");

var receiver = new DibalSalesReceiver();
receiver.OnSaleReceived += sale => Console.WriteLine(
    $"sale: ticket {sale.TicketNumber} item {sale.ItemCode} weight {sale.Weight} price {sale.Price} amount {sale.Amount}");
receiver.Start("127.0.0.1", int.Parse(args[2]));
Console.WriteLine($"receiving sales on 127.0.0.1:{args[2]}");
Thread.Sleep(TimeSpan.FromSeconds(args.Length > 3 ? int.Parse(args[3]) : 30));
receiver.Stop();
