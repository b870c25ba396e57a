// The main scene's quest parts: LevelStart in the game start popup, the overworld's Menu button, the in-game
// HUD, the pause menu with its quit confirmation, ContinueOverlay and LevelComplete's common parts
// (DeathOverlay's buttons are the services part's).
using System.Linq;
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	static void BuildQuest(MenuManager menu, GameManager game)
	{
		tk2dSprite[] Sprites(string name, Transform parent, int count) { return Enumerable.Range(1, count).Select(i => Make<tk2dSprite>(name + i, parent)).ToArray(); }
		tk2dTextMesh[] Texts(string name, Transform parent, int count) { return Enumerable.Range(1, count).Select(i => Make<tk2dTextMesh>(name + i, parent)).ToArray(); }
		void Drop(Component stray, Component kept) { if (stray != kept) { stray.gameObject.SetActive(false); UnityEngine.Object.Destroy(stray.gameObject); } }

		// The game start popup shows LevelStart; LevelStart and LevelComplete close or open that one popup.
		var levelStart = Get<LevelStart>(menu, "LevelStartPanel");
		var complete = Get<LevelComplete>(game, "levelComplete");
		var start = Get<PopUpPanel>(game, "GameStartPopUp");
		var display = Get<GameObject>(start, "DisplayPanel");
		if (display != levelStart.gameObject) { display.SetActive(false); UnityEngine.Object.Destroy(display); }
		Set(start, "DisplayPanel", levelStart.gameObject);
		Drop(Get<PopUpPanel>(levelStart, "GameStartPopUp"), start);
		Set(levelStart, "GameStartPopUp", start);
		Drop(Get<PopUpPanel>(complete, "GameStartPopUp"), start);
		Set(complete, "GameStartPopUp", start);

		// The overworld's Menu button, on the UI layer that its tap raycast leaves out.
		var overworld = Get<GameObject>(menu, "Overworld").transform;
		Button("OverworldMenuButton", overworld, menu, "MenuButtonPressed").gameObject.layer = 5;

		// The HUD (the detonator button is the shop's): score, high score, level, bit, fruit and letter rows, power-up bar, goal banner, warning.
		var hud = Get<GameObject>(menu, "InGame").transform;
		Readout("ScoreText", hud, ScoreDisplay.ScoreTypeEnum.In_Game_Score);
		Readout("HighScoreText", hud, ScoreDisplay.ScoreTypeEnum.In_Game_Highscore);
		Readout("LevelText", hud, ScoreDisplay.ScoreTypeEnum.CurrentLevel);
		var bits = Make<BitCollection>("BitCollection", hud);
		Set(bits, "bits", Sprites("BitIcon", bits.transform, 8));
		var fruits = Make<FruitCollection>("FruitCollection", hud);
		Set(fruits, "fruits", Sprites("FruitIcon", fruits.transform, 8));
		var word = Make<WordCollectionUI>("WordCollectionUI", hud);
		var letters = Texts("LetterIcon", word.transform, 6);
		foreach (var letter in letters) letter.gameObject.AddComponent<ColourCycle>().Text = letter;
		Set(word, "letters", letters);
		Set(word, "spacing", 1.5f);
		var running = Get<PowerUpRunningOut>(game, "powerupRunningOut");
		running.transform.SetParent(hud, false);
		Set(running, "_sections", Sprites("PowerupSection", Get<GameObject>(running, "_bar").transform, 10).Cast<tk2dBaseSprite>().ToArray());
		Make<ObjectiveCompleteUI>("ObjectiveCompleteUI", hud);
		Make<WarningIndicator>("WarningIndicator", hud);
		Make<tk2dTextMesh>("CoinMultiplierText", Get<GameObject>(menu, "CoinMultiplier").transform);

		// Pause: the button stops time and shows the goals, Resume starts it again, Quit asks Yes or No first.
		var pauseButton = Get<GameObject>(menu, "PauseButton");
		pauseButton.transform.SetParent(hud, false);
		Button(pauseButton, menu, "TogglePause");
		var pause = Get<GameObject>(menu, "PauseDisplay").transform;
		pause.SetParent(hud, false);
		var pauseMenu = Object("PauseMenu", pause);
		var goals = Get<PauseMenuObjectives>(menu, "PauseObjectives");
		goals.transform.SetParent(pauseMenu.transform, false);
		Set(goals, "ticks", Sprites("PauseTick", goals.transform, 3));
		Set(goals, "stars", Sprites("PauseStar", goals.transform, 3));
		Set(goals, "objectiveText", Texts("PauseGoal", goals.transform, 3));
		Button("ResumeButton", pauseMenu.transform, menu, "TogglePause");
		var quit = Object("QuitButton", pauseMenu.transform).AddComponent<QuitButton>();
		var sure = Object("AreYouSureMenu", pause, false);
		Set(quit, "menuManager", menu);
		Set(quit, "gameManager", game);
		Set(quit, "PauseMenu", pauseMenu);
		Set(quit, "AreYouSureMenu", sure);
		Button(quit.gameObject, quit, "QuitButtonPressed");
		Button("QuitConfirmYesButton", sure.transform, quit, "YesPressed");
		Button("QuitConfirmNoButton", sure.transform, quit, "NoPressed");

		// Continue: pay coins or watch a video; the overlay switches the buttons' colliders on while it shows.
		var continueOverlay = Get<ContinueOverlay>(menu, "InGameContinue");
		foreach (var (collider, panel, name, method) in new[] { ("ContinueCollider", "CoinPanel", "ContinueButton", "PayCoins"), ("AdCollider", "AdvertPanel", "ContinueAdButton", "ShowAdvert") })
		{
			var c = Get<Collider>(continueOverlay, collider);
			c.enabled = false;
			c.gameObject.name = name;
			c.transform.SetParent(Get<GameObject>(continueOverlay, panel).transform, false);
			Button(c.gameObject, continueOverlay, method);
		}

		// LevelComplete: stars, goal ticks and texts, the jigsaw, Next/Replay/Home when passed and Replay/Home/Map when failed.
		var completeButtons = Get<GameObject>(complete, "completeButtons").transform;
		var next = Get<tk2dUIItem>(complete, "nextButton");
		next.transform.SetParent(completeButtons, false);
		next.gameObject.AddComponent<ColourCycle>().slicedsprite = next.gameObject.AddComponent<tk2dSlicedSprite>();
		Button(next.gameObject, complete, "NextButton");
		Button("ReplayButton", completeButtons, complete, "ReplayButton");
		Button("HomeButton", completeButtons, complete, "HomeButton");
		var failed = Get<GameObject>(complete, "failedButtons").transform;
		Button("FailReplayButton", failed, complete, "ReplayButton");
		Button("FailHomeButton", failed, complete, "HomeButton");
		Button("FailMapButton", failed, complete, "BackButton");
		var starRow = Get<GameObject>(complete, "starGameObject").transform;
		Set(complete, "stars", Enumerable.Range(1, 3).Select(i => Object("Star" + i, starRow, false)).ToArray());
		var quest = Get<GameObject>(complete, "QuestDisplay").transform;
		Set(complete, "objectives", Sprites("GoalTick", quest, 3));
		Set(complete, "objectiveText", Texts("ResultGoal", quest, 3));
		var puzzle = Get<PuzzleAnimation>(complete, "puzzleAnim");
		puzzle.transform.SetParent(quest, false);
		Set(puzzle, "_puzzlePieces", Enumerable.Range(1, 8).Select(i => Object("Piece" + i, puzzle.transform).transform).ToArray());
		Set(puzzle, "_puzzlePieceTargets", Enumerable.Range(1, 8).Select(i => Object("PieceTarget" + i, puzzle.transform).transform).ToArray());
		Readout("ResultScoreText", quest, ScoreDisplay.ScoreTypeEnum.Menu_Score);
		Readout("ResultHighScoreText", quest, ScoreDisplay.ScoreTypeEnum.Menu_Panel_Highscore);
	}

	/// <summary>A text that ScoreDisplay keeps on one of the game's numbers.</summary>
	static ScoreDisplay Readout(string name, Transform parent, ScoreDisplay.ScoreTypeEnum type)
	{
		var text = Make<tk2dTextMesh>(name, parent);
		var readout = text.gameObject.AddComponent<ScoreDisplay>();
		Set(readout, "ScoreType", type);
		Set(readout, "score", text);
		return readout;
	}
}
