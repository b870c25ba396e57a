/*
 * Boots the game from an empty save and again from the save it left behind. Along the way it
 * drives the consent popup, the five tutorial pages, and the main menu's music and quit controls
 * through commands run on a Start.
 */
using Xunit;

public class BootTests
{
	[Fact]
	public void FirstBootRunsSplashConsentAndTutorialsIntoLevelZero()
	{
		using var start = new Start();
		start.Host.Boot();
		start.Run("wait 8");
		Assert.Equal(MenuManager.State.SplashScreen, MenuManager.Instance.MenuState);
		Assert.True(MenuManager.Instance.PopUpActivated);
		start.Run("click AllowButton", "wait 1");
		Assert.True(AnalyticsHelper.Instance.HasAskedForTrackingConsent);
		Assert.Equal(MenuManager.State.Tutorial, MenuManager.Instance.MenuState);
		// A null reply means each of the five Next clicks found its button. After them the game
		// opens level 0 on its pre-game display.
		for (int i = 0; i < 5; i++) Assert.Null(start.Host.Run("click TutorialNextButton")); 
		start.Run("wait 1");
		Assert.Equal(MenuManager.State.PreGame_Display, MenuManager.Instance.MenuState);
		Assert.Equal(0, GameManager.Instance.CurrentLevel);
		// Level 0 spawned, its floor and goals on screen.
		var show = start.Run("show");
		Assert.Contains("| ....... |", show);
		Assert.Contains("Goal1: Collect 8 Jigsaw bits", show);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void SecondBootReadsTheSaveAndBacksOutThroughTheQuitPopup()
	{
		using var start = new Start();
		start.Host.Boot();
		start.Run("wait 8", "click AllowButton", "wait 1");
		for (int i = 0; i < 5; i++) start.Run("click TutorialNextButton");
		start.Run("quit");
		int coins = UserDetails.playerdetails.Currency;

		start.Host.Boot();
		start.Run("wait 8");
		Assert.Equal(MenuManager.State.Menu_Main, MenuManager.Instance.MenuState);
		Assert.Equal(coins, UserDetails.playerdetails.Currency);
		// Music is turned off, then the game quits; the next boot must read MusicOn as false from
		// the save.
		start.Run("click MusicButton", "quit");

		start.Host.Boot();
		start.Run("wait 8");
		Assert.False(UserDetails.MusicOn);
		// Two Escape presses from the main menu bring up the quit popup, and its Yes sets the
		// host's Quit flag.
		start.Run("key Escape", "key Escape");
		Assert.True(MenuManager.Instance.PopUpActivated);
		start.Run("click QuitYesButton");
		Assert.True(start.Host.Quit);
	}
}
