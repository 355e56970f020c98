using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// 定义利用一个数据行初始化数据实体的方法。
    /// </summary>
    public interface IEntityLoadable
    {
        /// <summary>
        /// 使用一个数据行初始化数据实体。
        /// </summary>
        /// <param name="row">初始化的数据行。</param>
        bool Load(DataRow row);
    }
}
