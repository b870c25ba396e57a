using System.Linq;
using Xunit;

public class ScreenTests
{
	// The screens' dressing: the LEVEL n label shows in a round until the first move, the overworld's Menu button
	// is locked for a moment, and the placed parts log no exception through the menus, a quest round, the overworld and arcade.
	[Fact]
	public void RoundLabelsItsLevelUntilTheFirstMoveAndTheScreensRunCleanly()
	{
		using var start = ArcadeTests.Returning();
		// Off Android and iOS the game services buttons show the generic icons.
		Assert.Equal(new[] { "Achievements", "Highscores" }, UnityEngine.Object.FindObjectsOfType<SpriteForPlatform>().Select(p => p.GetComponent<tk2dSprite>().CurrentSprite.name).OrderBy(n => n));
		start.Run("click CogButton", "wait 3", "click CogButton", "click QuestButton", "wait 2", "tap 540 340", "wait 1", "click LevelStartPlayButton", "wait 2");
		Assert.Contains("LevelCountDisplay: LEVEL 1", start.Run("show"));
		Assert.DoesNotContain("LevelCountDisplay", start.Run("swipe upright", "show"));
		start.Run("click PauseButton", "click QuitButton", "click QuitConfirmYesButton", "wait 3", "click FailMapButton");
		Assert.Contains("no button OverworldMenuButton", start.Run("click OverworldMenuButton"));
		start.Run("wait 1", "click OverworldMenuButton", "click PlayButton", "wait 5", "click LevelStartTutorialPlayButton", "wait 2", "swipe upright", "wait 30");
		Assert.Contains("arcade level 0", start.Run("show"));
		Assert.DoesNotContain("Exception", start.Log);
	}
}
