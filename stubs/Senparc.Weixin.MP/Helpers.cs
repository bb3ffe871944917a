// Senparc.Weixin.MP 的替身（stub）：此处的 NuGet 不提供该包；JS-SDK 的随机串、时间戳与签名。
using System;
using System.Security.Cryptography;
using System.Text;

namespace Senparc.Weixin.MP.Helpers
{
	/// <summary>
	/// JS-SDK 帮助类
	/// </summary>
	public static class JSSDKHelper
	{
		public static string GetNoncestr()
		{
			return Guid.NewGuid().ToString("N");
		}

		public static string GetTimestamp()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
		}

		/// <summary>
		/// 微信 JS-SDK 签名：jsapi_ticket=…&amp;noncestr=…&amp;timestamp=…&amp;url=… 的 SHA-1，小写十六进制
		/// </summary>
		public static string GetSignature(string ticket, string noncestr, string timestamp, string url)
		{
			var text = $"jsapi_ticket={ticket}&noncestr={noncestr}&timestamp={timestamp}&url={url}";
			return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
		}
	}
}
