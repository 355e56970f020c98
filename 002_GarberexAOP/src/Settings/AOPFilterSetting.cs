/*
 * Holds a name and a resolved Type, set either by the public constructor or from an XML node
 * through OnLoad.
 */
using System;
using System.Xml;

namespace Garberex.AOP.Settings
{
    /// <summary>
    /// 提供筛选器的配置信息
    /// </summary>
    internal class AOPFilterSetting : AOPSettingBase
    {
        #region Variables

        private string _Name;

        private Type _Type;

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化 <see cref="AOPFilterSetting"/> 类的新实例
        /// </summary>
        internal AOPFilterSetting()
        { }

        /// <summary>
        /// 初始化 <see cref="AOPFilterSetting"/> 类的新实例
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="type">类型</param>
        public AOPFilterSetting(string name, Type type)
        {
            // Only this constructor rejects an empty name; OnLoad accepts whatever the Name
            // attribute holds.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (type == null) throw new ArgumentNullException("type");
            _Name = name;
            _Type = type;
        }

        #endregion

        #region Properties

        /// <summary>
        /// 获取名称
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// 获取类型
        /// </summary>
        public Type Type
        {
            get { return _Type; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <param name="node">目标节点</param>
        internal override void OnLoad(XmlNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            // Name is read before Type so it can appear in the error message below.
            _Name = node.TryGetAttribute("Name");
            string type = node.TryGetAttribute("Type");
            if (string.IsNullOrEmpty(type)) throw new ArgumentNullException("Type");
            // Resolution goes through AOPSettingBase.GetType, which tries every loaded assembly
            // before Type.GetType.
            _Type = GetType(type);
            // An unresolvable name raises ArgumentException quoting both the entry name and the
            // type text, instead of leaving Type null.
            if (_Type == null) throw new ArgumentException("无法识别 " + _Name + " 的类型 " + type + " ！", "Type");
        }

        #endregion
    }
}
