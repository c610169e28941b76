/*
 * Exercises the legacy Bravenex model and helper classes through their public members, with each
 * test building its own objects and sharing no state with the others. Receipt headers and receipt
 * lines are parsed from newline-separated text, and the tab-separated text they produce is then
 * checked. Settings objects must produce their command strings, and network settings must survive
 * a serialize, read and serialize round trip. The adapter test compares the library's list with
 * what the Linux `ip` command and /sys report, so it only passes on a Linux machine that has both.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Bravenex.LegacyZendalorHelperClasses;
using Bravenex.LegacyZendalorModel;
using Xunit;

namespace Tests.Bravenex
{
    public class ModelTests
    {
        [Fact]
        public void ParsesAReceiptHeaderWithSolarHijriDateAndShowsItAsText()
        {
            var header = new netReceiptHeader();
            // The "346" near the end becomes lastReceiptNo. The final "0" selects the sale label,
            // and the test at 619 swaps it for "1".
            var text = "@#@l\nAli\n12\n345\n1402/05/10,14:30\nKiosk 1\n3\n1000\n150000\n1500\n2\n270\n9\n1\n346\n0";

            Assert.True(netReceiptHeader.Parse(ref header, text, out var lastReceiptNo));

            Assert.Equal(346, lastReceiptNo);
            // The Solar Hijri date 1402/05/10 14:30 must convert to 1 August 2023 14:30.
            Assert.Equal(new DateTime(2023, 8, 1, 14, 30, 0), header.Receipt_time);
            Assert.Equal(("Ali", "Kiosk 1", 3, (byte)9), (header.User_name, header.Gorfeh_name, header.Workstation_number, header.Tax));
            var fields = header.GetWithComma().Split('\t');
            Assert.Equal(netReceiptHeader.GetHeaderComma().Split('\t').Length, fields.Length);
            // The output order differs from the input order: the text gives 1000 before 150000,
            // but the tab fields put 150000 first.
            Assert.Equal(new[] { "12", "345", "150000", "1000", "1500", "2", "1" }, fields[..7]);
            // Field 7 holds the Hijri text followed by the converted Gregorian date in
            // parentheses. Field 8 is left unchecked.
            Assert.Equal($"1402/05/10 ({header.Receipt_time:yyyy/MM/dd})", fields[7]);
            Assert.Equal(new[] { "9", "270", "فروش" }, fields[9..]);

            Assert.True(netReceiptHeader.Parse(ref header, text[..^1] + "1", out _));
            Assert.EndsWith("برگشتی", header.GetWithComma());
            // The input stops after three lines, so parsing must fail and report -1 instead of a
            // receipt number.
            Assert.False(netReceiptHeader.Parse(ref header, "@#@l\nAli\n12", out lastReceiptNo));
            Assert.Equal(-1, lastReceiptNo);
        }

        [Fact]
        public void ReceiptLinesTotalWeighedItemsInThousandthsAndCountedItemsAsTheyAre()
        {
            // For "W" lines the total is price × weight / 1000, so 20000 × 1500 / 1000 = 30000.
            // The discount 100 is scaled the same way to 150.
            var weighed = netReceiptDetail.Create(345, "12\n1001\nApples\n20000\n1500\nW\n100\n0\n0");
            // For "Q" lines the total is price × quantity, so 45000 × 2 = 90000. The tax 810 is
            // passed through unchanged.
            var counted = netReceiptDetail.Create(345, "12\n1002\nMilk\n45000\n2\nQ\n0\n9\n810");
            // 2000000 × 1500 is 3,000,000,000, which is above int.MaxValue. The total of 3000000
            // must still come out right, and so must the discount of 100000 × 1.5 = 150000.
            var dear = netReceiptDetail.Create(345, "12\n1004\nSaffron\n2000000\n1500\nW\n100000\n0\n0");

            Assert.Equal(("1001", 30000, 150), (weighed.ItemCode, weighed.Total_price, weighed.Total_discount));
            Assert.Equal((90000, 0, 810), (counted.Total_price, counted.Total_discount, counted.Total_detail_tax));
            Assert.Equal((3000000, 150000), (dear.Total_price, dear.Total_discount));
            var fields = weighed.GetWithComma().Split('\t');
            Assert.Equal(new[] { "12", "345", "Apples", "1001" }, fields[..4]);
            // Amounts are formatted with N0, so the grouping depends on the current culture.
            // Discounts are shown in parentheses.
            Assert.Equal(new[] { 1500.ToString("N0"), 20000.ToString("N0"), 30000.ToString("N0"), "(100)", "(150)", "W", "0", "0" }, fields[4..12]);
            Assert.Equal(new[] { "Q", "(9)", $"({810:N0})" }, counted.GetWithComma().Split('\t')[9..12]);
        }

        [Fact]
        public void MalformedReceiptLineGivesTheBadFormatRow()
        {
            // The non-numeric price "abc" gives a placeholder row with Product_id -2 instead of
            // throwing.
            var bad = netReceiptDetail.Create(345, "12\n1003\nBread\nabc\n1\nQ\n0\n0\n0");

            Assert.Equal(("#Bad Format#", -2, 0, 0), (bad.Name, bad.Product_id, bad.Price, bad.Weight_quantity));
            Assert.StartsWith("12\t345\t#Bad Format#\t-2\t0\t0\t", bad.GetWithComma());
            // With too few lines, Create returns null instead of a placeholder row.
            Assert.Null(netReceiptDetail.Create(345, "12\n1003\nBread"));
        }

        [Fact]
        public void SettingsBecomeCommandText()
        {
            var system = new netSystemSetting
            {
                GorfehName = "Kiosk 1", WorkstationNumber = 3, AutoLogin = true, Beep = false, Tax = true,
                TaxAmount = 9, AutoManualInvoiceReset = 1, Currency = 4
            };
            var printer = new netPrinterSetting { HeaderFontSize = 2, TitleFontSize = 3, ColorLevel = 5, PrintCount = 1, PrintBarcode = true };
            printer.HeaderTitle[0] = "Shop";
            printer.HeaderTitle[1] = "Street 1";
            printer.FooterTitle[0] = "Thanks";

            // Each command starts with its marker line, then one line per value in a fixed order,
            // with bools written as True or False.
            Assert.Equal("@#@g\nKiosk 1\n3\nTrue\nFalse\nTrue\n9\n1\n4", system.GetCommandString());
            // Title slots that were never set still appear, as empty lines.
            Assert.Equal("@#@h\n2\n3\n5\n1\nTrue\nShop\nStreet 1\n\n\nThanks\n\n", printer.GetCommandString());
        }

        [Fact]
        public void NetworkSettingsReadBackAsWrittenAndWriteAgain()
        {
            var setting = new netNetworkSetting
            {
                _server_ip = "192.168.1.10", _port = 8080, _ssid = "Shop", _security_mode = "wpa2", _encrypt_type = "aes",
                _wskey = "secret12", _local_ip = "192.168.1.20", _network_ip_mask = "255.255.255.0", _defult_getway = "192.168.1.1"
            };
            // The lower-case "wpa2" goes in, and 680 shows it comes back as "WPA2".
            var bytes = ZendalorHelper.SerializeNetworkSetting(setting, out _);

            var read = ZendalorHelper.ReadNetworkSetting(new BinaryReader(new MemoryStream(bytes)));

            Assert.Equal(("192.168.1.10", 8080, "Shop", "WPA2", "secret12", "255.255.255.0"),
                (read._server_ip, read._port, read._ssid, read._security_mode, read._wskey, read._network_ip_mask));
            // Serializing the read-back copy must give the very same bytes, so the change of case
            // at 680 makes no difference to the output.
            Assert.Equal(bytes, ZendalorHelper.SerializeNetworkSetting(read, out var result));
            Assert.Equal(CommandResult.OK, result);
        }

        [Fact]
        public void UserTableGivesUsersOrNullWhenEmpty()
        {
            var table = new tblUser();
            // A table with no rows gives null, not an empty list.
            Assert.Null(table.GetList());
            table.Rows.Add("ali", "123", (byte)ConstDefines.UserRole.NormalUser);
            table.Rows.Add("boss", "9", (byte)ConstDefines.UserRole.AdminUser);

            var users = table.GetList();

            Assert.Equal(new[] { "ali/123", "boss/9" }, users.Select(u => u.UserName + "/" + u.Password));
            Assert.Equal(new[] { (byte)ConstDefines.UserRole.NormalUser, (byte)ConstDefines.UserRole.AdminUser }, users.Select(u => u.Role));
        }

        [Fact]
        public void AdaptersListThisMachinesIpv4EthernetAddresses()
        {
            // What the system reports: IPv4 addresses of interfaces whose link type is Ethernet (1).
            var ip = Process.Start(new ProcessStartInfo("ip", "-o -4 addr show") { RedirectStandardOutput = true })!;
            // With -o, each address is on one line: parts[1] is the interface name and parts[3] is
            // the address with its /prefix, which is cut off. Both sides are sorted, so the order
            // of interfaces does not matter.
            var expected = ip.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(parts => File.ReadAllText($"/sys/class/net/{parts[1]}/type").Trim() == "1")
                .Select(parts => parts[1] + " " + parts[3].Split('/')[0]).OrderBy(s => s);
            // Standard output is read to the end before waiting, so a full pipe cannot block the
            // process before it exits.
            ip.WaitForExit();

            var listed = netAdapterInfo.GetAdapterList().Select(a => a.NetworkName + " " + a.IP).OrderBy(s => s);

            Assert.Equal(expected, listed);
        }

        [Fact]
        public void NamesAreCutAt29CharactersAndMemoryIsOneAboveTheIndex()
        {
            var longName = new string('x', 40);
            // A 40-character name is cut down to 29 characters.
            Assert.Equal(29, new netPLU { name = longName }.name.Length);
            Assert.Equal(longName[..29], new netUser { UserName = longName }.UserName);
            Assert.Equal("short", new netUser { UserName = "short" }.UserName);

            var plu = new netPLU { memory = 7 };
            // memory 7 maps to plu_index 6, and setting plu_index 0 at 726 gives memory 1.
            Assert.Equal(6, plu.plu_index);
            plu.plu_index = 0;
            Assert.Equal(1, plu.memory);
            // The blank (66/65) and empty (69/32) record attributes are checked in the PLU file tests.
        }
    }
}
