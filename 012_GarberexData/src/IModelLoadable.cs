using System.Data;

namespace Garberex.Data
{
    /// <summary>
    /// A capability that defines the ability to load data from a reader object, to a Model object
    /// </summary>
    public interface IModelLoadable
    {

        /// <summary>
        /// Loads the Model object with data from the reader object
        /// </summary>
        /// <returns>Returns true if the object was successfully initialized</returns>
        bool Load(IDataReader reader);
    }
}
