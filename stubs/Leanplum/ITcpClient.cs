// Stand-in for the Leanplum Unity SDK's ITcpClient, the TCP client interface its socket code uses
// (implemented by LeanplumSDK/TcpClientWrapper.cs).
using System.IO;
using System.Net;

namespace LeanplumSDK
{
	public interface ITcpClient
	{
		EndPoint GetLocalEndpoint();
		EndPoint GetRemoteEndpoint();
		Stream GetStream();
		void Close();
	}
}
