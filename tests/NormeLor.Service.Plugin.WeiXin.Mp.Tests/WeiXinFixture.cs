/*
 * Runs one WeiXinApiServer on a free loopback port, sets WEBBASE_HOST so WebBaseTHelper redirects
 * requests there, and builds the host's services.
 */
using Microsoft.Extensions.DependencyInjection;
using NormeLor.Examples.Host;
using NormeLor.Service.Plugin.Config;
using System;
using System.Net;
using System.Net.Sockets;

namespace NormeLor.Service.Plugin.WeiXin.Mp.Tests
{
	/// <summary>
	/// 如示例宿主一样启动插件，微信服务器替身在本机空闲端口上运行
	/// </summary>
	public class WeiXinFixture
	{
		public WeiXinFixture()
		{
			// Port 0 makes the OS pick a free port, which is read back and then released for the
			// server.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			new WeiXinApi.WeiXinApiServer($"http://127.0.0.1:{port}/").Start();
			Environment.SetEnvironmentVariable("WEBBASE_HOST", $"http://127.0.0.1:{port}");
			Services = Program.BuildServices(new ConfigServerice());
		}

		public ServiceProvider Services { get; }
	}
}
