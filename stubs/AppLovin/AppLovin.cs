// Stand-in for the AppLovin SDK for Unity (AppLovin): ads always ready; showing one reports its events to the listener object on later frames.
using System.Collections.Generic;
using UnityEngine;

public static class AppLovin
{
	static string listener;
	public static string HasUserConsent { get; private set; }

	public static void SetSdkKey(string key) { Debug.Log("[AppLovin] SetSdkKey"); }
	public static void InitializeSdk() { Debug.Log("[AppLovin] InitializeSdk"); }
	public static void SetUnityAdListener(string gameObjectName) { Debug.Log("[AppLovin] SetUnityAdListener " + gameObjectName); listener = gameObjectName; }
	public static void SetHasUserConsent(string consent) { Debug.Log("[AppLovin] SetHasUserConsent " + consent); HasUserConsent = consent; }
	public static void SetMuted(string muted) { Debug.Log("[AppLovin] SetMuted " + muted); }

	public static void PreloadInterstitial(string zoneId) { Debug.Log("[AppLovin] PreloadInterstitial"); }
	/// <summary>
	/// Always true here, whereas the SDK reports true only once an interstitial has loaded for that
	/// zone.
	/// </summary>
	public static bool HasPreloadedInterstitial(string zoneId) { return true; }
	public static void LoadRewardedInterstitial(string zoneId) { Debug.Log("[AppLovin] LoadRewardedInterstitial"); }
	public static bool IsIncentInterstitialReady(string zoneId) { return true; }

	public static void ShowInterstitial()
	{
		Debug.Log("[AppLovin] ShowInterstitial");
		Send("DISPLAYEDINTER", "HIDDENINTER");
	}

	public static void ShowRewardedInterstitial()
	{
		Debug.Log("[AppLovin] ShowRewardedInterstitial");
		// Every rewarded show here ends with reward approval; in the SDK, a viewer who quits early
		// earns none.
		Send("DISPLAYEDREWARDED", "VIDEOSTOPPED", "REWARDAPPROVEDINFO", "HIDDENREWARDED");
	}

	public static void SetAdWidth(int width) { Debug.Log("[AppLovin] SetAdWidth " + width); }
	public static void ShowAd(float x, float y) { Debug.Log("[AppLovin] ShowAd (banner)"); Send("DISPLAYEDBANNER"); }
	public static void HideAd() { Debug.Log("[AppLovin] HideAd (banner)"); }

	static void Send(params string[] events)
	{
		if (AppLovinEvents.runner == null) { AppLovinEvents.pending.Clear(); AppLovinEvents.runner = new GameObject("AppLovinEvents").AddComponent<AppLovinEvents>(); }
		foreach (var e in events) AppLovinEvents.pending.Enqueue(e);
	}

	// Delivers one queued event a frame to the listener's onAppLovinEventReceived, as the SDK does.
	class AppLovinEvents : MonoBehaviour
	{
		public static readonly Queue<string> pending = new Queue<string>();
		public static AppLovinEvents runner;

		void Update()
		{
			if (pending.Count == 0) return;
			string e = pending.Dequeue();
			GameObject target = listener != null ? GameObject.Find(listener) : null;
			if (target != null) target.SendMessage("onAppLovinEventReceived", e);
		}
	}
}
