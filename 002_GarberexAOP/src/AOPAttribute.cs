/*
 * Decides, per class it marks, whether objects get their own Remoting context and which
 * interception sinks that context adds. When enabled, IsContextOK refuses the caller's context, so
 * the runtime builds a new one. GetPropertiesForNewContext adds this attribute to it, and
 * IsNewContextOK accepts only a context carrying it. The runtime then asks this attribute for
 * sinks: constructor calls get a ConstructionCallSink, and method calls get a MethodCallSink. That
 * MethodCallSink goes in the envoy chain or the object chain depending on RaiseOnEvent. Each flag
 * can be forced on the attribute or, left at Default, taken from AOPSetting.
 */
using System;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;

namespace Garberex.AOP
{
    #region Attribute

    /// <summary>
    /// AOP属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class AOPAttribute : ContextAttribute, IContributeEnvoySink, IContributeServerContextSink, IContributeObjectSink
    {
        /// <summary>
        /// 静态常量_AttributeName
        /// </summary>
        private const string _AttributeName = "AOPAttribute";

        /// <summary>
        /// 是否开启AOP特性
        /// </summary>
        public BooleanValue Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                _Enabled = value;
            }
        }

        /// <summary>
        /// 是否侦听事件
        /// </summary>
        public BooleanValue RaiseOnEvent
        {
            get
            {
                return _RaiseOnEvent;
            }
            set
            {
                _RaiseOnEvent = value;
            }
        }

        /// <summary>
        /// 变量_Enabled
        /// </summary>
        private BooleanValue _Enabled = BooleanValue.Default;

        /// <summary>
        /// 变量_RaiseOnEvent
        /// </summary>
        private BooleanValue _RaiseOnEvent = BooleanValue.Default;

        /// <summary>
        /// 构造函数-初始化一个<see cref="AOPAttribute"/> 实例
        /// </summary>
        public AOPAttribute() : base(_AttributeName)
        {
        }

        /// <summary>
        /// 获取Enabled值
        /// </summary>
        protected virtual bool IsEnabled
        {
            get
            {
                // && binds before ||, so True forces interception on, Default defers to
                // AOPSetting.Enabled, and any other value turns it off; e.g. Default with
                // AOPSetting.Enabled false gives false.
                return _Enabled == BooleanValue.True || _Enabled == BooleanValue.Default && AOPSetting.Enabled;
            }
        }

        /// <summary>
        /// 获取IsRaiseOnEvent值
        /// </summary>
        protected virtual bool IsRaiseOnEvent
        {
            get
            {
                // Same three-way rule as IsEnabled, deferring to AOPSetting.RaiseOnEvent when the
                // value is Default.
                return _RaiseOnEvent == BooleanValue.True || _RaiseOnEvent == BooleanValue.Default && AOPSetting.RaiseOnEvent;
            }
        }

        /// <summary>
        /// 获取与构造调用关联的新上下文
        /// </summary>
        public override void GetPropertiesForNewContext(IConstructionCallMessage ctorMsg)
        {
            // When disabled, nothing is added to the new context, so none of the sink
            // contributions below take part.
            if (IsEnabled) base.GetPropertiesForNewContext(ctorMsg);
        }

        /// <summary>
        /// 确认是否可在提供属性的新上下文中创建对象
        /// </summary>
        public override Boolean IsNewContextOK(Context newCtx)
        {
            if (IsEnabled)
            {
                // The lookup uses the same name passed to the base constructor, so a context built
                // by another attribute type with that name is still rejected by the type test.
                IContextProperty context = newCtx.GetProperty(AOPAttribute._AttributeName);
                return context != null && context is AOPAttribute;
            }
            return false;
        }

        /// <summary>
        /// 检查在类型上下文中构造对象的现有上下文
        /// </summary>
        public override Boolean IsContextOK(Context ctx, IConstructionCallMessage ctorMsg)
        {
            // Returning false while enabled makes every new instance get a fresh context and its
            // own sinks; when disabled the object simply lives in the creator's context.
            return !IsEnabled;
        }

        /// <summary>
        /// 提供方法(服务端对象上下文接收器)
        /// </summary>
        IMessageSink IContributeServerContextSink.GetServerContextSink(IMessageSink nextSink)
        {
            // Wraps the server context chain so construction messages reach AOPSetting handlers
            // with CallAction.Constructor.
            if (IsEnabled) return new ConstructionCallSink(nextSink);
            return nextSink;
        }

        /// <summary>
        /// 提供方法(在对象与代理之间建立的属性通道)
        /// </summary>
        IMessageSink IContributeEnvoySink.GetEnvoySink(MarshalByRefObject obj, IMessageSink nextSink)
        {
            // At most one of this and GetObjectSink inserts a MethodCallSink: RaiseOnEvent true
            // puts it in the envoy chain, false puts it in the object sink chain, so calls are not
            // intercepted twice.
            if (IsEnabled && IsRaiseOnEvent) return new MethodCallSink(obj, nextSink);
            return nextSink;
        }

        /// <summary>
        /// 提供方法(服务端对象接收器)
        /// </summary>
        IMessageSink IContributeObjectSink.GetObjectSink(MarshalByRefObject obj, IMessageSink nextSink)
        {
            if (IsEnabled && !IsRaiseOnEvent) return new MethodCallSink(obj, nextSink);
            return nextSink;
        }
    }

    #endregion
}
