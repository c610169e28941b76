using WelvoLia.PCPOS.Belrotor.MessageEngine;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// Configurations defaults for Serial pc-pos connections. Package owner tests the product
    /// as this configurations.
    /// </summary>
    internal class SerialModem : IModem
    {
        /// <summary>
        /// Sets desired connection
        /// to the device
        /// </summary>
        public SerialPort Connection { get; private set; }
        /// <summary>
        /// Receive device response
        /// </summary>
        private byte[] ReceiveBuffer { get; set; }
        /// <summary>
        /// Returns the media type of the pc-pos device
        /// </summary>
        public PcPosConnectionType MediaType { get; set; }
        /// <summary>
        /// Gets the device type
        /// </summary>
        public DeviceType DeviceType { get; set; }
        /// <summary>
        /// Represents the time slot between characters sent 
        /// </summary>
        public int TTD { get; set; }
        /// <summary>
        /// Has timeout occurred.true if timeout is detected otherwise false
        /// </summary>
        public bool HasTimeoutError { get; set; }
        /// <summary>
        /// Timeout value, default is 5 seconds.
        /// </summary>
        public int Timeout { get; set; }

        private int baudRate;
        /// <summary>
        /// Communication speed value
        /// </summary>
        public int BaudRate
        {
            get
            {
                return baudRate;
            }
            set
            {
                Connection.BaudRate = (baudRate = value);
            }
        }

        private Parity parity;
        /// <summary>
        /// Gets or sets the parity bit.
        /// </summary>
        /// <value>The parity setting.</value>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>    
        public Parity Parity
        {
            get
            {
                return this.parity;
            }
            set
            {
                Connection.Parity = (parity = value);
            }
        }

        private int dataBits;
        /// <summary>
        /// Gets or sets the standard length of data bits per byte.
        /// </summary>
        /// <value>The data bits per byte.</value>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public int DataBits
        {
            get
            {
                return this.dataBits;
            }
            set
            {
                Connection.DataBits = (dataBits = value);
            }
        }

        private StopBits stopBits;
        /// <summary>
        /// Gets or sets the standard number of stopbits per byte.
        /// </summary>
        /// <value>The number of stop bits per byte.</value>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>      
        public StopBits StopBits
        {
            get
            {
                return this.stopBits;
            }
            set
            {
                Connection.StopBits = (stopBits = value);
            }
        }

        private Handshake handshake;
        /// <summary>
        /// Gets or sets the handshaking protocol for serial port transmission of data.
        /// </summary>
        /// <value>The handshaking protocol.</value>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>         
        public Handshake Handshake
        {
            get
            {
                return this.handshake;
            }
            set
            {
                Connection.Handshake = (handshake = value);
            }
        }

        private bool isDisposed = false;

        /// <summary>
        /// Sets connection configuration
        /// </summary>
        /// <param name="deviceType"><see cref="DeviceType"/></param>
        /// <param name="portName">Port to be connected</param>
        /// <param name="timeout">Timeout for modem response</param>
        /// <param name="ttd">Time between characters sent</param>
        public SerialModem(DeviceType deviceType, string portName, int? timeout = 5000, int ttd = 1)
        {
            MediaType = PcPosConnectionType.Serial;
            // A new instance always has a null Connection, so this branch always creates the port
            // and hooks its Disposed and DataReceived events.
            if (Connection == null || !Connection.PortName.Equals(portName) || isDisposed)
            {
                Connection = null;
                Connection = new SerialPort(portName);
                Connection.Disposed += Connection_Disposed;
                Connection.DataReceived += Connection_DataReceived;
            }

            DeviceType = deviceType;
            TTD = ttd;
            // These setters write straight into Connection, so they must follow its creation. The
            // defaults are 115200 baud, 8 data bits, no parity, one stop bit and no handshake.
            BaudRate = 115200;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            // This must run after the port exists so the read and write timeouts reach it. Values
            // below 5000 ms are raised to 5000.
            SetTimeout(timeout);
            // The buffer starts as an empty array, not null, so Receive finds no frame in it.
            ReceiveBuffer = new byte[] { };
            HasTimeoutError = false;
        }

        private void Connection_Disposed(object sender, EventArgs e)
        {
            // Once set, isDisposed is never cleared on this instance.
            isDisposed = true;
        }

        AutoResetEvent signal = new AutoResetEvent(false);
        private readonly object locker = new object();
        private readonly object bufferLocker = new object();
        private bool isDisconnected = true;

        /// <summary>
        /// Open the port
        /// </summary>
        public void Connect()
        {
            try
            {
                lock (locker)
                {
                    // Only a closed port is opened. A port that is already open is left as is.
                    if (Connection != null && !Connection.IsOpen && isDisconnected)
                    {
                        Connection.Open();

                        if (Connection != null && Connection.BaseStream != null)
                        {
                            // The stream's finalizer is suppressed while the port is open and
                            // re-registered in Disconnect before Close, so keep the two calls
                            // paired.
                            GC.SuppressFinalize(Connection.BaseStream);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied to the port is swallowed rather than thrown to the caller.
                // Connection becomes null, so later Send calls do nothing.
                Disconnect();
                Connection = null;
            }

        }

        /// <summary>
        /// Occur if anything come from serial port
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Connection_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // This runs on a SerialPort worker thread and reads one byte at a time until a line
            // feed (0x0A). The line feed itself is not stored.
            List<byte> data = new List<byte>();
            int nextValue = 0;
            while (true)
            {
                try
                {
                    if (Connection == null || !Connection.IsOpen) break;
                    // ReadByte blocks for up to ReadTimeout. Its TimeoutException lands in the
                    // general catch, which ends the frame with the bytes read so far.
                    nextValue = Connection.ReadByte();
                }
                catch (System.IO.IOException)
                {
                    // An I/O failure, such as the port closing, wakes a waiting Receive early.
                    signal.Set();
                    break;
                }
                catch (Exception)
                {
                    break;
                }

                if (nextValue == 0x0A)
                    break;

                data.Add((byte)nextValue);
            }

            lock (bufferLocker)
            {
                // Each event replaces the whole buffer, so a frame that Receive has not yet taken
                // is lost when the next one arrives.
                ReceiveBuffer = data.ToArray();
            }
            // This releases one waiting Receive. With no waiter, the event stays set until the
            // next WaitOne or Send.
            signal.Set();
        }
        /// <summary>
        /// Closes the port
        /// </summary>
        public void Disconnect()
        {
            try
            {
                lock (locker)
                {
                    if (isDisconnected)
                    {
                        if (Connection != null && Connection.IsOpen)
                        {
                            isDisconnected = false;
                            // Pending bytes in both directions are dropped, not delivered.
                            Connection.DiscardInBuffer();
                            Connection.DiscardOutBuffer();
                            Connection.BaseStream.Flush();
                            GC.ReRegisterForFinalize(Connection.BaseStream);
                            Connection?.Close();
                            signal.Set();//releases the thread waiting in the receive method.
                            Thread.Sleep(300); // gives a spare time for unclosed threads
                        }
                        signal.Set();
                        isDisconnected = true;
                        // With Connection null, Connect on this instance has nothing to open and
                        // the port-setting properties would throw. Talking to the device again
                        // needs a new SerialModem.
                        Connection = null;
                    }
                }
            }
            catch (Exception)
            {
                isDisconnected = true;// completes all threads
                throw;
            }
        }

        /// <inheritdoc cref="IModem.ClearBuffer"/>
        public void ClearBuffer()
        {
            if (Connection != null && Connection.IsOpen)
            {
                // This drains whatever is already buffered so it is not taken as the reply to the
                // next frame.
                Connection.ReadExisting();
                Connection.ReadExisting();
                // A frame already read but never taken, and its signal, are dropped for the same
                // reason.
                lock (bufferLocker)
                {
                    ReceiveBuffer = new byte[] { };
                }
                signal.Reset();
            }
        }

        /// <summary>
        /// <inheritdoc cref="IModem.Receive()"/>
        /// </summary>
        /// <returns>The data received from the device</returns>
        public byte[] Receive()
        {
            // The flag is reset on every call, so it describes only the latest wait.
            HasTimeoutError = false;

            // A Set left over from Disconnect, CancelReceive or a frame come since the last Send
            // makes this return at once.
            if (signal.WaitOne(Timeout))
            {
                try
                {
                    lock (bufferLocker)
                    {
                        if (ReceiveBuffer == null || ReceiveBuffer.Length == 0)
                        {
                            // An empty array can mean nothing arrived, a timeout or a failure.
                            // Only HasTimeoutError tells the timeout apart.
                            return new byte[] { };
                        }
                        var data = new byte[ReceiveBuffer.Length];
                        ReceiveBuffer.CopyTo(data, 0);
                        ReceiveBuffer = new byte[] { };

                        return data;
                    }
                }
                catch (Exception)
                {
                    return new byte[] { };
                }
            }

            HasTimeoutError = true;
            return new byte[] { };
        }

        /// <inheritdoc cref="IModem.Receive(int)"/>
        /// <returns>The data received from the device</returns>
        public byte[] Receive(int timeout)
        {
            HasTimeoutError = false;

            if (signal.WaitOne(timeout/* Milliseconds */))
            {
                try
                {
                    lock (bufferLocker)
                    {
                        if (ReceiveBuffer == null || ReceiveBuffer.Length == 0)
                        {
                            return new byte[] { };
                        }
                        var data = new byte[ReceiveBuffer.Length];
                        ReceiveBuffer.CopyTo(data, 0);
                        ReceiveBuffer = new byte[] { };

                        return data;
                    }
                }
                catch (Exception)
                {
                    return new byte[] { };
                }
            }
            // A wait shorter or longer than the configured Timeout does not count as a timeout
            // error.
            if (timeout == Timeout)
            {
                HasTimeoutError = true;
            }
            return new byte[] { };
        }

        /// <inheritdoc cref="IModem.Send(PcPosBaseMessage)"/>
        public void Send(PcPosBaseMessage message)
        {
            // Stale input is dropped before sending, so only bytes that arrive after this frame
            // can be read as its reply.
            ClearBuffer();

            var sendData = message.Build();
            // With no open port, the frame is still built but silently not sent.
            if (Connection != null && Connection.IsOpen)
            {
                if (DeviceType == DeviceType.Bitel) //Has to be sent one by one
                {
                    foreach (var snd in sendData)
                    {
                        Connection.BaseStream.WriteByte(snd);
                        // There are TTD milliseconds between bytes, so a 40-byte frame with TTD 1
                        // takes at least about 40 ms.
                        Thread.Sleep(TTD);
                    }
                }
                else
                {
                    Connection.Write(sendData,0,sendData.Length);
                    Connection.BaseStream.Flush();
                    Thread.Sleep(10);// default time character transmission
                }
            }
        }

        /// <summary>
        /// <inheritdoc cref="IModem.SetTimeout(int?)"/>
        /// </summary>
        /// <param name="timeout">Timeout interval in Milliseconds</param>
        public void SetTimeout(int? timeout)
        {
            // Null or anything under 5000 ms becomes 5000. For example, 2000 gives 5000, while
            // 8000 is kept.
            if (timeout == null || timeout.Value < TimeSpan.FromSeconds(5).TotalMilliseconds)
            {
                // setting timeout 5 seconds
                timeout = (int)TimeSpan.FromSeconds(5).TotalMilliseconds;
            }
            try
            {

                if (Connection != null)
                {
                    Connection.ReadTimeout = (int)timeout;
                    Connection.WriteTimeout = (int)timeout;
                }
            }
            catch
            {
                //Manual occupied
            }
            // The value is stored even when the port is missing, because Receive() waits on it.
            Timeout = (int)timeout;
        }

        /// <summary>
        /// cancel receive waiting
        /// </summary>
        public void CancelReceive()
        {
            Disconnect();
            // This wakes any waiting Receive, which then returns an empty array.
            signal.Set();
        }

        public delegate void Action();
    }
}
