/*
 * Gives the setting classes a shared way to find a type by name, plus the OnLoad hook each one
 * overrides to read its fields from an XML node.
 */
using System;
using System.Reflection;
using System.Xml;

namespace Garberex.AOP.Settings
{
    /// <summary>
    /// AOP设置的基类
    /// </summary>
    internal abstract class AOPSettingBase
    {
        /// <summary>
        /// 获取类型
        /// </summary>
        /// <param name="typeName">类型的名称</param>
        /// <returns></returns>
        static internal Type GetType(string typeName)
        {
            Type type = null;

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // When several assemblies define the same full name, the first match in GetAssemblies
            // order wins.
            foreach (Assembly assembly in assemblies)
            {
                try
                {
                    // With throwOnError false a missing type gives null. Any exception an assembly
                    // still raises is skipped so the scan goes on.
                    type = assembly.GetType(typeName, false);
                }
                catch (Exception)
                { 
                    continue;
                }

                if (type != null)
                {
                    return type;
                }
            }

            // The fallback covers names no loaded assembly yields, such as assembly-qualified
            // names. It returns null rather than throwing when nothing matches.
            return Type.GetType(typeName, false);
        }

        /// <summary>
        /// 在加载节点后的操作
        /// </summary>
        /// <param name="node">节点</param>
        internal abstract void OnLoad(XmlNode node);
    }
}
