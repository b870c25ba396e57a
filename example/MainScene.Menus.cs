// The main scene's menus.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildMenus(MenuManager menu)
	{
	}
}
