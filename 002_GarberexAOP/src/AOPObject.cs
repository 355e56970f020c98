using System;
namespace Garberex.AOP
{
    #region AOPObject

    /// <summary>
    /// AOP对象
    /// </summary>
    [AOP.AOP]
    public abstract class AOPObject : ContextBoundObject
    {
        /// <summary>
        /// 初始化 <see cref="AOPObject"/> 类的新实例
        /// </summary>
        public AOPObject()
        {
        }
    }

    #endregion
}
