using System;
using System.IO;
using System.Threading;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// The framing both links share: each packed message goes behind a 2-byte big-endian length,
    /// and a background reader unpacks each framed message it reads and raises
    /// SSPSerialDataReceived. send opens the link first when it is down and restarts the timer.
    /// </summary>
    public abstract class FramedChannel : ISOChannel
    {
        private readonly ISOPackager packager;
        private readonly System.Timers.Timer timer;
        private readonly object sync = new object();
        private Stream stream;

        public event SSPSerialDataReceivedDelegate SSPSerialDataReceived;

        protected FramedChannel(ISOPackager packager, System.Timers.Timer timer)
        {
            this.packager = packager;
            this.timer = timer;
        }

        protected abstract Stream open();

        protected abstract void close();

        public abstract bool isConnected();

        public void connect()
        {
            lock (sync)
            {
                if (isConnected())
                    return;
                Stream s = open();
                stream = s;
                new Thread(() => read(s)) { IsBackground = true }.Start();
            }
        }

        public void disconnect()
        {
            lock (sync)
            {
                stream = null;
                close();
            }
        }

        public void send(PcPosMsg m)
        {
            byte[] body = packager.pack(m);
            byte[] frame = new byte[body.Length + 2];
            frame[0] = (byte)(body.Length >> 8);
            frame[1] = (byte)body.Length;
            body.CopyTo(frame, 2);
            lock (sync)
            {
                connect();
                // Restarted before writing, so a quick reply that stops the timer is not undone.
                timer?.Stop();
                timer?.Start();
                try
                {
                    stream.Write(frame, 0, frame.Length);
                    stream.Flush();
                }
                catch (Exception)
                {
                    timer?.Stop();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs until the link closes; then the link is closed, so the next send opens it again. A
        /// message that cannot be unpacked or handled is dropped and the next one is read.
        /// </summary>
        private void read(Stream s)
        {
            try
            {
                byte[] head = new byte[2];
                while (true)
                {
                    s.ReadExactly(head);
                    byte[] body = new byte[head[0] << 8 | head[1]];
                    s.ReadExactly(body);
                    try
                    {
                        PcPosMsg msg = packager.createISOMsg();
                        packager.unpack(msg, body);
                        SSPSerialDataReceived?.Invoke(msg);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                lock (sync)
                {
                    if (stream == s)
                        disconnect();
                }
            }
        }
    }
}
