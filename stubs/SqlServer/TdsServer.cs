// Stand-in for Microsoft SQL Server: accepts TDS connections on 127.0.0.1 and serves each on a
// thread of its own.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PeldaZo.Stubs.SqlServer
{
	public class TdsServer
	{
		private readonly TcpListener _listener;

		public TdsServer(int port, string dataFolder, string login, string password)
		{
			// Listens on loopback only, so only this machine can connect; SQL Server can take TCP
			// clients from other hosts.
			_listener = new TcpListener(IPAddress.Loopback, port);
			DataFolder = Path.GetFullPath(dataFolder);
			Login = login;
			Password = password;
			Directory.CreateDirectory(DataFolder);
		}

		public string DataFolder { get; private set; }
		public string Login { get; private set; }
		public string Password { get; private set; }
		public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

		public void Start()
		{
			_listener.Start();
			new Thread(AcceptClients) { IsBackground = true }.Start();
		}

		private void AcceptClients()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = _listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				new Thread(() => new TdsSession(this, client).Run()) { IsBackground = true }.Start();
			}
		}
	}
}
