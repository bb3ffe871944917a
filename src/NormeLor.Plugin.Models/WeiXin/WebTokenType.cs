namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 网页 token 类型
	/// </summary>
	public enum WebTokenType
	{
		AccessToken,
		JsapiTicket,
		CardTicket
	}
}
