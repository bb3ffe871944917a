// NormeLor 框架（NormeLor.Frame.Core）的替身（stub）：服务基类，插件不调用其任何成员。
namespace NormeLor.Frame.Core.Services
{
	/// <summary>
	/// 服务基类
	/// </summary>
	public abstract class ServiceBase
	{
	}
}
