using System;
using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// 指定实体变化的事件参数用法。
    /// </summary>
    public class EntityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are set only in the constructor and have no setters, so every handler of one
        /// event sees the same operation and row. Neither argument is checked for null.
        /// </summary>
        private EntityOperation _Operation;

        /// <summary>
        /// 获取引发数据实体已经更改的操作。
        /// </summary>
        public EntityOperation Operation { get { return _Operation; } }

        private DataRow _Row;

        /// <summary>
        /// 获取引发数据实体已经更改的操作关联的数据行。
        /// </summary>
        public DataRow Row { get { return _Row; } }

        /// <summary>
        /// 以指定操作和关联的数据行初始化 <see cref="EntityChangedEventArgs"/> 的新实例。
        /// </summary>
        /// <param name="operation">引发数据实体已经更改的操作。</param>
        /// <param name="row">引发数据实体已经更改的操作关联的数据行。</param>
        public EntityChangedEventArgs(EntityOperation operation, DataRow row)
        {
            _Operation = operation;
            _Row = row;
        }
    }
}
