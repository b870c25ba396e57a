// The level designers' scene ("LevelTest"): a camera, a LevelController with the main scene's level prefabs,
// and LevelTest over the shipped levels (F5 spawns the next one, F11 saves a screenshot of each).
using System.Linq;
using System.Reflection;
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	public static void BuildLevelTest(Transform root)
	{
		Make<Camera>("Main Camera", root).gameObject.tag = "MainCamera";
		// The prefabs and levels are made as the main scene makes them, on a game object that never wakes.
		var game = Make<GameManager>("LevelData", Object("Assets", root, false).transform);
		BuildLevels(game);
		var source = game.GetComponent<LevelController>();

		var go = Object("LevelController", root, false);
		var controller = go.AddComponent<LevelController>();
		foreach (var f in typeof(LevelController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
			f.SetValue(controller, f.GetValue(source));
		Set(controller, "tileThemeCycler", Object("TileThemeCycler", go.transform).AddComponent<TileThemeCycler>());
		go.SetActive(true);

		var test = Make<LevelTest>("LevelTest", root);
		var levels = new[] { "levels", "arcadeLevels", "bonusLevels" }.SelectMany(field => Get<Level[]>(game, field)).ToArray();
		Set(test, "levels", levels);
		test.ScreenshotFrom = 0;
		test.ScreenshotTo = levels.Length - 1;
	}
}
