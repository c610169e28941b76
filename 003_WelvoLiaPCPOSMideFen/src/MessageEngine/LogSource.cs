/*
 * Declares an object that holds a Logger and a realm string, which are set together and read back
 * separately.
 */
using WelvoLia.PCPOS.MideFen.RenvolioLogger;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public interface LogSource
    {
        Logger getLogger();

        string getRealm();

        void setLogger(Logger logger, string realm);
    }
}
