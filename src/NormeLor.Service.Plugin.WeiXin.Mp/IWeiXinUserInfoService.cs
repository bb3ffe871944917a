using NormeLor.Frame.Core.Common.Model;
using NormeLor.Plugin.Models.WeiXin;

namespace NormeLor.Service.Plugin.WeiXin.Mp
{
	public interface IWeiXinUserInfoService
	{
		/// <summary>
		/// 解密微信用户信息
		/// </summary>
		/// <param name="openModel">开放传输加密模型</param>
		/// <returns></returns>
		WxUserInfo DecryptUserInfo(ReceiptEncryptModel openModel, bool isEncryptDay = false);

		/// <summary>
		/// 解密OpenId
		/// </summary>
		/// <param name="openModel">开放传输加密模型</param>
		/// <returns></returns>
		WxUserOpenId DecryptOpenId(ReceiptEncryptModel openModel, bool isEncryptDay = false);
		WxUserOpenId DecryptAesOpenId(string cipherText, bool isEncryptDay = false);
		/// <summary>
		/// 获取用户授权链接
		/// </summary>
		/// <param name="redirectUrl">重定向回调链接</param>
		/// <param name="AppId">公众号ID</param>
		/// <param name="scope">snsapi_base基础授权，获取用户openid，snsapi_userinfo是或去用户信息授权</param>
		/// <returns></returns>
		string OauthAuthorizeUrl(string redirectUrl, string AppId, string scope = "snsapi_base");

		/// <summary>
		/// 授权登陆获取OpenId
		/// </summary>
		/// <param name="AppId">公众号ID</param>
		/// <param name="Appsecret">公众号Appsecret</param>
		/// <param name="Code">授权的Code</param>
		/// <returns></returns>
		WxUserOpenId OauthOpenId(string AppId, string Appsecret, string Code);

		/// <summary>
		/// 授权登陆获取Info
		/// </summary>
		/// <param name="AppId">公众号ID</param>
		/// <param name="Appsecret">公众号Appsecret</param>
		/// <param name="Code">授权的Code</param>
		/// <returns></returns>
		WxUserInfo OauthUserInfo(string AppId, string Appsecret, string Code);
	}
}
