/*
 * Holds one user's name, password and role. The UserName setter cuts a name of 30 or more
 * characters to its first 29; for example, a 35-character name keeps 29.
 */
namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به تعریف اطلاعات کاربران
    /// </summary>
    public class netUser
    {
        private string m_txtUserName;        

        public string Password { get; set; }
        public byte Role { get; set; }

        public string UserName
        {
            get { return m_txtUserName; }
            set
            {
                if (value.Length < Global.MAX_NAME_LENGTH)
                    m_txtUserName = value;
                else
                    m_txtUserName = value.Substring(0, (Global.MAX_NAME_LENGTH - 1));
            }
        }        
    }
}
