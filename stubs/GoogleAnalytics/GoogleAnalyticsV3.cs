// Stand-in for Google Analytics Plugin for Unity (GoogleAnalyticsV3, EventHitBuilder): logs event hits.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public static GoogleAnalyticsV3 instance;

	void Awake() { instance = this; }

	public void LogEvent(EventHitBuilder builder)
	{
		// Only logs here; nothing is sent to Google Analytics.
		Debug.Log("[GoogleAnalytics] LogEvent " + builder.eventCategory + "/" + builder.eventAction);
	}
}

public class EventHitBuilder
{
	public string eventCategory, eventAction;

	public EventHitBuilder SetEventCategory(string category) { eventCategory = category; return this; }
	public EventHitBuilder SetEventAction(string action) { eventAction = action; return this; }
}
