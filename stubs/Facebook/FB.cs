// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB, ILoginResult): init completes, login signs in a stand-in user.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public interface ILoginResult { string RawResult { get; } }

	class LoginResult : ILoginResult
	{
		public string RawResult { get; set; }
		public override string ToString() { return RawResult; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get; private set; }

		public static void Init(Action onInitComplete)
		{
			Debug.Log("[Facebook] Init");
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		/// <summary>
		/// Login succeeds at once here, with no dialog or permission prompt; the SDK's login can be
		/// cancelled.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
		{
			string asked = string.Join(",", permissions);
			Debug.Log("[Facebook] LogInWithReadPermissions " + asked + ": logged in stand-in user");
			IsLoggedIn = true;
			if (callback != null) callback(new LoginResult { RawResult = "{\"user_id\":\"stand-in\",\"granted_permissions\":\"" + asked + "\"}" });
		}

		public static void LogOut()
		{
			Debug.Log("[Facebook] LogOut");
			IsLoggedIn = false;
		}
	}
}
