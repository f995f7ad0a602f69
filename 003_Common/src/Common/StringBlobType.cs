/*
 * NHibernate user type that stores a string property as a binary blob of UTF-8 bytes. NullSafeSet
 * encodes on write and NullSafeGet decodes on read. Null and empty strings are both written as
 * database NULL, and NULL reads back as an empty string, so a null property comes back as
 * String.Empty.
 */
using System;
using System.Data;
using System.Data.Common;
using NHibernate.Engine;
using System.Text;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace Common
{
    public class StringBlobType : IUserType
    {
        #region IUserType Members

        object IUserType.Assemble(object cached, object owner)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        object IUserType.DeepCopy(object value)
        {
            // A string cannot change, so handing back the same instance is enough for NHibernate's
            // snapshot.
            return value;
        }

        object IUserType.Disassemble(object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IUserType.GetHashCode(object x)
        {
            if (x == null)
            {
                // Null hashes to a fixed 1; any other value uses its own hash, which matches the
                // Equals below.
                return 1;
            }
            return x.GetHashCode();
        }

        bool IUserType.Equals(object x, object y)
        {
            // Compares the strings by value, so two equal strings with different instances count
            // as equal.
            return object.Equals(x, y);
        }

        bool IUserType.IsMutable
        {
            get { return true; }
        }

        object IUserType.NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            // Only the first column name is used, and a non-NULL value must be a byte array or the
            // cast throws InvalidCastException.
            object value = rs.GetValue(rs.GetOrdinal(names[0]));
            if (value == DBNull.Value)
            {
                return String.Empty;
            }
            return Encoding.UTF8.GetString((byte[])value);
        }

        void IUserType.NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            // The cast accepts null, so both null and empty strings are stored as NULL.
            if (String.IsNullOrEmpty((String)value))
            {
                ((IDataParameter)cmd.Parameters[index]).Value = DBNull.Value;
                return;
            }
            ((IDataParameter)cmd.Parameters[index]).Value = Encoding.UTF8.GetBytes((String)value);
        }

        object IUserType.Replace(object original, object target, object owner)
        {
            // Merging keeps the incoming value as it is, which is enough for a string.
            return original;
        }

        Type IUserType.ReturnedType
        {
            get
            {
                return typeof(String);
            }
        }

        SqlType[] IUserType.SqlTypes
        {
            get
            {                                
                return new SqlType[]
                {
                    new BinaryBlobSqlType()
                };
            }
        }

        #endregion
    }
}
