// NormeLor 框架（NormeLor.Frame.Core）的替身（stub）：模块初始化，宿主按优先级执行各模块的注册动作。
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeLor.Frame.Core.Modules
{
	/// <summary>
	/// 模块初始化
	/// </summary>
	public interface IModuleInitializer
	{
		IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities { get; }
	}

	/// <summary>
	/// 模块初始化基类：没有注册动作
	/// </summary>
	public abstract class ModuleInitializerBase : IModuleInitializer
	{
		public virtual IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities
		{
			get { return Enumerable.Empty<KeyValuePair<int, Action<IServiceCollection>>>(); }
		}
	}
}
