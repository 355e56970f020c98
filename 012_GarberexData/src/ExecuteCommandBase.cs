using System;
using System.Data.Common;
using System.Threading;

namespace Garberex.Data
{
    /// <summary>
    /// 表示一个数据库执行命令的基类。
    /// </summary>
    [Serializable]
    public abstract class ExecuteCommandBase : IDisposable, ICloneable
    {
        /// <summary>
        /// 执行命令默认返回表名。
        /// </summary>
        public static string DefaultTableName = "Table";
        /// <summary>
        /// 执行命令默认执行超时。
        /// </summary>
        public static int DefaultTimeout = 120;

        /// <summary>
        /// 表中命令的名称。
        /// </summary>
        protected string _TableName = DefaultTableName;
        /// <summary>
        /// 获取或设置执行命令返回的表名。
        /// </summary>
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }
        /// <summary>
        /// 执行命令的操作等待超时。
        /// </summary>
        protected int _Timeout = DefaultTimeout;
        /// <summary>
        /// 获取或设置执行命令的操作等待超时。
        /// </summary>
        public int Timeout
        {
            // The field takes DefaultTimeout when the instance is created, so later changes to the
            // static default do not reach existing commands.
            get { return _Timeout; }
            set { _Timeout = value; }
        }

        /// <summary>
        /// 表示正在执行的数据库执行命令。
        /// </summary>
        protected string _CommandText;
        /// <summary>
        /// 获取或设置执行的批命令或过程文本。
        /// </summary>
        public string CommandText
        {
            get { return _CommandText; }
            set { _CommandText = value; }
        }
        /// <summary>
        /// 一个值，用来表示该实例是否处于被删除的过程中。
        /// </summary>
        [NonSerialized]
        protected bool _isDisposed;
        /// <summary>
        /// 获取一个值，它表示该实例是否处于被删除的过程中。
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// 执行数据库操作的运行时对象。
        /// </summary>
        [NonSerialized]
        private WeakReference _RuntimeObject;
        /// <summary>
        /// Held through a WeakReference so monitoring does not keep the runtime object alive.
        /// Returns null if it was never set or has been collected.
        /// </summary>
        public object RuntimeObject
        {
            get { return _RuntimeObject != null && _RuntimeObject.IsAlive ? _RuntimeObject.Target : null; }
        }

        /// <summary>
        /// 获取或设置该命令的关联属性。
        /// </summary>
        [NonSerialized]
        private object _Tag;
        /// <summary>
        /// 获取或设置该命令的关联属性。
        /// </summary>
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        /// <summary>
        /// 尝试终止正在执行的操作。
        /// </summary>
        public abstract Result AbortExecuting();

        /// <summary>
        /// 使用指定的 SQL 查询或存储过程初始化 ExecuteCommandBase 的新实例。
        /// </summary>
        public ExecuteCommandBase(string commandText)
        {
            _CommandText = commandText;
        }
        /// <summary>
        /// 析构函数，释放占用的资源。
        /// </summary>
        ~ExecuteCommandBase()
        {
            // The finalizer calls the virtual Dispose, so overrides also run during finalization.
            Dispose();
        }
        /// <summary>
        /// 立即释放占用的资源。
        /// </summary>
        public virtual void Dispose()
        {
            // The guard makes repeated calls do nothing. The flag is not serialized, so a
            // deserialized copy starts undisposed.
            if (!_isDisposed)
            {
                _isDisposed = true;
                // After disposal, CommandText and ToString return null.
                _CommandText = null;
            }
        }
        /// <summary>
        /// 指定执行数据库命令时的运行时对象，以便监视命令执行过程。
        /// </summary>
        /// <param name="runtimeObject">运行时对象。</param>
        public virtual void SetRuntimeObject(object runtimeObject)
        {
            // Each call replaces the previous reference.
            _RuntimeObject = new WeakReference(runtimeObject);
        }
        /// <summary>
        /// 创建指定类型的拷贝。
        /// </summary>
        public abstract object Clone();
        /// <summary>
        /// 返回表示当前对象的字符串。
        /// </summary>
        public override string ToString()
        {
            return _CommandText;
        }
    }
}
