/*
 * Declares an ISOFilter that also receives the raw header and image bytes, along with the channel,
 * the message and a LogEvent.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public interface RawIncomingFilter : ISOFilter
    {
        PcPosMsg filter(ISOChannel channel, PcPosMsg m, 
            byte[] header, byte[] image,
            LogEvent evt);
    }
}
