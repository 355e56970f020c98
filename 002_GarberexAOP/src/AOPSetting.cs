/*
 * Holds the global switches and a registry of handlers keyed by type name, and runs those handlers
 * around intercepted calls. Sinks call EnterInvoke before forwarding a message and LeaveInvoke
 * after it returns, only when EnterInvoke returned true. Registration keys by
 * AssemblyQualifiedName while lookups key by call.TypeName, so handlers fire only when those two
 * strings match. The dictionary and each list have their own locks, and handlers run on an array
 * copy with no lock held.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace Garberex.AOP
{
    #region AOPSetting

    /// <summary>
    /// AOP设置
    /// </summary>
    public static class AOPSetting
    {
        /// <summary>
        /// Starts false, so attributes left at BooleanValue.Default do no interception until this
        /// is set.
        /// </summary>
        private static bool _Enabled;

        /// <summary>
        /// 是否启用AOP特性
        /// </summary>
        public static bool Enabled
        {
            get => _Enabled;
            set => _Enabled = value;
        }

        private static bool _RaiseOnEvent;

        /// <summary>
        /// 是否侦听事件
        /// </summary>
        public static bool RaiseOnEvent
        {
            get => _RaiseOnEvent;
            set => _RaiseOnEvent = value;
        }

        /// <summary>
        /// One list per type name, created on first registration and kept even after its last
        /// handler is removed.
        /// </summary>
        private static readonly Dictionary<string, List<IAOPHandler>> RegisteredHandlers = new Dictionary<string, List<IAOPHandler>>();

        /// <summary>
        /// 注册拦截器
        /// </summary>
        /// <typeparam name="T">拦截目标对象</typeparam>
        /// <param name="handler">目标拦截器</param>
        public static void RegisterHandler<T>(IAOPHandler handler)
        {
            RegisterHandler(typeof(T), handler);
        }

        /// <summary>
        /// 注册拦截器
        /// </summary>
        /// <param name="type">拦截目标类型</param>
        /// <param name="handler">目标拦截器</param>
        public static void RegisterHandler(Type type, IAOPHandler handler)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (handler == null) throw new ArgumentNullException("handler");
            // The assembly-qualified name keeps same-named types from different assemblies apart.
            string name = type.AssemblyQualifiedName;
            lock (RegisteredHandlers)
            {
                List<IAOPHandler> handlers;
                // No duplicate check: registering the same handler twice makes it run twice per
                // call.
                if (!RegisteredHandlers.TryGetValue(name, out handlers))
                {
                    handlers = new List<IAOPHandler>();
                    RegisteredHandlers.Add(name, handlers);
                }
                lock (handlers)
                {
                    handlers.Add(handler);
                }
            }
        }

        /// <summary>
        /// 移除拦截器
        /// </summary>
        /// <typeparam name="T">拦截目标对象</typeparam>
        /// <param name="handler">目标拦截器</param>
        public static void UnregisterHandler<T>(IAOPHandler handler)
        {
            // The bool from the non-generic overload is dropped here.
            UnregisterHandler(typeof(T), handler);
        }

        /// <summary>
        /// 移除拦截器
        /// </summary>
        /// <param name="type">拦截目标类型</param>
        /// <param name="handler">目标拦截器</param>
        public static bool UnregisterHandler(Type type, IAOPHandler handler)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (handler == null) throw new ArgumentNullException("handler");
            string typeName = type.AssemblyQualifiedName;
            lock (RegisteredHandlers)
            {
                List<IAOPHandler> handlers;
                if (RegisteredHandlers.TryGetValue(typeName, out handlers))
                {
                    lock (handlers)
                    {
                        // List.Remove takes out only the first matching entry, so a handler
                        // registered twice needs two calls; false means it was not in the list.
                        return handlers.Remove(handler);
                    }
                }
            }
            // Reached when no handler was ever registered for this type name.
            return false;
        }

        /// <summary>
        /// 进入拦截
        /// </summary>
        /// <param name="instance">目标实例</param>
        /// <param name="action">调用类型</param>
        /// <param name="call">调用消息</param>
        internal static bool EnterInvoke(Object instance, CallAction action, IMethodCallMessage call)
        {
            // Debug.Assert is compiled only into debug builds; a null call fails later at
            // call.TypeName.
            Debug.Assert(call != null, "方法调用消息不得为空！");
            List<IAOPHandler> handlers;
            String typeName = call.TypeName;
            EnterInvokeMessage entryMessage;
            Boolean exit = false;
            lock (RegisteredHandlers)
            {
                // Returning false makes the sink skip LeaveInvoke as well; a list that exists but
                // is empty still returns true and gets a LeaveInvoke with no handlers.
                if (!RegisteredHandlers.TryGetValue(typeName, out handlers)) return exit;
            }
            // Handlers run on a copy of the list taken under its lock, with no lock held, so a
            // handler may register or unregister handlers.
            IAOPHandler[] snapshot;
            lock (handlers) snapshot = handlers.ToArray();
            // One message is shared by all handlers in registration order, so a later handler sees
            // and can clear CallDenied set by an earlier one; an exception from a handler stops
            // the rest and reaches the caller.
            entryMessage = new EnterInvokeMessage(instance, action, call);
            foreach (IAOPHandler handler in snapshot)
            {
                handler.EnterInvoke(entryMessage);
            }
            // A handler that left CallDenied set stops the call: it does not run, and its caller
            // gets the exception. Otherwise the result is true and the sinks call LeaveInvoke too.
            if (entryMessage.CallDenied) throw new UnauthorizedAccessException("调用被拒绝：" + call.MethodName);
            exit = true;
            return exit;
        }

        /// <summary>
        /// 离开拦截
        /// </summary>
        /// <param name="instance">目标实例</param>
        /// <param name="action">调用类型</param>
        /// <param name="call">调用消息</param>
        /// <param name="return">返回消息</param>
        internal static void LeaveInvoke(Object instance, CallAction action, IMethodCallMessage call, IMethodReturnMessage @return)
        {
            // This assert is also debug-only; a null @return would make LeaveInvokeMessage fail on
            // its first access.
            Debug.Assert(@return != null, "方法返回消息不得为空！");
            List<IAOPHandler> handlers;
            String typeName = call.TypeName;
            LeaveInvokeMessage exitMessage;
            lock (RegisteredHandlers)
            {
                // Looked up again rather than reused from EnterInvoke, so handlers added or
                // removed in between change who is notified on leave.
                if (!RegisteredHandlers.TryGetValue(typeName, out handlers)) return;
            }
            IAOPHandler[] snapshot;
            lock (handlers) snapshot = handlers.ToArray();
            // A fresh message is built, so CallDenied set during EnterInvoke does not carry over.
            exitMessage = new LeaveInvokeMessage(instance, action, call, @return);
            foreach (IAOPHandler handler in snapshot)
            {
                handler.LeaveInvoke(exitMessage);
            }
        }
    }

    /// <summary>
    /// 进入拦截器消息
    /// </summary>
    public class EnterInvokeMessage
    {
        private IMethodCallMessage _Call;

        private CallAction _Action;

        private Object _Instance;

        private bool _CallDenied;

        public IMethodCallMessage Call
        {
            get
            {
                return _Call;
            }
        }

        public CallAction Action
        {
            get
            {
                return _Action;
            }
        }

        public Object Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Read by EnterInvoke only after all handlers have run; setting it during LeaveInvoke has
        /// no effect on the call.
        /// </summary>
        public bool CallDenied
        {
            get
            {
                return _CallDenied;
            }
            set
            {
                _CallDenied = value;
            }
        }

        /// <summary>
        /// Internal, so handlers receive these messages but cannot create them.
        /// </summary>
        internal EnterInvokeMessage(Object instance, CallAction action, IMethodCallMessage call)
        {
            _Call = call;
            _Instance = instance;
            _Action = action;
        }
    }

    /// <summary>
    /// Adds the return message and a Value picked from it according to the call's CallAction.
    /// </summary>
    public class LeaveInvokeMessage : EnterInvokeMessage
    {
        private IMethodReturnMessage _Return;

        private Object _Value;

        public IMethodReturnMessage Return
        {
            get
            {
                return _Return;
            }
        }

        public Object Value
        {
            get
            {
                return _Value;
            }
        }

        internal LeaveInvokeMessage(Object instance, CallAction action, IMethodCallMessage call, IMethodReturnMessage @return)
            : base(instance, action, call)
        {
            _Return = @return;
            // Field access reads argument index 2 of the return message; property setters and
            // event add/remove read argument 0; constructors and property getters take
            // ReturnValue.
            switch (action)
            {
                case CallAction.FieldSetter:
                case CallAction.FieldGetter: _Value = _Return.GetArg(2); break;
                case CallAction.PropertySetter:
                case CallAction.EventAdder:
                case CallAction.EventRemover: _Value = _Return.GetArg(0); break;
                case CallAction.Constructor:
                case CallAction.PropertyGetter: _Value = _Return.ReturnValue; break;
                case CallAction.InvokeMethod:
                default:
                    _Value = _Return.ReturnValue;
                    MethodInfo method = _Return.MethodBase as MethodInfo;
                    // Methods whose return type equals Types.Void report a null Value; when
                    // MethodBase is not a MethodInfo, ReturnValue is kept as is.
                    if (method != null && method.ReturnType == Types.Void) _Value = null;
                    break;
            }
        }
    }

    #endregion
}
