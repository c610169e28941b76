/*
 * Declares an endpoint with a string ID that reports whether it is connected and sends PcPosMsg
 * messages.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    using System;

    public interface ISOSource
    {
        String GetID();

        bool isConnected();

        void send(PcPosMsg m);
    }
}
