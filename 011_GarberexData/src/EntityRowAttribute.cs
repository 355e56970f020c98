using System;
namespace Garberex.Data
{
    /// <summary>
    /// Attribute used to identify the mappers for an entity. This allows an entity to be mapped to a row and back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class EntityRowAttribute : Attribute
    {
        /// <summary>
        /// Set only through the constructor or the Entity property; no null check is made, so a
        /// null mapper is kept as given.
        /// </summary>
        private IEntityMapper _Entity;
        /// <summary>
        /// Gets or sets the entity mapper defined on the entity class
        /// </summary>
        public IEntityMapper Entity { get { return _Entity; } set { _Entity = value; } }
        private IRowMapper _Row;
        /// <summary>
        /// Gets or sets the row mapper defined on the entity class
        /// </summary>
        public IRowMapper Row { get { return _Row; } set { _Row = value; } }
        /// <summary>
        /// Initializes a new instance of the class with the entity and row mappers
        /// </summary>
        /// <param name="entity">Entity mapper for a particular entity</param>
        /// <param name="row">Row mapper for a particular entity</param>
        public EntityRowAttribute(IEntityMapper entity, IRowMapper row)
        {
            // Both mappers are stored as passed, so an entity class declares how to read a row and
            // how to write one in a single attribute.
            _Entity = entity;
            _Row = row;
        }
        /// <summary>
        /// Static and fully qualified type for this attribute
        /// </summary>
        public static Type Type = typeof(EntityRowAttribute);
    }
}
