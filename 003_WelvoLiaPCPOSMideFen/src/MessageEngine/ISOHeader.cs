/*
 * Declares a cloneable header contract that packs to and unpacks from bytes, reports a length, and
 * holds settable source and destination strings.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    using System;

    public interface ISOHeader : ICloneable
    {
        object Clone();

        string getDestination();

        int getLength();

        string getSource();

        byte[] pack();

        void setDestination(string dst);

        void setSource(string src);

        void swapDirection();

        int unpack(byte[] b);
    }
}
