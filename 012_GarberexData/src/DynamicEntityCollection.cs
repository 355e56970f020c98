/*
 * Keeps entities made from table rows side by side with those rows, in two parallel sequences
 * filled in one pass. This lets Update push each entity's values back to the row at the same
 * index.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// 表示由数据表创建的实体集合；第 i 个实体对应创建它的第 i 个数据行。
    /// </summary>
    /// <typeparam name="TEntity">实体的类型。</typeparam>
    public class DynamicEntityCollection<TEntity> : List<TEntity>, IDisposable where TEntity : new()
    {
        private DataRow[] _Rows;

        internal DynamicEntityCollection(IEnumerable<KeyValuePair<TEntity, DataRow>> items)
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (KeyValuePair<TEntity, DataRow> item in items)
            {
                Add(item.Key);
                rows.Add(item.Value);
            }
            _Rows = rows.ToArray();
        }

        /// <summary>
        /// 将每个实体的属性值推送到与之对应的数据行中（只处理创建时已有的实体与行）。
        /// </summary>
        public void Update()
        {
            if (_Rows == null) return;
            IRowMapper mapper = RowMapper.Create(typeof(TEntity));
            // Stops at the shorter of the two sequences, so entities added after creation are
            // never written to a row.
            for (int i = 0; i < _Rows.Length && i < Count; i++) mapper.FillRow(this[i], _Rows[i]);
        }

        /// <summary>
        /// 清空集合并解除与数据行的关联。
        /// </summary>
        public void Dispose()
        {
            Clear();
            _Rows = null;
        }
    }
}
