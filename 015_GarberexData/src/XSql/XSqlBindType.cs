/*
 * Maps the type keywords used in XSql to a CLR conversion and a matching DbType. ChangedType sets
 * dbType from the keyword. It returns the value as it is when it already has the target type,
 * returns null for null or DBNull, and otherwise converts it with System.Convert.
 */
using System;
using System.Data;

namespace Garberex.Data.XSql
{
    internal static class XSqlBindType
    {
        public const string None = "none";

        public const string Boolean = "bool";

        public const string Decimal = "decimal";

        public const string Double = "double";

        public const string Single = "float";

        public const string SByte = "sbyte";

        public const string Byte = "byte";

        public const string Int16 = "short";

        public const string Int32 = "int";

        public const string Int64 = "long";

        public const string UInt16 = "ushort";

        public const string UInt32 = "uint";

        public const string UInt64 = "ulong";

        public const string String = "string";

        public const string DateTime = "datetime";

        /// <summary>
        /// dbType starts as DbType.String, so None, String and any unknown keyword report String.
        /// Keyword matching is case-sensitive: "Int" does not match "int". For an unknown keyword,
        /// the value comes back untouched, DBNull included.
        /// </summary>
        public static object ChangedType(object value, string type, out DbType dbType)
        {
            dbType = DbType.String;
            switch (type)
            {
                case Boolean:
                    dbType = DbType.Boolean;
                    // The exact-type check comes first, so a bool passes through without being
                    // converted.
                    if (value is bool)
                        break;
                    // Both null and DBNull come back as plain null here, not as DBNull.
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    // Example: value 1 (int) with keyword "bool" gives true and DbType.Boolean. A
                    // string must read "True" or "False", or Convert throws FormatException.
                    value = Convert.ToBoolean(value);
                    break;
                case Decimal:
                    dbType = DbType.Decimal;
                    if (value is decimal)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    // Example: the string "12.5" becomes 12.5m, parsed with the current culture's
                    // number format.
                    value = Convert.ToDecimal(value);
                    break;
                case Double:
                    dbType = DbType.Double;
                    if (value is double)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToDouble(value);
                    break;
                case Single:
                    dbType = DbType.Single;
                    if (value is float)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToSingle(value);
                    break;
                case SByte:
                    dbType = DbType.SByte;
                    if (value is sbyte)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    // Values outside the sbyte range throw OverflowException; for example, 200
                    // with "sbyte" fails.
                    value = Convert.ToSByte(value);
                    break;
                case Byte:
                    dbType = DbType.Byte;
                    if (value is byte)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToByte(value);
                    break;
                case Int16:
                    dbType = DbType.Int16;
                    if (value is short)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToInt16(value);
                    break;
                case Int32:
                    dbType = DbType.Int32;
                    if (value is int)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    // Convert rounds fractional values to the nearest even number: 2.5 gives 2 and
                    // 3.5 gives 4, both with DbType.Int32.
                    value = Convert.ToInt32(value);
                    break;
                case Int64:
                    dbType = DbType.Int64;
                    if (value is long)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToInt64(value);
                    break;
                case UInt16:
                    dbType = DbType.UInt16;
                    if (value is ushort)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    // Negative input to any unsigned keyword, such as -1 with "ushort", throws
                    // OverflowException.
                    value = Convert.ToUInt16(value);
                    break;
                case UInt32:
                    dbType = DbType.UInt32;
                    if (value is uint)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToUInt32(value);
                    break;
                case UInt64:
                    dbType = DbType.UInt64;
                    if (value is ulong)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToUInt64(value);
                    break;
                case DateTime:
                    dbType = DbType.DateTime;
                    if (value is System.DateTime)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    // Strings are parsed with the current culture's date format; text that cannot
                    // be parsed throws FormatException.
                    value = Convert.ToDateTime(value);
                    break;
                // None and String share one branch and both leave dbType as String; a non-string
                // such as 42 comes back as "42".
                case None:
                case String:
                    if (value is string)
                        break;
                    if (value == null || Convert.IsDBNull(value))
                        return null;
                    value = Convert.ToString(value);
                    break;
                // An unknown keyword, or a null type, changes nothing.
                default:
                    break;
            }

            return value;
        }
    }
}
