// Stand-in for Best HTTP's BestHTTP.HTTPManager (global HTTP settings); the socket.io stand-in
// hands connections to SocketIOClient, so the setting is only kept.
namespace BestHTTP
{
	public static class HTTPManager
	{
		public static bool UseAlternateSSLDefaultValue { get; set; }
	}
}
