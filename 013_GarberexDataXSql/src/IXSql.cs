using System;
using System.Xml;

namespace Garberex.Data.XSql
{
    /// <summary>
    /// 接口XSql节点。
    /// </summary>
    public interface IXSql : IXSqlCompile
    {
        /// <summary>
        /// 获取节点父节点。
        /// </summary>
        IXSql Parent { get; }

        /// <summary>
        /// 获取后一个相邻节点。
        /// </summary>
        IXSql Next { get; }

        /// <summary>
        /// 获取前一个相邻节点。
        /// </summary>
        IXSql Previous { get; }

        /// <summary>
        /// 获取节点子节点集合。
        /// </summary>
        XSqlNodeCollection Children { get; }

        /// <summary>
        /// 获取节点所有的xsql定义文档。
        /// </summary>
        IXSqlDocument Document { get; }

        /// <summary>
        /// 获取节点类型。
        /// </summary>
        XSqlType Type { get; }

        /// <summary>
        /// 获取节点内的Xml定义。
        /// </summary>
        string Xml { get; }

        /// <summary>
        /// 载入Xsql节点。
        /// </summary>
        /// <param name="node">指定Xml节点。</param>
        void Load(XmlNode node);
    }
}
