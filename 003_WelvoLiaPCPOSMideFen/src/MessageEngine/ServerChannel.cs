/*
 * Declares a type that is both an ISOChannel and an ISOSource and is handed a Socket through
 * accept.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    using System.Net.Sockets;
    public interface ServerChannel : ISOChannel, ISOSource
    {
        void accept(Socket s);
    }
}
