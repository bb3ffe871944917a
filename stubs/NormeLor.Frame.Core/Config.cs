// NormeLor.Service.Plugin.Config 的替身（stub）：按路径读取应用目录下的 JSON 配置。
using NormeLor.Frame.Core.Common.Helper;

namespace NormeLor.Service.Plugin.Config
{
	/// <summary>
	/// 配置服务
	/// </summary>
	public interface IConfigServerice
	{
		T ReadConfig<T>(string path);
	}

	/// <summary>
	/// 读取 JSON 配置文件
	/// </summary>
	public class ConfigServerice : IConfigServerice
	{
		public T ReadConfig<T>(string path)
		{
			return new ConfigHelper().Reader<T>(path);
		}
	}
}
