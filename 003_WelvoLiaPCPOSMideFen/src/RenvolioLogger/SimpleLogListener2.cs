/*
 * A log listener that forwards each event's text to whichever ILogger is registered in
 * DependencyService, looking it up on every call. If none is registered, the event is dropped. The
 * event is always returned unchanged.
 */
using WelvoLia.PCPOS.MideFen.MessageEngine;

namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
    public class SimpleLogListener2 : LogListener, Configurable
    {
        public string Folder { get; set; }

        public LogEvent log(LogEvent ev)
        {

            ILogger? logger = DependencyService.Get<ILogger>();
            if (logger != null)
            {
                logger.LogMessage(ev.toString());
            }

            return ev;
        }
        public LogEvent log(LogEvent ev,string TermId)
        {

            ILogger? logger = DependencyService.Get<ILogger>();
            if (logger != null)
            {
                // This overload writes only TermId, not the event's text.
                logger.LogMessage(TermId);
            }

            return ev;
        }

        public void setConfiguration(Configuration cfg)
        {

        }
    }
}
