/*
 * Declares a LogEvent receiver, with an overload that also takes a TermId string; both overloads
 * return a LogEvent.
 */
namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
    using WelvoLia.PCPOS.MideFen.MessageEngine;

    public interface LogListener
    {
        LogEvent log(LogEvent ev);
        
        LogEvent log(LogEvent ev, string TermId);
    }
}
