// The main scene's levels: LevelController's and the Overworld's prefabs, and the level data (assets/levels,
// themes.json, words.json) read with JsonUtility, references resolved by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	/// <summary>
	/// One theme entry from themes.json: its colours are hex strings, and backgroundPrefab is a
	/// name that MakeTheme turns into a prefab.
	/// </summary>
	[Serializable] class ThemeData { public string backgroundColor; public string backgroundPrefab; public string[] colours; }
	[Serializable] class ThemeFile { public ThemeData[] themes; public ThemeData greyscale; }
	/// <summary>
	/// Reads only the enemy names from a level file; the same text fills the Level itself
	/// elsewhere.
	/// </summary>
	[Serializable] class LevelRefs { public string[] enemyPrefabs; }

	/// <summary>
	/// Builds every prefab and data asset for the LevelController, GameManager and Overworld, then
	/// assigns them by field name. The helpers share the materials and backgrounds caches, so one
	/// name always yields the same object. The enemies dictionary has to exist before Levels runs,
	/// because each level's enemy names are resolved through it.
	/// </summary>
	static void BuildLevels(GameManager game)
	{
		var controller = game.GetComponent<LevelController>();
		var materials = new Dictionary<string, Material>();
		var backgrounds = new Dictionary<string, GameObject>();
		Color Colour(string html) { ColorUtility.TryParseHtmlString(html, out var c); return c; }
		// A blank placeholder material; one named "#RRGGBB" has that colour.
		Material Mat(string name)
		{
			// Cached by name, so every tile, icon or theme that asks for "#47BDFA" gets the same
			// Material instance. Any name not starting with # gets white.
			if (!materials.TryGetValue(name, out var m))
				materials[name] = m = new Material(Shader.Find("Standard")) { name = name, color = name.StartsWith("#") ? Colour(name) : Color.white };
			return m;
		}
		ParticleSystem Particles(string name) { return EngineLoop.Prefab(name, typeof(ParticleSystem)).GetComponent<ParticleSystem>(); }
		T Part<T>(string name, GameObject parent, bool active = true) where T : Component { return Object(name, parent.transform, active).AddComponent<T>(); }
		// The sphere has radius 0.3: a trigger for pickups and enemies, solid for the player.
		SphereCollider Sphere(GameObject go, bool trigger) { var s = go.AddComponent<SphereCollider>(); s.radius = 0.3f; s.isTrigger = trigger; return s; }

		// Data: themes, words, the teleporter and trigger material sets.
		var themeFile = JsonUtility.FromJson<ThemeFile>(File.ReadAllText(Host.AssetPath("themes.json")));
		Theme MakeTheme(ThemeData data)
		{
			var theme = new Theme();
			Set(theme, "backgroundColor", Colour(data.backgroundColor));
			// Themes that name the same background share one prefab object instead of each
			// building its own.
			if (!backgrounds.TryGetValue(data.backgroundPrefab, out var background))
				backgrounds[data.backgroundPrefab] = background = EngineLoop.Prefab(data.backgroundPrefab, typeof(SpriteRenderer));
			Set(theme, "backgroundPrefab", background);
			Set(theme, "colours", data.colours.Select(Mat).ToArray());
			return theme;
		}
		var themes = ScriptableObject.CreateInstance<ThemeCollection>();
		themes.name = "Themes";
		Set(themes, "themes", themeFile.themes.Select(MakeTheme).ToArray());
		// The greyscale theme is built the same way but kept out of the collection; it goes to
		// both the controller and the overworld.
		var greyscale = MakeTheme(themeFile.greyscale);
		var words = ScriptableObject.CreateInstance<WordCollection>();
		words.name = "Words";
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Host.AssetPath("words.json")), words);
		MaterialSetsCatalogue Catalogue(string name, params string[] parts)
		{
			var catalogue = ScriptableObject.CreateInstance<MaterialSetsCatalogue>();
			catalogue.name = name + "Materials";
			// Makes four sets, each with one material per part in the given order.
			// Catalogue("Teleporter", "On", "Off") yields "Teleporter1 On" and "Teleporter1 Off"
			// up to "Teleporter4 On" and "Teleporter4 Off".
			catalogue.materialSets = Enumerable.Range(1, 4).Select(i => new MaterialSetsCatalogue.MatPair { materials = parts.Select(p => Mat(name + i + " " + p)).ToArray() }).ToArray();
			return catalogue;
		}

		// Tiles: a mesh on the root; teleporters and triggers are trigger boxes the player walks into.
		LevelTile Tile(Type type, string name, bool trigger)
		{
			var go = EngineLoop.Prefab(name, typeof(MeshFilter), typeof(MeshRenderer));
			// The material takes the prefab's name, so each tile kind gets its own cached
			// placeholder.
			go.GetComponent<MeshRenderer>().sharedMaterial = Mat(name);
			if (trigger) { var box = go.AddComponent<BoxCollider>(); box.size = new Vector3(0.5f, 1f, 0.5f); box.isTrigger = true; }
			var tile = (LevelTile)go.AddComponent(type);
			// Of the tile kinds, only teleporters get enter and exit particles.
			if (tile is LevelTeleporter) { Set(tile, "_enterParticles", Particles("TeleportEnter")); Set(tile, "_exitParticles", Particles("TeleportExit")); }
			Fill(tile);
			return tile;
		}
		// This plain tile prefab is shared by the controller and the overworld below.
		var tilePrefab = Tile(typeof(LevelTile), "LevelTile", false);

		// Collectables: a trigger sphere on the root and the look on an "Icon" child.
		T MakeCollectable<T>(string name, params Type[] look) where T : Collectable
		{
			var go = EngineLoop.Prefab(name);
			Sphere(go, true);
			var icon = Object("Icon", go.transform);
			// The look components go on the Icon child, and each setting below applies only if its
			// component was requested.
			foreach (var type in look) icon.AddComponent(type);
			if (icon.GetComponent<Renderer>() != null) icon.GetComponent<Renderer>().sharedMaterial = Mat(name);
			if (icon.GetComponent<CollectableRotate>() != null) Set(icon.GetComponent<CollectableRotate>(), "speed", 90f);
			if (icon.GetComponent<CollectableBob>() != null) { Set(icon.GetComponent<CollectableBob>(), "speed", 3f); Set(icon.GetComponent<CollectableBob>(), "amount", 0.1f); }
			var c = go.AddComponent<T>();
			Set(c, "icon", icon);
			return c;
		}
		// Makes one Bit prefab per eColor value in enum order, each named "Bit" plus the colour.
		var bits = ((Bit.eColor[])Enum.GetValues(typeof(Bit.eColor))).Select(colour => MakeCollectable<Bit>("Bit" + colour, typeof(MeshFilter), typeof(MeshRenderer), typeof(CollectableRotate))).ToArray();
		var coin = MakeCollectable<Coin>("Coin", typeof(MeshFilter), typeof(MeshRenderer), typeof(CollectableRotate));
		var fruit = MakeCollectable<Fruit>("Fruit", typeof(tk2dSprite), typeof(CollectableBob));
		var letter = MakeCollectable<Letter>("Letter", typeof(MeshFilter), typeof(MeshRenderer), typeof(CollectableBob));
		// Makes one placeholder mesh per eCharacter member in enum order, each named "Letter" plus
		// the member name.
		Set(letter, "letterMeshes", Enum.GetNames(typeof(Letter.eCharacter)).Select(n => new Mesh { name = "Letter" + n }).ToArray());
		var powerup = MakeCollectable<Powerup>("Powerup", typeof(tk2dSprite), typeof(ColourCycle));
		var cycle = powerup.GetIcon().GetComponent<ColourCycle>();
		cycle.sprite = powerup.GetIcon().GetComponent<tk2dSprite>();
		cycle.ColourstoCycle = new[] { "#AA4AFB", "#6AFF35", "#FF5034", "#47BDFA", "#35FFAF", "#FFFFFF" }.Select(Colour).ToArray();
		// The powerup's colour cycle is built disabled.
		cycle.enabled = false;
		Set(powerup, "colourcycle", cycle);
		// Fill runs for each collectable only after all of its explicit fields are set.
		foreach (Collectable c in bits.Concat(new Collectable[] { coin, fruit, letter, powerup })) Fill(c);

		// The player: collider on the root, the character's sprite and shadow as children, the fuse above.
		var playerGo = EngineLoop.Prefab("Player");
		Sphere(playerGo, false);
		var playerSprite = Object("Sprite", playerGo.transform);
		var playerRenderer = playerSprite.AddComponent<SpriteRenderer>();
		var playerAnimator = playerSprite.AddComponent<AtlasAnimator>();
		var fuse = Part<PlayerFuse>("Fuse", playerGo);
		Set(fuse, "fuseSegments", 4);
		Set(fuse, "maxDistance", 0.12f);
		Set(fuse, "fuseMinPercent", 0.2f);
		Set(fuse, "segmentOffset", new Vector3(0f, 0.8f, 0f));
		Set(fuse, "flameOffset", new Vector3(0f, 0.05f, 0f));
		Set(fuse, "fuseSegmentPrefab", EngineLoop.Prefab("FuseSegment", typeof(SpriteRenderer)).transform);
		Set(fuse, "fuseFlamePrefab", EngineLoop.Prefab("FuseFlame", typeof(SpriteRenderer)).transform);
		var player = playerGo.AddComponent<Player>();
		Set(player, "sprite", playerSprite.transform);
		Set(player, "shadow", Part<SpriteRenderer>("Shadow", playerGo).transform);
		Set(player, "powerup", Part<tk2dSprite>("Powerup", playerGo, false));
		Set(player, "onKillParticleEffect", Particles("PlayerExplosion"));
		var playerAnimations = playerGo.AddComponent<PlayerAnimations>();
		Set(playerAnimations, "_animator", playerAnimator);
		Set(playerAnimations, "_renderer", playerRenderer);
		Set(playerAnimations, "shieldColor1", Colour("#47BDFA"));
		Set(playerAnimations, "shieldColor2", Color.white);
		// Fill runs on the player and the fuse only after every explicit field on both is set.
		Fill(player);
		Fill(fuse);

		// Enemies: trigger sphere, audio and EnemyAnimations on the root; body sprite (with its clips), eyes and shadow as children.
		Enemy MakeEnemy(Type type, string name, bool seeker, string art)
		{
			var go = EngineLoop.Prefab(name);
			Sphere(go, true);
			var audio = go.AddComponent<AudioSource>();
			var sprite = Part<tk2dSprite>("Sprite", go);
			var animator = sprite.gameObject.AddComponent<tk2dSpriteAnimator>();
			// Each of the six clips has two frames at 8 fps, named from the art prefix and the
			// lowercased clip name: art "enemy1" with clip "BackMove" gives "enemy1_backmove1" and
			// "enemy1_backmove2".
			animator.Library.clips = new[] { "BackVulnerable", "FrontVulnerable", "BackRespawn", "FrontRespawn", "BackMove", "FrontMove" }
				.Select(clip => new tk2dSpriteAnimationClip { name = clip, fps = 8f, frames = new[] { art + "_" + clip.ToLowerInvariant() + "1", art + "_" + clip.ToLowerInvariant() + "2" } }).ToArray();
			var eyes = Part<tk2dSprite>("Eyes", go);
			var enemy = (Enemy)go.AddComponent(type);
			var animations = go.AddComponent<EnemyAnimations>();
			enemy.seeker = seeker;
			enemy.enemyAnimations = animations;
			enemy.audiosource = audio;
			Set(enemy, "sprite", sprite);
			Set(enemy, "eyes", eyes);
			Set(enemy, "shadow", Part<tk2dSprite>("Shadow", go));
			// The explosion prefab takes the enemy's name, as in "SeekerExplosion".
			Set(enemy, "onKillParticleEffect", Particles(name + "Explosion"));
			Set(animations, "animations", animator);
			Set(animations, "eyes", eyes);
			Fill(enemy);
			return enemy;
		}
		// The keys are the names that level files list in enemyPrefabs. Wanderer and Seeker share
		// the Enemy class and enemy1 art, and differ only in the seeker flag.
		var enemies = new Dictionary<string, Enemy>
		{
			{ "Wanderer", MakeEnemy(typeof(Enemy), "Wanderer", false, "enemy1") },
			{ "Seeker", MakeEnemy(typeof(Enemy), "Seeker", true, "enemy1") },
			{ "FlyingEnemy", MakeEnemy(typeof(FlyingEnemy), "FlyingEnemy", false, "flying") },
			{ "CoinThief", MakeEnemy(typeof(CoinThief), "CoinThief", false, "thief") },
		};

		Set(controller, "themes", themes);
		Set(controller, "greyscaleTheme", greyscale);
		Set(controller, "words", words);
		Set(controller, "tilePrefab", tilePrefab);
		Set(controller, "teleporterPrefab", Tile(typeof(LevelTeleporter), "Teleporter", true));
		Set(controller, "triggerPrefab", Tile(typeof(LevelTrigger), "Trigger", true));
		Set(controller, "movableTilePrefab", Tile(typeof(LevelMovableTile), "MovableTile", false));
		Set(controller, "teleporterMaterialCatalogue", Catalogue("Teleporter", "On", "Off"));
		Set(controller, "triggerMaterialCatalogue", Catalogue("Trigger", "Released", "Pressed", "Movable"));
		Set(controller, "playerPrefab", player);
		Set(controller, "bitPrefabs", bits);
		Set(controller, "coinPrefab", coin);
		Set(controller, "fruitPrefab", fruit);
		Set(controller, "letterPrefab", letter);
		Set(controller, "powerupPrefab", powerup);
		// Of the enemies, only CoinThief goes to the controller directly; the others are reached
		// through each level's enemies array.
		Set(controller, "coinThiefPrefab", enemies["CoinThief"]);
		Set(controller, "EnemyColours", new[] { "#FF5034", "#AA4AFB", "#FFA70F", "#FC67E2", "#47BDFA", "#6AFF35" }.Select(Colour).ToArray());

		// Levels: assets/levels/<kind><n>.json, in number order; "enemyPrefabs" names the level's enemies.
		Level[] Levels(string kind)
		{
			// Sorting by path length first gives number order without zero padding, so level9.json
			// comes before level10.json. Paths of equal length fall back to ordinal order.
			return Directory.GetFiles(Host.AssetPath("levels"), kind + "*.json").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal).Select(file =>
			{
				string json = File.ReadAllText(file);
				var level = ScriptableObject.CreateInstance<Level>();
				level.name = Path.GetFileNameWithoutExtension(file);
				JsonUtility.FromJsonOverwrite(json, level);
				// A level with no enemyPrefabs gets an empty array. A name missing from the
				// dictionary throws KeyNotFoundException and the build stops.
				Set(level, "enemies", (JsonUtility.FromJson<LevelRefs>(json).enemyPrefabs ?? new string[0]).Select(n => enemies[n]).ToArray());
				return level;
			}).ToArray();
		}
		// The GameManager keeps three arrays: story, arcade and bonus levels.
		Set(game, "levels", Levels("level"));
		Set(game, "arcadeLevels", Levels("arcade"));
		Set(game, "bonusLevels", Levels("bonus"));

		// The overworld: disabled until MenuManager opens it; its own orthographic camera looks down the map's diagonal.
		var overworld = Get<Overworld>(game, "overworld");
		overworld.enabled = false;
		var camera = Get<Camera>(overworld, "camera");
		camera.name = "OverworldCamera";
		// The camera moves up beside the game object; its local pose is set below.
		camera.transform.SetParent(game.transform.parent, false);
		camera.orthographic = true;
		camera.orthographicSize = 6f;
		camera.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
		// Pitched 30° and turned 45°, the camera sits 50 units back along its own view direction,
		// so it looks at the world origin. An orthographic size of 6 shows 12 units from top to
		// bottom.
		camera.transform.position = camera.transform.rotation * (Vector3.back * 50f);
		Set(overworld, "greyscaleTheme", greyscale);
		Set(overworld, "scrollOffset", -6f);
		Set(overworld, "scrollSpeed", 1f);
		Set(overworld, "scrollThreshold", 30f);
		Set(overworld, "scrollFriction", 0.9f);
		var stray = Get<PopUpPanel>(overworld, "GameStartPopUp").gameObject;
		// Deactivating takes the overworld's own popup out of play at once, since Destroy only
		// removes it at the end of the frame. The game's popup then takes its place.
		stray.SetActive(false);
		UnityEngine.Object.Destroy(stray);
		Set(overworld, "GameStartPopUp", Get<PopUpPanel>(game, "GameStartPopUp"));
		Set(overworld, "tilePrefab", tilePrefab);

		// A level node has a BoxCollider on the root, a tile mesh, an inactive character child and
		// three stars named Star1 to Star3.
		var node = EngineLoop.Prefab("OverworldLevel", typeof(BoxCollider));
		var levelNode = node.AddComponent<OverworldLevel>();
		Set(levelNode, "tile", Part<MeshRenderer>("Tile", node));
		Set(levelNode, "_characterAnimator", Part<SpriteRenderer>("Character", node, false).gameObject.AddComponent<AtlasAnimator>());
		Set(levelNode, "stars", Enumerable.Range(1, 3).Select(i => Part<tk2dSprite>("Star" + i, node)).ToArray());
		Fill(levelNode);
		Set(overworld, "levelPrefab", levelNode);

		// A bonus node has only the collider and the tile here.
		var bonusNode = EngineLoop.Prefab("OverworldBonusLevel", typeof(BoxCollider));
		var bonus = bonusNode.AddComponent<OverworldBonusLevel>();
		Set(bonus, "tile", Part<MeshRenderer>("Tile", bonusNode));
		Fill(bonus);
		Set(overworld, "bonusPrefab", bonus);
	}
}
