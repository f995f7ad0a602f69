/*
 * Maps a nullable 64-bit integer column for NHibernate. Reads turn DBNull into null and any other
 * value into a boxed long, and writes do the reverse on the command parameter. DeepCopy and
 * Replace return the value they are given.
 */
using System;
using System.Data;
using System.Data.Common;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace Common
{
    public class NullableInt64Type : IUserType
    {
        object IUserType.Assemble(object cached, object owner)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        object IUserType.DeepCopy(object value)
        {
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
                // A null value hashes to 1 instead of throwing.
                return 1;
            }
            return x.GetHashCode();
        }

        bool IUserType.Equals(object x, object y)
        {
            // Compares the boxed values by value, so two equal longs in separate boxes
            // compare equal.
            return object.Equals(x, y);
        }

        bool IUserType.IsMutable
        {
            get
            {
                return true;
            }
        }

        object IUserType.NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            // Only the first column name is read, matching the single Int64 entry in SqlTypes.
            object value = rs.GetValue(rs.GetOrdinal(names[0]));
            if (value == DBNull.Value)
            {
                return null;
            }
            // The unbox to long? succeeds only for a boxed long; a boxed int from the provider
            // would throw InvalidCastException.
            return (long?) value;
        }

        void IUserType.NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            // Null becomes DBNull.Value; any other value must be a boxed long, because the cast
            // unboxes it.
            if (value == null)
            {
                ((IDataParameter)cmd.Parameters[index]).Value = DBNull.Value;
            }
            else
            {
                ((IDataParameter)cmd.Parameters[index]).Value = (long)value;
            }
        }

        object IUserType.Replace(object original, object target, object owner)
        {
            return original;
        }

        Type IUserType.ReturnedType
        {
            get 
            {
                return typeof(long?);
            }
        }

        SqlType[] IUserType.SqlTypes
        {
            get 
            {
                return new SqlType[] { SqlTypeFactory.Int64 };
            }
        }
    }
}
