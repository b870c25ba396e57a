// The main scene's quest parts.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildQuest(MenuManager menu, GameManager game)
	{
	}
}
