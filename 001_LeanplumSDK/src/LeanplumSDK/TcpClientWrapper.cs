using System.Net.Sockets;
using System.Net;

namespace LeanplumSDK
{
	// This class just wraps TcpClient in order to easily inject it to Content class and mock it
	// while testing
	public class TcpClientWrapper : ITcpClient
	{
		/// <summary>
		/// Owned by this wrapper; the parameterless constructor leaves it unconnected, the host and
		/// port constructor connects at construction.
		/// </summary>
		TcpClient tcpClient;

		public TcpClientWrapper ()
		{
			tcpClient = new TcpClient ();
		}

		public TcpClientWrapper (string host, int port)
		{
			tcpClient = new TcpClient (host, port);
		}

		/// <summary>
		/// Exposes the wrapped client itself, so callers can bypass this wrapper.
		/// </summary>
		public TcpClient GetClient {
			get {
				return tcpClient;
			}
		}

		public EndPoint GetLocalEndpoint()
		{
			return tcpClient.Client.LocalEndPoint;
		}
			
		public EndPoint GetRemoteEndpoint()
		{
			return tcpClient.Client.RemoteEndPoint;
		}

		public System.IO.Stream GetStream()
		{
			return tcpClient.GetStream();
		}

		/// <summary>
		/// Closing also ends any stream returned by GetStream.
		/// </summary>
		public void Close()
		{
			tcpClient.Close ();
		}
	}
}
