// The main scene's characters: the roster and animations (assets/), the menu and fuse characters, the
// character selection screen, the daily bomb reward and the seven-day calendar.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.U2D;
using static SceneBuilder;

public static partial class MainScene
{
	[Serializable] class CharacterAtlases { public CharacterAtlas[] characters; }
	[Serializable] class CharacterAtlas { public string atlas; }
	[Serializable] class CalendarData { public CalendarDayData[] days; }
	[Serializable] class CalendarDayData { public CalendarRewardDay.eReward reward; public int amount; }

	static void BuildCharacters(CharacterManager characters, MenuManager menu)
	{
		// Objects the scene holds by hand replace the ones the auto-wiring gave MenuManager.
		void Discard(Component c) { c.gameObject.SetActive(false); UnityEngine.Object.Destroy(c.gameObject); }
		tk2dTextMesh Text(string name, Transform parent) => Object(name, parent).AddComponent<tk2dTextMesh>();
		T Animated<T>(GameObject go) where T : Component
		{
			go.AddComponent<SpriteRenderer>();
			var c = go.AddComponent<T>();
			Set(c, "_animator", go.AddComponent<AtlasAnimator>());
			return c;
		}
		ColourCycle Cycle(GameObject go)
		{
			var cycle = go.AddComponent<ColourCycle>();
			cycle.sprite = go.AddComponent<tk2dSprite>();
			cycle.ColourstoCycle = new Color[] { Color.white, new Color(1f, 0.8f, 0f, 1f) };
			return cycle;
		}

		// The roster: JsonUtility fills the serialized list; each entry's atlas is a blank one named in the data.
		AtlasAnimation.Load(File.ReadAllText(Host.AssetPath("animations.json")));
		string json = File.ReadAllText(Host.AssetPath("characters.json"));
		JsonUtility.FromJsonOverwrite(json, characters);
		var roster = Get<CharacterManager.Character[]>(characters, "characters");
		var atlases = JsonUtility.FromJson<CharacterAtlases>(json).characters;
		for (int i = 0; i < roster.Length; i++) Set(roster[i], "atlas", new SpriteAtlas { name = atlases[i].atlas });

		// The main menu's character, and the mascot by the level timer.
		var mainMenu = Get<GameObject>(menu, "MainMenu").transform;
		Discard(Get<MenuCharacter>(menu, "menuCharacter"));
		var menuCharacter = Animated<MenuCharacter>(Object("MenuCharacter", mainMenu));
		menuCharacter.gameObject.AddComponent<AudioSource>();
		menuCharacter.gameObject.AddComponent<ScreamAnimation>().Characters.Add(menuCharacter.gameObject);
		Set(menu, "menuCharacter", menuCharacter);
		var timer = Get<LevelTimer>(menu, "GameTimer");
		var fuse = Animated<FuseCharacter>(Object("FuseCharacter", timer.transform));
		Set(fuse, "_renderer", fuse.GetComponent<SpriteRenderer>());
		Set(fuse, "timer", timer);

		// Character selection: the screen's own object holds CharacterSelectionUI, where MenuManager finds it while
		// the screen is still hidden; it scrolls the slots it spawns under it.
		var selection = Get<GameObject>(menu, "CharacterSelection");
		selection.SetActive(false);
		var strip = selection.AddComponent<CharacterSelectionUI>();
		Set(strip, "spacing", 4f);
		Set(strip, "scrollHeightPercent", 0.5f);
		Set(strip, "scrollSpeed", 20f);
		Set(strip, "scrollFriction", 0.9f);
		Set(strip, "uiCamera", Object("CharacterSelectionCamera", selection.transform).AddComponent<tk2dCamera>());
		Set(strip, "nameText", Text("CharacterNameText", selection.transform));
		Set(strip, "bonusText", Text("CharacterBonusText", selection.transform));
		Button("CharacterBackButton", selection.transform, strip, "BackButton");
		Set(strip, "playButton", Button("CharacterPlayButton", selection.transform, strip, "PlayButton").gameObject);
		var buy = Button("CharacterBuyButton", selection.transform, strip, "BuyButton").gameObject;
		Set(strip, "buyButton", buy);
		Set(strip, "buyColourCycle", Cycle(buy));
		Set(strip, "priceText", Text("CharacterPriceText", buy.transform));
		Set(strip, "unlockText", Text("CharacterUnlockText", buy.transform));
		Set(strip, "starIcon", Object("StarIcon", buy.transform));
		Set(strip, "coinIcon", Object("CoinIcon", buy.transform));
		Set(strip, "disabledButton", Object("CharacterDisabledButton", selection.transform));
		var slot = Animated<CharacterSelectionCharacter>(EngineLoop.Prefab("CharacterSelectionCharacter"));
		Set(slot, "_renderer", slot.GetComponent<SpriteRenderer>());
		Fill(slot);
		Set(strip, "characterPrefab", slot);
		Set(strip, "unlockParticles", EngineLoop.Prefab("CharacterUnlockParticles", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
		Fill(strip);

		// The daily bomb: its button on the main menu burns a five-part fuse; the reward screen pays when the bomb is tapped.
		var bomb = Object("DailyRewardButton", mainMenu).AddComponent<DailyRewardButton>();
		Button(bomb.gameObject, bomb, "OnButtonPress");
		var bombIcon = Object("BombIcon", bomb.transform);
		bombIcon.AddComponent<tk2dSprite>();
		bomb.BombIcon = bombIcon.AddComponent<tk2dSpriteAnimator>();
		bomb.Fuse = new MeshRenderer[5];
		bomb.Flame = new MeshRenderer[5];
		for (int i = 0; i < 5; i++)
		{
			bomb.Fuse[i] = Object("Fuse" + (i + 1), bomb.transform).AddComponent<MeshRenderer>();
			bomb.Flame[i] = Object("Flame" + (i + 1), bomb.transform).AddComponent<MeshRenderer>();
		}
		bomb.TimerText = Text("DailyRewardTimerText", bomb.transform);
		Discard(Get<DailyReward>(menu, "Dailyreward"));
		var reward = Object("DailyReward", menu.transform, false).AddComponent<DailyReward>();
		Set(reward, "ExplosionParticle", EngineLoop.Prefab("DailyRewardExplosion", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
		Set(reward, "BombObject", Button("DailyRewardBomb", reward.transform, reward, "ClaimReward").gameObject);
		Set(reward, "RewardText", Text("DailyRewardText", reward.transform));
		Set(reward, "PlayButton", Button("DailyRewardPlayButton", reward.transform, menu, "HideDailyReward").gameObject);
		Fill(reward);
		Set(menu, "Dailyreward", reward);

		// The calendar: always awake (MenuManager asks CanClaim on each return to the main menu); its panel is the popup.
		Discard(Get<CalendarReward>(menu, "calendarReward"));
		var calendarObject = Object("CalendarReward", menu.transform);
		var popup = calendarObject.AddComponent<DailyRewardsPopupPanel>();
		var calendar = calendarObject.AddComponent<CalendarReward>();
		var panel = Object("CalendarPanel", calendarObject.transform);
		Set(popup, "DisplayPanel", panel);
		Set(popup, "_shopPopup", Get<PopUpPanel>(menu, "PurchasablesPopup"));
		Set(calendar, "_rewardsPopup", popup);
		var rewards = Object("Rewards", panel.transform);
		var data = JsonUtility.FromJson<CalendarData>(File.ReadAllText(Host.AssetPath("calendar.json"))).days;
		var days = new CalendarRewardDay[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			var go = Object("CalendarDay" + (i + 1), rewards.transform);
			var day = days[i] = go.AddComponent<CalendarRewardDay>();
			Set(day, "_reward", data[i].reward);
			Set(day, "_amount", data[i].amount);
			Set(day, "_background", Cycle(go));
			bool character = data[i].reward == CalendarRewardDay.eReward.Character;
			// A character day (SetCharacter) holds both looks: Icon and Name for the character, Coins and Value for coins.
			var icon = Object(character ? "Icon" : data[i].reward == CalendarRewardDay.eReward.Coin ? "Coins" : data[i].reward.ToString(), go.transform);
			if (character) { icon.AddComponent<SpriteRenderer>(); icon.AddComponent<AtlasAnimator>(); }
			var value = Text(character ? "Name" : "Value", go.transform);
			if (character) { Object("Coins", go.transform); Text("Value", go.transform).text = data[i].amount.ToString(); }
			else value.text = data[i].amount.ToString();
			Set(day, "_icon", icon);
			Set(day, "_value", value.gameObject);
			Set(day, "_tick", Object("Tick", go.transform, false));
			Set(day, "_button", Button(go, calendar, "Claim"));
		}
		Set(calendar, "_days", days);
		Set(calendar, "_rewards", rewards);
		var prizes = Object("Prizes", panel.transform, false);
		Set(calendar, "_prizes", prizes);
		Set(calendar, "_prizeText", Text("PrizeText", prizes.transform));
		Set(calendar, "_timerText", Text("CalendarTimerText", panel.transform));
		Set(calendar, "_claimButton", Button("CalendarClaimButton", panel.transform, calendar, "Claim"));
		Button("CalendarCloseButton", panel.transform, popup, "ClosePanelPressed");
		Set(menu, "calendarReward", calendar);
		Button("CalendarButton", mainMenu, menu, "DailyRewardsOpen");
	}
}
