/*
 * Base for the interception sinks: it stores the next sink in the chain and forwards to it by
 * default. Subclasses override SyncProcessMessage and use GetAction to classify each call.
 * AsyncProcessMessage is not virtual, so asynchronous messages reach the next sink without any
 * handlers.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Garberex.AOP
{
    #region SinkBase

    internal abstract class SinkBase : IMessageSink
    {
        private IMessageSink _NextSink;

        public SinkBase(IMessageSink nextSink)
        {
            _NextSink = nextSink;
        }

        /// <summary>
        /// 获取操作类型
        /// </summary>
        protected static CallAction GetAction(IMethodCallMessage call)
        {
            String name = call.MethodName;
            // Checked first, so a constructor is never classed by the tests below.
            if (name == ".ctor") return CallAction.Constructor;
            MethodBase method = call.MethodBase;
            // Field reads and writes arrive as calls to methods declared on Types.Object named
            // FieldGetter and FieldSetter.
            if (method.DeclaringType == Types.Object)
            {
                if (name == "FieldGetter") return CallAction.FieldGetter;
                if (name == "FieldSetter") return CallAction.FieldSetter;
            }
            // Only special-name methods are tested by prefix; one with no matching prefix, such as
            // an operator, falls through to InvokeMethod.
            if (method.IsSpecialName)
            {
                if (name.StartsWith("set_")) return CallAction.PropertySetter;
                if (name.StartsWith("get_")) return CallAction.PropertyGetter;
                if (name.StartsWith("add_")) return CallAction.EventAdder;
                if (name.StartsWith("remove_")) return CallAction.EventRemover;
            }
            return CallAction.InvokeMethod;
        }

        /// <summary>
        /// 异步处理指定消息
        /// </summary>
        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
        {
            // Asynchronous messages are forwarded unchanged, so EnterInvoke and LeaveInvoke are
            // not called for them.
            return _NextSink.AsyncProcessMessage(msg, replySink);
        }

        /// <summary>
        /// 同步处理指定消息
        /// </summary>
        public virtual IMessage SyncProcessMessage(IMessage msg)
        {
            return _NextSink.SyncProcessMessage(msg);
        }

        /// <summary>
        /// 获取存直接下一步
        /// </summary>
        public IMessageSink NextSink
        {
            get
            {
                return _NextSink;
            }
        }
    }

    #endregion
}
