namespace Bravenex.LegacyZendalorHelperClasses
{
    /// <summary>
    /// نتیجه هر عملیات: موفق، یا علت عدم موفقیت
    /// </summary>
    public enum CommandResult
    {
        None,
        OK,
        Failed,
        ExceptionError,
        NullObject,
        PLUListEmpty,
        DuplicatedHotkey,
        InvalidIPFormat
    }
}
