using System.Data;
namespace Garberex.Data
{
    /// <summary>
    /// Provides the ability to map from a DataRow to a particular entity
    /// </summary>
    public interface IEntityMapper
    {
        /// <summary>
        /// Maps an entity from a data row.
        /// </summary>
        /// <param name="form">Row to map from</param>
        /// <param name="to">Entity to map to</param>
        void FillEntity(DataRow form, object to);
    }
}
