/*
 * Registers four WeChat official-account services in the dependency container, at priority 20600.
 * Each one is transient, so every resolution builds a new instance, and the token and JS-SDK
 * services reread their JSON config each time.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Frame.Core.Modules;
using NormeLor.Service.Plugin.WeiXin.Mp.Implementation;
using System;
using System.Collections.Generic;

namespace NormeLor.Service.Plugin.WeiXin.Mp
{
	public class ModuleInitializer : ModuleInitializerBase, IModuleInitializer
	{
		public override IEnumerable<KeyValuePair<int, Action<IServiceCollection>>> ConfigureServicesActionsByPriorities
		{
			get
			{
				// The key is the priority under which AddCoreServices runs among the framework's
				// module registrations.
				return new Dictionary<int, Action<IServiceCollection>>()
				{
					[20600] = AddCoreServices
				};
			}
		}

		private void AddCoreServices(IServiceCollection services)
		{
			services.AddTransient<IWeiXinTokenService, WeiXinTokenService>();
			services.AddTransient<IWeiXinPayService, WeiXinPayService>();
			services.AddTransient<IWeiXinUserInfoService, WeiXinUserInfoService>();
			services.AddTransient<IWeiXinJsSdkService, WeiXinJsSdkService>();
		}
	}
}
