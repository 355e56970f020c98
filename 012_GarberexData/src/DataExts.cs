/*
 * Turns the rows of a DataTable into typed objects through one lazy iterator, Load, which the
 * three public creators drain to different depths. They take all rows into a row-linked
 * DynamicEntityCollection, all rows into a caller-chosen collection, or just the first row. Load
 * pairs each object with the DataRow it came from, and only the row-linked collection keeps that
 * pairing.
 */
using System.Collections.Generic;
using System.Data.Common;
using Garberex.Data;

namespace System.Data
{
    /// <summary>
    /// 数据库连接与数据表的扩展方法：关闭连接，以及把数据表的行创建为实体或模型。
    /// 实现 <see cref="IModelLoadable"/> 的类型通过数据读取器自行加载，实现 <see cref="IEntityLoadable"/> 的类型通过数据行自行加载
    /// （Load 返回 false 的行被跳过），其余类型按列名（不区分大小写，或 BindProperty 指定的列名）填充同名属性。
    /// </summary>
    public static class DataExts
    {
        /// <summary>
        /// 尝试关闭连接，忽略关闭时的异常。
        /// </summary>
        public static void TryClose(this DbConnection connection)
        {
            if (connection == null) return;
            try { connection.Close(); }
            catch { }
        }

        /// <summary>
        /// 将数据表的每一行创建为实体；实体与其数据行保持对应，<see cref="DynamicEntityCollection{TEntity}.Update"/> 可将实体的变更写回数据行。
        /// 数据表为 null 时返回 null。
        /// </summary>
        public static DynamicEntityCollection<TEntity> CreateEntities<TEntity>(this DataTable table) where TEntity : new()
        {
            return table == null ? null : new DynamicEntityCollection<TEntity>(Load<TEntity>(table, int.MaxValue));
        }

        /// <summary>
        /// 将数据表的首行创建为实体；数据表为 null、没有行或首行未能加载时返回默认值。
        /// </summary>
        public static TEntity CreateEntity<TEntity>(this DataTable table) where TEntity : new()
        {
            // Load is asked for one row only, so when the first row's Load returns false the
            // result is the default rather than a later row. Leaving the loop early disposes the
            // iterator and, with it, the reader.
            foreach (KeyValuePair<TEntity, DataRow> item in Load<TEntity>(table, 1)) return item.Key;
            return default(TEntity);
        }

        /// <summary>
        /// 将数据表的每一行创建为实体并放入新的集合，实体不再与数据行关联。
        /// </summary>
        public static TCollection CreateReadonlyEntities<TCollection, TEntity>(this DataTable table)
            where TCollection : ICollection<TEntity>, new()
            where TEntity : new()
        {
            TCollection result = new TCollection();
            foreach (KeyValuePair<TEntity, DataRow> item in Load<TEntity>(table, int.MaxValue)) result.Add(item.Key);
            return result;
        }

        /// <summary>
        /// 依次加载前 count 行，返回每个实体及其数据行。
        /// </summary>
        private static IEnumerable<KeyValuePair<TEntity, DataRow>> Load<TEntity>(DataTable table, int count) where TEntity : new()
        {
            if (table == null) yield break;
            if (typeof(IModelLoadable).IsAssignableFrom(typeof(TEntity)))
            {
                using (DataTableReader reader = table.CreateDataReader())
                {
                    // i counts rows read, not models kept. So count caps the rows looked at, and i
                    // also picks the matching row in table.Rows.
                    for (int i = 0; i < count && reader.Read(); i++)
                    {
                        object model = new TEntity();
                        if (((IModelLoadable)model).Load(reader)) yield return new KeyValuePair<TEntity, DataRow>((TEntity)model, table.Rows[i]);
                    }
                }
                yield break;
            }
            DynamicInstanceBinder binder = DynamicInstanceBinder.Create(typeof(TEntity));
            // The column-to-property binders are built once per table and reused for every row.
            DynamicPropertyBinder[] binders = binder.CreatePropertyBinders(table);
            for (int i = 0; i < count && i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                TEntity entity = new TEntity();
                // The entity is boxed before Load so that a struct changed by Load can be copied
                // back from the box. For a class, the box and the entity are the same object.
                object boxed = entity;
                if (boxed is IEntityLoadable)
                {
                    if (!((IEntityLoadable)boxed).Load(row)) continue;
                    entity = (TEntity)boxed;
                }
                else binder.BindToInstance(ref entity, row, binders);
                yield return new KeyValuePair<TEntity, DataRow>(entity, row);
            }
        }
    }
}
