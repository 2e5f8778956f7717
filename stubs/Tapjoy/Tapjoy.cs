// Stand-in for the Tapjoy Unity SDK (TapjoyUnity: Tapjoy, TJPlacement), the ad and offer wall
// service, which has no money in it: a request is filled with a blank placement, which shows, plays
// its blank video to the end and is dismissed at once; a test may set TJPlacement.StandInFill (a
// stand-in addition) to false for no fill. Earned currency is never reported from here. Callbacks come on the next frame.
// Connecting and showing print a line each ("[Tapjoy] Connect", "[Tapjoy] Show <placement>").
using System.Threading;

namespace TapjoyUnity
{
	public class Tapjoy
	{
		public delegate void OnEarnedCurrencyHandler(string currencyName, int amount);

		public static event OnEarnedCurrencyHandler OnEarnedCurrency;

		public static bool IsConnected { get; private set; }

		public static void Connect()
		{
			IsConnected = true;
			System.Console.WriteLine("[Tapjoy] Connect");
		}
	}

	public class TJPlacement
	{
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);
		public delegate void OnVideoCompleteHandler(TJPlacement placement);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;
		public static event OnVideoCompleteHandler OnVideoComplete;

		/// <summary>Stand-in only: whether requests find content (a blank placement); true unless a test says otherwise.</summary>
		public static bool StandInFill { get; set; } = true;

		private readonly string m_name;
		private bool m_is_content_available;
		private bool m_is_content_ready;

		private TJPlacement(string name)
		{
			m_name = name;
		}

		public static TJPlacement CreatePlacement(string placementName)
		{
			return new TJPlacement(placementName);
		}

		public string GetName() { return m_name; }
		public bool IsContentAvailable() { return m_is_content_available; }
		public bool IsContentReady() { return m_is_content_ready; }

		public void RequestContent()
		{
			if (!Tapjoy.IsConnected)
			{
				post(() => { if (OnRequestFailure != null) OnRequestFailure(this, "Tapjoy is not connected"); });
				return;
			}
			m_is_content_available = StandInFill;
			m_is_content_ready = StandInFill;
			post(() =>
			{
				if (OnRequestSuccess != null) OnRequestSuccess(this);
				if (m_is_content_ready && OnContentReady != null) OnContentReady(this);
			});
		}

		public void ShowContent()
		{
			if (!m_is_content_ready)
			{
				return;
			}
			m_is_content_available = false;
			m_is_content_ready = false;
			System.Console.WriteLine("[Tapjoy] Show " + m_name);
			post(() =>
			{
				if (OnContentShow != null) OnContentShow(this);
				if (OnVideoComplete != null) OnVideoComplete(this);
				if (OnContentDismiss != null) OnContentDismiss(this);
			});
		}

		private static void post(System.Action action)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			if (context != null)
			{
				context.Post(_ => action(), null);
			}
			else
			{
				action();
			}
		}
	}
}
