/*
 * Instance modes an AOPHandlerSetting can hold, chosen by its Mode attribute.
 */
namespace Garberex.AOP.Settings
{
    /// <summary>
    /// 定义拦截器实现方式的枚举值列表
    /// </summary>
    public enum HandlerObjectMode
    {
        SingleCall,
        Singleton
    }
}
