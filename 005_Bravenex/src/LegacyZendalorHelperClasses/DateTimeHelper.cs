using System;

namespace Bravenex.LegacyZendalorHelperClasses
{
    /// <summary>
    /// این کلاس حاوی ساختار تایمر زمان داده شده بین ارسال و دریافت داده می باشد
    /// </summary>
    internal class DateTimeHelper
    {
        /// <summary>
        /// زمان شروع
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// بازگشت مدت زمان سپری شده به ثانیه
        /// </summary>
        /// <returns></returns>
        internal int ElapsedTime()
        {
            // Uses local time, so clock changes skew the result. Fractions are cut off toward
            // zero.
            return (int)DateTime.Now.Subtract(this.startTime).TotalSeconds;
        }

        /// <summary>
        /// جایگزین زمان شروع فعلی با زمان حال
        /// </summary>
        internal void SetTimer()
        {
            this.startTime = DateTime.Now;
        }
    }
}
