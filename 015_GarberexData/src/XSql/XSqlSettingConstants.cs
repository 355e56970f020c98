/*
 * String constants for a settings file: its default path, the root element, the connection and
 * xsql element names, and the name, path and provider attribute names.
 */
namespace Garberex.Data.XSql {
    /// <summary>
    /// XSqlの設定情報の定義定数
    /// </summary>
    public static class XSqlSettingConstants {
        public const string XSqlSettingPath = "xsql.setting";
        public const string RootElement = "setting";
        public const string Connection = "connection";
        public const string XSqlElement = "xsql";
        public const string NameAttribute = "name";
        public const string PathAttribute = "path";
        public const string ProviderAttribute = "provider";
    }
}
