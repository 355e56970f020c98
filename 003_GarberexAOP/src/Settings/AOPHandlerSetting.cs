/*
 * Extends the filter setting with an instance mode, read from the node's Mode attribute once the
 * base has loaded Name and Type.
 */
using System;
using System.Xml;

namespace Garberex.AOP.Settings
{
    /// <summary>
    /// AOP处理器的设置
    /// </summary>
    internal class AOPHandlerSetting : AOPFilterSetting
    {
        /// <summary>
        /// With the parameterless constructor this stays SingleCall, the enum's zero value, until
        /// OnLoad sets it.
        /// </summary>
        private HandlerObjectMode _Mode;

        /// <summary>
        /// 构造函数
        /// </summary>
        internal AOPHandlerSetting()
        { 
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="mode">模式</param>
        /// <param name="type">类型</param>
        public AOPHandlerSetting(string name, HandlerObjectMode mode, Type type)
            : base(name, type)
        {
            this._Mode = mode;
        }

        /// <summary>
        /// 获取对象的实例模式
        /// </summary>
        public HandlerObjectMode Mode
        {
            get
            {
                return this._Mode;
            }
        }

        /// <summary>
        /// 在加载节点后的操作
        /// </summary>
        /// <param name="node">要加载AOP处理器设置的节点</param>
        internal override void OnLoad(XmlNode node)
        {
            // The base runs first, so an unresolvable type is reported before a bad mode.
            base.OnLoad(node);
            string mode = node.TryGetAttribute("Mode");
            // Matching ignores case: an empty Mode or "singlecall" gives SingleCall, "SINGLETON"
            // gives Singleton, and any other value throws, so an unrecognised mode fails the load.
            if (mode == string.Empty || string.Equals(mode, "SingleCall", StringComparison.OrdinalIgnoreCase))
            {
                this._Mode = HandlerObjectMode.SingleCall;
            }
            else if(string.Equals(mode, "Singleton", StringComparison.OrdinalIgnoreCase))
            {
                this._Mode = HandlerObjectMode.Singleton;
            }
            else
            {
                throw new ArgumentException("无法识别 " + this.Name + " 处理器的实例模式值 " + mode + " ！", "Mode");
            }
        }
    }
}
