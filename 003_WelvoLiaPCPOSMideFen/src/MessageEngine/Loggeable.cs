/*
 * Declares an object that can write a dump of itself to a StreamWriter, using an indent string.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    using System.IO;

    public interface Loggeable
    {
        void dump(StreamWriter p, string indent);
    }
}
