namespace Garberex.AOP
{
    #region ISinkHandler

    /// <summary>
    /// 表示AOP处理器接口
    /// </summary>
    public interface IAOPHandler
    {
        /// <summary>
        /// 进入调用
        /// </summary>
        /// <param name="msg">进入调用消息</param>
        void EnterInvoke(EnterInvokeMessage msg);

        /// <summary>
        /// 离开调用
        /// </summary>
        /// <param name="msg">离开调用消息</param>
        void LeaveInvoke(LeaveInvokeMessage msg);
    }

    /// <summary>
    /// 调用操作
    /// </summary>
    public enum CallAction
    {
        /// <summary>
        /// This is the fallback for anything GetAction cannot classify more precisely.
        /// </summary>
        InvokeMethod,

        Constructor,

        /// <summary>
        /// The field actions come from Object.FieldSetter and FieldGetter calls, not from member
        /// names on the class.
        /// </summary>
        FieldSetter,

        FieldGetter,

        PropertySetter,

        PropertyGetter,

        EventAdder,

        EventRemover
    }

    #endregion
}
