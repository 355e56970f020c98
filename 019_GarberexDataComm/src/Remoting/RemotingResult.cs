/*
 * Reply to one request, matched to it by token. A failure is carried either as an ErrorCode or as
 * an exception message string. Setting one clears the other, and the Exception getter builds a
 * plain Exception from whichever is set. IsTerminated tells the client to close the connection
 * after this reply.
 */
using System;

namespace Garberex.DataComm.Remoting
{
    /// <summary>
    /// 远程调用的返回结果。
    /// </summary>
    public class RemotingResult
    {
        private ErrorCode _ErrorCode;
        /// <summary>
        /// 获取或设置导致远程调用失败的错误代码。
        /// </summary>
        public ErrorCode ErrorCode
        {
            get { return _ErrorCode; }
            set
            {
                // Dropping the message lets the code show through the Exception getter.
                _Exception = null;
                _ErrorCode = value;
            }
        }

        private String _Exception;
        /// <summary>
        /// 获取或设置导致远程调用失败的异常。
        /// </summary>
        public Exception Exception
        {
            get
            {
                // A message takes precedence over the code; with no message and code Success there
                // is no error, and any other code becomes an exception whose message is the code's
                // name.
                if (String.IsNullOrEmpty(_Exception))
                    return _ErrorCode == ErrorCode.Success ? null : new Exception(_ErrorCode.ToString());
                else
                    return new Exception(_Exception);
            }
            set
            {
                // Resets the code, so assigning null means success.
                _ErrorCode = ErrorCode.Success;
                if (value == null)
                    _Exception = null;
                else
                    _Exception = value.Message;
            }
        }

        private bool _IsTerminated;
        /// <summary>
        /// 获取或设置一个值，指示该远程调用是否已导致客户端与服务端的连接中断。
        /// </summary>
        public bool IsTerminated
        {
            get { return _IsTerminated; }
            set { _IsTerminated = value; }
        }

        private long _Token;
        /// <summary>
        /// 获取唯一的请求标记。
        /// </summary>
        public long Token
        {
            get { return _Token; }
        }

        private object _Value;
        /// <summary>
        /// 获取或设置执行方法后的返回值。
        /// </summary>
        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// 初始化 RemotingResult 类的新实例。
        /// </summary>
        private RemotingResult() { }
        //-------------------------------------------------------------
        /// <summary>
        /// 初始化 RemotingResult 类的新实例。
        /// </summary>
        /// <param name="token">请求的验证标记。</param>
        internal RemotingResult(Int64 token)
        {
            _Token = token;
        }
        /// <summary>
        /// 初始化 RemotingResult 类的新实例。
        /// </summary>
        /// <param name="token">请求的验证标记。</param>
        /// <param name="errorCode">导致远程方法调用失败的错误代码。</param>
        /// <param name="isTerminate">一个值指示导致远程方法调用失败的异常是否同时导致客户端与服务端的连接中断。</param>
        internal RemotingResult(Int64 token, ErrorCode errorCode, Boolean isTerminate)
            : this(token)
        {
            // Error result; IsTerminated decides whether the client closes the connection after
            // throwing.
            _ErrorCode = errorCode;
            _IsTerminated = isTerminate;
        }
        /// <summary>
        /// 初始化 RemotingResult 类的新实例。
        /// </summary>
        /// <param name="token">请求的验证标记。</param>
        /// <param name="errorCode">导致远程方法调用失败的错误代码。</param>
        internal RemotingResult(Int64 token, ErrorCode errorCode)
            : this(token, errorCode, false)
        { }

        /// <summary>
        /// 初始化 RemotingResult 类的新实例。
        /// </summary>
        /// <param name="token">请求的验证标记。</param>
        /// <param name="value">返回值。</param>
        internal RemotingResult(Int64 token, Object value)
            : this(token)
        {
            // Success result; ErrorCode stays at its default value.
            _Value = value;
        }
    }
}
