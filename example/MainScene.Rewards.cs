// The main scene's rewards parts. The daily bomb and the calendar are built in MainScene.Characters.cs.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildRewards(MenuManager menu)
	{
		// The UI's positive and negative sounds (MusicManager.eUISound), played by the daily bomb's button.
		var music = menu.transform.parent.GetComponentInChildren<MusicManager>(true);
		if (music.UIClips.Length == 0) music.UIClips = new[] { AudioClip.Create("Positive", 44100, 1, 44100, false), AudioClip.Create("Negative", 44100, 1, 44100, false) };
	}
}
