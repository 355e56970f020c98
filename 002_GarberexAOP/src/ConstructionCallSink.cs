using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;

namespace Garberex.AOP
{
    #region ConstructionCallSink

    /// <summary>
    /// 构造拦截器
    /// </summary>
    internal class ConstructionCallSink : SinkBase
    {
        /// <summary>
        /// 构造函数-初始化一个<see cref="ConstructionCallSink"/> 实例
        /// </summary>
        public ConstructionCallSink(IMessageSink nextSink)
            : base(nextSink)
        {
        }

        /// <summary>
        /// 同步处理
        /// </summary>
        public override IMessage SyncProcessMessage(IMessage msg)
        {
            IConstructionCallMessage ctorCallMessage = msg as IConstructionCallMessage;
            if (ctorCallMessage == null) return base.SyncProcessMessage(msg);
            CallAction action = GetAction(ctorCallMessage);
            // No instance exists yet, so null is passed; with no handlers the constructor still
            // runs here but LeaveInvoke is skipped.
            if (!AOPSetting.EnterInvoke(null, action, ctorCallMessage)) return base.SyncProcessMessage(msg);
            IMethodReturnMessage returnMessage = base.SyncProcessMessage(ctorCallMessage) as IMethodReturnMessage;
            // After construction the return value is the new object, so it becomes the instance
            // seen by LeaveInvoke.
            AOPSetting.LeaveInvoke(returnMessage.ReturnValue, action, ctorCallMessage, returnMessage);
            return returnMessage;
        }
    }

    #endregion
}
