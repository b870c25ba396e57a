// Stand-in for UnityEngine.Analytics.Analytics (Unity Analytics): logs custom events and transactions.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		/// <summary>
		/// Only logs and returns void; Unity's version sends the event and returns an
		/// AnalyticsResult.
		/// </summary>
		public static void CustomEvent(string customEventName)
		{
			Debug.Log("[Analytics] CustomEvent " + customEventName);
		}

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			if (eventData == null || eventData.Count == 0) { CustomEvent(customEventName); return; }
			Debug.Log("[Analytics] CustomEvent " + customEventName + " " + string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value)));
		}

		public static void Transaction(string productId, decimal amount, string currency)
		{
			Debug.Log("[Analytics] Transaction " + productId + " " + amount + " " + currency);
		}
	}
}
