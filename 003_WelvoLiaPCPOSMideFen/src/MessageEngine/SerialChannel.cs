using System.IO;
using System.IO.Ports;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// Serial link to the terminal (8 data bits, no parity, one stop bit), framed as on the network.
    /// </summary>
    public class SerialChannel : FramedChannel
    {
        private readonly string portName;
        private readonly int baudRate;
        private SerialPort port;

        public SerialChannel(string portName, int baudRate, ISOPackager packager, System.Timers.Timer timer)
            : base(packager, timer)
        {
            this.portName = portName;
            this.baudRate = baudRate;
        }

        protected override Stream open()
        {
            port = new SerialPort(portName, baudRate);
            port.Open();
            return port.BaseStream;
        }

        protected override void close()
        {
            port?.Close();
            port = null;
        }

        public override bool isConnected()
        {
            return port != null && port.IsOpen;
        }
    }
}
