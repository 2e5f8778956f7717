/// <summary>
/// Base of the services that Metrics hands its events to.
/// </summary>
public class MetricsAdapterBase
{
	public virtual string AdapterName
	{
		get { return GetType().Name; }
	}

	public virtual void init(string advertising_id, bool new_player, bool test_mode)
	{
	}

	public virtual void set_random_sampling_threshold(int threshold)
	{
	}

	public virtual void track_event(MetricEventData event_data)
	{
	}

	public virtual bool can_send_event()
	{
		return true;
	}
}
