using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the start's host on a fresh save folder, with its log captured.</summary>
public class Start : IDisposable
{
	public readonly Host Host = new Host();
	public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter log = new StringWriter();
	readonly TextWriter console = Console.Out;

	public Start()
	{
		Environment.SetEnvironmentVariable("GAME_DATA", Data);
		Console.SetOut(log);
		// A new process starts with the game's static state as declared.
		AchievementsManager.AchievementsList.Clear();
		UserDetails.TutorialActive = true;
		UserDetails.ARCADEMODE = false;
		UserDetails.ArcadeLevel = UserDetails.ArcadeScore = 0;
	}

	public string Log => log.ToString();

	/// <summary>A returning player (consent given, tutorial seen) booted to the main menu; the save may be set first, with the game's own keys.</summary>
	public static Start Returning(Action save = null)
	{
		var start = new Start();
		foreach (var key in new[] { "PlayerTrackingConsent", "TutorialShown" }) UnityEngine.PlayerPrefs.SetInt(key, 1);
		UnityEngine.PlayerPrefs.SetInt("FirstPlay", 0);
		save?.Invoke();
		start.Host.Boot();
		start.Run("wait 8");
		return start;
	}

	/// <summary>Runs command lines; returns what they answered.</summary>
	public string Run(params string[] lines)
	{
		var answers = new StringWriter();
		foreach (var line in lines) answers.WriteLine(Host.Run(line));
		return answers.ToString();
	}

	public void Dispose()
	{
		Console.SetOut(console);
		if (Directory.Exists(Data)) Directory.Delete(Data, true);
	}
}
