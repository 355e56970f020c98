/*
 * Marker attribute for properties, allowed once per property and inherited by overriding
 * properties.
 */
using System;

namespace Garberex.Data
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    class NotBindPropertyAttribute : Attribute
    {
        public NotBindPropertyAttribute()
        {
        }
    }
}
