// The main scene's shop parts: the menu buttons to character selection and the gatcha machine, the gatcha
// screen (prize table and prices from assets/shop.json), the power-up upgrade popup with the detonator
// purchase, and the in-level detonator button.
using System;
using System.IO;
using UnityEngine;
using static SceneBuilder;

public static partial class MainScene
{
	[Serializable] class ShopData { public int gatchaCost; public GatchaHelper.Prize[] prizes; public int detonatorPowerupCost; public int numberOfDetonatorsToBuy; }

	static void BuildShop(MenuManager menu, GameManager game)
	{
		var data = JsonUtility.FromJson<ShopData>(File.ReadAllText(Host.AssetPath("shop.json")));
		T Part<T>(string name, Transform parent) where T : Component => Object(name, parent).AddComponent<T>();
		tk2dSpriteAnimator Flipbook(GameObject go, params string[] clips)
		{
			go.AddComponent<tk2dSprite>();
			var flipbook = go.AddComponent<tk2dSpriteAnimator>();
			flipbook.Library.clips = Array.ConvertAll(clips, c => new tk2dSpriteAnimationClip { name = c, frames = c == "Nothing" ? new[] { "nothing" } : new[] { c + "1", c + "2" }, fps = 8f });
			return flipbook;
		}
		// A button to character selection with its indicator of an affordable locked character.
		void CharacterButton(string name, Transform parent, string method, CharacterSelectIndicator.IndicatorLocationEnum location)
		{
			var indicator = Button(name, parent, menu, method).gameObject.AddComponent<CharacterSelectIndicator>();
			Set(indicator, "IndicatorLocation", location);
			Fill(indicator);
		}

		// Main menu: character selection, the gatcha machine and the upgrades.
		var mainMenu = Get<GameObject>(menu, "MainMenu").transform;
		CharacterButton("CharacterSelectButton", mainMenu, "CharacterSelectButtonPressedInMenu", CharacterSelectIndicator.IndicatorLocationEnum.MainMenu);
		var gatchaButton = Button("GatchaButton", mainMenu, menu, "OpenGatcha").gameObject;
		Flipbook(gatchaButton, "Flashing", "Nothing");
		Set(gatchaButton.AddComponent<GatchaButton>(), "_timer", Part<tk2dTextMesh>("GatchaTimerText", gatchaButton.transform));
		CharacterButton("OverworldCharacterButton", Get<Overworld>(game, "overworld").transform, "CharacterSelectButtonPressed", CharacterSelectIndicator.IndicatorLocationEnum.Overworld);
		Get<Overworld>(game, "overworld").transform.Find("OverworldCharacterButton").gameObject.layer = 5;
		CharacterButton("LevelCompleteCharacterButton", Get<LevelComplete>(menu, "levelComplete").transform, "InGameCharacterSelectButtonPressed", CharacterSelectIndicator.IndicatorLocationEnum.LevelComplete);
		var selection = Get<GameObject>(menu, "CharacterSelection").transform;
		// Character selection: the Random slot's label shows a random character's face; a button to the gatcha machine.
		Object("RandomCharacterIcon", selection).AddComponent<CharacterSelectRandomCharacter>();
		Button("CharacterGatchaButton", selection, menu, "OpenGatchaInCharacterSelect");

		// The gatcha screen is the machine itself (it hides itself on Awake; MenuManager shows it), held in
		// front of the main camera so the handle can be pulled on screen.
		var oldScreen = Get<GameObject>(menu, "gatchaScreen");
		oldScreen.SetActive(false);
		UnityEngine.Object.Destroy(oldScreen);
		var screen = Object("GatchaMachine", menu.transform.parent.Find("Main Camera"));
		screen.transform.localPosition = new Vector3(0f, 0f, 10f);
		var animator = screen.AddComponent<Animator>();
		// The "blow" clip: the bomb goes off at 1 s and the prize comes out at 1.5 s.
		var blow = new AnimationClip { name = "blow", length = 1.5f, events = new[] { new AnimationEvent { functionName = "Explode", time = 1f }, new AnimationEvent { functionName = "GeneratePrize", time = 1.5f } } };
		animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { blow } };
		Set(screen.AddComponent<GatchaHelper>(), "prizes", data.prizes);
		var machine = screen.AddComponent<GatchaMachine>();
		machine.gatchaCost = data.gatchaCost;
		var bomb = Part<tk2dSprite>("Bomb", screen.transform);
		bomb.gameObject.AddComponent<Animator>();
		Set(machine, "bomb", bomb);
		var plunger = Part<tk2dSprite>("Plunger", screen.transform);
		plunger.transform.localPosition = new Vector3(0f, -2f, 0f);
		plunger.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
		Set(machine, "plunger", plunger);
		Set(machine, "detonator", Flipbook(Object("Detonator", screen.transform), "Detonator").Sprite);
		var character = Object("PrizeCharacter", screen.transform);
		character.AddComponent<SpriteRenderer>();
		character.AddComponent<AtlasAnimator>();
		Set(machine, "character", character);
		var roll = Button("GatchaRollButton", screen.transform, machine, "OnGatchaButton").gameObject;
		roll.AddComponent<tk2dSprite>();
		roll.AddComponent<tk2dUITweenItem>();
		var rollCycle = roll.AddComponent<ColourCycle>();
		rollCycle.sprite = roll.GetComponent<tk2dSprite>();
		rollCycle.ColourstoCycle = new[] { Color.white, new Color(1f, 0.8f, 0f, 1f) };
		Set(machine, "button", roll.GetComponent<tk2dUIItem>());
		Set(machine, "overlay", Part<Animator>("GatchaOverlay", screen.transform));
		var fruitUI = Part<GatchaFruitUI>("GatchaFruitUI", screen.transform);
		Set(fruitUI, "_iterationSpeed", 2f);
		Set(fruitUI, "fruits", Array.ConvertAll(new int[8], _ => Part<tk2dSprite>("GatchaFruit", fruitUI.transform)));
		Fill(fruitUI);
		Set(machine, "gatchaFruitUI", fruitUI);
		Button("GatchaCloseButton", screen.transform, machine, "AttemptClose");
		Readout("GatchaTokensText", screen.transform, ScoreDisplay.ScoreTypeEnum.GatchaTokens);
		Fill(machine);
		Set(menu, "gatchaScreen", screen);

		// The upgrade popup: a widget a power-up, and the detonator purchase.
		var popup = Make<PopUpPanel>("UpgradePopup", menu.transform);
		var upgrade = popup.gameObject.AddComponent<PowerupUpgrade>();
		var panel = Get<GameObject>(popup, "DisplayPanel").transform;
		Button("UpgradesButton", mainMenu, upgrade, "Show");
		Button("UpgradeCloseButton", panel, upgrade, "Hide");
		foreach (var type in new[] { Powerup.ePowerupType.Score, Powerup.ePowerupType.Timer, Powerup.ePowerupType.Rage, Powerup.ePowerupType.Shield, Powerup.ePowerupType.Speed })
		{
			var widget = Part<PowerupUpgradeWidget>("Upgrade" + type, panel);
			Set(widget, "_powerupType", type);
			var button = Button("Upgrade" + type + "Button", widget.transform, widget, "UpgradePressed");
			button.gameObject.AddComponent<tk2dSprite>();
			Set(widget, "_upgradeButton", button);
			Set(widget, "_levels", Array.ConvertAll(new int[Powerup.powerupMaxLevel], _ => Part<tk2dSprite>("Pip", widget.transform)));
			var effect = Part<PowerupUpgradePurchasedEffect>("PurchaseEffect", widget.transform);
			Set(effect, "_sprite", Part<tk2dSprite>("PowerupIcon", effect.transform));
			Fill(effect);
			Set(widget, "_purchaseEffect", effect);
			Fill(widget);
			Set(Get<ThemeColor>(widget, "_upgradeColor"), "color", new Color(0f, 1f, 0f, 1f));
			Set(Get<ThemeColor>(widget, "_maxColor"), "color", Color.grey);
		}
		Set(menu, "detonatorPowerupCost", data.detonatorPowerupCost);
		Set(menu, "numberOfDetonatorsToBuy", data.numberOfDetonatorsToBuy);
		Button("BuyDetonatorsButton", panel, menu, "BuyDetonators");

		// In play: the detonator button shows the count and spends one.
		var detonate = Button("DetonatorButton", Get<GameObject>(menu, "InGame").transform, game, "ApplyDetonator").gameObject;
		var count = detonate.AddComponent<ScoreDisplay>();
		Set(count, "ScoreType", ScoreDisplay.ScoreTypeEnum.AmountOfDetonators);
		Set(count, "score", Part<tk2dTextMesh>("DetonatorCount", detonate.transform));
		Part<tk2dSprite>("DetonatorIcon", detonate.transform);
	}
}
