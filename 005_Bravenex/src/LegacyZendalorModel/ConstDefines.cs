namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// ثابت های مشترک مدل ها
    /// </summary>
    public static class ConstDefines
    {
        /// <summary>
        /// نقش کاربر، که به صورت بایت در netUser.Role ذخیره می شود
        /// </summary>
        public enum UserRole
        {
            NormalUser,
            AdminUser
        }
    }
}
