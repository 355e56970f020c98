/*
 * Wraps a DynamicInstanceBinder for one entity type behind IRowMapper, which
 * DynamicEntityCollection.Update uses to write entity values into rows. Create gets the binder
 * from DynamicInstanceBinder.Create, and FillRow hands the work to its BindToRow.
 */
using System;
using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// 按属性与列的绑定（<see cref="DynamicInstanceBinder"/>）把实体的属性值写入数据行。
    /// </summary>
    public class RowMapper : IRowMapper
    {
        private readonly DynamicInstanceBinder _Binder;

        private RowMapper(DynamicInstanceBinder binder) { _Binder = binder; }

        /// <summary>
        /// 创建指定实体类型的行映射器。
        /// </summary>
        public static IRowMapper Create(Type entityType)
        {
            return new RowMapper(DynamicInstanceBinder.Create(entityType));
        }

        /// <summary>
        /// 把实体中与列同名的属性值写入数据行，只改动值不同的列。
        /// </summary>
        public void FillRow(object form, DataRow to)
        {
            _Binder.BindToRow(form, to);
        }
    }
}
