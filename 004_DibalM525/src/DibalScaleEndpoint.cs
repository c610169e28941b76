/*
 * Holds the address and port of one scale. ToString gives "host:port", which DibalSendResult uses
 * when it prints.
 */
using System;

namespace DibalM525
{
    public sealed class DibalScaleEndpoint
    {
        public string IpAddress { get; }
        public int TxPort { get; }

        public DibalScaleEndpoint(string ipAddress, int txPort)
        {
            IpAddress = ipAddress ?? throw new ArgumentNullException(nameof(ipAddress));
            TxPort = txPort;
        }

        public override string ToString() => $"{IpAddress}:{TxPort}";
    }
}
