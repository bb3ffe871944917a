namespace NormeLor.Plugin.Models.WeiXin
{
	/// <summary>
	/// JS-SDK 配置
	/// </summary>
	public class WeiXinJsSdkConfig
	{
		public bool Debug { get; set; }
		public string AppId { get; set; }
	}
}
