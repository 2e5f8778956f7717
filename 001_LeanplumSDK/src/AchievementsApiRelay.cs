using System.Collections.Generic;

/// <summary>
/// Achievement calls (get, post, reset, progress) to the REST server.
/// </summary>
public class AchievementsApiRelay : GCServerRelay
{
	public static string Url { get; set; }

	protected override string RelayUrl { get { return Url; } }

	public AchievementsApiRelay(Dictionary<string, object> data)
		: base(data)
	{
	}
}
