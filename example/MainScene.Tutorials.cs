// The main scene's tutorials.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildTutorials(MenuManager menu)
	{
	}
}
