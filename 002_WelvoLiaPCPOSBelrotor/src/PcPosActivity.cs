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
        /// <summary>Waits for the next frame, without its LF; empty on timeout.</summary>
        byte[] Receive();
        /// <summary>Sends the frame of the message.</summary>
        void Send(PcPosBaseMessage message);
        /// <summary>Disconnects and wakes a waiting Receive, which then returns empty.</summary>
        void CancelReceive();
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

        /// <summary>
        /// Stops the exchange from another thread: a waiting Receive returns at once, and no closing
        /// Ack or Nack is sent.
        /// </summary>
        internal void Cancel()
        {
            IsCanceled = true;
            Modem.CancelReceive();
        }

        internal abstract T Deserialize(byte[] buffer);
        internal abstract T Start(string serialNo);
        internal abstract void CheckConfigPolicy();
    }
}
