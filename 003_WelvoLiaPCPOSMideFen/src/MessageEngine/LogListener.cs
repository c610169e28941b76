/*
 * Declares a receiver that takes a LogEvent, alone or with a TermId string, and returns a
 * LogEvent.
 */
namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public interface LogListener
    {
        LogEvent log(LogEvent ev);

        LogEvent log(LogEvent ev, string TermId);
    }
}
