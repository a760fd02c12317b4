/*
 * Runs one StandInServer for a test class on a port found free and stops it on dispose. FreePort
 * lets the system pick an unused loopback port and then releases it before returning it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using DmsServer;

namespace Belveza.Dms.ObjectLibrary.Tests
{
	public class ServerFixture : IDisposable
	{
		public readonly int Port = FreePort();
		private StandInServer m_server;

		public ServerFixture()
		{
			m_server = new StandInServer(Port);
			m_server.Start();
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			m_server.Stop();
		}
	}
}
