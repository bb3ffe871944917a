using NormeLor.Frame.Core.Common.Model;
using NormeLor.Plugin.Models.WeiXin;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Mp
{
	/// <summary>
	/// 微信AccessToken-第三方实现接口
	/// </summary>
	public interface IWeiXinTokenService
	{

		WeiXinTokenConfig ReadConfig();


		/// <summary>
		/// 获取AccessToken 优先redis
		/// </summary>
		/// <returns></returns>
		Task<ResultBaseModel> ShowAccessTokenRedisAsync();


		/// <summary>
		/// 获取AccessToken 优先redis
		/// </summary>
		/// <param name="AppId"></param>
		/// <param name="Appsecret"></param>
		/// <returns></returns>
		Task<ResultBaseModel> ShowAccessTokenRedisAsync(string AppId = "", string Appsecret = "");

		/// <summary>
		/// 获取AccessToken 直接请求微信获取
		/// </summary>
		/// <param name="AppId"></param>
		/// <param name="Appsecret"></param>
		/// <returns></returns>
		ResultBaseModel ShowAccessToken(string AppId = "", string Appsecret = "");

		/// <summary>
		/// 获取 Ticket
		/// </summary>
		/// <returns></returns>
		ResultBaseModel ShowJsapiTicket(string accessToken = "");

		/// <summary>
		/// 获取卡卷 Ticket
		/// </summary>
		/// <returns></returns>
		ResultBaseModel ShowCardTicket(string accessToken = "");

		/// <summary>
		/// 获取微信页面token缓存
		/// </summary>
		/// <returns></returns>
		Task<WeiXinWebToken> ShowWebTokenCacheAsync(WebTokenType TokenType);
	}
}
