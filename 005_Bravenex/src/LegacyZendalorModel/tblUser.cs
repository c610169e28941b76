/*
 * A DataTable with UserName, Password and Role columns. GetList turns its rows into netUser
 * objects.
 */
using System.Collections.Generic;
using System.Data;

namespace Bravenex.LegacyZendalorModel
{
    /// <summary>
    /// مدل مربوط به لیست اطلاعات کاربران
    /// </summary>
    public class tblUser : DataTable
    {
        public tblUser()
        {
            Columns.Add("UserName", typeof(string));
            Columns.Add("Password", typeof(string));
            Columns.Add("Role", typeof(byte));
        }

        /// <summary>
        /// لیست کاربران
        /// </summary>
        /// <returns></returns>
        public IList<netUser> GetList()
        {
            // An empty table returns null, not an empty list, so callers must check for null.
            if (this.Rows.Count == 0)
                return null;

            List<netUser> list = new List<netUser>();
            foreach (DataRow row in this.Rows)
            {
                // The name passes through the netUser setter, so long names are trimmed.
                // Convert.ToByte throws for a Role outside 0–255 or a DBNull value.
                netUser user = new netUser()
                {
                    UserName = row["UserName"].ToString(),
                    Password = row["Password"].ToString(),
                    Role = System.Convert.ToByte(row["Role"])
                };
                list.Add(user);
            }

            return list;
        }
    }
}
