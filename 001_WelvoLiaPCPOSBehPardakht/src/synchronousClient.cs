/*
 * Shares one static TCP socket across the process, so all callers use the same connection.
 * StartClient must run first to create and connect it. SendClient and GetClient then send and
 * receive on it, and ShutDown disconnects and closes it. A second StartClient replaces the socket
 * reference.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.IO;

namespace WelvoLia.PCPOS.BehPardakht
{
    public class synchronousClient
    {
        // ManualResetEvent instances signal completion.  
        private static ManualResetEvent connectDone =
            new ManualResetEvent(false);
        private static ManualResetEvent sendDone =
            new ManualResetEvent(false);
        private static ManualResetEvent receiveDone =
            new ManualResetEvent(false);

        // The response from the remote device.  
        private static String response = String.Empty;

        private static Socket sender;
        private static Socket client;

        public static void StartClient(String remotIP, int port, int receviceTimeout = 0, int sendTimeOut = 0)
        {
            sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Both timeouts are in milliseconds, and the default of 0 means the socket waits
            // without limit.
            sender.ReceiveTimeout = receviceTimeout;
            sender.SendTimeout = sendTimeOut;

            sender.Connect(remotIP, port);
        }

        public static void SendClient(Byte[] buffer)
        {
            sender.Send(buffer);
        }

        public static int GetClient(byte[] buffer)
        {
            // Returns the number of bytes received, which may be less than a whole message, and 0
            // once the peer has closed.
            return sender.Receive(buffer);
        }

        public static int ShutDown()
        {
            try
            {
                // The finally block closes the socket even if Disconnect throws; 0 is returned
                // only when no exception occurs.
                sender.Disconnect(false);
            }
            finally
            {
                sender.Close();
            }
            return 0;
        }

    }
}
