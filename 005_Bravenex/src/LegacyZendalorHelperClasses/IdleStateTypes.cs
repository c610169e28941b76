namespace Bravenex.LegacyZendalorHelperClasses
{
    /// <summary>
    /// حالت ارتباط: آماده، در حال ارسال دستور، یا در انتظار پاسخ دستگاه
    /// </summary>
    internal enum IdleStateTypes
    {
        Idle,
        SendCommand,
        WaitAck
    }
}
