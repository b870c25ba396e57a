// The main scene, built in code as Unity's scene and prefab files would hold it.
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	public static void Build(Transform root)
	{
		Make<UserDetails>("UserDetails", root);
		// The music plays on the manager's own source, the one the mute buttons find on the object.
		var music = Object("MusicManager", root).AddComponent<MusicManager>();
		music.MusicSource = music.MusicSrc = music.gameObject.AddComponent<AudioSource>();
		Fill(music);
		Make<BackButtonController>("BackButtonController", root);
		var characters = Make<CharacterManager>("CharacterManager", root);
		Make<AchievementsManager>("AchievementsManager", root);
		Make<AdsHelper>("AdsHelper", root);
		var camera = Make<Camera>("Main Camera", root);
		camera.gameObject.tag = "MainCamera";
		var game = Make<GameManager>("GameManager", root);
		var menu = Make<MenuManager>("MenuManager", root);
		BuildCharacters(characters, menu);
		BuildLevels(game);
		BuildTutorials(menu);
		BuildMenus(menu, game);
		BuildQuest(menu, game);
		BuildRewards(menu);
		BuildServices(menu);
		BuildShop(menu, game);
		BuildSettings(menu);
		BuildArcade(menu, game);
		BuildScreens(menu, game);
	}
}
