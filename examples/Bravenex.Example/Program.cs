// Part 005 example: writes the PLU file for three items, then reads one receipt header and line.
// Usage: dotnet run --project examples/Bravenex.Example -- [PLU file path, default items.plu in the temp folder]
using System;
using System.Collections.Generic;
using System.IO;
using Bravenex.LegacyZendalorHelperClasses;
using Bravenex.LegacyZendalorModel;

var items = new List<netPLU>
{
    new netPLU { memory = 1, prod_id = 1001, price = 125000, name = "Apple (red)", barcode = "2001001", unit = (byte)'W', tax = 9 },
    new netPLU { memory = 2, prod_id = 1002, price = 45000, name = "Bread", barcode = "2001002", unit = (byte)'Q' },
    new netPLU { memory = 5, prod_id = 1003, price = 80000, name = "Milk 1L", unit = (byte)'Q', discount = 5000 },
};
var path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "items.plu");
var result = PLUWriter.WriteBinary(items, path);
Console.WriteLine($"PLU file {path}: {result}, {(result == CommandResult.OK ? new FileInfo(path).Length : 0)} bytes");

var header = new netReceiptHeader();
netReceiptHeader.Parse(ref header, "@#@l\nAli\n12\n345\n1402/05/10,14:30\nKiosk 1\n3\n0\n187500\n1500\n1\n0\n9\n1\n346\n0", out _);
Console.WriteLine(netReceiptHeader.GetHeaderComma());
Console.WriteLine(header.GetWithComma());
Console.WriteLine(netReceiptDetail.GetHeaderComma());
Console.WriteLine(netReceiptDetail.Create(345, "12\n1001\nApple (red)\n125000\n1500\nW\n0\n0\n0").GetWithComma());
