// The main scene's services parts.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildServices(MenuManager menu)
	{
	}
}
