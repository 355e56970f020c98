/*
 * Maps the type words that may follow a comma in a placeholder to .NET conversions, changing a
 * value only when it is not already of the requested type.
 */
using System;

namespace Garberex.Data.XSql
{
    internal static class XSqlBindType
	{
        /// <summary>
        /// Marks a placeholder whose value is written into the SQL text instead of being bound;
        /// ChangedType turns such values into strings, as it does for the string type.
        /// </summary>
        public const string NonBind = "nonBind";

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
		/// 类型变换
		/// </summary>
		/// <param name="value">源值</param>
		/// <param name="type">目标类型</param>
		public static object ChangedType(object value, string type)
		{
            #region switch (type)

            // Matching is case-sensitive, so "Int" or "DATETIME" hits no case and the value comes
            // back unchanged; the same holds for any word not listed here.
            switch (type)
			{
                case Boolean:
                    // Each branch relies on System.Convert, so a value it cannot convert throws;
                    // for example "abc" to bool gives a FormatException and 300 to byte an
                    // OverflowException.
                    if (!(value is bool))
                        value = Convert.ToBoolean(value);
					break;
				case Decimal:
                    if (!(value is decimal))
                        value = Convert.ToDecimal(value);
					break;
				case Double:
                    if (!(value is double))
                        value = Convert.ToDouble(value);
					break;
                case Single:
                    if (!(value is float))
                        value = Convert.ToSingle(value);
                    break;
                case SByte:
                    if (!(value is sbyte))
                        value = Convert.ToSByte(value);
                    break;
                case Byte:
                    if (!(value is byte))
                        value = Convert.ToByte(value);
                    break;
                case Int16:
                    if (!(value is short))
                        value = Convert.ToInt16(value);
					break;
				case Int32:
                    if (!(value is int))
                        value = Convert.ToInt32(value);
					break;
				case Int64:
                    if (!(value is long))
                        value = Convert.ToInt64(value);
					break;
                case UInt16:
                    if (!(value is ushort))
                        value = Convert.ToUInt16(value);
                    break;
                case UInt32:
                    if (!(value is uint))
                        value = Convert.ToUInt32(value);
                    break;
                case UInt64:
                    if (!(value is ulong))
                        value = Convert.ToUInt64(value);
                    break;
                // NonBind falls through to the string branch, so both words yield a string.
                case NonBind:
				case String:
                    if (!(value is string))
                        value = Convert.ToString(value);
					break;
				case DateTime:
                    // The class's own DateTime constant hides the type name inside this class, so
                    // the type check needs the full System.DateTime.
                    if(!(value is System.DateTime))
                        value = Convert.ToDateTime(value);
					break;
			}
			
			#endregion

            // A value already of the target type is returned as the same object.
            return value;
		}
	}
}
