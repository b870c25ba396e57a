/*
 * A serializable objective that pairs an Objective kind with a float parameter, giving a
 * player-facing description and a completion test against a session's stats. Count objectives use
 * Data truncated to an int. Word reads its target from level.Letters, Time from
 * level.GetTimeObjectiveValue, and ColourIn uses no parameter.
 */
using System;

[Serializable]
public struct ObjectiveData
{
	public Objective ObjectiveType;
	public float Data;

	public ObjectiveData(Objective type, float data)
	{
		ObjectiveType = type;
		Data = data;
	}

	public string GetDescription(Level level)
	{
		// The cast truncates toward zero, so a Data of 2.9 asks for 2.
		int intData = (int) Data;

		switch (ObjectiveType)
		{
			case Objective.Word: return "Collect " + level.Letters + " letters";
			case Objective.Fruits: return "Collect " + intData + " Fruits";
			case Objective.ColourIn: return "Paint All Tiles";
			// The shown seconds are truncated the same way, so 29.8 reads as 29.
			case Objective.Time: return "Finish with " + (int) (level.GetTimeObjectiveValue()) + " seconds+";
			// Data of 0 or 1 uses the singular phrasing.
			case Objective.CatchCoinThief: return (intData <= 1 ? "Catch A Coin Thief!" : $"Catch {intData} Coin Thieves!");
			case Objective.DestroyEnemies: return (intData <= 1 ? "Attack An Enemy" : $"Attack {intData} Enemies");
			case Objective.CoinCollection: return $"Collect {intData} Coins";
			case Objective.Jigsaw: return $"Collect {intData} Jigsaw bits";
			
			// Any Objective value without a case throws, so a new kind needs a case here and in
			// IsComplete.
			default: throw new ArgumentOutOfRangeException("ObjectiveType", ObjectiveType, null);
		}
	}

	public bool IsComplete(Level level, SessionStats sessionStats)
	{
		// A failed session completes no objective; this is checked before any per-kind test.
		if (sessionStats.state == eSessionState.Failure)
		{
			return false;
		}

		int intData = (int) Data;

		switch (ObjectiveType)
		{
			case Objective.Word: return sessionStats.wordComplete;
			case Objective.Fruits: return sessionStats.fruitsCollected >= intData;
			case Objective.ColourIn: return sessionStats.allTilesPainted;
			// Needs a victory with no continue taken and time left at or above the level's value;
			// with a value of 30, exactly 30 seconds left passes.
			case Objective.Time: return sessionStats.state == eSessionState.Victory && !sessionStats.ContinueTaken && sessionStats.timeLeft >= level.GetTimeObjectiveValue();
			case Objective.CatchCoinThief: return sessionStats.coinsThiefsKilled >= intData;
			case Objective.DestroyEnemies: return sessionStats.enemiesKilled >= intData;
			case Objective.CoinCollection: return sessionStats.coinsCollected >= intData;
			case Objective.Jigsaw: return sessionStats.bitsCollected >= intData;
			
			default: throw new ArgumentOutOfRangeException("ObjectiveType", ObjectiveType, null);
		}
	}
}
