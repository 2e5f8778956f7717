/// <summary>
/// Plain data holder for an event id string and three latency values.
/// </summary>
public class PingInfo {
    public string LastEventID { get; set; }
    public double Latency { get; set; }
    public double LatencyAvg { get; set; }
    public double LatencyMax { get; set; }
}
