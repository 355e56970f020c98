/*
 * Defines the objects passed between remoting clients and servers: a serializable method
 * descriptor, a received-call bundle, the result of a call, and server-side event and method
 * records. A method descriptor carries parameter types as name strings, which are turned back into
 * Type objects on first use. A result holds either an error code or exception text under the token
 * given at construction. The server method record builds a fast invoker once, so later calls reuse
 * it instead of reflecting each time.
 */
using Garberex.DataComm.Net.Async;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Net.Sockets;
using Garberex.DataComm;
using Garberex.Dynamic.Factories;
using Garberex.Serialization;
using Garberex.DataComm.Remoting;


namespace Garberex.DataComm.Remoting
{
    public class TerminateException : System.Exception
    {
        public TerminateException(string message) : base(message) { }
    }
    public class InvalidInvokedException : System.Exception
    {
        public InvalidInvokedException() : base() { }
    }

    /// <summary>
    /// 接收的数据包
    /// </summary>
    internal class ClientRemotingArguments
    {
        public readonly RemotingArguments Arguments;
        public readonly Socket Client;
        public readonly AsyncSocketReceiveEventArgs EventArgs;
        /// <summary>
        /// Bundles the sending socket and its receive event arguments with the decoded arguments,
        /// so all three travel as one object.
        /// </summary>
        public ClientRemotingArguments(Socket client, RemotingArguments args, AsyncSocketReceiveEventArgs eventArgs)
        {
            Client = client;
            Arguments = args;
            EventArgs = eventArgs;
        }
    }

    /// <summary>
    /// 用于编组传输的方法信息
    /// </summary>
    [Serializable]
    internal class MethodSyncInfo
    {
        public int MethodIdent;
        public string MethodName;
        private string[] ParameterTypeStrings;
        [NonSerialized]
        private Type[] _ParameterTypes;

        public MethodSyncInfo() { }
        public MethodSyncInfo(int ident, string name, string[] parameterTypeStrings)
        {
            this.MethodIdent = ident;
            this.MethodName = name;
            this.ParameterTypeStrings = parameterTypeStrings;
        }
        public Type[] ParameterTypes
        {
            get
            {
                // _ParameterTypes is NonSerialized, so only the name strings cross the wire. The
                // types are resolved once, on first read, and cached afterwards. Type.GetType
                // returns null for a name it cannot resolve, so entries in the array may be null.
                if (this._ParameterTypes == null)
                {
                    this._ParameterTypes = new Type[this.ParameterTypeStrings.Length];
                    for (int i = 0; i < this.ParameterTypeStrings.Length; i++)
                    {
                        this._ParameterTypes[i] = Type.GetType(this.ParameterTypeStrings[i]);
                    }
                }
                return this._ParameterTypes;
            }
        }
    }

    /// <summary>
    /// 操作远程服务的返回结果
    /// </summary>
    public class RemotingResult
    {
        public ErrorCode ErrorCode
        {
            get { return _ErrorCode; }
            // Setting ErrorCode clears the stored exception text, and setting Exception resets the
            // code to Success, so the two setters never leave both holding a failure at once.
            set { _Exception = null; _ErrorCode = value; }
        }
        public Exception Exception
        {
            get
            {
                // A new Exception is built on every read. Stored text wins; otherwise Success
                // gives null, and any other code gives an Exception whose message is the code's
                // name.
                if (string.IsNullOrEmpty(_Exception))
                {
                    if (_ErrorCode == ErrorCode.Success) return null;
                    else return new Exception(this._ErrorCode.ToString());
                }
                else return new Exception(_Exception);
            }
            // Only the exception's ToString text is kept, so a later read returns a plain
            // Exception carrying that text rather than the original type. Assigning null clears
            // the text and leaves the code at Success.
            set { _ErrorCode = ErrorCode.Success; _Exception = (value == null) ? null : value.ToString(); }
        }
        public bool IsTerminated { get { return _IsTerminated; } set { _IsTerminated = value; } }
        /// <summary>
        /// There is no setter, so the token always stays the one passed to the constructor.
        /// </summary>
        public long Token { get { return _Token; } }
        public object Value { get { return _Value; } set { _Value = value; } }

        #region 属性字段
        private ErrorCode _ErrorCode;
        private string _Exception;
        private bool _IsTerminated;
        private long _Token;
        private object _Value;
        #endregion

        #region 构造函数

        private RemotingResult() { }
        internal RemotingResult(long token)
        {
            this._Token = token;
        }
        internal RemotingResult(long token, ErrorCode errorCode, bool isTerminate)
            : this(token)
        {
            this._ErrorCode = errorCode;
            _IsTerminated = isTerminate;
        }
        /// <summary>
        /// Convenience form that marks the result as not terminated.
        /// </summary>
        internal RemotingResult(long token, ErrorCode errorCode)
            : this(token, errorCode, false) { }
        internal RemotingResult(long token, object value)
            : this(token)
        {
            this._Value = value;
        }
        #endregion
    }
}

namespace Garberex.DataComm.Remoting.Server
{
    /// <summary>
    /// 客户端调用失败后的参数
    /// </summary>
    public class ClientFailedEventArgs : System.ExceptionEventArgs
    {
        private bool _TerminateConnection;
        /// <summary>
        /// Defaults to false until a handler sets it.
        /// </summary>
        public bool TerminateConnection { get { return _TerminateConnection; } set { _TerminateConnection = value; } }
        public ClientFailedEventArgs(System.Exception e) : base(e) { }
    }

    public class ClientInvokedEventArgs : EventArgs
    {
        private WeakReference _Return;
        public RemotingResult Result
        {
            get
            {
                // The result is held weakly, so this returns null once the result has been
                // garbage-collected; callers must check for null.
                if (_Return != null && _Return.IsAlive)
                {
                    return _Return.Target as RemotingResult;
                }
                else return null;
            }
        }
        public ClientInvokedEventArgs(RemotingResult result) { this._Return = new WeakReference(result); }
    }

    /// <summary>
    /// 服务描述信息
    /// </summary>
    internal class ContractMethodInfo
    {
        public readonly int Ident;
        public readonly MethodInfo Method;
        /// <summary>
        /// 使用ref/out参数
        /// </summary>
        public readonly bool[] RefParameters;

        /// <summary>
        /// 快速方法执行器
        /// </summary>
        public readonly DynamicMethodHandler Handler;

        internal ContractMethodInfo(int ident, MethodInfo method, bool[] refParameters, Type serviceType)
        {
            this.Ident = ident;
            this.Method = method;
            this.RefParameters = refParameters;
            // The invoker is created here for the given service type, once per method record, so
            // its setup cost is not repeated on each invocation.
            this.Handler = Garberex.Dynamic.Factories.DynamicMethodFactory.Instance.Create(method, serviceType);
        }
    }
}
