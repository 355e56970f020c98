/*
 * Tracks a communication's life cycle in two long fields updated through Interlocked (a running
 * flag and a state), while subclasses do the real work in OnOpen and OnClose. Open and Close set
 * or clear the running flag first, then report progress through SwitchState, which goes to the
 * overridable OnSwitchState that stores the state and raises StateChanged. An exception thrown by
 * OnOpen becomes a Failed switch, and that switch closes the communication before listeners are
 * told. Dispose and the finalizer both go through Close, which does nothing when the communication
 * is not running.
 */
using System;
using System.Threading;

namespace Garberex.DataComm
{
    /// <summary>
    /// 表示全双工通信的类。
    /// </summary>
    public abstract class CommunicationBase : ICommunication, ICommunicationState, IDisposable
    {
        /// <summary>
        /// 表示通信状态已变更的事件。
        /// </summary>
        public event CommunicationStateEventHandler StateChanged;

        /// <summary>
        /// 获取一个值，该值指示当前通信是否正在运行。
        /// </summary>
        public virtual bool IsRunning
        {
            // The flag is a long read with Interlocked.Read, so the 64-bit read stays atomic on
            // 32-bit platforms.
            get { return Interlocked.Read(ref _IsRunning) == 1L; }
        }

        /// <summary>
        /// Gets the state of the Communicator object.
        /// </summary>
        public CommunicationState State
        {
            // The state is stored as a long so that Interlocked can update it, and it is cast back
            // to the enum here.
            get { return (CommunicationState)Interlocked.Read(ref _State); }
        }

        /// <summary>
        /// 重载此方法以在打开通信时执行相应的操作。
        /// </summary>
        protected abstract void OnOpen();
        /// <summary>
        /// 重载此方法以在关闭通信时执行相应的操作。
        /// </summary>
        protected abstract void OnClose();

        /// <summary>
        /// 打开全双工通信。
        /// </summary>
        public void Open()
        {
            if (IsRunning) return;
            // The flag is set before OnOpen runs so that a Failed switch from OnOpen can reach
            // Close, which returns early when the flag is clear.
            Interlocked.Exchange(ref _IsRunning, 1L);
            SwitchState(CommunicationState.Opening);
            try
            {
                OnOpen();
                SwitchState(CommunicationState.Opened);
            }
            catch (Exception e)
            {
                // For example, if OnOpen throws, the state becomes Failed, then Close reports
                // Closing and Closed, and only then is the Failed event raised. The stored state
                // therefore ends as Closed.
                SwitchState(e);
            }
        }
        /// <summary>
        /// 安全的关闭全双工通信。
        /// </summary>
        public void Close()
        {
            if (!IsRunning) return;
            Interlocked.Exchange(ref _IsRunning, 0L);
            SwitchState(CommunicationState.Closing);
            try
            {
                OnClose();
            }
            finally
            {
                // Closed is reported even when OnClose throws, and that exception still reaches
                // the caller.
                SwitchState(CommunicationState.Closed);
            }
        }

        /// <summary>
        /// 关闭该全双工通信。
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
        }

        /// <summary>
        /// 析构。
        /// </summary>
        ~CommunicationBase()
        {
            Close();
        }

        long _State = 0L;
        long _IsRunning = 0L;

        /// <summary>
        /// 切换通信状态。
        /// </summary>
        /// <param name="state">通信状态。</param>
        protected void SwitchState(CommunicationState state)
        {
            OnSwitchState(state, null);
        }

        /// <summary>
        /// 切换通信状态到失败状态。
        /// </summary>
        /// <param name="exception">造成通信失败的异常。</param>
        protected void SwitchState(Exception exception)
        {
            OnSwitchState(CommunicationState.Failed, exception);
        }

        /// <summary>
        /// 重载该方法以更改通信状态。
        /// </summary>
        /// <param name="state">通信状态。</param>
        /// <param name="exception">异常信息（如果通信状态不为 Failed 状态，则此参数为 null）。</param>
        protected internal virtual void OnSwitchState(CommunicationState state, Exception exception)
        {
            // The state is stored before the Failed check, so a Failed switch made while not
            // running leaves State at Failed, because Close then returns early.
            Interlocked.Exchange(ref _State, (long)state);
            // 当通信变成失败后，必须关闭通信，然后再通知。
            if (state == CommunicationState.Failed) Close();
            if (StateChanged != null)
            {
                if (state == CommunicationState.Failed)
                {
                    StateChanged(this, new CommunicationFailedStateEventArgs(exception));
                }
                else StateChanged(this, new CommunicationStateEventArgs(state));
            }
        }
    }
}
