namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    /// <summary>
    /// Marks a filter that messages pass through on a channel.
    /// </summary>
    public interface ISOFilter
    {
    }
}
