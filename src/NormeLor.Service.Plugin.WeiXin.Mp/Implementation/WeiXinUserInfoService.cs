/*
 * Resolves a WeChat user's identity in one of two ways: by decrypting an encrypted payload sent by
 * the client with salts from configuration, or through the WeChat OAuth2 code exchange over HTTP.
 * Settings are read once in the constructor and shared by all methods. When IsAuthorize is set,
 * the three decrypt methods and OauthAuthorizeUrl return fixed configured values without doing any
 * work. When input is missing or decrypts to nothing, the decrypt methods put AuthorizeLoginUrl
 * into OpenId and leave Success unset, so the caller can redirect to that URL. OauthUserInfo
 * chains AuthorizationCode and then AuthorizationInfo.
 */
using Microsoft.Extensions.Logging;
using NormeLor.Frame.Core.Common.Helper;
using NormeLor.Frame.Core.Common.Model;
using NormeLor.Frame.Core.Services;
using NormeLor.Plugin.Models.WeiXin;
using NormeLor.Service.Plugin.Caches;
using NormeLor.Service.Plugin.Config;
using Senparc.Weixin.MP.AdvancedAPIs.OAuth;
using System;

namespace NormeLor.Service.Plugin.WeiXin.Mp.Implementation
{
	/// <summary>
	/// 微信用户服务实现
	/// </summary>
	public class WeiXinUserInfoService : ServiceBase, IWeiXinUserInfoService
	{
		/// <summary>
		/// Settings from config/WeiXinMp.json. The field is readonly, so the constructor is the
		/// only place it is assigned.
		/// </summary>
		private readonly WeiXinUserInfoConfig Config;
		private readonly IRedisCachesService redisCachesService;
		private readonly IConfigServerice configServerice;
		private readonly ILogger _logger;
		public WeiXinUserInfoService(ILoggerFactory loggerFactory, IRedisCachesService _redisCachesService, IConfigServerice _configServerice)
		{
			redisCachesService = _redisCachesService;
			_logger = loggerFactory.CreateLogger<WeiXinUserInfoService>();
			configServerice = _configServerice;
			if (Config == null)
			{
				Config = configServerice.ReadConfig<WeiXinUserInfoConfig>("config/WeiXinMp.json");
			}
		}
		/// <summary>
		/// 获取配置
		/// </summary>
		/// <returns></returns>
		public WeiXinUserInfoConfig ReadConfig()
		{
			return Config;
		}
		/// <summary>
		/// 解密微信用户信息
		/// </summary>
		/// <param name="openModel">开放传输加密模型</param>
		/// <param name="isEncryptDay">每天更新一次salt为日期加密</param>
		/// <returns></returns>
		public WxUserInfo DecryptUserInfo(ReceiptEncryptModel openModel, bool isEncryptDay = false)
		{
			var result = new WxUserInfo();
			// Bypass mode: returns the configured identity with Success true and never reads
			// openModel.
			if (Config.IsAuthorize)
			{
				result.OpenId = Config.AuthorizeOpenId;
				result.Headimgurl = Config.AuthorizeHeadimgurl;
				result.Nickname = Config.AuthorizeNickname;
				result.Unionid = Config.AuthorizeUnionid;
				result.Success = true;
				return result;
			}
			// Both Sign and Encrypt are needed to decrypt. Without them, the login URL travels in
			// OpenId and Success is left unset.
			if (openModel == null || string.IsNullOrEmpty(openModel.Sign) || string.IsNullOrEmpty(openModel.Encrypt))
			{
				result.OpenId = Config.AuthorizeLoginUrl;
				return result;
			}
			var salt = Config.InfoEncrypt;
			// The salt is the local date as yyyy-MM-dd followed by InfoEncrypt. It changes at
			// local midnight, so the payload must have been built with the same day's date.
			if (isEncryptDay)
			{
				salt = DateTime.Now.Date.ToString("yyyy-MM-dd") + Config.InfoEncrypt;
			}
			// The helper's result replaces the whole object. An empty OpenId afterwards counts as
			// a failed decryption.
			result = EncryptServerHelper.ResultEncrypt<WxUserInfo>(openModel, salt);
			if (string.IsNullOrEmpty(result.OpenId))
			{
				result.OpenId = Config.AuthorizeLoginUrl;
				return result;
			}
			// Removes any double quotes, so a decrypted value of "abc" in quotes becomes abc.
			result.OpenId = result.OpenId.Replace("\"", "");
			result.Success = true;
			return result;
		}
		/// <summary>
		/// 解密OpenId
		/// </summary>
		/// <param name="openModel">开放传输加密模型</param>
		/// <param name="isEncryptDay">每天更新一次salt为日期加密</param>
		/// <returns></returns>
		public WxUserOpenId DecryptOpenId(ReceiptEncryptModel openModel, bool isEncryptDay = false)
		{
			var result = new WxUserOpenId();
			if (Config.IsAuthorize)
			{
				result.Success = true;
				result.OpenId = Config.AuthorizeOpenId;
				return result;
			}
			if (openModel == null || string.IsNullOrEmpty(openModel.Sign) || string.IsNullOrEmpty(openModel.Encrypt))
			{
				result.OpenId = Config.AuthorizeLoginUrl;
				return result;
			}
			var salt = Config.OpenidEncrypt;
			if (isEncryptDay)
			{
				salt = DateTime.Now.Date.ToString("yyyy-MM-dd") + Config.OpenidEncrypt;
			}
			// Same flow as DecryptUserInfo, but the payload decrypts to a bare string and uses
			// OpenidEncrypt as the base salt.
			result.OpenId = EncryptServerHelper.ResultEncrypt<string>(openModel, salt);
			if (string.IsNullOrEmpty(result.OpenId))
			{
				result.OpenId = Config.AuthorizeLoginUrl;
				return result;
			}
			result.OpenId = result.OpenId.Replace("\"", "");
			result.Success = true;
			return result;
		}
		/// <summary>
		/// 解密OpenId
		/// </summary>
		/// <param name="cipherText"></param>
		/// <param name="isEncryptDay">每天更新一次salt为日期加密</param>
		/// <returns></returns>
		public WxUserOpenId DecryptAesOpenId(string cipherText, bool isEncryptDay = false)
		{
			var result = new WxUserOpenId();
			if (Config.IsAuthorize)
			{
				result.Success = true;
				result.OpenId = Config.AuthorizeOpenId;
				result.Msg = "IsAuthorize";
				return result;
			}
			// OpenidEncrypt is the decryption key, so an empty setting is treated like missing
			// input.
			if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(Config.OpenidEncrypt))
			{
				result.OpenId = Config.AuthorizeLoginUrl;
				return result;
			}
			var salt = Config.OpenidEncrypt;
			result.OpenId = SafeSecurityHelper.DecryptAesGcm(cipherText, salt, 24);
			if (string.IsNullOrEmpty(result.OpenId))
			{
				result.OpenId = Config.AuthorizeLoginUrl;
				return result;
			}
			// Msg defaults to the login URL. Successful results without the day option keep it.
			result.Msg = Config.AuthorizeLoginUrl;
			if (isEncryptDay)
			{
				// With the day option, the plaintext must be exactly two parts, openid and a
				// suffix, split by '|'. For example, oAbc|x gives OpenId oAbc and Msg x. Any other
				// count leaves Success unset, with the whole decrypted text in OpenId.
				var split = result.OpenId.Split('|');
				if (split.Length == 2)
				{
					result.OpenId = split[0];
					result.Msg = split[1];
					result.Success = true;
				}
				else
				{
					result.Msg = "解密后的字符串格式不正确，无法提取 OpenId 和日期信息。";
				}
			}
			else
			{
				result.Success = true;
			}
			return result;
		}
		/// <summary>
		/// 获取用户授权链接
		/// </summary>
		/// <param name="redirectUrl">重定向回调链接</param>
		/// <param name="AppId">公众号ID</param>
		/// <param name="scope">snsapi_base基础授权，获取用户openid，snsapi_userinfo是或去用户信息授权</param>
		/// <returns></returns>
		public string OauthAuthorizeUrl(string redirectUrl, string AppId, string scope = "snsapi_base")
		{
			// Bypass mode: sends the caller straight to the redirect target, with no WeChat
			// authorization.
			if (Config.IsAuthorize)
			{
				return redirectUrl;
			}
			var url = string.Empty;
			if (string.IsNullOrEmpty(redirectUrl))
			{
				// The doubled braces leave a literal {0} in the URL, so the caller can fill in the
				// redirect later with string.Format.
				url = $"https://open.weixin.qq.com/connect/oauth2/authorize?appid={AppId}&redirect_uri={{0}}&response_type=code&scope={scope}#wechat_redirect";
			}
			else
			{
				url = $"https://open.weixin.qq.com/connect/oauth2/authorize?appid={AppId}&redirect_uri={redirectUrl}&response_type=code&scope={scope}#wechat_redirect";
			}
			return url;
		}
		/// <summary>
		/// 授权登陆获取OpenId
		/// </summary>
		/// <param name="AppId">公众号ID</param>
		/// <param name="Appsecret">公众号Appsecret</param>
		/// <param name="Code">授权的Code</param>
		/// <returns></returns>
		public WxUserOpenId OauthOpenId(string AppId, string Appsecret, string Code)
		{
			var result = new WxUserOpenId();
			// Two kinds of failure: if the HTTP helper fails, Msg comes from the helper; if the
			// call succeeds but has no openid, Msg carries WeChat's errmsg.
			var accessTokenResult = AuthorizationCode(AppId, Appsecret, Code);
			if (accessTokenResult.Success)
			{
				if (!string.IsNullOrEmpty(accessTokenResult.Value.openid))
				{
					result.OpenId = accessTokenResult.Value.openid;
					result.Success = true;
				}
				else
				{
					result.Msg = accessTokenResult.Value.errmsg;
				}
			}
			else
			{
				result.Msg = accessTokenResult.Msg;
			}
			return result;
		}
		/// <summary>
		/// 授权登陆获取Info
		/// </summary>
		/// <param name="AppId">公众号ID</param>
		/// <param name="Appsecret">公众号Appsecret</param>
		/// <param name="Code">授权的Code</param>
		/// <returns></returns>
		public WxUserInfo OauthUserInfo(string AppId, string Appsecret, string Code)
		{
			var result = new WxUserInfo();
			//验证状态
			var accessTokenResult = AuthorizationCode(AppId, Appsecret, Code);
			if (accessTokenResult.Success)
			{
				// The second request needs the access_token and openid returned by the code
				// exchange, so the two calls must run in this order.
				var userInfoResult = AuthorizationInfo(accessTokenResult.Value.access_token, accessTokenResult.Value.openid);
				if (userInfoResult.Success)
				{
					// The check uses the openid from the token response, but OpenId is filled from
					// the userinfo response.
					if (!string.IsNullOrEmpty(accessTokenResult.Value.openid))
					{
						result = new WxUserInfo
						{
							Headimgurl = userInfoResult.Value.headimgurl,
							Nickname = userInfoResult.Value.nickname,
							OpenId = userInfoResult.Value.openid,
							Unionid = userInfoResult.Value.unionid,
							City = userInfoResult.Value.city,
							Country = userInfoResult.Value.country,
							Province = userInfoResult.Value.province,
							Sex = userInfoResult.Value.sex,
							Success = true
						};
					}
					else
					{
						result.Msg = "openid 为空";
					}
				}
				else
				{
					result.Msg = userInfoResult.Msg;
				}
			}
			else
			{
				result.Msg = accessTokenResult.Msg;
			}
			return result;
		}
		/// <summary>
		/// 授权 code
		/// </summary>
		/// <param name="AppId">公众号ID</param>
		/// <param name="Appsecret">公众号Appsecret</param>
		/// <param name="Code">获取的code</param>
		private ResultBaseTModel<OAuthAccessTokenResult> AuthorizationCode(string AppId, string Appsecret, string Code)
		{
			// Exchanges the authorization code for an OAuth access token and openid. The app
			// secret goes in the query string of this server-side request.
			var url = $"https://api.weixin.qq.com/sns/oauth2/access_token?appid={AppId}&secret={Appsecret}&code={Code}&grant_type=authorization_code";
			var result = WebBaseTHelper.HttpClientGet<OAuthAccessTokenResult>(url);
			return result;
		}
		/// <summary>
		/// 授权openid 获取用户信息
		/// </summary>
		/// <param name="access_token"></param>
		/// <param name="openid"></param>
		/// <returns></returns>
		private ResultBaseTModel<OAuthUserInfo> AuthorizationInfo(string access_token, string openid)
		{
			// Asks WeChat for profile fields with lang=zh_CN. The result is wrapped by the same
			// HTTP helper as the code exchange.
			var url = $"https://api.weixin.qq.com/sns/userinfo?access_token={access_token}&openid={openid}&lang=zh_CN";
			var result = WebBaseTHelper.HttpClientGet<OAuthUserInfo>(url);
			return result;
		}
	}
}
