namespace WelvoLia.PCPOS.MideFen.RenvolioLogger
{
    /// <summary>
    /// Interface for Entities that support logging
    /// </summary>
    /// <see cref="WelvoLia.PCPOS.MideFen.RenvolioLogger.Logger"/>
    public interface LogSource
    {
        /// <summary>
        /// configures Logger and Realm associated to this LogSource
        /// </summary>
        void setLogger(Logger logger, string realm);

        /// <returns>the Realm associated with this LogSource</returns>
        string getRealm();

        /// <returns>the associated Logger</returns>
        Logger getLogger();
    }
}
