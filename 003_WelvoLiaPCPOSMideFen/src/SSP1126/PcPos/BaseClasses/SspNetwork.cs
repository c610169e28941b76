/*
 * Network variant of PcPos that targets an IP on the fixed port Common.SSpPort. It creates a
 * NetworkChannel in Initialization only when no channel exists, passing ReInitialization to that
 * channel. Dispose connects if needed, sends a dispose message, disconnects, and clears the
 * channel and address before running the base cleanup. SetIpPort records a new IP and raises
 * ReInitialization only when the IP differs.
 */
using System;
using WelvoLia.PCPOS.MideFen.MessageEngine;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses
{
    internal class SspNetwork : PcPos {
        internal string Ip;
        internal int Port;
        internal int SspDisposePermission;

        public SspNetwork(String ip)
        {

            Port = Common.SSpPort;
            Ip = ip;
            SspDisposePermission = 0;
            SSPMediaType = MediaType.Network;
           Creation();
        }


        internal override void Dispose()
        {
            // Here the message is built and sent before base.Dispose, the reverse of the serial
            // variant.
            PcPosMsg disposeMsg = CreateDisposePcPosMsg(Pack);
            try
            {
                if (Channel != null)
                {
                    if (!Channel.isConnected())
                    {
                        Channel.connect();
                    }
                    Channel.send(disposeMsg);
                    Channel.disconnect();
                    // Clearing Channel lets a later Initialization build a fresh channel. If
                    // connect or send throws, Channel, Port and Ip keep their values.
                    Channel = null;
                    Port = 0;
                    Ip = String.Empty;
                }
            }
            catch (Exception)
            {
            }
            base.Dispose();
        }
        public override void Initialization(ResponseLanguage language, int timeout, AsyncType asyncType)
        {
            base.Initialization(language, timeout, asyncType);

            // An existing channel is kept even after SetIpPort changes Ip, so the new address is
            // used only once Channel is null, as after Dispose.
            if (Channel == null)
            {
                Channel = new NetworkChannel(ReInitialization, Ip, Port, Pack, this.SepTimer);
                this.Channel.SSPSerialDataReceived += this.SSPSerialResultReceived;
            }
        }
        public void SetIpPort(string ip)
        {
            if (ip == Ip)
            {
                ReInitialization = false;
                return;
            }
            Ip = ip;
            Port = Common.SSpPort;
            ReInitialization = true;
        }

    }

}
