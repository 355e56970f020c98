/*
 * Holds one filter setting that pairs a name with a Type. It can be built directly, where an empty
 * name or null type is rejected, or loaded from an XML node's Name and Type attributes, with the
 * type text resolved through GetType(string).
 */
using System;
using System.Xml;

namespace Garberex.AOP.Settings
{
    internal class AOPFilterSetting:AOPSettingBase
    {
        private string _Name;

        private Type _Type;

        /// <summary>
        /// Leaves both fields null until OnLoad fills them.
        /// </summary>
        internal AOPFilterSetting()
        {
        }

        /// <param name="name"></param>
        /// <param name="type"></param>
        public AOPFilterSetting(string name,Type type)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (type==null)
                throw new ArgumentNullException("type");

            _Name = name;
            _Type = type;
        }

        public string Name
        {
            get { return _Name; }
        }

        public Type Type
        {
            get { return _Type; }
        }

        /// <param name="node"></param>
        internal override void OnLoad(XmlNode node)
        {
            if (node==null)
                throw new ArgumentNullException("node");

            //读取
            _Name = node.TryGetAttribute("Name");

            //读取类型
            string type = node.TryGetAttribute("Type");
            if (string.IsNullOrEmpty(type))
                throw new ArgumentNullException("Type");

            //获取类型
            _Type = GetType(type);
            // Type text that GetType cannot resolve fails here, and the message names the setting.
            if (_Type==null)
                throw new ArgumentException("无法识别 " + _Name + " 的类型 " + type + " ！", "Type");
        }
    }
}
