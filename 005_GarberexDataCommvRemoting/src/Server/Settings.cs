namespace Garberex.DataComm.vRemoting.Server
{
	/// <summary> 错误类型代码。</summary>
	/// <seealso cref="Settings.SettingException"/>
	public enum ServerErrorCode
	{
		/// <summary> 请求的应用程序未找到。</summary>
		UnfoundApplication,
		/// <summary> 请求的应用程序设置已经初始化。</summary>
		SettingInitialized,
		/// <summary> 在宿主地的地址属性为空，这是禁止的。</summary>
		EmptyAttribute,
		/// <summary> 指定的端口是无效的。</summary>
		InvalidPort,
		/// <summary> 在宿主的地址属性是无效的。</summary>
		InvalidAddress,
		/// <summary> 在服务地宿主中的服务类型属性不是一个定义类型。</summary>
		InvalidType,
		/// <summary> 在服务地宿主中的合约属性只能为空或为接口类型。</summary>
		InvalidContract,
		/// <summary> 对 SingleCall 模式使用的类型没有无参数构造函数。</summary>
		InvalidConstructorWithCallMode,
		/// <summary> 试图创建不存在的实例。</summary>
		UnregisteredInstanceCreating,
		/// <summary> 试图创建 Null 实例。</summary>
		NullInstanceCreating
	}
}

namespace Garberex.DataComm.vRemoting.Server.Settings
{
	/// <summary> 标识服务号组服务的获取模式。</summary>
	public enum InstanceRegisterMode
	{
		/// <summary> 指定每次请求服务时都会实例化一个服务类型的新实例。这将使用户创建自定义实例，创建速度最慢。由于宿主采用多线程模式，所以使用此获取模式时服务类的同步机制变得至关重要。</summary>
		Default = 0,
		/// <summary> 指定客户端发送第一次请求时实例化一个服务类型的新实例，此过程对于同一个客户端是线程安全的，当客户端请求次服务时，则使用第一次服务请求已经实例化的对象。</summary>
		Call = 1,
		/// <summary> 指定在程序第一次引用对应类型时实例化一个服务类型的新实例，此过程是线程安全的，所有客户使用的实例都是同一个。</summary>
		Global = 2,
		/// <summary> 指定客户端激活委托自定义此实例的方式。当客户端请求服务时触发 <see cref="ServiceSetting.InstanceCreating"/> 的订阅事件，需要用户将自定义的实例赋值给 InstanceCreatingEventArgs 参数的 Instance 成员。</summary>
		Custom = 3
	}
}
