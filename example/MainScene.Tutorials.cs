// The main scene's tutorials: the tutorial controller and its popup, the in-game swiping hand, and the
// tutorial prefabs under their Resources paths ("Tutorials/..."), as assets/tutorials.json lists them.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;
using static SceneBuilder;

public static partial class MainScene
{
	/// <summary>
	/// One entry of tutorials.json: path is the Resources path the prefab is registered under, and
	/// its last segment names the prefab; kind picks the component in the switch below; turn
	/// rotates the board about Y in degrees; piece, when not empty, adds a centre sprite for
	/// TutorialMove or replaces the flying enemy's sprite and name.
	/// </summary>
	[Serializable] class TutorialData { public string path, kind, message, piece; public float turn; }
	[Serializable] class TutorialList { public TutorialData[] tutorials; }

	// The console's view of a tutorial screen: prints its message when the screen opens.
	class TutorialMessage : MonoBehaviour
	{
		/// <summary>
		/// BuildTutorials wires this to the panel's message text mesh.
		/// </summary>
		[SerializeField] tk2dTextMesh text;
		void Start() { Debug.Log("Tutorial: " + text.text); }
	}

	/// <summary>
	/// Eight board points around the edge of a 3 by 3 unit square, one for each Bit.eColor in
	/// order. The even indices 0, 2, 4 and 6 hold fruit and letters, and the odd indices 1, 3, 5
	/// and 7 hold coins.
	/// </summary>
	static readonly Vector3[] squareWalk = { new Vector3(1.5f, 0, 0), new Vector3(1.5f, 0, -1.5f), new Vector3(0, 0, -1.5f), new Vector3(-1.5f, 0, -1.5f),
		new Vector3(-1.5f, 0, 0), new Vector3(-1.5f, 0, 1.5f), new Vector3(-0.75f, 0, 1.5f), new Vector3(0.75f, 0, 1.5f) };

	static void BuildTutorials(MenuManager menu)
	{
		// The game and level objects are siblings of the menu under root, and the true argument
		// also finds them while they are inactive.
		Transform root = menu.transform.parent;
		var game = root.GetComponentInChildren<GameManager>(true);

		// The scene's one controller (menus and game share it). Its own object is the popup's display
		// panel, so it is active only while tutorials show (CloseTutorial returns early on an inactive one).
		var controller = Get<TutorialController>(menu, "TutorialController");
		var popup = Get<PopUpPanel>(controller, "TutorialPopup");
		// Passing false keeps the popup's local transform as built when it moves under the menu.
		popup.transform.SetParent(menu.transform, false);
		Discard(Get<GameObject>(popup, "DisplayPanel"));
		// The popup's auto-made display panel is replaced, so showing or hiding the popup toggles
		// the controller's own object.
		Set(popup, "DisplayPanel", controller.gameObject);
		// The pre-game popup is the one the game opens.
		var gameStart = Get<PopUpPanel>(game, "GameStartPopUp");
		// PopUpPanel is one of SceneBuilder's Many kinds, so filling the controller made it a
		// popup of its own. That copy is dropped unless it already is the game's popup.
		if (Get<PopUpPanel>(controller, "GameStartPopUp") != gameStart) Discard(Get<PopUpPanel>(controller, "GameStartPopUp").gameObject);
		Set(controller, "GameStartPopUp", gameStart);

		var hand = Make<SwipingHand>("SwipingHand", root);
		hand.gameObject.AddComponent<SpriteRenderer>();
		// Start and end positions for the hand's swipe, both set as relative values.
		Set(hand, "relativeStartPosition", new Vector3(0.5f, 1, 1));
		Set(hand, "relativeEndPosition", new Vector3(0.5f, 1, -2));

		// Registered as a prefab under "Tutorials/TutorialPanel" so it can be loaded by that
		// Resources path.
		var panel = Prefab<TutorialPanel>("TutorialPanel", "Tutorials/TutorialPanel");
		var next = Get<tk2dSprite>(panel, "buttonIcon");
		next.name = "TutorialNextButton";
		// The panel's button icon becomes the Next button, and a click sends "Click" to the
		// panel's object.
		Button(next.gameObject, panel, "Click");
		Set(panel.gameObject.AddComponent<TutorialMessage>(), "text", Get<tk2dTextMesh>(panel, "message"));

		var levels = root.GetComponentInChildren<LevelController>(true);
		// An unknown kind throws, which stops the rest of the build.
		foreach (var data in JsonUtility.FromJson<TutorialList>(File.ReadAllText(Host.AssetPath("tutorials.json"))).tutorials)
		{
			// For example, "Tutorials/TutorialMove" gives the name "TutorialMove".
			string name = Path.GetFileName(data.path);
			ITutorial tutorial = data.kind switch
			{
				"TutorialMove" => Prefab<TutorialMove>(name, data.path),
				"TutorialBits" => Prefab<TutorialBits>(name, data.path),
				"TutorialLetters" => Prefab<TutorialLetters>(name, data.path),
				"TutorialFruit" => Prefab<TutorialFruit>(name, data.path),
				"TutorialCoinThief" => Prefab<TutorialCoinThief>(name, data.path),
				"TutorialFlyingEnemy" => Prefab<TutorialFlyingEnemy>(name, data.path),
				"TutorialPaintMechanic" => Prefab<TutorialPaintMechanic>(name, data.path),
				_ => throw new ArgumentException("unknown tutorial kind " + data.kind)
			};
			Set(tutorial, "message", data.message);
			Get<Transform>(tutorial, "ui").name = "UI";
			var camera = Get<Camera>(tutorial, "camera");
			camera.orthographic = true;
			// Seen from straight above at size 3, the view is 6 units high, which covers the ±1.5
			// walk with a margin.
			camera.orthographicSize = 3;
			camera.transform.localPosition = new Vector3(0, 10, 0);
			camera.transform.localRotation = Quaternion.Euler(90, 0, 0);
			// Every piece is parented to this board, so data.turn rotates the whole layout and
			// leaves the camera fixed.
			var board = Object("Board", tutorial.transform).transform;
			board.localRotation = Quaternion.Euler(0, data.turn, 0);
			switch (tutorial)
			{
				case TutorialMove _:
					Character(tutorial, "character", board);
					if (data.piece != "") Sprite(data.piece, board, Vector3.zero);
					Piece(tutorial, "hand", board).gameObject.AddComponent<tk2dSprite>().SetSprite("Hand");
					break;
				case TutorialBits bits:
					Character(tutorial, "character", board);
					// Point i gets colour i, so Bit0 at (1.5, 0, 0) is Blue. The last argument,
					// false, selects the coloured art.
					Set(bits, "bits", squareWalk.Select((p, i) => Sprite("Bit" + i, board, p, s => Bit.SetBitSprite(s, (Bit.eColor)i, false))).ToArray());
					// The UI copies use the grey art (true) and sit in one row, so Bit i lines up
					// at UIRow(i).
					Set(bits, "uiBits", squareWalk.Select((p, i) => Sprite("UIBit" + i, tutorial.UI, UIRow(i), s => Bit.SetBitSprite(s, (Bit.eColor)i, true)).GetComponent<tk2dSprite>()).ToArray());
					break;
				case TutorialFruit fruit:
					Character(tutorial, "character", board);
					// Fruit i stands on walk point i*2. For example, i = 3 gives (-0.75, 0, 1.5).
					Set(fruit, "fruit", Enumerable.Range(0, 4).Select(i => Sprite("Fruit" + i, board, squareWalk[i * 2], s => Fruit.SetFruitSprite(s, (Fruit.eFruitType)i, false))).ToArray());
					Set(fruit, "uifruit", Enumerable.Range(0, 4).Select(i => Sprite("UIFruit" + i, tutorial.UI, UIRow(i), s => Fruit.SetFruitSprite(s, (Fruit.eFruitType)i, true)).GetComponent<tk2dSprite>()).ToArray());
					break;
				case TutorialLetters letters:
					Character(tutorial, "character", board);
					// One empty mesh is made per Letter.eCharacter name, and all four letter
					// pieces share this one array.
					var meshes = Enum.GetNames(typeof(Letter.eCharacter)).Select(n => new Mesh { name = n }).ToArray();
					Set(letters, "letters", Enumerable.Range(0, 4).Select(i => LetterPiece(board, squareWalk[i * 2], meshes)).ToArray());
					Set(letters, "uiLetters", Enumerable.Range(0, 4).Select(i => Text("UILetter" + i, tutorial.UI, UIRow(i))).ToArray());
					break;
				case TutorialCoinThief thief:
					Character(tutorial, "character", board);
					Piece(tutorial, "thief", board).gameObject.AddComponent<tk2dSprite>().SetSprite("CoinThief");
					// The coins stand on the odd points i*2+1. With no look given, Sprite trims
					// "Coin2" to the sprite name "Coin".
					Set(thief, "coins", Enumerable.Range(0, 4).Select(i => Sprite("Coin" + i, board, squareWalk[i * 2 + 1])).ToArray());
					Set(thief, "coinParticles", Particles("CoinParticles"));
					Set(thief, "killParticles", Particles("KillParticles"));
					Set(thief, "spawnPoint", new Vector3(0, 0, 1.5f));
					break;
				case TutorialFlyingEnemy flyer:
					// The player starts on the same point that topTile names.
					Character(tutorial, "player", board).localPosition = new Vector3(0, 0, 1.5f);
					var enemy = Piece(tutorial, "flyingEnemy", board);
					enemy.localPosition = new Vector3(-2, 1, -2);
					enemy.gameObject.AddComponent<tk2dSprite>().SetSprite(data.piece != "" ? data.piece : "FlyingEnemy");
					if (data.piece != "") enemy.name = data.piece;
					Set(flyer, "topTile", new Vector3(0, 0, 1.5f));
					Set(flyer, "bottomTile", new Vector3(0, 0, -1.5f));
					// GetAnimation returns null when animations.json has no entry of that name.
					Set(flyer, "playerFrontFrames", AtlasAnimation.GetAnimation("FrontMove"));
					Set(flyer, "playerBackFrames", AtlasAnimation.GetAnimation("BackMove"));
					Set(flyer, "killParticles", Particles("KillParticles"));
					break;
				case TutorialPaintMechanic paint:
					Character(tutorial, "player", board);
					// Seven tiles run along Z from 3 down to -3: i = 0 gives z 3, and i = 6 gives
					// z -3.
					Set(paint, "tiles", Enumerable.Range(0, 7).Select(i => Tile(board, new Vector3(0, 0, 3 - i))).ToArray());
					// The paint tutorial shares the level controller's theme collection instead of
					// getting its own.
					Set(paint, "themes", Get<ThemeCollection>(levels, "themes"));
					Set(paint, "greyscaleTheme", Get<Theme>(levels, "greyscaleTheme"));
					break;
			}
		}
	}

	// An object the auto-wiring made and the scene does not use is taken out of it.
	static void Discard(GameObject go) { go.SetActive(false); go.transform.SetParent(null, false); UnityEngine.Object.Destroy(go); }

	// The tutorial's own object for the field, moved onto the board.
	static Transform Piece(ITutorial tutorial, string field, Transform board)
	{
		var t = Get<Transform>(tutorial, field);
		// Passing false keeps the object's local position, which then applies relative to the
		// board and turns with it.
		t.SetParent(board, false);
		return t;
	}

	// A character: the moved transform with its animated sprite below it.
	static Transform Character(ITutorial tutorial, string field, Transform board)
	{
		var t = Piece(tutorial, field, board);
		// Set writes the animator's fields directly and skips its Atlas and Sprite setters, so
		// nothing is drawn until code sets Sprite, Animation or Atlas.
		var sprite = Object("Sprite", t);
		sprite.AddComponent<SpriteRenderer>();
		var animator = sprite.AddComponent<AtlasAnimator>();
		Set(animator, "atlas", new SpriteAtlas { name = "Character" });
		Set(animator, "sprite", "front1");
		return t;
	}

	static GameObject Sprite(string name, Transform parent, Vector3 position, Action<tk2dSprite> look = null)
	{
		var go = Object(name, parent);
		go.transform.localPosition = position;
		var sprite = go.AddComponent<tk2dSprite>();
		// With no look given, trailing digits are trimmed to get the sprite name, so "Coin3"
		// becomes "Coin".
		if (look != null) look(sprite); else sprite.SetSprite(name.TrimEnd("0123456789".ToCharArray()));
		return go;
	}

	static MeshRenderer Tile(Transform board, Vector3 position)
	{
		var go = Object("Tile", board);
		go.transform.localPosition = position;
		return go.AddComponent<MeshRenderer>();
	}

	static tk2dTextMesh Text(string name, Transform parent, Vector3 position)
	{
		var go = Object(name, parent);
		go.transform.localPosition = position;
		return go.AddComponent<tk2dTextMesh>();
	}

	static GameObject LetterPiece(Transform board, Vector3 position, Mesh[] meshes)
	{
		var go = Object("Letter", board);
		go.transform.localPosition = position;
		var letter = go.AddComponent<Letter>();
		var icon = Object("Icon", go.transform);
		icon.AddComponent<MeshFilter>();
		Set(letter, "icon", icon);
		Set(letter, "letterMeshes", meshes);
		return go;
	}

	/// <summary>
	/// The x position steps 0.6 from -2.1, so i = 0 gives -2.1, i = 3 gives -0.3 and i = 7 gives
	/// 2.1, all at height 2.5.
	/// </summary>
	static Vector3 UIRow(int i) { return new Vector3(-2.1f + i * 0.6f, 2.5f, 0); }

	static ParticleSystem Particles(string name)
	{
		// The system is set not to loop, and both its duration and start lifetime are 1 second.
		var particles = EngineLoop.Prefab(name).AddComponent<ParticleSystem>();
		var main = particles.main;
		main.loop = false;
		main.duration = 1;
		main.startLifetime = 1;
		return particles;
	}
}
