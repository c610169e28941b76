/*
 * Tests PcPosDiscovery, which listens on a UDP port for the announcements that PcPosAnnouncerStub
 * repeats from the Devices list. Search picks a free UDP port, starts the announcer there and runs
 * one search, which closes its own socket. The cases cover a synchronous search, an asynchronous
 * one that reports through OnSearchPcPos, the filters by IP, terminal id, merchant id and merchant
 * name, and deduplication by IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceStubs;
using WelvoLia.PCPOS.Belrotor;
using Xunit;

namespace Tests.WelvoLia.PCPOS.Belrotor
{
    public class DiscoveryTests
    {
        private static readonly PcPosAnnouncement[] Devices =
        {
            new("BLR", "127.0.0.2", "000000012345601", "Shop ۱۲", "8888", "12345678", "Model S1"),
            new("BLR", "127.0.0.3", "000000012345602", "Bakery", "8888", "87654321", "Bitel"),
            new("BLR", "127.0.0.2", "000000012345603", "Shop ۱۲", "8888", "11112222", "Model S1"),
        };

        private static int FreeUdpPort()
        {
            // Binding to port 0 gets a port from the OS, which is released when the client is
            // disposed.
            using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)client.Client.LocalEndPoint!).Port;
        }

        private static List<PosDevice> Search(Func<PcPosDiscovery, int, List<PosDevice>> search)
        {
            // A search closes its socket itself once done; disposing it too would race with that.
            var port = FreeUdpPort();
            using var announcer = new PcPosAnnouncerStub(port, Devices, 100);
            return search(new PcPosDiscovery(), port);
        }

        [Fact]
        public void SyncSearchReturnsTheAnnouncedDevicesOncePerIp()
        {
            var devices = Search((d, port) => d.SearchPcPos(port, 1000, PcPosOperationMode.Sync));

            Assert.Equal(2, devices.Count);
            var first = devices.Single(d => d.IpAddress == "127.0.0.2");
            Assert.Equal(("BLR", "000000012345601", "Shop ۱۲", "8888", "12345678", "Model S1"),
                (first.Header, first.MerchantId, first.MerchantName, first.Port, first.TerminalId, first.BrandModel));
            Assert.Equal("87654321", devices.Single(d => d.IpAddress == "127.0.0.3").TerminalId);
        }

        [Fact]
        public void AsyncSearchReturnsAtOnceAndDeliversThroughTheEvent()
        {
            using var delivered = new ManualResetEventSlim();
            DiscoveryResult? result = null;
            var returned = Search((d, port) =>
            {
                d.OnSearchPcPos += (_, e) => { result = e; delivered.Set(); };
                var list = d.SearchPcPos(port, 800, PcPosOperationMode.Async);
                // The asynchronous search returns before the event fires, and the event must then
                // come within 3 s.
                Assert.False(delivered.IsSet);
                Assert.True(delivered.Wait(3000));
                return list;
            });

            // The list returned by an asynchronous search is empty; the devices come only in the
            // event's result.
            Assert.Empty(returned);
            // Sorted because the order of arrival is not fixed.
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, result!.Devices.Select(d => d.IpAddress).OrderBy(ip => ip));
        }

        [Fact]
        public void FiltersKeepOnlyMatchingDevices()
        {
            Assert.Equal("127.0.0.3", Assert.Single(Search((d, port) => d.SearchPcPosByIp(port, 800, "127.0.0.3", PcPosOperationMode.Sync))).IpAddress);
            // The later announcement from 127.0.0.2 is dropped, so its terminal id is never found.
            Assert.Empty(Search((d, port) => d.SearchPcPosByTerminalId(port, 800, "11112222", PcPosOperationMode.Sync)));
            Assert.Equal("12345678", Assert.Single(Search((d, port) => d.SearchPcPosByTerminalId(port, 800, "12345678", PcPosOperationMode.Sync))).TerminalId);
            Assert.Equal("87654321", Assert.Single(Search((d, port) => d.SearchPcPosByMerchantId(port, 800, "000000012345602", PcPosOperationMode.Sync))).TerminalId);
            // Digits of the name are compared in their Persian form.
            Assert.Equal("127.0.0.2", Assert.Single(Search((d, port) => d.SearchPcPosByMerchantName(port, 800, "Shop 12", PcPosOperationMode.Sync))).IpAddress);
        }

        [Fact]
        public void SearchEndingWhileAnnouncementsArriveGivesEachDeviceOnce()
        {
            var many = Enumerable.Range(0, 20000).Select(n => Devices[0] with { IpAddress = $"127.1.{n / 256}.{n % 256}" }).ToArray();
            var port = FreeUdpPort();
            // The interval of 1 keeps announcements arriving when the 300 window ends.
            using var announcer = new PcPosAnnouncerStub(port, many, 1);
            var devices = new PcPosDiscovery().SearchPcPos(port, 300, PcPosOperationMode.Sync);
            Assert.NotEmpty(devices);
            // Even when the search ends while packets are still coming in, no IP appears twice.
            Assert.Equal(devices.Count, devices.Select(d => d.IpAddress).Distinct().Count());
        }
    }
}
