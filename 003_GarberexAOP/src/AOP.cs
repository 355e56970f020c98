/*
 * Intercepts the construction of context-bound objects and calls on them, and passes each one to
 * handlers registered for its type. When AOPAttribute is enabled, it forces every new instance
 * into its own context. It then adds sinks that call AOPSetting.EnterInvoke before the call is
 * forwarded and AOPSetting.LeaveInvoke after it returns. AOPSetting holds two things shared by all
 * threads: the process-wide switches that decide any attribute value left Undefined, and a
 * dictionary of handler lists guarded by locks. Handlers receive an EnterInvokeMessage, whose
 * CallDenied flag can stop the call, and then a LeaveInvokeMessage, which adds the return message
 * and a Value chosen by the kind of call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;

namespace Garberex.AOP
{
    /// <summary>
    /// 面向切面编程特性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class AOPAttribute : ContextAttribute, IContributeEnvoySink, IContributeServerContextSink, IContributeObjectSink
    {
        /// <summary>
        /// This name is passed to ContextAttribute, and IsNewContextOK looks the context property
        /// up by it, so this one constant ties the two together.
        /// </summary>
        private const string _AttributeName = "AOPAttribute";

        /// <summary>
        /// Undefined defers to AOPSetting.Enabled, while True or False override the global switch
        /// for this attribute alone.
        /// </summary>
        private BooleanValue _Enabled = BooleanValue.Undefined;
        /// <summary>
        /// 获取或设置是否启用
        /// </summary>
        public BooleanValue Enabled
        {
            get
            {
                return this._Enabled;
            }
            set
            {
                this._Enabled = value;
            }
        }

        private BooleanValue _RaiseOnEvent = BooleanValue.Undefined;
        /// <summary>
        /// 获取或设置是否OnEvent类型的切面
        /// </summary>
        public BooleanValue RaiseOnEvent
        {
            get
            {
                return this._RaiseOnEvent;
            }
            set
            {
                this._RaiseOnEvent = value;
            }
        }

        /// <summary>
        /// 是否启用，内部解析是否启用的逻辑
        /// </summary>
        protected virtual bool IsEnabled
        {
            get
            {
                // Example: with Enabled left Undefined and AOPSetting.Enabled never set, the
                // result is false because a static bool starts false, so AOP is off. Setting
                // Enabled to True turns it on whatever the global switch says.
                return this._Enabled == BooleanValue.True ||
                    this._Enabled == BooleanValue.Undefined && AOPSetting.Enabled;
            }
        }
        /// <summary>
        /// 解析是否是OnEvent类型的切面
        /// </summary>
        protected virtual bool IsRaiseOnEvent
        {
            get
            {
                // Resolved the same way as IsEnabled. The result decides where MethodCallSink
                // goes: true puts it in the envoy chain, false puts it in the object sink chain.
                return this._RaiseOnEvent == BooleanValue.True ||
                    this._RaiseOnEvent == BooleanValue.Undefined && AOPSetting.RaiseOnEvent;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AOPAttribute()
            : base(_AttributeName)
        { 
        }

        /// <summary>
        /// 启用上下文
        /// </summary>
        /// <param name="ctorMsg">构造器消息</param>
        public override void GetPropertiesForNewContext(IConstructionCallMessage ctorMsg)
        {
            // Only when enabled does the base add this attribute to the new context's properties,
            // which is the property IsNewContextOK then checks for.
            if (this.IsEnabled)
            {
                base.GetPropertiesForNewContext(ctorMsg);
            }
        }

        /// <summary>
        /// 判断是否为新的上下文
        /// </summary>
        /// <param name="newCtx">上下文</param>
        /// <returns></returns>
        public override bool IsNewContextOK(Context newCtx)
        {
            if (this.IsEnabled)
            {
                // The new context is accepted only if it carries this attribute's property under
                // the shared name.
                IContextProperty p = newCtx.GetProperty(_AttributeName);

                return p != null && p is AOPAttribute;
            }
            return false;
        }

        /// <summary>
        /// 上下文是否OK
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ctorMsg">构造器消息</param>
        /// <returns></returns>
        public override bool IsContextOK(Context ctx, IConstructionCallMessage ctorMsg)
        {
            // When enabled, the caller's context is never accepted, so the runtime creates a fresh
            // context for each instance. When disabled, the object stays in the caller's context,
            // and the sink methods below return nextSink unchanged.
            return !this.IsEnabled;
        }

        //
        // 接收器

        //构造器调用接收器
        IMessageSink IContributeServerContextSink.GetServerContextSink(IMessageSink nextSink)
        {
            // The construction sink sits in the server context chain so that construction messages
            // reach the handlers.
            if (this.IsEnabled)
            {
                return new ConstructionCallSink(nextSink);
            }
            return nextSink;
        }

        //方法调用接收器
        IMessageSink IContributeEnvoySink.GetEnvoySink(MarshalByRefObject obj, IMessageSink nextSink)
        {
            // Envoy sinks run on the caller's side of the context boundary. For an enabled
            // attribute, exactly one of this method and GetObjectSink installs a MethodCallSink,
            // chosen by IsRaiseOnEvent.
            if (this.IsEnabled && this.IsRaiseOnEvent)
            {
                return new MethodCallSink(obj, nextSink);
            }
            return nextSink;
        }

        //方法调用接收器
        IMessageSink IContributeObjectSink.GetObjectSink(MarshalByRefObject obj, IMessageSink nextSink)
        {
            if (this.IsEnabled && !this.IsRaiseOnEvent)
            {
                return new MethodCallSink(obj, nextSink);
            }
            return nextSink;
        }
    }

    /// <summary>
    /// 面向切面的对象（应用AOPAttribute特性，开启AOP功能）
    /// </summary>
    [AOPAttribute]
    public abstract class AOPObject : ContextBoundObject
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public AOPObject()
        { 
        }
    }

    /// <summary>
    /// AOP设置
    /// </summary>
    public static class AOPSetting
    {
        /// <summary>
        /// 获取或设置是否启用AOP
        /// </summary>
        public static bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置是否OnEvent类型的切面
        /// </summary>
        public static bool RaiseOnEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Keyed by Type.AssemblyQualifiedName. A list is created on the first registration and is
        /// kept even after UnregisterHandler empties it, so EnterInvoke still returns true for that
        /// type and LeaveInvoke is still raised, with no handlers to run.
        /// </summary>
        private static readonly Dictionary<string, List<IAOPHandler>> RegisteredHandlers = new Dictionary<string, List<IAOPHandler>>();

        /// <summary>
        /// 注册面向切面编程处理器
        /// </summary>
        /// <typeparam name="T">动态代理的目标类型</typeparam>
        /// <param name="handler">处理器</param>
        public static void RegisterHandler<T>(IAOPHandler handler)
        { 
            RegisterHandler(typeof(T), handler);
        }

        /// <summary>
        /// 注册面向切面编程处理器
        /// </summary>
        /// <param name="type">动态代理的目标类型</param>
        /// <param name="handler">处理器</param>
        public static void RegisterHandler(Type type, IAOPHandler handler)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            List<IAOPHandler> handlers;
            // EnterInvoke and LeaveInvoke match this key by exact string comparison against the
            // call's TypeName, with no walk up the type hierarchy.
            string name = type.AssemblyQualifiedName;

            // The outer lock guards the dictionary. The inner lock guards the list, which
            // EnterInvoke and LeaveInvoke hold while copying it.
            lock (RegisteredHandlers)
            {
                if (!RegisteredHandlers.TryGetValue(name, out handlers))
                {
                    handlers = new List<IAOPHandler>();
                    RegisteredHandlers.Add(name, handlers);
                }

                lock (handlers)
                {
                    // Duplicates are allowed: the same handler added twice runs twice per call,
                    // and one UnregisterHandler removes only one of the entries.
                    handlers.Add(handler);
                }
            }
        }

        /// <summary>
        /// 反注册面向切面编程处理器
        /// </summary>
        /// <typeparam name="T">已注册处理器的动态代理的目标类型</typeparam>
        /// <param name="handler">已注册的处理器</param>
        public static void UnregisterHandler<T>(IAOPHandler handler)
        { 
            UnregisterHandler(typeof(T), handler);
        }

        /// <summary>
        /// 反注册面向切面编程处理器
        /// </summary>
        /// <param name="type">已注册处理器的动态代理的目标类型</param>
        /// <param name="handler">已注册的处理器</param>
        /// <returns></returns>
        public static bool UnregisterHandler(Type type, IAOPHandler handler)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            List<IAOPHandler> handlers;
            string name = type.AssemblyQualifiedName;
            bool ret;

            lock (RegisteredHandlers)
            {
                if (RegisteredHandlers.TryGetValue(name, out handlers))
                {
                    lock (handlers)
                    {
                        // List.Remove compares with Equals and removes only the first match; it
                        // returns false when the handler is not in the list.
                        ret = handlers.Remove(handler);
                    }
                    return ret;
                }
            }

            return false;
        }

        /// <summary>
        /// 进入调用
        /// </summary>
        /// <param name="instance">实例</param>
        /// <param name="action">调用的动作</param>
        /// <param name="call">方法调用</param>
        internal static bool EnterInvoke(object instance, CallAction action, IMethodCallMessage call)
        {
            string typeName = call.TypeName;
            EnterInvokeMessage m;
            List<IAOPHandler> handlers;

            // Only the lookup runs under the dictionary lock; handlers are invoked on a copy of
            // the list taken under the list lock, with no lock held.
            lock (RegisteredHandlers)
            {
                if (!RegisteredHandlers.TryGetValue(typeName, out handlers))
                {
                    // False for an unregistered type: the sinks forward the call but do not raise
                    // LeaveInvoke.
                    return false;
                }
            }

            IAOPHandler[] snapshot;
            lock (handlers)
            {
                // Copying the list lets handlers register or unregister while the loop runs
                // without disturbing it; a handler removed in the meantime still receives this
                // message.
                snapshot = handlers.ToArray();
            }

            m = new EnterInvokeMessage(instance, action, call);
            // Handlers run in registration order and share one message. An exception from any
            // handler skips the remaining handlers, and the sink never forwards the call.
            foreach (IAOPHandler h in snapshot)
            {
                h.EnterInvoke(m);
            }
            // A handler that left CallDenied set stops the call: it does not run, and its caller
            // gets the exception.
            if (m.CallDenied) throw new UnauthorizedAccessException("调用被拒绝：" + call.MethodName);
            return true;
        }

        /// <summary>
        /// 离开调用
        /// </summary>
        /// <param name="instance">实例</param>
        /// <param name="action">调用的动作</param>
        /// <param name="call">方法调用</param>
        /// <param name="return">方法返回</param>
        internal static void LeaveInvoke(object instance, CallAction action, IMethodCallMessage call, IMethodReturnMessage @return)
        {
            // The sinks call this only after EnterInvoke has returned true and the forwarded call
            // has come back. It uses the same lookup and snapshot as EnterInvoke, but checks no
            // flag after the loop.
            string typeName = call.TypeName;
            LeaveInvokeMessage m;
            List<IAOPHandler> handlers;

            lock (RegisteredHandlers)
            {
                if (!RegisteredHandlers.TryGetValue(typeName, out handlers))
                {
                    return;
                }
            }

            IAOPHandler[] snapshot;
            lock (handlers)
            {
                snapshot = handlers.ToArray();
            }

            m = new LeaveInvokeMessage(instance, action, call, @return);
            foreach (IAOPHandler h in snapshot)
            {
                h.LeaveInvoke(m);
            }
        }
    }

    /// <summary>
    /// 进入调用的消息
    /// </summary>
    public class EnterInvokeMessage
    {
        private IMethodCallMessage _Call;
        private CallAction _Action;
        /// <summary>
        /// Null when a construction enters, because the object does not exist yet; the created
        /// object when that construction leaves.
        /// </summary>
        private object _Instance;
        /// <summary>
        /// Starts false and is read only by AOPSetting.EnterInvoke after every handler has run, so
        /// setting it on a LeaveInvokeMessage has no effect.
        /// </summary>
        private bool _CallDenied;

        /// <summary>
        /// 获取方法调用
        /// </summary>
        public IMethodCallMessage Call
        {
            get
            {
                return this._Call;
            }
        }

        /// <summary>
        /// 获取动作
        /// </summary>
        public CallAction Action
        {
            get
            {
                return this._Action;
            }
        }

        /// <summary>
        /// 获取所在的实例
        /// </summary>
        public object Instance
        {
            get
            {
                return this._Instance;
            }
        }

        /// <summary>
        /// 获取或设置是否拒绝调用
        /// </summary>
        /// <remarks>
        /// 在拦截类型的处理器中，此值有效，过滤
        /// </remarks>
        public bool CallDenied
        {
            get
            {
                return this._CallDenied;
            }
            set
            {
                this._CallDenied = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instance">实例</param>
        /// <param name="action">动作</param>
        /// <param name="call">方法调用等</param>
        internal EnterInvokeMessage(object instance, CallAction action, IMethodCallMessage call)
        {
            this._Call = call;
            this._Instance = instance;
            this._Action = action;
        }
    }

    /// <summary>
    /// 离开调用的消息
    /// </summary>
    public class LeaveInvokeMessage : EnterInvokeMessage
    {
        private IMethodReturnMessage _Return;
        private object _Value;

        /// <summary>
        /// 获取方法返回
        /// </summary>
        public IMethodReturnMessage Return
        {
            get
            {
                return this._Return;
            }
        }

        /// <summary>
        /// 获取方法的返回值
        /// </summary>
        public object Value
        {
            get
            {
                return this._Value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="instance">实例</param>
        /// <param name="action">方法调用的动作</param>
        /// <param name="call">方法调用等</param>
        /// <param name="return">方法返回</param>
        internal LeaveInvokeMessage(object instance, CallAction action, IMethodCallMessage call, IMethodReturnMessage @return)
            : base(instance, action, call)
        {
            this._Return = @return;
            // Value is fixed here by the kind of call. Example: for set_Name("x") it is "x", the
            // first call argument; for get_Name it is the returned value; for a method declared
            // void it is null.
            switch (action)
            {
                case CallAction.FieldSetter:
                case CallAction.FieldGetter:
                    this._Value = this._Return.GetArg(2);
                    break;
                case CallAction.PropertySetter:
                case CallAction.EventAdder:
                case CallAction.EventRemover:
                    // These accessors carry their payload as the argument passed in: the new
                    // property value, or the delegate being added or removed.
                    this._Value = call.GetArg(0);
                    break;
                case CallAction.Constructor:
                case CallAction.PropertyGetter:
                    // For a constructor this is the new object, the same value
                    // ConstructionCallSink passes to LeaveInvoke as the instance.
                    this._Value = this._Return.ReturnValue;
                    break;
                default:
                    this._Value = this._Return.ReturnValue;
                    MethodInfo info = this._Return.MethodBase as MethodInfo;
                    // A void method's ReturnValue carries no result, so Value is set to null. A
                    // MethodBase that is not a MethodInfo keeps ReturnValue.
                    if (info != null && info.ReturnType == typeof(void))
                    {
                        this._Value = null;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// AOP处理器
    /// </summary>
    public interface IAOPHandler
    {
        /// <summary>
        /// 当进入调用时
        /// </summary>
        /// <param name="msg">进入调用的消息</param>
        void EnterInvoke(EnterInvokeMessage msg);

        /// <summary>
        /// 当离开调用时
        /// </summary>
        /// <param name="msg">离开调用的消息</param>
        void LeaveInvoke(LeaveInvokeMessage msg);
    }
}
