// The start's host: builds a scene, runs frames at 60 a second of game time and carries out the
// console's commands (wait, click, key, swipe, tap, drag, background, show, quit).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Drives the game from text commands: Boot builds a scene and steps one frame, then each Run call
/// feeds input through EngineLoop and steps enough frames for the game to react. Every command
/// therefore returns with its effects already applied, and Show and Grid read the resulting state
/// back as text.
/// </summary>
public class Host
{
	public const float FrameTime = 1f / 60f;
	static readonly string AssetsFolder = FindAssets();

	public static string AssetPath(string file) { return Path.Combine(AssetsFolder, file); }

	/// <summary>
	/// Walks up from the executable's folder to the first ancestor that holds an "assets" folder.
	/// If there is none, it falls back to "assets" relative to the working directory.
	/// </summary>
	static string FindAssets()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (Directory.Exists(Path.Combine(dir.FullName, "assets"))) return Path.Combine(dir.FullName, "assets");
		return "assets";
	}

	public void Boot(string scene = "Main")
	{
		// The resets come first, so a new scene starts with no engine, handler or builder state
		// left from an earlier Boot.
		EngineLoop.Reset();
		ForgetDestroyedHandlers();
		SceneBuilder.Reset();
		// The same input plays the same game: levels, enemies and drops come from a fixed seed.
		UnityEngine.Random.InitState(0);
		// Loading before the build puts the settings in place while MainScene builds the scene.
		RemoteSettings.Load(AssetPath("remote-settings.json"));
		// The root starts inactive, so nothing wakes while MainScene is still wiring components;
		// SetActive(true) below wakes the finished tree at once.
		var root = SceneBuilder.Object(scene, null, false);
		if (scene == "LevelTest") MainScene.BuildLevelTest(root.transform); else MainScene.Build(root.transform);
		root.SetActive(true);
		// The remote fetch answers once the scene is awake, raising Updated for its listeners.
		RemoteSettings.Load(AssetPath("remote-settings.json"));
		EngineLoop.SceneLoaded(scene);
		// One frame runs so the first command meets a scene that has already started.
		Frames(1);
	}

	/// <summary>A new process holds no handlers of an earlier scene's objects: static events drop the destroyed ones.</summary>
	static void ForgetDestroyedHandlers()
	{
		// Open generic types are skipped because their static fields can't be read. In each
		// writable static delegate field, a handler survives unless its target is a Unity object
		// that compares equal to null, as destroyed ones do. If nothing survives, Delegate.Combine
		// of the empty array gives null and the field is cleared.
		foreach (var type in typeof(MenuManager).Assembly.GetTypes().Concat(typeof(EngineLoop).Assembly.GetTypes()))
		{
			if (type.ContainsGenericParameters) continue;
			foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && f.GetValue(null) is Delegate d)
					f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object o) || o != null).ToArray()));
		}
	}

	public bool Quit => EngineLoop.HasQuit;

	public void Frames(int count)
	{
		for (int i = 0; i < count && !EngineLoop.HasQuit; i++) EngineLoop.Step(FrameTime);
	}

	/// <summary>
	/// Seconds become whole frames, at least one: 0.25 gives 15 frames, and 0.001 rounds to 0 but
	/// still steps 1.
	/// </summary>
	public void Wait(float seconds) { Frames(Mathf.Max(1, Mathf.RoundToInt(seconds * 60f))); }

	/// <summary>Carries out one command line; returns what it answers.</summary>
	public string Run(string line)
	{
		// A null separator splits on any whitespace; blank lines and lines starting with # answer
		// null.
		var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0 || parts[0].StartsWith("#")) return null;
		// Parsing uses the invariant culture, so "0.5" reads the same on every locale; a missing
		// or malformed argument throws instead of answering.
		float F(int i) => float.Parse(parts[i], CultureInfo.InvariantCulture);
		switch (parts[0])
		{
			case "wait": Wait(F(1)); return null;
			case "click": return Click(parts[1]);
			case "key": EngineLoop.KeyPress((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true)); Frames(1); return null;
			// A tap is a drag that stays on its point: press, six moves in place, then release,
			// nine frames in all.
			case "tap": Drag(F(1), F(2), F(1), F(2)); return null;
			case "drag": Drag(F(1), F(2), F(3), F(4)); return null;
			case "swipe": return Swipe(parts[1]);
			case "background": EngineLoop.Pause(true); EngineLoop.Pause(false, F(1)); Frames(1); return null;
			case "show": return Show();
			case "quit": EngineLoop.Quit(); return "quit";
			default: return "unknown command: " + parts[0];
		}
	}

	string Click(string name)
	{
		// FindObjectsOfType returns only active objects, and the first item whose game object has
		// exactly this name wins.
		var go = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().Select(i => i.gameObject).FirstOrDefault(g => g.name == name);
		var item = go != null ? go.GetComponent<tk2dUIItem>() : null;
		var collider = go != null ? go.GetComponent<Collider>() : null;
		if (item == null || !item.isActiveAndEnabled || (collider != null && !collider.enabled)) return "no button " + name + " on screen";
		item.SimulateClick();
		Frames(1);
		return null;
	}

	string Swipe(string direction)
	{
		// A swipe starts at the screen centre and travels Screen.dpi pixels (one inch) along each
		// axis it moves, so a diagonal moves one inch on both.
		float cx = Screen.width / 2f, cy = Screen.height / 2f, d = Screen.dpi;
		switch (direction)
		{
			case "up": Drag(cx, cy, cx, cy + d); break;
			case "down": Drag(cx, cy, cx, cy - d); break;
			case "left": Drag(cx, cy, cx - d, cy); break;
			case "right": Drag(cx, cy, cx + d, cy); break;
			// The grid lies diagonally on screen: up-right is north, down-right east, down-left south, up-left west.
			case "upright": Drag(cx, cy, cx + d, cy + d); break;
			case "downright": Drag(cx, cy, cx + d, cy - d); break;
			case "downleft": Drag(cx, cy, cx - d, cy - d); break;
			case "upleft": Drag(cx, cy, cx - d, cy + d); break;
			default: return "swipe up, down, left, right, upright, downright, downleft or upleft";
		}
		return null;
	}

	void Drag(float x1, float y1, float x2, float y2)
	{
		EngineLoop.MouseMove(x1, y1);
		// The press gets its own frame at the start point before any movement.
		EngineLoop.MouseButton(0, true);
		Frames(1);
		const int steps = 6;
		for (int i = 1; i <= steps; i++)
		{
			// Six evenly spaced moves end exactly on the target: from x 100 to 160 the pointer
			// passes 110, 120, 130, 140, 150 and 160.
			EngineLoop.MouseMove(Mathf.Lerp(x1, x2, i / (float)steps), Mathf.Lerp(y1, y2, i / (float)steps));
			Frames(1);
		}
		EngineLoop.MouseButton(0, false);
		Frames(2);
	}

	public string Show()
	{
		var s = new StringBuilder();
		var menu = MenuManager.Instance;
		var game = GameManager.Instance;
		s.AppendLine("menu: " + (menu != null ? menu.MenuState.ToString() : "-") + (menu != null && menu.PopUpActivated ? " (popup open)" : ""));
		s.AppendLine("coins: " + UserDetails.playerdetails.Currency + "  highscore: " + UserDetails.playerdetails.Highscore + "  highest level: " + UserDetails.playerdetails.HighestLevel + "  detonators: " + UserDetails.playerdetails.amountOfDetonators);
		if (game != null)
		{
			var stats = game.SessionStats;
			// While a level is in progress the live timer is shown, otherwise the session's stored
			// time left. Stars are looked up at CurrentLevel modulo LevelCount.
			s.AppendLine("level: " + game.CurrentLevel + (game.IsBonusLevel ? " (bonus)" : "") + (UserDetails.ARCADEMODE ? " arcade level " + UserDetails.ArcadeLevel : "") + "  state: " + stats.state + "  score: " + stats.score + "  time left: " + (stats.state == eSessionState.InProgress && game.CurrentLevel >= 0 ? game.levelTimer.GameTimer : stats.timeLeft).ToString("0.0", CultureInfo.InvariantCulture)
				+ (game.CurrentLevel >= 0 && !game.IsBonusLevel && !UserDetails.ARCADEMODE ? "  stars: " + Stars(UserDetails.playerdetails.levelStars[game.CurrentLevel % game.LevelCount]) + "/3" : ""));
			var nodes = UnityEngine.Object.FindObjectsOfType<OverworldLevel>().Where(n => n.Level < game.LevelCount).OrderBy(n => n.Level).Select(n => n.name + (n.IsUnlocked ? " " + Stars(UserDetails.playerdetails.levelStars[n.Level]) + "/3" : " locked"));
			if (nodes.Any()) s.AppendLine("overworld: " + string.Join(", ", nodes));
			var bonus = UnityEngine.Object.FindObjectsOfType<OverworldBonusLevel>().Where(n => n.Level < game.BonusLevelCount).OrderBy(n => n.Level)
				.Select(n => n.name + (!n.IsUnlocked ? " locked" : n.IsAvailable ? " available" : " " + SceneBuilder.Get<tk2dTextMesh>(n, "timer").text));
			if (bonus.Any()) s.AppendLine("bonus: " + string.Join(", ", bonus));
		}
		var characters = CharacterManager.Instance;
		if (characters != null && characters.CurrentCharacter != null)
			s.AppendLine("character: " + characters.CurrentCharacter.CharacterID + " (" + characters.CurrentBonus + ")  unlocked: " + string.Join(" ", characters.Characters.Where(c => c.Unlocked).Select(c => c.CharacterID))
				+ "  power-up levels: " + string.Join(" ", new[] { Powerup.ePowerupType.Score, Powerup.ePowerupType.Timer, Powerup.ePowerupType.Rage, Powerup.ePowerupType.Shield, Powerup.ePowerupType.Speed }.Select(t => t + " " + Powerup.GetPowerupLevel(t))));
		// Lists enabled items whose collider is absent or enabled, each name once, using the same
		// collider check as Click.
		var buttons = UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().Where(i => i.enabled && (i.GetComponent<Collider>() == null || i.GetComponent<Collider>().enabled)).Select(i => i.name).Distinct();
		s.AppendLine("buttons: " + string.Join(" ", buttons));
		s.AppendLine("texts: " + string.Join(" | ", UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.name + ": " + t.text)));
		s.Append(Grid());
		return s.ToString().TrimEnd();
	}

	/// <summary>
	/// Counts the set bits among the lowest three, one per star: 5 (binary 101) gives 2, and higher
	/// bits are ignored.
	/// </summary>
	static int Stars(int bits) { return (bits & 1) + (bits >> 1 & 1) + (bits >> 2 & 1); }

	/// <summary>A text picture of the current level: one character a cell.</summary>
	static string Grid()
	{
		var controller = LevelController.Instance;
		var level = controller != null ? controller.CurrentLevel : null;
		if (level == null) return "";
		var cells = new char[level.Width * level.Height];
		// Cell i is column i % Width of row i / Width. A cell of several kinds shows the first
		// match in this order: teleporter, trigger, movable tile, floor, then blank.
		for (int i = 0; i < cells.Length; i++) cells[i] = level.IsTeleporter(i) ? 'T' : level.IsTrigger(i) ? '!' : level.IsMovableTile(i) ? 'm' : level.IsFloor(i) ? '.' : ' ';
		void Mark<T>(char c, Func<T, int> position) where T : Component
		{
			foreach (var o in UnityEngine.Object.FindObjectsOfType<T>())
			{
				int p = position(o);
				// Positions outside the grid are skipped, such as the -1 that the 'B' mark gives.
				if (p >= 0 && p < cells.Length) cells[p] = c;
			}
		}
		// Later marks overwrite earlier ones, so on a shared cell the player shows over an enemy,
		// and an enemy over a collectable.
		Mark<Coin>('c', o => o.LevelPosition);
		Mark<Fruit>('f', o => o.LevelPosition);
		Mark<Letter>('l', o => o.LevelPosition);
		Mark<Powerup>('p', o => o.LevelPosition);
		Mark<Bit>('b', o => o.LevelPosition);
		// The bit at index 0 of the controller's bits list is marked again as 'B' over its 'b';
		// every other bit maps to -1.
		Mark<Bit>('B', o => SceneBuilder.Get<System.Collections.Generic.List<Bit>>(controller, "bits").IndexOf(o) == 0 ? o.LevelPosition : -1);
		Mark<Enemy>('E', o => o.LevelPosition);
		Mark<Player>('P', o => o.LevelPosition);
		var s = new StringBuilder();
		// With width 5, cell 7 prints on the second row, third column.
		for (int y = 0; y < level.Height; y++) s.Append("| ").Append(new string(cells, y * level.Width, level.Width)).AppendLine(" |");
		return s.ToString();
	}
}
