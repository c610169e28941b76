/*
 * Declares padding of a string to a maximum length, together with an unpad method that takes the
 * padded string.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    using System;

    public interface Padder
    {
        String Pad(String data, int maxLength);

        String unpad(string paddedData);
    }
}
