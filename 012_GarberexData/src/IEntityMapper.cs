using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// 定义数据源映射实体的方法。
    /// </summary>
    public interface IEntityMapper
    {
        /// <summary>
        /// 使用数据行映射实体类型的字段（❸?）
        /// </summary>
        /// <param name="form">映射的数据行。</param>
        /// <param name="to">接收映射的实体。</param>
        void FillEntity(DataRow form, object to);
    }
}
