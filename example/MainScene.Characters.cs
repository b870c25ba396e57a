// The main scene's characters.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildCharacters(CharacterManager characters, MenuManager menu)
	{
	}
}
