// The main scene's screen dressing: the cameras' scalers and view, the themed backgrounds, the clouds, the
// LEVEL n label, the overworld menu button's lock, the main menu's cog side menu, glow, sleepy Zs and
// platform icons, the coin attractor and the gatcha explosion.
using System.Linq;
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildScreens(MenuManager menu, GameManager game)
	{
		var root = menu.transform.parent;
		var levels = game.GetComponent<LevelController>();
		T Part<T>(string name, Transform parent) where T : Component => Object(name, parent).AddComponent<T>();
		Color[] palette = { new Color(1f, 0.31f, 0.2f), new Color(0.67f, 0.29f, 0.98f), new Color(1f, 0.65f, 0.06f), new Color(0.28f, 0.74f, 0.98f), new Color(0.42f, 1f, 0.21f) };

		// The world camera looks down at the level from where ScreenShake rests it, sized for the screen's aspect,
		// zooms out for arcade, and keeps every camera inside the safe area.
		var camera = root.Find("Main Camera").gameObject;
		var view = camera.AddComponent<CameraView>();
		Set(view, "angle", new Vector3(40f, 45f, 0f));
		Set(view, "distance", 32f);
		camera.AddComponent<CameraAspectScaler>();
		Set(camera.AddComponent<CameraArcadeScaler>(), "_arcadeOffset", 1.5f);
		camera.AddComponent<CameraSafeArea>();

		// Backgrounds: one a theme and the coming-soon (greyscale) one, in a row that slides to the level's world;
		// their own camera zooms in for play and out for the overworld.
		var background = Object("Background", root).transform;
		var backgroundCamera = Part<Camera>("BackgroundCamera", background);
		backgroundCamera.orthographic = true;
		backgroundCamera.depth = -1f;
		backgroundCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
		Set(backgroundCamera.gameObject.AddComponent<LevelCameraTransition>(), "_backgroundCamera", backgroundCamera);
		var gradient = Part<MeshRenderer>("BackgroundGradient", backgroundCamera.transform);
		gradient.sharedMaterial = new Material(Shader.Find("Standard")) { name = "BackgroundGradient" };
		var comingSoon = ScriptableObject.CreateInstance<ThemeCollection>();
		comingSoon.name = "ComingSoonThemes";
		Set(comingSoon, "themes", new[] { Get<Theme>(levels, "greyscaleTheme") });
		var backgrounds = Part<BackgroundController>("Backgrounds", background);
		Set(backgrounds, "_worldCamera", camera.GetComponent<Camera>());
		Set(backgrounds, "_spacing", new Vector3(20f, 0f, 0f));
		Set(backgrounds, "_backgroundGradient", gradient);
		Set(backgrounds, "_comingSoonThemes", comingSoon);

		// The game's clouds drift across the level and flash theme colours as bits are collected.
		var clouds = Get<CloudSpriteController>(game, "cloudController");
		for (int i = 0; i < 3; i++)
		{
			var cloud = Part<Cloud>("Cloud" + (i + 1), clouds.transform);
			cloud.gameObject.AddComponent<tk2dSprite>().SetSprite("cloud1");
			cloud.transform.localPosition = new Vector3(-10f + i * 10f, 6f + i, 0f);
			Set(cloud, "movementSpeed", 0.5f + i * 0.25f);
			Set(cloud, "limits", new Vector2(-15f, 15f));
		}
		Set(clouds.gameObject.AddComponent<CloudThemeCycler>(), "_colors", palette);

		// The menus' backdrop (main menu and character selection): scaled for screens wider than 4:3, its clouds
		// pulse and take a colour, and the coin counter pulls the coin particles in.
		var backdrop = Get<GameObject>(menu, "MenuGeneric").transform;
		var scaler = backdrop.gameObject.AddComponent<CameraScaler>();
		Set(scaler, "min", 0.8f);
		Set(scaler, "max", 1f);
		Set(scaler, "distance", 0.1875f);
		var menuClouds = Part<CloudController>("MenuClouds", backdrop);
		Set(menuClouds, "CloudScale", Enumerable.Range(1, 2).Select(i =>
		{
			var pulse = Part<PulseScale>("MenuCloud" + i, menuClouds.transform);
			pulse.gameObject.AddComponent<tk2dSprite>().SetSprite("cloud1");
			pulse.AutoPlay = true;
			return pulse;
		}).ToArray());
		var cloudLayer = Part<MeshRenderer>("CloudLayer", menuClouds.transform);
		cloudLayer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "CloudLayer" };
		var cloudColour = cloudLayer.gameObject.AddComponent<MaterialColourCycle>();
		Set(cloudColour, "ColourstoCycle", palette);
		Set(menuClouds, "CloudColour", cloudColour);
		Part<CoinParticleAttractor>("CoinParticleAttractor", backdrop);

		// The HUD's LEVEL n / BONUS n label, in its theme colour; it shows as a level spawns and hides on the first move.
		var label = Part<tk2dTextMesh>("LevelCountDisplay", Get<GameObject>(menu, "InGame").transform);
		Set(label.gameObject.AddComponent<LevelCountDisplay>(), "text", label);
		var theme = label.gameObject.AddComponent<ThemeBehaviour>();
		Fill(theme);
		Set(Get<ThemeColor>(theme, "color"), "color", new Color(1f, 0.8f, 0f, 1f));

		// The overworld's Menu button is locked for a moment after the overworld opens, its base greyed.
		var overworldMenu = Get<Overworld>(game, "overworld").transform.Find("OverworldMenuButton").gameObject;
		var lockButton = overworldMenu.AddComponent<LockBackButton>();
		Set(lockButton, "_time", 0.5f);
		Set(lockButton, "_uiItem", overworldMenu.GetComponent<tk2dUIItem>());
		Set(lockButton, "_baseSprite", overworldMenu.AddComponent<tk2dSprite>());
		Set(lockButton, "_iconSprite", Part<tk2dSprite>("Icon", overworldMenu.transform));

		// The main menu: a cog button slides the side menu's buttons in and out, turning its cog.
		var main = Get<GameObject>(menu, "MainMenu").transform;
		var side = Part<OffScreenMenu>("CogButton", main);
		Button(side.gameObject, side, "ToggleMenu");
		side.SpinningCog = Part<tk2dSprite>("Cog", side.transform).gameObject;
		foreach (var name in new[] { "MusicButton", "SoundButton", "SettingsButton", "AchievementsButton", "HighscoresButton" })
			side.menuElements.Add(main.Find(name));
		// The game services buttons show that platform's icons.
		foreach (var name in new[] { "AchievementsButton", "HighscoresButton" })
		{
			var icon = Part<tk2dSprite>("Icon", main.Find(name));
			var platform = icon.gameObject.AddComponent<SpriteForPlatform>();
			Set(platform, "android", name.Replace("Button", "_android"));
			Set(platform, "iOS", name.Replace("Button", "_ios"));
			Set(platform, "generic", name.Replace("Button", ""));
		}
		// The Play button glows; the waiting bomb character snores Zs that float up until the menu closes.
		var glow = Part<tk2dSprite>("PlayButtonGlow", Get<GameObject>(menu, "PlayButton").transform);
		var fade = glow.gameObject.AddComponent<FadePulse>();
		Set(fade, "_sprite", glow);
		Set(fade, "_pulseTime", 0.75f);
		Set(fade, "_minAlpha", 0.3f);
		Set(fade, "_maxAlpha", 1f);
		var zzz = Part<ZZZSpawner>("ZZZSpawner", Get<MenuCharacter>(menu, "menuCharacter").transform);
		zzz.transform.localPosition = new Vector3(0.5f, 1.5f, 0f);
		var z = EngineLoop.Prefab("Z", typeof(tk2dTextMesh), typeof(ZFloating));
		z.GetComponent<tk2dTextMesh>().text = "Z";
		zzz.ZObject = z;

		// The gatcha bomb's "blow" clip plays the explosion flipbook as the bomb goes off.
		var gatcha = Get<GameObject>(menu, "gatchaScreen");
		var explosion = Part<tk2dSprite>("Explosion", gatcha.transform).gameObject.AddComponent<tk2dSpriteAnimator>();
		explosion.Library.clips = new[] { new tk2dSpriteAnimationClip { name = "Explosion", frames = new[] { "explosion1", "explosion2", "explosion3" }, fps = 12f, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once } };
		Set(gatcha.AddComponent<tk2dAnimatorPlayer>(), "animator", explosion);
		var blow = gatcha.GetComponent<Animator>().runtimeAnimatorController.animationClips.First(c => c.name == "blow");
		blow.events = blow.events.Append(new AnimationEvent { functionName = "PlayAnimation", time = 1f }).ToArray();
	}
}
