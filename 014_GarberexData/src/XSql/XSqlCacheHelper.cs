/*
 * Builds integer cache keys from a parameter collection. GetNamesKey uses names only; GetValuesKey
 * uses names and values. Both start from the parameter count and XOR in hash codes, so the order
 * of the parameters does not change the key. BuilderHashCode hashes values and walks collections
 * element by element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.My;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 为缓存提供复制方法。
    /// </summary>
    internal class XSqlCacheHelper
    {
        public static int GetNamesKey(XSqlParameterCollection parameters)
        {
            int hash = parameters.Count;
            foreach (var parameter in parameters)
            {
                // XOR makes equal hashes cancel, so two parameters with the same name add nothing
                // beyond the count. String hash codes are not stable across processes on runtimes
                // that randomize them.
                hash ^= parameter.Name.GetHashCode();
            }

            return hash;
        }

        public static int GetValuesKey(XSqlParameterCollection parameters)
        {
            int hash = parameters.Count;
            foreach (var parameter in parameters)
            {
                hash ^= parameter.Name.GetHashCode() ^ BuilderHashCode(parameter.Value);
            }

            return hash;
        }

        private static readonly int NullHashCode = DBNull.Value.GetHashCode();
        private static int BuilderHashCode(object value)
        {
            // Null and DBNull share one code, so they produce the same key.
            if (value == null || Convert.IsDBNull(value)) return NullHashCode;
            if (value is string || value is int || value is double || value is decimal) return value.GetHashCode();

            IEnumerable tmp = value as IEnumerable;
            if (tmp != null)
            {
                // Example for int[] {1, 2}: the hash starts at Length 2, and 2 ^ 1 ^ 2 gives 1,
                // because an int hashes to itself. A sequence with no count starts at zero and is
                // counted by enumerating it, so it is enumerated twice.
                int hash = tmp is ICollection ? (tmp as ICollection).Count : tmp is Array ? (tmp as Array).Length : 0;
                if (hash == 0)
                {
                    foreach (object item in tmp)
                    {
                        value = item;
                        hash++;
                    }
                }

                foreach (object item in tmp)
                {
                    value = item;
                    hash ^= BuilderHashCode(value);
                }


                return hash;
            }
            else return value.GetHashCode();
        }
    }
}
