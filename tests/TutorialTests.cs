/*
 * Drives the game's tutorial and settings screens through the Start host: each test issues click,
 * tap, key and wait commands, then checks the menu state, which tutorial paths the save marks as
 * seen, and the captured log. Paths lists every tutorial plus the trigger one, and Seen turns the
 * marked paths into short sorted names for comparison. Play opens a level directly through the
 * managers instead of the quest map, and Next advances a given number of tutorial pages. The last
 * test boots a level-test scene and reads the screenshots it writes into the temporary data
 * folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
	/// <summary>
	/// The trigger path is appended so that Seen and the reset loop in the level test also cover
	/// it; level 4 expects "Trigger".
	/// </summary>
	static readonly string[] Paths = TutorialController.AllTutorials.Append("Tutorials/TutorialTrigger").ToArray();

	// A returning player, level 4 (index 3, with teleporters) unlocked, booted to the main menu.
	static Start Returning()
	{
		var start = Start.Returning(() => PlayerPrefs.SetInt("HighestLevel", 3));
		start.Run("click CalendarCloseButton");
		return start;
	}

	/// <summary>
	/// Strips the shared prefix, so "Tutorials/TutorialSeeker" becomes "Seeker", and sorts so
	/// expected arrays can be written alphabetically.
	/// </summary>
	static string[] Seen() { return Paths.Where(UserDetails.HasSeenTutorial).Select(p => p.Substring("Tutorials/Tutorial".Length)).OrderBy(p => p).ToArray(); }

	// The level as the overworld opens it, then its Play button.
	static void Play(Start start, int level)
	{
		MenuManager.Instance.MenuState = MenuManager.State.PreGame_Display;
		GameManager.Instance.SpawnLevel(level, true);
		GameManager.Instance.Begin();
		// The wait lets the first tutorial page come up before Next starts clicking.
		start.Run("wait 1");
	}

	static void Next(Start start, int times) { for (int i = 0; i < times; i++) start.Run("click TutorialNextButton", "wait 0.6"); }

	[Fact]
	public void QuestLevelWithTeleportersShowsItsTutorialsOnceThenStarts()
	{
		using var start = Returning();
		// The tap picks the map node that the assertions below expect as level index 3.
		start.Run("click QuestButton", "wait 2", "tap 879 848", "wait 1", "click LevelStartPlayButton", "wait 1");
		Assert.Equal(3, GameManager.Instance.CurrentLevel);
		Assert.Equal(MenuManager.State.PreGame_Display, MenuManager.Instance.MenuState);
		Assert.Contains("Tutorial: Step on a teleporter", start.Log);
		// One click per tutorial in the expected list; the round only becomes active after the
		// fifth.
		Next(start, 5);
		Assert.Equal(MenuManager.State.InGame_Active, MenuManager.Instance.MenuState);
		Assert.Equal(new[] { "Fruit", "PowerupShield", "PowerupTimer", "Seeker", "Teleporter" }, Seen());

		start.Run("click PauseButton", "click QuitButton", "click QuitConfirmYesButton", "wait 2", "click FailMapButton", "wait 2");
		// The number of pieces split on "Tutorial: " counts pages shown so far, so an equal count
		// after replaying proves none was shown again.
		int shown = start.Log.Split("Tutorial: ").Length;
		start.Run("tap 879 848", "wait 1", "click LevelStartPlayButton", "wait 1");
		Assert.Equal(MenuManager.State.InGame_Active, MenuManager.Instance.MenuState);
		Assert.Equal(shown, start.Log.Split("Tutorial: ").Length);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void BackKeyDuringLevelTutorialsStartsTheRoundAndKeepsTheRestForNextTime()
	{
		using var start = Returning();
		Play(start, 3);
		Next(start, 1);
		// Escape after the first page marks only that tutorial as seen; the other pages stay
		// unseen and return on the next play.
		start.Run("key Escape", "wait 1");
		Assert.Equal(MenuManager.State.InGame_Active, MenuManager.Instance.MenuState);
		Assert.False(MenuManager.Instance.PopUpActivated);
		Assert.Equal(new[] { "Teleporter" }, Seen());

		Play(start, 3);
		// Only the text from the last "Tutorial: " entry is searched, so this checks the most
		// recent page shown on replay.
		Assert.Contains("Tutorial: Eat every piece of fruit", start.Log.Substring(start.Log.LastIndexOf("Tutorial: ")));
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void LevelsAskForTheTutorialsOfTheirPartsAndSkipSeenOnes()
	{
		using var start = Returning();
		var cases = new[]
		{
			(1, new[] { "Fruit", "Letters", "PowerupScore", "PowerupTimer", "Wanderer" }),
			(2, new[] { "Painting", "PowerupRage", "PowerupSpeed", "Seeker", "Wanderer" }),
			(4, new[] { "FlyingEnemy", "PowerupRage", "PowerupScore", "Trigger" }),
			(5, new[] { "CoinThief", "PowerupShield", "PowerupSpeed", "Wanderer" }),
		};
		foreach (var (level, expected) in cases)
		{
			// Clearing every path's key before each level makes Seen reflect that level alone;
			// after the loop only level 5's tutorials remain marked.
			foreach (var path in Paths) PlayerPrefs.DeleteKey(path);
			Play(start, level);
			Next(start, expected.Length);
			Assert.Equal(MenuManager.State.InGame_Active, MenuManager.Instance.MenuState);
			Assert.Equal(expected, Seen());
		}

		// Level 3 after level 5: its shield tutorial is seen already, the other four show.
		Play(start, 3);
		// Three of the four unseen pages still leave the game waiting in pre-game; the fourth
		// click starts it.
		Next(start, 3);
		Assert.Equal(MenuManager.State.PreGame_Display, MenuManager.Instance.MenuState);
		Next(start, 1);
		Assert.Equal(MenuManager.State.InGame_Active, MenuManager.Instance.MenuState);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void SettingsTutorialButtonWalksAllTutorials()
	{
		using var start = Returning();
		start.Run("click SettingsButton", "click SettingsTutorialButton", "wait 1");
		// Every page but the last keeps the popup open; the last click closes it and returns to
		// the main menu.
		Next(start, TutorialController.AllTutorials.Length - 1);
		Assert.True(MenuManager.Instance.PopUpActivated);
		Next(start, 1);
		Assert.False(MenuManager.Instance.PopUpActivated);
		Assert.Equal(MenuManager.State.Menu_Main, MenuManager.Instance.MenuState);
		Assert.All(TutorialController.AllTutorials, p => Assert.True(UserDetails.HasSeenTutorial(p), p));
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void CreditsButtonTogglesThePages()
	{
		using var start = Returning();
		start.Run("click SettingsButton", "click CreditsButton", "wait 0.1");
		Assert.Contains("Credits page 2", start.Run("show"));
		start.Run("click CreditsButton", "wait 0.1");
		Assert.Contains("Credits page 1", start.Run("show"));
	}

	[Fact]
	public void DataUsageLabelFollowsTheConsent()
	{
		using var start = Returning();
		start.Run("click SettingsButton");
		Assert.Contains("Data Usage (On)", start.Run("show"));
		// Settings is reopened after the choice so the label is read again with the new consent.
		start.Run("click DataUsageButton", "click DisableButton", "click SettingsButton");
		Assert.False(AnalyticsHelper.Instance.HasTrackingConsent);
		Assert.Contains("Data Usage (Off)", start.Run("show"));
		start.Run("click DataUsageButton", "click AllowButton", "click SettingsButton");
		Assert.Contains("Data Usage (On)", start.Run("show"));
	}

	[Fact]
	public void LevelTestSceneSpawnsOnF5AndSavesAScreenshotPerLevelOnF11()
	{
		using var start = new Start();
		string folder = Directory.GetCurrentDirectory();
		Directory.CreateDirectory(start.Data);
		// Screenshots land in the current directory, so it is moved into the data folder that
		// Dispose deletes, and restored in the finally block for later tests.
		Directory.SetCurrentDirectory(start.Data);
		try
		{
			start.Host.Boot("LevelTest");
			Assert.Equal("level0", LevelController.Instance.CurrentLevel.name);
			start.Run("key F5", "wait 1");
			Assert.Equal("level1", LevelController.Instance.CurrentLevel.name);
			// The long wait gives F11 time to step through and capture all ten levels listed
			// below.
			start.Run("key F11", "wait 55");
			var names = new[] { "level0", "level1", "level2", "level3", "level4", "level5", "arcade0", "arcade1", "bonus0", "bonus1" };
			foreach (var name in names)
			{
				var png = File.ReadAllBytes(name + ".png");
				// Bytes 16 to 23 of a PNG are the width and height from its header chunk, so this
				// checks each screenshot's size.
				Assert.Equal(new byte[] { 0, 0, 4, 56, 0, 0, 7, 128 }, png.Skip(16).Take(8).ToArray()); // 1080 x 1920
			}
		}
		finally { Directory.SetCurrentDirectory(folder); }
	}
}
