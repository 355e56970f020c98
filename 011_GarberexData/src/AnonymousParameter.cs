/*
 * Describes a stored-procedure parameter whose value comes back from the call, holding a
 * direction, a size and a value. The constructors and the static Output and InputOutput factories
 * all reach the three-argument constructor, with Output as the default direction and 50 as the
 * default size. ToString(propertyName) packs the direction, the name and the size into one text
 * key.
 */
using System;
using System.Data;

namespace Garberex.Data
{
    /// <summary>提供用于从数据库存储过程中获取输出值的参数传递类。</summary>
    /// <remarks>只有在 IIDataEngine.ExecuteReader()、IIDataEngine.ExecuteScaler()、IIDataEngine.ExecuteNonQuery() 调用中可用。</remarks>
    [Serializable()]
    public sealed class AnonymousParameter
    {
        /// <summary>
        /// Any ParameterDirection is accepted, including Input, but only Output, InputOutput and
        /// ReturnValue get a code in ToString.
        /// </summary>
        private ParameterDirection _Direction;
        private Int32 _Size;
        private Object _Value;
        public AnonymousParameter(Int32 size, Object value)
            : this(size, ParameterDirection.Output, value)
        {
        }

        public AnonymousParameter(ParameterDirection direction, Object value)
            : this(50, direction, value)
        {
        }
        /// <summary>
        /// Stores the arguments as given, with no checks, so a zero or negative size and a null
        /// value pass through.
        /// </summary>
        public AnonymousParameter(Int32 size, ParameterDirection direction, Object value)
        {
            this._Size = size;
            this._Direction = direction;
            this._Value = value;
        }

        /// <summary>获取或设置 System.Data.IIDataEngine.Parameter.DbDirection 属性，表示输出的参数类型。这里的参数类型只有在可以输出的参数类型才有效。（只有在 IIDataEngine.ExecuteIDataReader()、IIDataEngine.ExecuteDataScaler()、IIDataEngine.ExecuteNonQuery() 调用中可用。）默认为：System.Data.ParameterDirection.Output。</summary>
        public ParameterDirection Direction
        {
            get
            {
                return this._Direction;
            }
            set
            {
                this._Direction = value;
            }
        }

        /// <summary>获取或设置 System.Data.IIDataEngine.Parameter.DbSize 属性，表示当有 System.Data.Linq.IIDataEngine.Parameter.DbType 为 System.Data.DbType.String 类型的值时，在数据定义语言脚本中指定 sql 参数的长度。建议不要使用 System.Data.Linq.IIDataEngine.Parameter.DbType 的超长类型。</summary>
        public Int32 Size
        {
            get
            {
                return this._Size;
            }
            set
            {
                this._Size = value;
            }
        }

        /// <summary>获取或设置 System.Data.IIDataEngine.Parameter.Value 属性，表示一个用于输出参数的参数数据模型。</summary>
        public Object Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                this._Value = value;
            }
        }

        /// <summary>创建 AnonymousParameter 类的新实例。指定参数的输出方向为 ParameterDirection.InputOutput。</summary>
        /// <param name="size">指定参数大小。</param>
        /// <param name="value">指定参数值。</param>
        public static AnonymousParameter InputOutput(Int32 size, Object value)
        {
            return new AnonymousParameter(size, ParameterDirection.InputOutput, value);
        }

        /// <summary>创建 AnonymousParameter 类的新实例。指定参数的输出方向为 ParameterDirection.InputOutput。参数大小为 50。</summary>
        /// <param name="value">指定参数值。</param>
        public static AnonymousParameter InputOutput(Object value)
        {
            // Goes through the two-argument InputOutput, so the size defaults to 50.
            return InputOutput(50, value);
        }

        /// <summary>创建 AnonymousParameter 类的新实例。指定参数的输出方向为 ParameterDirection.Output。</summary>
        /// <param name="size">指定参数大小。</param>
        /// <param name="value">指定参数值。</param>
        public static AnonymousParameter Output(Int32 size, Object value)
        {
            // Uses the two-argument constructor, which fixes the direction to Output.
            return new AnonymousParameter(size, value);
        }

        /// <summary>创建 AnonymousParameter 类的新实例。指定参数的输出方向为 ParameterDirection.Output。参数大小为 50。</summary>
        /// <param name="value">指定参数值。</param>
        public static AnonymousParameter Output(Object value)
        {
            return Output(50, value);
        }
        /// <summary>
        /// Builds a key of the form code@name@size. For example, Output with "Total" and size 50
        /// gives "o@Total@50", InputOutput gives "io@Total@50" and ReturnValue gives "rv@Total@50".
        /// </summary>
        public String ToString(String propertyName)
        {
            // Input, and any direction not listed below, keeps this empty prefix, so Input with
            // size 50 yields "@Total@50".
            var result = String.Empty;
            switch (this._Direction)
            {
                case ParameterDirection.InputOutput:
                    result = "io";
                    break;
                case ParameterDirection.Output:
                    result = "o";
                    break;
                case ParameterDirection.ReturnValue:
                    result = "rv";
                    break;
            }
            // The size is appended as its decimal text. A null propertyName leaves that segment
            // empty, because string concatenation treats null as "".
            return result + "@" + propertyName + "@" + this._Size;
        }
    }
}
