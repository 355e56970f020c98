/*
 * Event arguments that pass a communication state to handlers. The failed variant fixes the state
 * to Failed and also carries the exception behind it. Each class's ToString reports either the
 * state name or the exception text.
 */
using System;

namespace Garberex.DataComm
{
    /// <summary>
    /// 通迅对象的状态
    /// </summary>
    public class CommunicationStateEventArgs : EventArgs
    {
        private CommunicationState _State;
        /// <summary>
        /// 状态
        /// </summary>
        public CommunicationState State
        {
            get { return _State; }
        }

        /// <summary>
        /// 通迅对象的状态
        /// </summary>
        /// <param name="state">状态</param>
        public CommunicationStateEventArgs(CommunicationState state)
        {
            // The state is stored as given and never changes, since the property has no setter.
            _State = state;
        }

        public override string ToString()
        {
            return _State.ToString();
        }
    }



    /// <summary>
    /// 通迅对象的失败状态
    /// </summary>
    public class CommunicationFailedStateEventArgs : CommunicationStateEventArgs
    {
        private Exception _Exception;
        /// <summary>
        /// Exception
        /// </summary>
        public Exception Exception
        {
            get { return _Exception; }
        }

        /// <summary>
        /// 通迅对象的失败状态
        /// </summary>
        /// <param name="exception">服务器异常</param>
        public CommunicationFailedStateEventArgs(Exception exception)
            : base(CommunicationState.Failed)
        {
            _Exception = exception;
        }

        /// <summary>
        ///  服务器异常消息
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Overrides the base, so a failed state prints the full exception text instead of the
            // word Failed.
            return _Exception.ToString();
        }
    }
}
