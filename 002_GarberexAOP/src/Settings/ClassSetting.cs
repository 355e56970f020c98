using System.Xml.Serialization;
using Garberex.AOP;
namespace Garberex.AOP.Settings
{
    /// <summary>
    /// 提供拦截器（Handlers）对象助手
    /// </summary>
    internal class ClassSetting
    {
        /// <summary>
        /// 初始化 <see cref="ClassSetting"/> 类的新实例
        /// </summary>
        public ClassSetting()
        {
        }
    }
}
