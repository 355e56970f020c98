/*
 * Defines the message sinks that AOPAttribute installs, which call into AOPSetting around each
 * intercepted call. SinkBase forwards messages to the next sink and sorts each call into one kind:
 * constructor, field read or write, property or event accessor, or ordinary method.
 * ConstructionCallSink and MethodCallSink override only synchronous processing. They classify the
 * call, raise EnterInvoke, forward the call, then raise LeaveInvoke with the return message.
 * Asynchronous messages go straight to the next sink and never reach a handler.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Activation;

namespace Garberex.AOP
{
    /// <summary>
    /// 调用的动作类型
    /// </summary>
    public enum CallAction
    {
        /// <summary>
        /// 调用方法
        /// </summary>
        InvokeMethod = 0,
        /// <summary>
        /// 构造方法
        /// </summary>
        Constructor = 1,
        /// <summary>
        /// 写字段
        /// </summary>
        FieldSetter,
        /// <summary>
        /// 读字段
        /// </summary>
        FieldGetter,
        /// <summary>
        /// 调用属性设置器
        /// </summary>
        PropertySetter,
        /// <summary>
        /// 调用属性访问器
        /// </summary>
        PropertyGetter,
        /// <summary>
        /// 调用添加事件
        /// </summary>
        EventAdder,
        /// <summary>
        /// 调用卸载事件
        /// </summary>
        EventRemover
    }

    /// <summary>
    /// 接收器的消息基类
    /// </summary>
    internal abstract class SinkBase : IMessageSink
    {
        private IMessageSink _NextSink;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="nextSink">下一个接收器</param>
        public SinkBase(IMessageSink nextSink)
        {
            this._NextSink = nextSink;
        }

        /// <summary>
        /// 获取动作类型
        /// </summary>
        /// <param name="call">方法调用</param>
        /// <returns></returns>
        protected static CallAction GetAction(IMethodCallMessage call)
        {
            string methodName = call.MethodName;
            // Checked first, so a construction message is classified without looking at its
            // MethodBase.
            if (methodName == ".ctor")
            {
                return CallAction.Constructor;
            }

            MethodBase mb = call.MethodBase;
            // Field reads and writes through a proxy arrive as calls to FieldGetter and
            // FieldSetter declared on object. The declaring-type check keeps a user method of the
            // same name classed as InvokeMethod.
            if (mb.DeclaringType == typeof(object))
            {
                if (methodName == "FieldGetter")
                {
                    return CallAction.FieldGetter;
                }
                if (methodName == "FieldSetter")
                {
                    return CallAction.FieldSetter;
                }
            }

            // Prefixes count only on special-name methods, so an ordinary method named get_Total
            // is InvokeMethod. A special-name method with another prefix, such as op_Addition,
            // also falls through to InvokeMethod.
            if (mb.IsSpecialName)
            {
                if (methodName.StartsWith("set_"))
                {
                    return CallAction.PropertySetter;
                }
                if (methodName.StartsWith("get_"))
                {
                    return CallAction.PropertyGetter;
                }
                if (methodName.StartsWith("add_"))
                {
                    return CallAction.EventAdder;
                }
                if (methodName.StartsWith("remove_"))
                {
                    return CallAction.EventRemover;
                }
            }

            return CallAction.InvokeMethod;
        }

        #region IMessageSink 成员

        /// <summary>
        /// 异步处理消息
        /// </summary>
        /// <param name="msg">消息</param>
        /// <param name="replySink">回应接收器</param>
        /// <returns></returns>
        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
        {
            // Not overridden by either subclass, so asynchronous calls pass through with no
            // handler raised.
            return this._NextSink.AsyncProcessMessage(msg, replySink);
        }

        /// <summary>
        /// 同步处理消息
        /// </summary>
        /// <param name="msg">消息</param>
        /// <returns></returns>
        public virtual IMessage SyncProcessMessage(IMessage msg)
        {
            return this._NextSink.SyncProcessMessage(msg);
        }

        /// <summary>
        /// 获取下一个接收器
        /// </summary>
        public IMessageSink NextSink
        {
            get
            {
                return this._NextSink;
            }
        }

        #endregion
    }

    /// <summary>
    /// 构造器调用接收器
    /// </summary>
    internal class ConstructionCallSink : SinkBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="nextSink">下一个接收器</param>
        public ConstructionCallSink(IMessageSink nextSink)
            : base(nextSink)
        { 
        }

        /// <summary>
        /// 同步处理消息
        /// </summary>
        /// <param name="msg">消息</param>
        /// <returns></returns>
        public override IMessage SyncProcessMessage(IMessage msg)
        {
            // Any message that is not a construction call passes through without handlers.
            IConstructionCallMessage call = msg as IConstructionCallMessage;
            if (call == null)
            {
                return base.SyncProcessMessage(msg);
            }
            // EnterInvoke receives a null instance here because the object has not been created
            // yet.
            CallAction action = GetAction(call);
            // If no handler is registered, the construction is forwarded without raising
            // LeaveInvoke.
            if (!AOPSetting.EnterInvoke(null, action, call))
            {
                return base.SyncProcessMessage(msg);
            }

            IMethodReturnMessage @return = base.SyncProcessMessage(call) as IMethodReturnMessage;
            // The new object, taken from the return message's ReturnValue, is given to LeaveInvoke
            // as the instance, so handlers see it only on leaving.
            AOPSetting.LeaveInvoke(@return.ReturnValue, action, call, @return);
            return @return;
        }
    }

    /// <summary>
    /// 方法调用接收器
    /// </summary>
    internal class MethodCallSink : SinkBase
    {
        /// <summary>
        /// The object this sink was created for; it is passed as the instance to both EnterInvoke
        /// and LeaveInvoke for every call through this sink.
        /// </summary>
        private MarshalByRefObject _obj;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="obj">给予远程引用的对象</param>
        /// <param name="nextSink">下一个接收器</param>
        public MethodCallSink(MarshalByRefObject obj, IMessageSink nextSink)
            : base(nextSink)
        {
            this._obj = obj;
        }

        /// <summary>
        /// 同步处理消息
        /// </summary>
        /// <param name="msg">消息</param>
        /// <returns></returns>
        public override IMessage SyncProcessMessage(IMessage msg)
        {
            IMethodCallMessage call = msg as IMethodCallMessage;
            if (call == null)
            {
                return base.SyncProcessMessage(msg);
            }
            CallAction action = GetAction(call);
            // A denied call throws from EnterInvoke here, so it never reaches the next sink.
            if (!AOPSetting.EnterInvoke(this._obj, action, call))
            {
                return base.SyncProcessMessage(msg);
            }

            // Handlers get the return message once the call has completed, and the same message
            // then goes back to the caller.
            IMethodReturnMessage @return = base.SyncProcessMessage(msg) as IMethodReturnMessage;
            AOPSetting.LeaveInvoke(this._obj, action, call, @return);
            return @return;
        }
    }
}
