namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// The entry of the SDK.
    /// </summary>
    public class PcPosBusiness
    {
        /// <summary>
        /// The web service that gives the row numbers of IBANs.
        /// </summary>
        public static string URL { get; set; }
    }
}
