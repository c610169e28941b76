namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public delegate void SSPSerialDataReceivedDelegate(PcPosMsg msg);

    /// <summary>
    /// A link to the terminal that sends messages and raises SSPSerialDataReceived for each one read.
    /// </summary>
    public interface ISOChannel
    {
        void connect();

        void disconnect();

        bool isConnected();

        void send(PcPosMsg m);

        event SSPSerialDataReceivedDelegate SSPSerialDataReceived;
    }
}
