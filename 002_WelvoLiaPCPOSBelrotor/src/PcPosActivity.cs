using System.Globalization;
using System.Resources;
using WelvoLia.PCPOS.Belrotor.MessageEngine;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// The link to a terminal.
    /// </summary>
    internal interface IModem
    {
        bool HasTimeoutError { get; }
        void Connect();
        void Disconnect();
        /// <summary>Drops what has arrived and not been read.</summary>
        void ClearBuffer();
        /// <summary>Waits for the next frame, without its LF; empty on timeout.</summary>
        byte[] Receive();
        /// <summary>Waits the given milliseconds for the next frame.</summary>
        byte[] Receive(int timeout);
        /// <summary>Sends the frame of the message.</summary>
        void Send(PcPosBaseMessage message);
        /// <summary>Sets the time to wait for the terminal.</summary>
        void SetTimeout(int? timeout);
    }

    internal static class PcPosActivity
    {
        /// <summary>
        /// The messages of the checks (PcPosMessages.resx).
        /// </summary>
        internal static readonly ResourceSet ResourceSet =
            new ResourceManager("WelvoLia.PCPOS.Belrotor.PcPosMessages", typeof(PcPosActivity).Assembly)
                .GetResourceSet(CultureInfo.InvariantCulture, true, true);
    }

    /// <summary>
    /// One exchange with the terminal over a modem.
    /// </summary>
    internal abstract class PcPosActivity<T>
    {
        protected PcPosActivity(IModem modem)
        {
            Modem = modem;
        }

        protected IModem Modem { get; }
        protected bool IsCanceled { get; set; }
        protected T Result { get; set; }
        protected PacketType State { get; set; }
        protected int PcPosStatusCode { get; set; }

        /// <summary>
        /// Sends the message and reads the terminal's answer; State is its packet type, or Nack
        /// when none came.
        /// </summary>
        protected byte[] Transmitter(PcPosBaseMessage message)
        {
            Modem.Send(message);
            byte[] answer = Modem.Receive();
            State = PcPosBaseMessage.TryParse(answer, out PacketType packetType, out _) ? packetType : PacketType.Nack;
            PcPosStatusCode = (int)(State == PacketType.Ack ? PcPosStatusCodes.Successful : PcPosStatusCodes.UnsuccessfulTransaction);
            return answer;
        }

        /// <summary>
        /// Reads the terminal's answer frame; a Response's body is deserialized into Result.
        /// </summary>
        protected void Analyse(byte[] frame)
        {
            State = PcPosBaseMessage.TryParse(frame, out PacketType packetType, out byte[] body) ? packetType : PacketType.Nack;
            if (State == PacketType.Response)
            {
                Deserialize(body);
                PcPosStatusCode = (int)PcPosStatusCodes.Successful;
            }
            else
            {
                PcPosStatusCode = (int)PcPosStatusCodes.UnsuccessfulTransaction;
            }
        }

        internal abstract T Deserialize(byte[] buffer);
        internal abstract T Start(string serialNo);
        internal abstract void CheckConfigPolicy();
    }
}
