/*
 * Maps the short type names used in binding expressions to DbType values and converts parameter
 * values to the matching CLR type. ChangedType is a single switch on the exact name. It sets the
 * DbType, returns a value that already has the target type untouched, turns null and DBNull into
 * null, and otherwise calls the Convert method for that type.
 */
using System;
using System.Data;

namespace Garberex.Data.XSql
{
    internal static class XSqlBindType
    {
        /// <summary>
        /// Names are matched by a case-sensitive string switch, so "Int" or "INT" fall through to
        /// the default case.
        /// </summary>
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
        /// DBNull counts as null, so a database null becomes a plain null instead of being passed
        /// to Convert, which throws InvalidCastException for DBNull with most numeric and date
        /// targets.
        /// </summary>
        private static bool IsNullValue(object value)
        {
            return value == null || Convert.IsDBNull(value);
        }

        public static object ChangedType(object value, string type, out DbType dbType)
        {
            // Preset so that the string cases and any unknown name all report DbType.String.
            dbType = System.Data.DbType.String;
            switch (type)
            {
                case Boolean:
                    dbType = System.Data.DbType.Boolean;
                    // Every case follows the same order: set the DbType, return a value already of
                    // the target type as it is, map null to null, and only then convert.
                    if (value is bool) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToBoolean(value);
                case Decimal:
                    dbType = System.Data.DbType.Decimal;
                    if (value is decimal) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToDecimal(value);
                case Double:
                    dbType = System.Data.DbType.Double;
                    if (value is double) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToDouble(value);
                case Single:
                    dbType = System.Data.DbType.Single;
                    if (value is float) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToSingle(value);
                case SByte:
                    dbType = System.Data.DbType.SByte;
                    if (value is sbyte) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToSByte(value);
                case Byte:
                    dbType = System.Data.DbType.Byte;
                    if (value is byte) return value;
                    if (IsNullValue(value)) return null;
                    // Out-of-range input throws OverflowException, for example 300 as a byte or -1
                    // for any of the unsigned cases.
                    return Convert.ToByte(value);
                case Int16:
                    dbType = System.Data.DbType.Int16;
                    if (value is short) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToInt16(value);
                case Int32:
                    dbType = System.Data.DbType.Int32;
                    if (value is int) return value;
                    if (IsNullValue(value)) return null;
                    // Convert.ToInt32("42") gives 42. "4.5" throws FormatException, and a long
                    // above int.MaxValue throws OverflowException.
                    return Convert.ToInt32(value);
                case Int64:
                    dbType = System.Data.DbType.Int64;
                    if (value is long) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToInt64(value);
                case UInt16:
                    dbType = System.Data.DbType.UInt16;
                    if (value is ushort) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToUInt16(value);
                case UInt32:
                    dbType = System.Data.DbType.UInt32;
                    if (value is uint) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToUInt32(value);
                case UInt64:
                    dbType = System.Data.DbType.UInt64;
                    if (value is ulong) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToUInt64(value);
                case DateTime:
                    dbType = System.Data.DbType.DateTime;
                    if (value is System.DateTime) return value;
                    if (IsNullValue(value)) return null;
                    // A string value is parsed using the current culture's date format.
                    return Convert.ToDateTime(value);
                // "none" shares the string conversion, so a parameter with a "none" binding is
                // still turned into text when converted.
                case None:
                case String:
                    if (value is string) return value;
                    if (IsNullValue(value)) return null;
                    return Convert.ToString(value);
                default:
                    // An unrecognised name returns the value unchanged, with the DbType.String
                    // preset above.
                    return value;
            }
        }
    }
}
