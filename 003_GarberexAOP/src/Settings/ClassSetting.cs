namespace Garberex.AOP.Settings
{
    /// <summary>
    /// AOP的类设置
    /// </summary>
    internal class ClassSetting
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ClassSetting()
        { 
        }
    }

    /// <summary>
    /// 处理器对象的实例模式
    /// </summary>
    public enum HandlerObjectMode
    {
        /// <summary>
        /// 单次实例
        /// </summary>
        SingleCall = 0,
        /// <summary>
        /// 单实例
        /// </summary>
        Singleton = 1
    }
}
