using System.Reflection;

namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// کلاس مربوط به تعریف متغیرهای پروژه
    /// </summary>
    public class Global
    {
        /// <summary>
        /// ثابت دستورات استفاده شده در پروتکل ارتباطی
        /// </summary>
        public static class NetCommands
        {
            /// <summary>
            /// Command codes are single bytes, so every value here must stay within 0-255 and be
            /// unique; the groups are not in numeric order, so check the whole list before adding a
            /// code.
            /// </summary>
            public const byte Net_Cmd_Update_PLU = 100; //دستور به روزرسانی کالا
            public const byte Net_Cmd_Update_PLU_Last = 116; //پاسخ به روزرسانی کالا
            public const byte Net_Cmd_Update_All_PLU = 101; //دستور به روزرسانی فایل کالاها
            public const byte Net_Cmd_Update_All_PLU_Last = 114; //پاسخ به روزرسانی فایل کالا
            public const byte Net_Cmd_Online_Factor = 102; //به روزرسانی حالت صدور فاکتور آنلاین/آفلاین
            public const byte Net_Cmd_System_Setting = 103; //به روزرسانی تنظیمات سیستمی
            public const byte Net_Cmd_Printer_Setting = 104; //به روزرسانی تنظیمات چاپگر
            public const byte Net_Cmd_Update_User_List = 105; //به روزرسانی فایل کاربران
            public const byte Net_Cmd_Get_PLU_List = 106; //درخواست دریافت لیست کالاها
            public const byte Net_Cmd_Get_PLU_List_Completed = 107; //آماده شدن لیست و ارسال آن
            public const byte Net_Cmd_Get_Invoice_List = 108; //درخواست فاکتورها
            public const byte Net_Cmd_Update_Memory_Map = 109; //بازسازی نقشه حافظه
            public const byte Net_Cmd_Enable_Memory_Map = 110; //فعال سازی نقشه حافظه (بعد از آن ریبوت مورد نیاز است)
            public const byte Net_Cmd_Invoice_List_Completed = 111; //اتمام لیست فاکتورها
            public const byte Net_Cmd_Message = 112; //پیام
            public const byte Net_Cmd_Ping = 113; //سیگنال آنلاین بودن سرور
            public const byte Net_Cmd_Update_PLU_Completed = 115; //تمام شدن تمام فرمان به روزرسانی لیست کالا
            public const byte Net_Cmd_Invoice_Request = 117; //درخواست ارسال فاکتورها
            public const byte Net_Cmd_Update_Date_Time = 118; //به روزرسانی تاریخ و زمان سیستم
            /// <summary>
            /// The codes from 49 to 74 form the per-record handshake (start, next, repeat, done),
            /// and the codes from 100 up are whole-operation requests.
            /// </summary>
            public const byte Net_Cmd_No_New_Invoice = 58; //فاکتور جدیدی وجود ندارد
            public const byte Net_Cmd_Start_PLU_List = 55; //ارسال اولین کالا
            public const byte Net_Cmd_Next_PLU_List = 56; //تأیید و ارسال کالا بعدی
            public const byte Net_Cmd_Repeat_PLU_List = 57; //تکرار کالا فعلی
            public const byte Net_Cmd_Start_Factor = 60; //ارسال فاکتور نمونه(اولین فاکتور)
            public const byte Net_Cmd_Next_Factor = 61; //تائید ارسال فاکتور نمونه و ارسال فاکتور نمونه بعدی
            public const byte Net_Cmd_Repeat_Factor = 62; //تکرار فاکتور نمونه ارسال شده
            public const byte Net_Cmd_Software_Version = 68; //دریافت ورژن نرم افزار از سیستم
            public const byte Net_Cmd_Daily_Report_Total = 67; //دستور ارسال مجموع گزارش روزانه
            public const byte Net_Cmd_Daily_Report_Start = 65; //اولین دستور برای ارسال گزارش روزانه
            public const byte Net_Cmd_Daily_Report_Next = 69; //دستور ارسال گزارش روزانه بعدی
            public const byte Net_Cmd_Daily_Report = 70; //لیست گزارش روزانه
            public const byte Net_Cmd_Daily_Report_Completed = 71; //دستور پایان گزارش روزانه
            public const byte Net_Cmd_Daily_Report_Z_Start = 66;
            public const byte Net_Cmd_Daily_Report_Z_Next = 72; //دستور ارسال گزارش z واقعی به بعدی
            public const byte Net_Cmd_Validate_Permission = 73; //دستور چک مجوز اجازه دستکاری کردن دستگاه
            public const byte Net_Cmd_Send_Message = 74; //درخواست ارسال پیام به سرور
            public const byte Net_Cmd_Silent_Ping = 50; //دستور سکوت بین سیستم و دستگاه
            public const byte Net_Cmd_Silent_Ping_OK = 53; //تایید سکوت

            /// <summary>
            /// Acknowledge or reject a received data pack; a failed pack is expected to be sent
            /// again.
            /// </summary>
            public const byte Net_Cmd_Data_Pack_OK = 51;
            public const byte Net_Cmd_Data_Pack_Failed = 52;

            public const byte Net_Reset_Invoice_No = 49; //فرمان صفرسازی فاکتور فروش و فاکتوربرگشت
        }

        /// <summary>
        /// Length limits are checked with "&gt;=", so the longest value accepted is one less than
        /// each constant; for example, a barcode can be at most 19 characters.
        /// </summary>
        public const int MAX_BARCODE_NUM = 20; //maximum barcode length
        public const int MAX_NAME_LENGTH = 30; //maximum non unicode name length
        public const int MAX_USER_COUNT = 4; //maximum user count in staten
        public const int PLU_In_Sector = 5; //تعداد پلو در هر سکتور
        /// <summary>
        /// With 32 here, header and footer lines may hold at most 31 characters, as the check in
        /// ArgChecking enforces.
        /// </summary>
        public const int HEDER_FOOTER_LENGTH = 32; //حداکثر طول رشته سرفصل و پاورقی 31 کاراکتر

        public const int WORKSTAION_TIMEOUT = 20; //حداکثر مدت زمان منتظری برای ورود و خروج سیستمی
        public const int ACCEPTABLE_DROP_COUNT = 3; //حداکثر تعداد errorی که پیغام پر سیگنال را دمیفرستد

        /// <summary>
        /// Every command string built by the settings classes begins with this marker followed by a
        /// one-letter command code.
        /// </summary>
        public const string Start_Bytes = "@#@"; //هدر بسته
        public const string End_Bytes = "##"; //فوتر بسته

        public static string DllName
        {
            // Reads from the assembly that holds this class, not from the calling application.
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public static string DllVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
    }
}
