/*
 * Holds a name and a resolved Type for one configured entry, filled either by the public
 * constructor or from an XML node. The constructor rejects a null or empty name and a null type.
 * OnLoad fills the same fields from the node's Name and Type attributes and resolves the type name
 * through AOPSettingBase.GetType.
 */
using System;
using System.Xml;

namespace Garberex.AOP.Settings
{
    /// <summary>
    /// AOP过滤器的设置
    /// </summary>
    internal class AOPFilterSetting : AOPSettingBase
    {
        private string _Name;
        private Type _Type;

        /// <summary>
        /// 构造函数
        /// </summary>
        internal AOPFilterSetting()
        { 
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="type">类型</param>
        public AOPFilterSetting(string name, Type type)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            this._Name = name;
            this._Type = type;
        }

        /// <summary>
        /// 获取名称
        /// </summary>
        public string Name
        {
            get
            {
                return this._Name;
            }
        }

        /// <summary>
        /// 获取类型
        /// </summary>
        public Type Type
        {
            get
            {
                return this._Type;
            }
        }

        /// <summary>
        /// 在加载节点后的操作
        /// </summary>
        /// <param name="node">要加载AOP过滤器设置的节点</param>
        internal override void OnLoad(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Name is stored as read and is not checked here, unlike in the public constructor; it
            // is used only to label the error message below.
            this._Name = node.TryGetAttribute("Name");
            string typeName = node.TryGetAttribute("Type");
            if (string.IsNullOrEmpty(typeName))
            {
                // The parameter name given is the XML attribute's name, so the error points at the
                // missing Type attribute.
                throw new ArgumentNullException("Type");
            }
            // Every loaded assembly is searched before falling back to Type.GetType, so a plain
            // full name works for any type in an assembly that is already loaded.
            this._Type = GetType(typeName);
            if (this._Type == null)
            {
                throw new ArgumentException("无法识别 " + this._Name + " 的类型 " + typeName + " ！", "Type");
            }
        }
    }
}
