/*
 * Checks ObjectiveData.IsComplete against SessionStats built by hand, on a Level made from JSON,
 * without booting the game.
 */
using UnityEngine;
using Xunit;

public class ObjectiveTests
{
	static Level MakeLevel(string json)
	{
		// FromJsonOverwrite with {} changes no field, so the new Level keeps its defaults.
		var level = ScriptableObject.CreateInstance<Level>();
		JsonUtility.FromJsonOverwrite(json, level);
		return level;
	}

	[Fact]
	public void FailedSessionCompletesNoObjective()
	{
		var level = MakeLevel("{}");
		var stats = new SessionStats { fruitsCollected = 5, state = eSessionState.Failure };
		// Failure voids an objective otherwise met, 5 fruits against 3; the same stats while in
		// progress complete it.
		Assert.False(new ObjectiveData(Objective.Fruits, 3).IsComplete(level, stats));
		stats.state = eSessionState.InProgress;
		Assert.True(new ObjectiveData(Objective.Fruits, 3).IsComplete(level, stats));
	}

	[Fact]
	public void TimeObjectiveNeedsVictoryWithoutContinueAndTimeLeft()
	{
		var level = MakeLevel("{}");
		var time = new ObjectiveData(Objective.Time, 0);
		var stats = new SessionStats { state = eSessionState.Victory, timeLeft = 6 };
		Assert.True(time.IsComplete(level, stats));
		stats.ContinueTaken = true;
		Assert.False(time.IsComplete(level, stats));
		stats.ContinueTaken = false;
		stats.timeLeft = 4;
		// With victory and no continue, 6 seconds left passes and 4 fails, so the cutoff lies
		// above 4 and no higher than 6, not at the amount 0.
		Assert.False(time.IsComplete(level, stats));
	}

	[Fact]
	public void CountObjectivesNeedTheirAmountAndFlagObjectivesTheirFlag()
	{
		var level = MakeLevel("{}");
		var stats = new SessionStats { coinsThiefsKilled = 1, enemiesKilled = 2, coinsCollected = 9, bitsCollected = 8, wordComplete = true };
		// Counts pass at or over their amount (1 of 1, 8 of 8) and fail under it (2 of 3, 9 of
		// 10). Word passes on wordComplete, and ColourIn fails with no flag of its own set.
		Assert.True(new ObjectiveData(Objective.CatchCoinThief, 1).IsComplete(level, stats));
		Assert.False(new ObjectiveData(Objective.DestroyEnemies, 3).IsComplete(level, stats));
		Assert.False(new ObjectiveData(Objective.CoinCollection, 10).IsComplete(level, stats));
		Assert.True(new ObjectiveData(Objective.Jigsaw, 8).IsComplete(level, stats));
		Assert.True(new ObjectiveData(Objective.Word, 0).IsComplete(level, stats));
		Assert.False(new ObjectiveData(Objective.ColourIn, 0).IsComplete(level, stats));
	}
}
