namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به تنظیمات شبکه برای اعتبار سنجی دستگاه
    /// </summary>
    public class netNetworkSetting
    {
        /// <summary>
        /// The fields keep their names exactly as spelled here and carry no logic. Validation and
        /// formatting happen elsewhere.
        /// </summary>
        public string _defult_getway { get; set; }
        public string _encrypt_type { get; set; }
        public string _local_ip { get; set; }
        public string _network_ip_mask { get; set; }
        public int _port { get; set; }
        public string _security_mode { get; set; }
        public string _server_ip { get; set; }
        public string _ssid { get; set; }
        public string _wskey { get; set; }
    }
}
