// The main scene's rewards parts.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildRewards(MenuManager menu)
	{
	}
}
