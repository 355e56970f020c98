/*
 * Holds a Users row as nullable fields. IModelLoadable.Load copies columns from a data reader by
 * name and skips DBNull values, so a NULL column leaves its property unchanged. It returns true
 * after every call.
 */
using System;
using System.Data;
using Garberex.Data;

namespace XSqlFormDemo.Models
{
    public class UsersModel : IModelLoadable
    {
        /// <summary>
        /// The constants name the reader columns and also serve as MainForm's DisplayMember.
        /// </summary>
        public const String FiledUID = "UID";
        public const String FiledUserName = "UserName";
        public const String FiledPassword = "Password";
        public const String FiledIsAdmin = "IsAdmin";

        private Nullable<Int32> _UID;
        private String _UserName;
        private String _Password;
        private Nullable<Boolean> _IsAdmin;

        public Nullable<Int32> UID
        {
            get { return _UID; }
            set
            {
                _UID = value;
            }
        }

        public String UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
            }
        }

        public String Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
            }
        }

        public Nullable<Boolean> IsAdmin
        {
            get { return _IsAdmin; }
            set
            {
                _IsAdmin = value;
            }
        }

        /// <summary>
        /// As an explicit interface member, Load can only be called through IModelLoadable.
        /// </summary>
        Boolean IModelLoadable.Load(IDataReader reader)
        {
            Object value;
            value = reader[FiledUID];
            // Convert.ToInt32 narrows the 64-bit integers that SQLite returns, so 5L becomes 5.
            if (!Convert.IsDBNull(value)) _UID = Convert.ToInt32(value);
            value = reader[FiledUserName];
            if (!Convert.IsDBNull(value)) _UserName = Convert.ToString(value);
            value = reader[FiledPassword];
            if (!Convert.IsDBNull(value)) _Password = Convert.ToString(value);
            value = reader[FiledIsAdmin];
            // A numeric column converts as 0 to false and any other value to true.
            if (!Convert.IsDBNull(value)) _IsAdmin = Convert.ToBoolean(value);
            return true;
        }
    }
}
