/*
 * Adds an instance mode to the filter setting, read from the node's Mode attribute after the base
 * has read Name and Type.
 */
using System;
using System.Xml;

namespace Garberex.AOP.Settings
{
    /// <summary>
    /// 提供 <see cref="IAOPHandler"/> 的配置信息
    /// </summary>
    internal class AOPHandlerSetting : AOPFilterSetting
    {
        #region Variables

        private HandlerObjectMode _Mode;

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化 <see cref="AOPHandlerSetting"/> 类的新实例
        /// </summary>
        internal AOPHandlerSetting()
        { }

        /// <summary>
        /// 初始化 <see cref="AOPHandlerSetting"/> 类的新实例
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="mode">模式</param>
        /// <param name="type">类型</param>
        public AOPHandlerSetting(string name, HandlerObjectMode mode, Type type)
            : base(name, type)
        {
            _Mode = mode;
        }

        #endregion

        #region Properties

        /// <summary>
        /// 获取模式
        /// </summary>
        public HandlerObjectMode Mode
        {
            get { return _Mode; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <param name="node">目标节点</param>
        internal override void OnLoad(XmlNode node)
        {
            // The base runs first, so a bad Type fails before Mode is checked and Name is set for
            // the error text.
            base.OnLoad(node);
            string mode = node.TryGetAttribute("Mode");
            // An empty Mode or "SingleCall" gives SingleCall, and "Singleton" gives Singleton, in
            // any letter case (e.g. "SINGLETON" gives Singleton). Any other text throws
            // ArgumentException.
            if (mode == string.Empty || string.Equals(mode, "SingleCall", StringComparison.OrdinalIgnoreCase))
                _Mode = HandlerObjectMode.SingleCall;
            else if (string.Equals(mode, "Singleton", StringComparison.OrdinalIgnoreCase))
                _Mode = HandlerObjectMode.Singleton;
            else throw new ArgumentException("无法识别 " + Name + " 处理器的实例模式值 " + mode + " ！", "Mode");
        }

        #endregion
    }
}
