/// <summary>
/// Record of one emitted socket event: its id, name, payload and send time.
/// </summary>
public class SocketEventInfo
{
  public string EventID { get; set; }
  public string EventName { get; set; }
  public System.Collections.IDictionary Data { get; set; }
  public double TimeSent { get; set; }
}
