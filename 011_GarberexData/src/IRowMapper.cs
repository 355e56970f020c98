using System.Data;
namespace Garberex.Data
{
    /// <summary>
    /// Provides the ability to map from a particular entity to a DataRow
    /// </summary>
    public interface IRowMapper
    {
        /// <summary>
        /// Maps a row from an entity.
        /// </summary>
        /// <param name="form">Entity to map from</param>
        /// <param name="to">Data row to map to</param>
        void FillRow(object form, DataRow to);
    }
}
