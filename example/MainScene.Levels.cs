// The main scene's levels.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildLevels(GameManager game)
	{
	}
}
