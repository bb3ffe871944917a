namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 向网页 token 站点请求的加密内容
	/// </summary>
	public class WebTokenModel
	{
		public long Ticks { get; set; }
		public string Key { get; set; }
	}
}
