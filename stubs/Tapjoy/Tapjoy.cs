// Stand-in for the Tapjoy SDK for Unity (TapjoyUnity.Tapjoy, TJPlacement, TapjoyRuntimeCallbacks): connects, offerwall has content, balance from a static.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		// The currency balance the stand-in answers; 0 unless a test sets it.
		public static int Balance;
		public static bool IsConnected { get; private set; }
		public static string UserConsent { get; private set; }
		public static event Action OnConnectSuccess = delegate { };
		public static event Action<string, int> OnGetCurrencyBalanceResponse = delegate { };
		public static event Action<string, int> OnEarnedCurrency = delegate { };

		public static void SubjectToGDPR(bool gdpr) { Debug.Log("[Tapjoy] SubjectToGDPR " + gdpr); }
		public static void SetUserConsent(string consent) { Debug.Log("[Tapjoy] SetUserConsent " + consent); UserConsent = consent; }

		/// <summary>
		/// Connects synchronously and always succeeds here; the SDK connects in the background and
		/// can report failure.
		/// </summary>
		public static void Connect(string sdkKey)
		{
			Debug.Log("[Tapjoy] Connect");
			IsConnected = true;
			OnConnectSuccess();
		}

		public static void GetCurrencyBalance()
		{
			Debug.Log("[Tapjoy] GetCurrencyBalance: " + Balance);
			OnGetCurrencyBalanceResponse("Coins", Balance);
		}
	}

	public class TJPlacement
	{
		public static event Action<TJPlacement> OnContentShow = delegate { };
		public static event Action<TJPlacement> OnContentDismiss = delegate { };
		public readonly string Name;
		bool ready;

		TJPlacement(string name) { Name = name; }
		public static TJPlacement CreatePlacement(string name) { return new TJPlacement(name); }
		public bool IsContentReady() { return ready; }
		/// <summary>
		/// Content counts as ready at once here; the SDK loads it over the network and may have
		/// none.
		/// </summary>
		public void RequestContent() { Debug.Log("[Tapjoy] RequestContent " + Name); ready = true; }

		public void ShowContent()
		{
			Debug.Log("[Tapjoy] ShowContent " + Name);
			ready = false;
			TapjoyFrames.Later(() => OnContentShow(this));
			TapjoyFrames.Later(() => OnContentDismiss(this));
		}
	}

	public class TapjoyRuntimeCallbacks : MonoBehaviour
	{
		public virtual string GetFyberUserId() { return null; }
	}

	// Runs queued SDK callbacks one a frame, as the SDK answers on later frames.
	class TapjoyFrames : MonoBehaviour
	{
		static readonly Queue<Action> pending = new Queue<Action>();
		static TapjoyFrames runner;

		public static void Later(Action action)
		{
			if (runner == null) { pending.Clear(); runner = new GameObject("TapjoyFrames").AddComponent<TapjoyFrames>(); }
			pending.Enqueue(action);
		}

		void Update() { if (pending.Count > 0) pending.Dequeue()(); }
	}
}
