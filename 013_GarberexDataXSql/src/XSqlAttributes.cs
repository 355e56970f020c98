using System;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// Attribute names read from xsql XML. They are compared exactly, because XML names are
    /// case-sensitive. Children and Index hold the same string.
    /// </summary>
    internal static class XSqlAttributes
    {
        /// <summary>
        /// 字符串"name"。
        /// </summary>
        public const string Name = "name";

        /// <summary>
        /// 字符串"path"。
        /// </summary>
        public const string Path = "path";
        
        /// <summary>
        /// 字符串"parameters"。
        /// </summary>
        public const string Parameters = "parameters";
        
        /// <summary>
        /// 字符串"test"。
        /// </summary>
        public const string Test = "test";
        
        /// <summary>
        /// 字符串"var"。
        /// </summary>
        public const string Var = "var";
        
        /// <summary>
        /// 字符串"in"。
        /// </summary>
        public const string In = "in";

        /// <summary>
        /// 字符串"trim"。
        /// </summary>
        public const string Trim = "trim";

        /// <summary>
        /// 字符串"index"。
        /// </summary>
        public const string Index = "index";

        /// <summary>
        /// 字符串"index"。
        /// </summary>
        public const string Children = "index";

        /// <summary>
        /// 字符串"prefix"。
        /// </summary>
        public const string Prefix = "prefix";

        /// <summary>
        /// 字符串"cache"。
        /// </summary>
        public const string Cache = "cache";
    }
}
