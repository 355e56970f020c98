using System;

namespace Garberex.DataComm
{
    /// <summary>
    /// 通讯状态。
    /// </summary>
    public enum CommunicationState : long
    {
        /// <summary>
        /// 表示通讯连接或监听处于关闭状态。
        /// </summary>
        Closed = 0,
        /// <summary>
        /// 表示通讯连接或监听处于正在打开的状态。
        /// </summary>
        Opening = 1,
        /// <summary>
        /// 表示通讯连接或监听处于已打开的状态。
        /// </summary>
        Opened = 2,
        /// <summary>
        /// 表示通讯连接或监听处于正在关闭的状态。
        /// </summary>
        Closing = 3,
        /// <summary>
        /// 表示通讯连接或监听处于错误状态。
        /// </summary>
        Failed = 4
    }
    
    /// <summary>
    /// 通讯状态改变事件。
    /// </summary>
    public delegate void CommunicationStateEventHandler(object sender, CommunicationStateEventArgs e);

    /// <summary>
    /// 定义通讯的约定。
    /// </summary>
    public interface ICommunication : ICommunicationState, IDisposable
    {
        /// <summary>
        /// 打开通讯连接或监听。
        /// </summary>
        void Open();
        /// <summary>
        /// 关闭通讯连接或监听。
        /// </summary>
        void Close();
    }

    /// <summary>
    /// 定义通讯状态的约定。
    /// </summary>
    public interface ICommunicationState
    {
        /// <summary>
        /// 当通讯状态改变时发生。
        /// </summary>
        event CommunicationStateEventHandler StateChanged;
        /// <summary>
        /// 获取当前的通讯状态。
        /// </summary>
        CommunicationState State { get; }
    }
}
