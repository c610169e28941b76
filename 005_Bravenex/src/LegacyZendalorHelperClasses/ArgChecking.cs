/*
 * Checks model objects against the device's limits before they are sent, one rule at a time in a
 * fixed order. Each method stops at the first rule that fails, returns an error code and puts the
 * allowed range in message. When every rule passes it returns CommandResult.OK with an empty
 * message. ArgCheckingPLUList runs ArgCheckingPLU on each item, so both share the same PLU rules
 * and the small digit-counting helper fits.
 */
using System.Collections.Generic;
using Bravenex.LegacyZendalorModel;

namespace Bravenex.LegacyZendalorHelperClasses
{
    /// <summary>
    /// این کلاس وظیفه اعتبار سنجی عملیات ارتباطی را دارد
    /// </summary>
    internal class ArgChecking
    {
        /// <summary>
        /// اعتبار سنجی ورودی برای بررسی اطلاعات سیستمی
        /// </summary>
        /// <param name="netSystemSetting"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal static CommandResult ArgCheckingSystemSetting(netSystemSetting netSystemSetting, out string message)
        {
            message = "";
            // Names of 30 or more characters are rejected, so 29 is the longest accepted. The
            // workstation, tax and currency checks are nested, so a bad workstation number is
            // reported before a bad tax amount.
            if (netSystemSetting.GorfehName.Length > 29)
            {
                message = "Max correct gorfeh name length is: " + 29;
                return CommandResult.ExceptionError;
            }
            // TaxAmount is a byte, so its lower limit does no work here.
            if (netSystemSetting.WorkstationNumber >= 0 && netSystemSetting.WorkstationNumber <= 255)
            {
                if (netSystemSetting.TaxAmount >= 0 && netSystemSetting.TaxAmount <= 99)
                {
                    // Only the codes 4 and 3 pass. Any other byte, including 0, gives
                    // ExceptionError.
                    if (netSystemSetting.Currency != 4 && netSystemSetting.Currency != 3)
                    {
                        message = "Correct value for currency is 4 as Rial and 3 as Toman";
                        return CommandResult.ExceptionError;
                    }
                    return CommandResult.OK;
                }

                message = "Correct tax amount is: 0-99";
                return CommandResult.ExceptionError;
            }

            message = "Correct workstation number is: 0-255";
            return CommandResult.ExceptionError;
        }

        /// <summary>
        /// اعتبار سنجی ورودی برای بررسی تنظیمات چایگر
        /// </summary>
        /// <param name="netPrinterSetting"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal static CommandResult CheckSetting(netPrinterSetting netPrinterSetting, out string message)
        {
            message = "";
            // Footer lines are checked before header lines. A line of 32 or more characters fails,
            // so the longest accepted line is 31 characters. The message is the same for header
            // and footer.
            foreach (string s in netPrinterSetting.FooterTitle)
            {
                if (s.Length >= Global.HEDER_FOOTER_LENGTH)
                {
                    message = "Max length for header and foter is: " + (Global.HEDER_FOOTER_LENGTH - 1);
                    return CommandResult.ExceptionError;
                }
            }

            foreach (string s in netPrinterSetting.HeaderTitle)
            {
                if (s.Length >= Global.HEDER_FOOTER_LENGTH)
                {
                    message = "Max length for header and foter is: " + (Global.HEDER_FOOTER_LENGTH - 1);
                    return CommandResult.ExceptionError;
                }
            }

            return CommandResult.OK;
        }

        /// <summary>
        /// اعتبار سنجی ورودی برای بررسی اطلاعات کاربران
        /// </summary>
        /// <param name="userList"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal static CommandResult ArgCheckingUserList(IList<netUser> userList, out string message)
        {
            message = "";
            // An empty list fails the same way as a list of more than MAX_USER_COUNT (4) users.
            if (userList.Count == 0 || userList.Count > Global.MAX_USER_COUNT)
            {
                message = "Correct user count is: 1-" + Global.MAX_USER_COUNT;
                return CommandResult.ExceptionError;
            }

            foreach (netUser user in userList)
            {
                // A password must have 1 to 5 characters. For example, "123456" fails here before
                // its role is looked at.
                if (user.Password.Length == 0 || user.Password.Length > 5)
                {
                    message = "Correct password length is: 1-5";
                    return CommandResult.ExceptionError;
                }

                if (!(user.Role == (byte)ConstDefines.UserRole.NormalUser || 
                    user.Role == (byte)ConstDefines.UserRole.AdminUser))
                {
                    message = "Correct role value is 'UserRole.NormalUser' as NormalUser and 'UserRole.AdminUser' as AdminUser";
                    return CommandResult.ExceptionError;
                }
            }

            return CommandResult.OK;
        }

        /// <summary>
        /// اعتبار سنجی ورودی برای بررسی اطلاعات کالا
        /// </summary>
        /// <param name="netPLU"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal static CommandResult ArgCheckingPLU(netPLU netPLU, out string message)
        {
            message = string.Empty;

            // A null barcode is replaced on the caller's object, so the caller sees an empty
            // string after this call even when a later rule fails.
            if (netPLU.barcode == null)
                netPLU.barcode = string.Empty;

            if (netPLU.barcode.Length >= Global.MAX_BARCODE_NUM)
            {
                message = "Max length for barcode is: " + (Global.MAX_BARCODE_NUM - 1);
                return CommandResult.ExceptionError;
            }

            // Negative values are rejected here because fits returns true for any value of 0 or
            // less.
            if (netPLU.discount < 0 || !fits(netPLU.discount, 4))
            {
                message = "PLU discount is not valid";
                return CommandResult.ExceptionError;
            }

            if (netPLU.price < 0 || !fits(netPLU.price, 4))
            {
                message = "PLU price is not valid";
                return CommandResult.ExceptionError;
            }

            if (netPLU.prod_id < 0 || !fits(netPLU.prod_id, 4))
            {
                message = "Prod_id is not correct (MAX length 4 byte)";
                return CommandResult.ExceptionError;
            }

            // memory is plu_index + 1, so this rejects a plu_index below 0 and passes plu_index to
            // fits.
            if (netPLU.memory < 1 || !fits((netPLU.memory - 1), 4))
            {
                message = "Hot_key is not correct (MAX length 4 byte)";
                return CommandResult.ExceptionError;
            }

            // This uses the same 29-character limit that the netPLU name setter applies when it
            // trims names.
            if (netPLU.name.Length >= Global.MAX_NAME_LENGTH)
            {
                message = "Max length for PLU is: " + (Global.MAX_NAME_LENGTH - 1);
                return CommandResult.ExceptionError;
            }

            return CommandResult.OK;
        }

        /// <summary>
        /// Counts how many times num can be divided by 255 before it reaches 0, and returns true
        /// when that count is no more than digits. For example, 70000 → 274 → 1 → 0 is three
        /// divisions, so fits(70000, 4) is true. For 0 or a negative num the loop does not run and
        /// the result is true.
        /// </summary>
        private static bool fits(int num, int digits)
        {
            while (num > 0)
            {
                num = num / 255;
                digits--;
            }

            return digits >= 0;
        }

        /// <summary>
        /// اعتبار سنجی ورودی برای بررسی کالا موردنظر
        /// </summary>
        /// <param name="pluList"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal static CommandResult ArgCheckingPLUList(List<netPLU> pluList, out string message)
        {
            int lastHotKey = -1;
            message = "";

            foreach (netPLU PLU in pluList)
            {
                // The memory value is compared only with the item just before it. A repeat that is
                // not adjacent is not reported as DuplicatedHotkey. When this code is returned,
                // message is still empty.
                if (PLU.memory == lastHotKey)
                    return CommandResult.DuplicatedHotkey;

                CommandResult result = ArgCheckingPLU(PLU, out message);
                if (result != CommandResult.OK)
                {
                    return result;
                }

                // This is set only after the item passes, so the next item is compared with the
                // last valid one.
                lastHotKey = PLU.memory;
            }
            return CommandResult.OK;
        }
    }
}
