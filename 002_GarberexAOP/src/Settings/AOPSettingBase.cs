/*
 * Abstract base for settings read from XML, with a helper turning a type name string into a Type.
 */
using System;
using System.Reflection;
using System.Xml;
using Garberex.AOP;

namespace Garberex.AOP.Settings
{
    /// <summary>
    /// 提供 <see cref="Garberex.AOP"/> 的配置文件基类
    /// </summary>
    internal abstract class AOPSettingBase
    {
        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <param name="node">目标节点</param>
        internal abstract void OnLoad(XmlNode node);

        /// <summary>
        /// 获取类型
        /// </summary>
        /// <param name="typeName">类型名称</param>
        /// <returns>类型值，不存在则为空</returns>
        internal static Type GetType(string typeName)
        {
            Type type = null;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Assemblies are tried in GetAssemblies order and the first match wins; one that
            // throws is skipped.
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    type = assembly.GetType(typeName, false);
                }
                catch (Exception) { continue; }
                if (type != null) return type;
            }
            // Fallback for names the loop cannot find, such as assembly-qualified ones; false asks
            // for null instead of an exception when missing.
            return Type.GetType(typeName, false);
        }
    }
}
