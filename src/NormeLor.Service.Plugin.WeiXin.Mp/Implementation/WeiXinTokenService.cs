/*
 * Supplies WeChat access tokens, jsapi tickets and card tickets, either straight from the WeChat
 * API with app credentials or from a separate token site set in config/WeiXinMpToken.json. Each
 * Show* method takes the token-site path when Config.IsWebToken is set or its credential argument
 * is empty; otherwise it calls the WeChat endpoint. Results come back as ResultBaseModel, with the
 * token in Code and its lifetime in seconds in Id. Two Redis caches sit on top:
 * ShowAccessTokenRedisAsync, keyed by app id, and ShowWebTokenCacheAsync, keyed by token type,
 * which the JS-SDK service reads.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Extensions;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Plugin.Models.WeiXin;
using NormeLor.Service.Plugin.Caches;
using Senparc.Weixin.MP.Entities;
using Senparc.Weixin.MP.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeLor.Service.Plugin.WeiXin.Mp.Implementation
{
	/// <summary>
	/// 微信AccessToken
	/// </summary>
	public class WeiXinTokenService : ServiceBase, IWeiXinTokenService
	{
		/// <summary>
		/// Read once in the constructor; a failed read leaves a default WeiXinTokenConfig instead
		/// of throwing.
		/// </summary>
		readonly WeiXinTokenConfig Config;

		readonly IRedisCachesService redisCachesService;

		private readonly ILogger _logger;

		/// <summary>
		/// 微信AccessToken
		/// </summary>
		/// <param name="loggerFactory"></param>
		/// <param name="_redisCachesService"></param>
		public WeiXinTokenService(ILoggerFactory loggerFactory,
			IRedisCachesService _redisCachesService)
		{
			redisCachesService = _redisCachesService;
			_logger = loggerFactory.CreateLogger<WeiXinTokenService>();

			Config = ReadConfig();

		}
		/// <summary>
		/// Public, and also called again by the parameterless ShowAccessTokenRedisAsync, so that
		/// path rereads the file on every call.
		/// </summary>
		public WeiXinTokenConfig ReadConfig()
		{
			var url = "config/WeiXinMpToken.json";
			var helper = new ConfigHelper();
			var config = new WeiXinTokenConfig();
			try
			{
				config = helper.Reader<WeiXinTokenConfig>(url);
			}
			catch
			{

			}
			return config;
		}

		#region AccessToken
		public async Task<ResultBaseModel> ShowAccessTokenRedisAsync()
		{
			// Reads the file afresh instead of using the Config field.
			var config = ReadConfig();
			return await ShowAccessTokenRedisAsync(config.AppId, config.Appsecret);
		}

		public async Task<ResultBaseModel> ShowAccessTokenRedisAsync(string AppId = "", string Appsecret = "")
		{
			// The cache key includes AppId, so each app gets its own entry; every call with an
			// empty AppId shares a single entry.
			var key = $"ShowAccessTokenMp-{AppId}";
			var result = await redisCachesService.StringGetAsync<ResultBaseModel>(key);
			// Only successful results are stored; a failure is returned uncached and is fetched
			// again on the next call.
			if (result == null)
			{
				result = ShowAccessToken(AppId, Appsecret);
				if (result.Success)
				{
					// The expiry is five less than the reported lifetime, e.g. 7200 becomes 7195,
					// so the cached token lapses before WeChat's does.
					await redisCachesService.StringAddAsync(key, result, result.Id - 5);
				}
			}
			return result;
		}
		/// <summary>
		/// AccessToken
		/// </summary>
		/// <param name="AppId"></param>
		/// <param name="Appsecret"></param>
		/// <returns></returns>
		public ResultBaseModel ShowAccessToken(string AppId = "", string Appsecret = "")
		{
			var result = new ResultBaseModel();
			// An empty AppId or Appsecret falls back to the token site even when IsWebToken is
			// false.
			if (Config.IsWebToken || string.IsNullOrEmpty(AppId) || string.IsNullOrEmpty(Appsecret))
			{
				result = WebToken(WebTokenType.AccessToken);
			}
			else
			{
				result = AccessToken(AppId, Appsecret);
			}
			return result;
		}

		/// <summary>
		/// JsapiTicket
		/// </summary>
		/// <param name="accessToken"></param>
		/// <returns></returns>
		public ResultBaseModel ShowJsapiTicket(string accessToken = "")
		{
			var result = new ResultBaseModel();
			if (Config.IsWebToken || string.IsNullOrEmpty(accessToken))
			{
				result = WebToken(WebTokenType.JsapiTicket);
			}
			else
			{
				result = JsapiTicket(accessToken);
			}
			return result;
		}
		/// <summary>
		/// CardTicket
		/// </summary>
		/// <param name="accessToken"></param>
		/// <returns></returns>
		public ResultBaseModel ShowCardTicket(string accessToken = "")
		{
			var result = new ResultBaseModel();
			if (Config.IsWebToken || string.IsNullOrEmpty(accessToken))
			{
				result = WebToken(WebTokenType.CardTicket);
			}
			else
			{
				result = CardTicket(accessToken);
			}
			return result;
		}

		/// <summary>
		/// WebToken
		/// </summary>
		/// <param name="TokenType"></param>
		/// <returns></returns>
		ResultBaseModel WebToken(WebTokenType TokenType)
		{
			var result = new ResultBaseModel();

			// Ticks holds the current local time and is sent inside the encrypted payload.
			var model = new WebTokenModel() { Ticks = DateTime.Now.Ticks };
			var url = Config.WebTokenSite;
			var key = "";
			// Each type picks its own key, encryption secret and URL suffix appended to
			// WebTokenSite, e.g. a site ending in "/" plus "JsapiTicket/".
			switch (TokenType)
			{
				case WebTokenType.AccessToken:
					model.Key = Config.AccessKey;
					key = Config.AccessEncrypt;
					url += "AccessToken/";
					break;
				case WebTokenType.JsapiTicket:
					model.Key = Config.JsapiKey;
					key = Config.JsapiEncrypt;
					url += "JsapiTicket/";
					break;
				case WebTokenType.CardTicket:
					model.Key = Config.CardKey;
					key = Config.CardEncrypt;
					url += "CardTicket/";
					break;
			}
			// A token type that no case matches leaves key empty and ends up here, as does any
			// missing configuration value.
			if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(model.Key))
			{
				result.Code = "000000";
				result.Msg = "未正确配置参数";
				return result;
			}
			//加密
			var entity = EncryptServerHelper.ShowEncrypt(model, key);
			var dict = new Dictionary<string, string>() {
				{"Encrypt",entity.Encrypt},
				{"Sign",entity.Sign}
			};
			//格式化下
			var postdata = dict.ToOrderString();
			// The site's reply must deserialize to WebTokenEntity. Token goes to Code and Seconds
			// to Id, the same shape that AccessToken and JsapiTicket return.
			var res = WebBaseTHelper.HttpClientPost<WebTokenEntity>(url, postdata);
			if (res.Success)
			{
				result.Code = res.Value.Token;
				result.Id = res.Value.Seconds;
				result.Success = true;
			}
			else
			{
				result.Msg = res.Msg;
				result.Code = res.Code;
			}
			return result;
		}

		/// <summary>
		///获取AccessToken
		/// </summary>
		/// <param name="AppId"></param>
		/// <param name="Appsecret"></param>
		/// <returns></returns>
		ResultBaseModel AccessToken(string AppId, string Appsecret)
		{
			var result = new ResultBaseModel();
			// The HTTP call can succeed while WeChat still returns an error body. That case shows
			// up as an empty access_token: errmsg is copied to Msg and Success stays false.
			var AccessTokenEntityResult = WebBaseTHelper.HttpClientGet<AccessTokenResult>($"https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid={AppId}&secret={Appsecret}");
			if (AccessTokenEntityResult.Success)
			{
				if (!string.IsNullOrEmpty(AccessTokenEntityResult.Value.access_token))
				{
					result.Code = AccessTokenEntityResult.Value.access_token;
					result.Id = AccessTokenEntityResult.Value.expires_in;
					result.Success = true;
				}
				else
				{
					result.Msg = AccessTokenEntityResult.Value.errmsg;
				}
			}
			else
			{
				result.Msg = AccessTokenEntityResult.Msg;
				result.Code = AccessTokenEntityResult.Code;
			}
			return result;
		}

		/// <summary>
		///获取JsapiTicket
		/// </summary>
		/// <param name="accessToken"></param>
		/// <returns></returns>
		ResultBaseModel JsapiTicket(string accessToken)
		{
			var result = new ResultBaseModel();
			var JsApiTicketResult = WebBaseTHelper.HttpClientGet<JsApiTicketResult>($"https://api.weixin.qq.com/cgi-bin/ticket/getticket?access_token={accessToken}&type=jsapi");
			if (JsApiTicketResult.Success)
			{
				if (!string.IsNullOrEmpty(JsApiTicketResult.Value.ticket))
				{
					result.Code = JsApiTicketResult.Value.ticket;
					result.Id = JsApiTicketResult.Value.expires_in;
					result.Msg = DateTime.Now.AddMilliseconds(JsApiTicketResult.Value.expires_in).ToString();
					result.Success = true;
				}
				else
				{
					result.Msg = JsApiTicketResult.Value.errmsg;
				}
			}
			else
			{
				result.Msg = JsApiTicketResult.Msg;
				result.Code = JsApiTicketResult.Code;
			}
			return result;
		}

		/// <summary>
		///获取CardTicket
		/// </summary>
		/// <param name="accessToken"></param>
		/// <returns></returns>
		ResultBaseModel CardTicket(string accessToken)
		{
			var result = new ResultBaseModel();
			var JsApiTicketResult = WebBaseTHelper.HttpClientGet<JsApiTicketResult>($"https://api.weixin.qq.com/cgi-bin/ticket/getticket?access_token={accessToken}&type=wx_card");
			if (JsApiTicketResult.Success)
			{
				if (!string.IsNullOrEmpty(JsApiTicketResult.Value.ticket))
				{
					result.Code = JsApiTicketResult.Value.ticket;
					result.Id = JsApiTicketResult.Value.expires_in;
					result.Success = true;
				}
				else
				{
					result.Msg = JsApiTicketResult.Value.errmsg;
				}
			}
			else
			{
				result.Msg = JsApiTicketResult.Msg;
				result.Code = JsApiTicketResult.Code;
			}
			return result;
		}

		#endregion
		/// <summary>
		/// 服务端检查
		/// </summary>
		/// <param name="TokenType"></param>
		/// <returns></returns>
		public async Task<WeiXinWebToken> ShowWebTokenCacheAsync(WebTokenType TokenType)
		{
			// There is one cache entry per WebTokenType, keyed by the type's integer value.
			var key = $"WeiXinTokenServiceShwoTokenEntity_Web_{(int)TokenType}";
			var result = await redisCachesService.StringGetAsync<WeiXinWebToken>(key, new WeiXinWebToken());
			// A cached entry is reused only if it succeeded and its EndTime is still in the
			// future; the null checks cover a missing entry.
			if ((result?.Success ?? false) && result?.EndTime > DateTime.Now)
			{
				return result;
			}


			result = new WeiXinWebToken();
			var model = new ResultBaseModel();
			switch (TokenType)
			{
				case WebTokenType.AccessToken:
					// These parameterless calls pass empty credentials, so they always go through
					// WebToken to the token site.
					model = ShowAccessToken();
					break;
				case WebTokenType.JsapiTicket:
					model = ShowJsapiTicket();
					break;
				case WebTokenType.CardTicket:
					model = ShowCardTicket();
					break;
				default:
					// An unknown type leaves model unsuccessful, and it is logged below.
					break;
			}
			if (model.Success)
			{
				// EndTime and the Redis expiry both take off two seconds, e.g. a 7200-second
				// ticket stays valid until now plus 7198 seconds.
				result.EndTime = DateTime.Now.AddSeconds((model.Id - 2));
				result.Token = model.Code;
				result.Success = true;

				await redisCachesService.StringAddAsync(key, result, model.Id - 2);
			}
			else
			{
				// Failures are not cached, so the next call asks the token site again; the
				// returned result has Success false and no token.
				_logger.LogError($"ShwoWebTokenEntity;{TokenType} Token:{StringHelper.Serialize(model)}");
			}
			return result;
		}

	}
}
