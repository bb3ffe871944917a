// NormeLor 框架（NormeLor.Frame.Core）的替身（stub）：框架为厂商所有，此处无法获取；只含插件使用的成员。
namespace NormeLor.Frame.Core.Common.Model
{
	/// <summary>
	/// 通用结果
	/// </summary>
	public class ResultBaseModel
	{
		public bool Success { get; set; }
		public string Code { get; set; }
		public string Msg { get; set; }
		public int Id { get; set; }
	}

	/// <summary>
	/// 带值的通用结果
	/// </summary>
	public class ResultBaseTModel<T>
	{
		public bool Success { get; set; }
		public string Code { get; set; }
		public string Msg { get; set; }
		public T Value { get; set; }
	}

	/// <summary>
	/// 开放传输加密模型
	/// </summary>
	public class ReceiptEncryptModel
	{
		public string Encrypt { get; set; }
		public string Sign { get; set; }
	}
}
