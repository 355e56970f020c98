/*
 * Computes int cache keys from a parameter collection: GetNamesKey uses only the names, and
 * GetValuesKey uses names and values. Each key starts from the parameter count and XORs in one
 * hash per parameter. Since XOR does not depend on order, the same parameters in any order give
 * the same key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garberex.Data.XSql
{
    internal class XSqlCacheHelper
    {
        /// <summary>
        /// null and DBNull share this hash, so the two values cannot be told apart in a key.
        /// </summary>
        private static readonly int NullHashCode = DBNull.Value.GetHashCode();

        public static int GetNamesKey(XSqlParameterCollection parameters)
        {
            int code = parameters.Count;

            foreach (var parameter in parameters)
            {
                code = code ^ (parameter.Name.GetHashCode());
            }

            return code;
        }

        public static int GetValuesKey(XSqlParameterCollection parameters)
        {
            int code = parameters.Count;

            foreach (var parameter in parameters)
            {
                // Each name's hash is XORed with its value's hash before being folded into the
                // total.
                code = code ^ (parameter.Name.GetHashCode() ^ BuilderHashCode(parameter.Value));
            }

            return code;
        }

        private static int BuilderHashCode(object value)
        {
            if (value == null || Convert.IsDBNull(value))
                return NullHashCode;

            // This check must come before the IEnumerable check: string implements IEnumerable, so
            // without it a string would be hashed char by char.
            if (value is string || value is int || value is double || value is decimal)
                return value.GetHashCode();

            if (value is IEnumerable)
            {
                IEnumerable collection = (IEnumerable)value;

                int code;
                if (collection is ICollection)
                    code = (collection as ICollection).Count;
                else if (collection is Array)
                    code = (collection as Array).Length;
                else
                {
                    // A plain IEnumerable is walked once here to count its items and walked again
                    // below to hash them.
                    code = 0;
                    foreach (var item in collection)
                    {
                        code += 1;
                    }

                }

                // Items are hashed recursively, so nested collections are handled too. Example: a
                // List<int> {1, 2} starts with code 2, then 2^1 = 3, then 3^2 = 1.
                foreach (var itemValue in collection)
                {
                    code = code ^ (BuilderHashCode(itemValue));
                }

                return code;
            }

            return value.GetHashCode();
        }
    }
}
