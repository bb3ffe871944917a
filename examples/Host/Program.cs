/*
 * Starts the WeiXin plugin services as the NormeLor host would, calls one of them chosen by the
 * first command-line argument, and prints the result as JSON. BuildServices registers logging, the
 * Redis cache and the given config service, then applies the plugin ModuleInitializer's
 * registrations. Main resolves four services from that provider and passes the remaining arguments
 * to them by position.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Plugin.Models.WeiXin;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using NormeLor.Service.Plugin.WeiXin.Mp;
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace NormeLor.Examples.Host
{
	/// <summary>
	/// 示例宿主：如 NormeLor 宿主一样启动插件，按命令调用一个方法，以 JSON 打印结果
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// 宿主交给插件的日志、缓存与配置服务，再按优先级执行 ModuleInitializer 的注册动作
		/// </summary>
		public static ServiceProvider BuildServices(IConfigServerice configServerice)
		{
			var services = new ServiceCollection();
			services.AddLogging(builder => builder.AddConsole());
			services.AddSingleton<IRedisCachesService, RedisCachesService>();
			services.AddSingleton(configServerice);
			// Keys run in ascending order. The container resolves a single service to its last
			// registration, so a module action can replace the cache or config service above, and
			// higher keys override lower ones.
			foreach (var action in new ModuleInitializer().ConfigureServicesActionsByPriorities.OrderBy(action => action.Key))
			{
				action.Value(services);
			}
			return services.BuildServiceProvider();
		}

		public static async Task Main(string[] args)
		{
			using var provider = BuildServices(new ConfigServerice());
			var token = provider.GetRequiredService<IWeiXinTokenService>();
			var jsSdk = provider.GetRequiredService<IWeiXinJsSdkService>();
			var pay = provider.GetRequiredService<IWeiXinPayService>();
			var user = provider.GetRequiredService<IWeiXinUserInfoService>();
			// True only if the last argument is exactly "day", as in decrypt-aes <cipher> day;
			// reading it needs at least one argument.
			var day = args[^1] == "day";
			// With no default arm, an unknown command throws SwitchExpressionException; order
			// takes appid, mch_id, pay API, notify URL, openid, trade number and an integer fee as
			// arguments one to seven.
			object result = args[0] switch
			{
				"token" => args.Length > 1 ? await token.ShowAccessTokenRedisAsync(args[1], args[2]) : await token.ShowAccessTokenRedisAsync(),
				"ticket" => token.ShowJsapiTicket(args[1]),
				"cardticket" => token.ShowCardTicket(args[1]),
				"webtoken" => await token.ShowWebTokenCacheAsync(Enum.Parse<WebTokenType>(args[1])),
				"jssdk" => await jsSdk.ShowJsSdkAsync(args[1], args.Length > 2 ? args[2] : ""),
				"order" => pay.CreatUnifiedorder(
					new WxPayModel { Openid = args[5], OutTradeNo = args[6], TotalFee = int.Parse(args[7]), TradeType = "JSAPI" },
					new WxPayInfo { Appid = args[1], MchId = args[2], PayApi = args[3], NotifyUrl = args[4] }),
				"payconfig" => pay.ShowPayConfig(args[3], new WxPayInfo { Appid = args[1], PayApi = args[2] }),
				"notify" => await pay.CheckPayRequestAsync(File.ReadAllText(args[2]), new WxPayInfo { PayApi = args[1] }),
				"authurl" => user.OauthAuthorizeUrl(args[1], args[2], args.Length > 3 ? args[3] : "snsapi_base"),
				"openid" => user.OauthOpenId(args[1], args[2], args[3]),
				"userinfo" => user.OauthUserInfo(args[1], args[2], args[3]),
				"decrypt-userinfo" => user.DecryptUserInfo(new ReceiptEncryptModel { Encrypt = args[1], Sign = args[2] }, day),
				"decrypt-openid" => user.DecryptOpenId(new ReceiptEncryptModel { Encrypt = args[1], Sign = args[2] }, day),
				"decrypt-aes" => user.DecryptAesOpenId(args[1], day)
			};
			Console.WriteLine(JsonSerializer.Serialize(result, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		}
	}
}
