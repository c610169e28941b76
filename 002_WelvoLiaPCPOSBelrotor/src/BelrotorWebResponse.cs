namespace WelvoLia.PCPOS.Belrotor
{
    /// <summary>
    /// The defaults are placeholders. An instance nobody filled in shows "Not initialized.",
    /// ErrorCode -1 and an empty, non-null Output array.
    /// </summary>
    public class BelrotorWebResponse
    {
        /// <summary>
        /// Accounts returned by the service
        /// </summary>
        public virtual Account[] Output { get; set; } = new Account[] { };

        /// <summary>
        /// Result of the transaction ex.<code>result : "200"</code>
        /// </summary>
        public virtual string Result { get; set; } = "Not initialized.";

        /// <summary>
        /// Description of the service result
        /// </summary>
        public virtual string Description { get; set; } = "Not initialized.";
        /// <summary>
        /// Error code if an error occurred
        /// </summary>
        public virtual int ErrorCode { get; set; } = -1;
        /// <summary>
        /// the base response object of the web version.
        /// </summary>
        public BelrotorWebResponse()
        {
        }
    }
}
