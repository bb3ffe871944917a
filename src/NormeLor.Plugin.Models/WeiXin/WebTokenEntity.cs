namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// 网页 token 站点的应答
	/// </summary>
	public class WebTokenEntity
	{
		public string Token { get; set; }
		public int Seconds { get; set; }
	}
}
