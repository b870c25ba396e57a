// Stand-in for Stan's Assets Ultimate Mobile game services (UM_GameServiceManager, UM_ConnectionState): connects, keeps scores and achievements.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public enum UM_ConnectionState { UNDEFINED, CONNECTED }

public class UM_GameServiceManager : Singleton<UM_GameServiceManager>
{
	public static event Action<UM_ConnectionState> OnConnectionStateChnaged = delegate { };
	public UM_ConnectionState ConnectionState { get; private set; }
	public bool IsConnected { get { return ConnectionState == UM_ConnectionState.CONNECTED; } }
	public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
	public readonly List<string> Achievements = new List<string>();

	public void Connect()
	{
		Debug.Log("[GameServices] Connect");
		if (IsConnected) return;
		// Connecting always succeeds at once here; the platform's game service signs in over the
		// network and can fail.
		ConnectionState = UM_ConnectionState.CONNECTED;
		OnConnectionStateChnaged(ConnectionState);
	}

	public void SubmitScore(string leaderboardId, long score, long context)
	{
		Debug.Log("[GameServices] SubmitScore " + leaderboardId + " " + score);
		long best;
		if (!Scores.TryGetValue(leaderboardId, out best) || score > best) Scores[leaderboardId] = score;
	}

	public void UnlockAchievement(string achievementId)
	{
		Debug.Log("[GameServices] UnlockAchievement " + achievementId);
		if (!Achievements.Contains(achievementId)) Achievements.Add(achievementId);
	}

	/// <summary>
	/// Only logs here; no achievements or leaderboard screen appears.
	/// </summary>
	public void ShowAchievementsUI() { Debug.Log("[GameServices] ShowAchievementsUI: " + Achievements.Count + " unlocked"); }
	public void ShowLeaderBoardsUI() { Debug.Log("[GameServices] ShowLeaderBoardsUI: " + Scores.Count + " leaderboards"); }
}
