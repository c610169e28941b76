/*
 * Serial-port variant of PcPos that keeps a port name and baud rate. It builds its SerialChannel
 * in Initialization only while ReInitialization is set, and the constructor sets that flag so the
 * first Initialization opens the port. SetComPort raises the flag only when either setting
 * changes. Dispose runs the base cleanup, then tries to send a dispose message and disconnect,
 * ignoring any failure.
 */
using WelvoLia.PCPOS.MideFen.MessageEngine;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;
using System;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses;

internal class SspCom : PcPos
{
        internal string PortName;
        internal int BaudRate;
        public SspCom(string comPort, int baudRate)
        {
            BaudRate = baudRate;
            PortName = comPort;
            ReInitialization = true;
            
            SSPMediaType = MediaType.Com;
            Creation();
        }
        internal override void Dispose()
        {
            base.Dispose();
            // The dispose message is built after base.Dispose has run.
            PcPosMsg disposeMsg = CreateDisposePcPosMsg(Pack);
            try
            {
                if (Channel != null)
                {

                    Channel.send(disposeMsg);
                    Channel.disconnect();
                }
            }
            catch (Exception)
            {
            }
        }
        public override void Initialization(ResponseLanguage language, int timeout, AsyncType asyncType)
        {
            base.Initialization(language, timeout, asyncType);
            if (ReInitialization)
            {
                // The old channel is disconnected before being replaced, and the result handler is
                // attached to the new one.
                Channel?.disconnect();
                Channel = new SerialChannel(PortName, BaudRate, Pack, this.SepTimer);
                this.Channel.SSPSerialDataReceived += this.SSPSerialResultReceived;
                ReInitialization = false;
            }
        }
        public void SetComPort(string comPort, int baudRate)
        {
            if (BaudRate == baudRate && PortName == comPort)
            {
                // Passing the current values clears any pending rebuild, including the one set by
                // the constructor.
                ReInitialization = false;
                return;
            }
            BaudRate = baudRate;
            PortName = comPort;
            ReInitialization = true;
        }
}
