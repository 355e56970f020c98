/*
 * Describes one command parameter. It either wraps an existing provider DbParameter or keeps its
 * own name, value, type, size and direction until CreateParameter builds a provider parameter from
 * a given command. Once a provider parameter is attached, every property reads and writes that
 * parameter instead of the private fields, so output values the provider sets after execution show
 * through Value. A rename is reported to the owning collection first. Clone copies the current
 * property values into a new standalone instance that has no owner.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Garberex.Data
{
    /// <summary>
    /// 表示 SQL 语句执行时的参数对象。
    /// </summary>
    [Serializable]
    public class ExecuteParameter : ICloneable
    {
        /// <summary>
        /// This field is not serialized, so a deserialized copy falls back to the private fields.
        /// Those fields hold only the values set before a provider parameter was attached.
        /// </summary>
        [NonSerialized]
        private DbParameter _SourceParameter;
        /// <summary>
        /// 获取在 ExecuteParameter 改变之前的面相对象。
        /// </summary>
        public DbParameter SourceParameter
        {
            get { return _SourceParameter; }
        }
        /// <summary>
        /// 一个值，用来表示改变参数方向的操作是否有效。
        /// </summary>
        private bool _IsValid = true;
        /// <summary>
        /// 一个值，用来表示改变参数方向的操作是否有效。
        /// </summary>
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }
        /// <summary>
        /// 参数的类型。
        /// </summary>
        private DbType? _Type;
        /// <summary>
        /// 参数的类型。
        /// </summary>
        public DbType Type
        {
            get
            {
                // The type resolves in this order: the attached provider parameter, then an
                // explicitly set type, then DbType.String. The getter therefore never reports an
                // unset type.
                if (_SourceParameter != null)
                    return _SourceParameter.DbType;
                if (_Type.HasValue)
                    return _Type.Value;
                return DbType.String;
            }
            set
            {
                if (_SourceParameter != null)
                    _SourceParameter.DbType = value;
                else _Type = value;
            }
        }
        /// <summary>
        /// 参数缓冲区的长度。
        /// </summary>
        private int _Size = -1;
        /// <summary>
        /// 参数缓冲区的长度。
        /// </summary>
        public int Size
        {
            get
            {
                // A size of -1 means no size was given, and CreateParameter then leaves the
                // provider's own size untouched.
                if (_SourceParameter != null)
                    return _SourceParameter.Size;
                return _Size;
            }
            set
            {
                if (_SourceParameter != null)
                    _SourceParameter.Size = value;
                else _Size = value;
            }
        }
        /// <summary>
        /// 参数的方向。
        /// </summary>
        private ParameterDirection _Direction = ParameterDirection.Input;
        /// <summary>
        /// 参数的方向。
        /// </summary>
        public ParameterDirection Direction
        {
            get
            {
                if (_SourceParameter != null)
                    return _SourceParameter.Direction;
                return _Direction;
            }
            set
            {
                if (_SourceParameter != null)
                    _SourceParameter.Direction = value;
                else _Direction = value;
            }
        }
        /// <summary>
        /// 参数名称。
        /// </summary>
        private string _Name;
        /// <summary>
        /// 参数名称。
        /// </summary>
        public string Name
        {
            get { return _SourceParameter != null ? _SourceParameter.ParameterName : _Name; }
            set
            {
                // Null or empty names are refused before the owner is told, so a bad name never
                // reaches the collection.
                if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
                // The owning collection hears of the rename before the new name is stored. If that
                // call throws, the parameter keeps its old name.
                if (_Owner != null)
                {
                    string oldName = _SourceParameter == null ? _Name : _SourceParameter.ParameterName;
                    _Owner.ChangedName(oldName, value);
                }
                if (_SourceParameter != null)
                    _SourceParameter.ParameterName = value;
                else _Name = value;
            }
        }
        /// <summary>
        /// 参数的值。
        /// </summary>
        private object _Value;
        /// <summary>
        /// 参数的值。
        /// </summary>
        public object Value
        {
            get { return _SourceParameter != null ? _SourceParameter.Value : _Value; }
            set
            {
                // Null is turned into DBNull.Value so providers send SQL NULL. After setting null,
                // the getter returns DBNull rather than null.
                value = value ?? DBNull.Value;
                if (_SourceParameter != null)
                    _SourceParameter.Value = value;
                else _Value = value;
            }
        }
        /// <summary>
        /// 获取该对象所属 ExecuteParameterCollection 的对象。
        /// </summary>
        [NonSerialized]
        private ExecuteParameterCollection _Owner;
        /// <summary>
        /// 获取该对象所属 ExecuteParameterCollection 的对象。
        /// </summary>
        public ExecuteParameterCollection Owner
        {
            get { return _Owner; }
            internal set { _Owner = value; }
        }

        /// <summary>
        /// 初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter()
        {
        }
        /// <summary>
        /// 使用现有的参数初始化 ExecuteParameter 的新实例。
        /// </summary>
        /// <param name="sourceParameter">现有的参数对象。</param>
        public ExecuteParameter(DbParameter sourceParameter)
        {
            _SourceParameter = sourceParameter;
        }
        /// <summary>
        /// 使用指定的参数方向初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter(string name) : this(name, null, DbType.String, -1, ParameterDirection.Output) { }
        /// <summary>
        /// 使用指定的参数方向初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter(string name, DbType type) : this(name, null, type, -1, ParameterDirection.Output) { }
        /// <summary>
        /// 使用指定的参数值和作为输入参数的默认类型初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter(string name, object value) : this(name, value, DbType.String, -1, ParameterDirection.Input) { }
        /// <summary>
        /// 使用指定的参数值、类型和参数方向初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter(string name, object value, ParameterDirection direction) : this(name, value, DbType.String,-1, direction) { }
        /// <summary>
        /// 使用指定的参数值、类型和作为输入参数的默认类型初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter(string name, object value, DbType type) : this(name, value, type, -1, ParameterDirection.Input) { }
        /// <summary>
        /// 使用指定的参数值、类型和方向初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter(string name, object value, DbType type, int size) : this(name, value, type, size, ParameterDirection.Input) { }
        /// <summary>
        /// 使用指定的参数值、类型和方向初始化 ExecuteParameter 的新实例。
        /// </summary>
        public ExecuteParameter(string name, object value, DbType type, int size, ParameterDirection direction)
        {
            // Name goes through the property, so an empty name throws here. No owner is set yet,
            // so no rename is reported. The type is stored directly, so CreateParameter always
            // applies it, even when it is DbType.String. For example, new ExecuteParameter("p")
            // gives an Output String parameter with size -1 and value DBNull.
            Name = name;
            Value = value;
            _Type = type;
            _Size = size;
            _Direction = direction;
        }

        /// <summary>
        /// 创建一个数据库特定的参数。
        /// </summary>
        /// <param name="command">要使用这个参数的数据库执行命令对象。</param>
        public DbParameter CreateParameter(DbCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            // After the first call the built parameter is cached and returned again, so this
            // object and the command share one provider parameter.
            if (_SourceParameter != null)
            {
                return _SourceParameter;
            }
            DbParameter param = command.CreateParameter();
            param.ParameterName=_Name;
            // _Value can still be null when the parameterless constructor was used and Value was
            // never set.
            param.Value = _Value ?? DBNull.Value;
            if (_Type.HasValue) param.DbType = _Type.Value;
            // Direction is copied only when it is not Input, and size only when it is above -1, so
            // provider defaults are kept otherwise.
            if (_Direction != ParameterDirection.Input) param.Direction = _Direction;
            if (_Size > -1) param.Size = _Size;
            // From here on the property setters write to this provider parameter, not to the
            // fields.
            _SourceParameter = param;
            return param;
        }
        /// <summary>
        /// 创建一个用于返回 Oracle 数据集（游标）的输出参数。
        /// </summary>
        /// <param name="name">游标的名称。</param>
        public static ExecuteParameter CreateCursor(string name)
        {
            // The wrapped provider parameter carries the ref cursor type and Output direction, so
            // every property reads through to it.
            return new ExecuteParameter(new DDTek.Oracle.OracleParameter(name, DDTek.Oracle.OracleDbType.RefCursor) { Direction = ParameterDirection.Output });
        }
        public object Clone()
        {
            // Reads through the getters, so a wrapped parameter's current state is copied into a
            // standalone instance with no owner and no provider parameter. If the name was never
            // set, the Name setter throws.
            return new ExecuteParameter(Name, Value, Type, Size, Direction);
        }
    }
}
