using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;

namespace Garberex.AOP
{
    #region MethodCallSink

    /// <summary>
    /// 方法调用拦截器
    /// </summary>
    internal class MethodCallSink : SinkBase
    {
        private MarshalByRefObject _obj;

        /// <summary>
        /// 一个<see cref="MethodCallSink"/> 实例
        /// </summary>
        public MethodCallSink(MarshalByRefObject obj, IMessageSink nextSink)
            : base(nextSink)
        {
            _obj = obj;
        }

        /// <summary>
        /// 同步处理
        /// </summary>
        public override IMessage SyncProcessMessage(IMessage msg)
        {
            IMethodCallMessage call = msg as IMethodCallMessage;
            if (call == null) return base.SyncProcessMessage(msg);
            CallAction action = GetAction(call);
            // A call with no handlers still goes through to the object; only LeaveInvoke is
            // skipped.
            if (!AOPSetting.EnterInvoke(_obj, action, call)) return base.SyncProcessMessage(msg);
            IMethodReturnMessage returnMessage = base.SyncProcessMessage(msg) as IMethodReturnMessage;
            // _obj is the instance this sink was built for, so every handler sees the same target
            // across calls.
            AOPSetting.LeaveInvoke(_obj, action, call, returnMessage);
            return returnMessage;
        }
    }

    #endregion
}
