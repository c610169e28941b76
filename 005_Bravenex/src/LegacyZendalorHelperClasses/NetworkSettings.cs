namespace Bravenex.LegacyZendalorHelperClasses
{
    /// <summary>
    /// این کلاس شامل تنظیمات مربوط به شبکه می باشد
    /// </summary>
    public static class NetworkSettings
    {
        public static bool IsRunning { get; set; }

        /// <summary>
        /// زمان تأخیر در ارسال بسته های اطلاعاتی به دلیل پر شدن بافر پردازشی
        /// </summary>
        public static int NetworkDelay { get; set; }

        /// <summary>
        /// زمان وقفه بین دریافت و ارسال بسته های اطلاعاتی
        /// </summary>
        public static int NetworkTimeout { get; set; }

        /// <summary>
        /// The defaults are a timeout of 20 and a delay of 100. These are shared by all callers in
        /// the process.
        /// </summary>
        static NetworkSettings()
        {
            NetworkTimeout = 20;
            NetworkDelay = 100;
            IsRunning = true;
        }
    }
}
