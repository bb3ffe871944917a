using System;

namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 网页 token 缓存
	/// </summary>
	public class WeiXinWebToken
	{
		public string Token { get; set; }
		public DateTime EndTime { get; set; }
		public bool Success { get; set; }
	}
}
