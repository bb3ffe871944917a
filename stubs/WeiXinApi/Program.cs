// 微信服务器的本地替身（stand-in）的入口：在第一个参数给出的前缀上监听，默认 http://127.0.0.1:5080/。
using System;
using System.Threading;

namespace WeiXinApi
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
			new WeiXinApiServer(prefix).Start();
			Console.WriteLine("WeiXinApi stand-in listening on " + prefix);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
