/*
 * Keeps the player's progress in one static Details object. The single persistent instance loads
 * it from PlayerPrefs when it wakes and writes it back on pause and quit. AddCoins, RemoveCoins,
 * the reward claims and SetLevelScore change only the in-memory Details, so their results reach
 * storage at the next SaveGameProgress. Claiming a timed reward moves its UTC deadline forward and
 * rebuilds the local notifications from those deadlines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SA.Common.Pattern;

public class UserDetails : MonoBehaviour
{
	public static bool DoubleCoins = false;
	public static bool AudioOn = true;
	public static bool MusicOn = true;

	public static bool PlayerMoved = false;
	public static bool TutorialActive = true;
	public static bool TriggeredNotification = false;

	public static Details playerdetails = new Details();

	public static bool isFirstPlayThrough = true;
	public static bool hasShownTutorial = false;

	public static bool ARCADEMODE = false;
	public static int ArcadeScore = 0;
	public static int ArcadeFruit = 0;
	public static int ArcadeCoins = 0;
	public static int ArcadeLetters = 0;
	public static int ArcadeLevel = 0;

	public static int ForcedAdArcadeCount = 0;
	public static int ForcedAdQuestCount = 0;

	public static bool DoubleCoinsAdvert = false;

	private static UserDetails _instance;
	[SerializeField]
	private ParticleSystem _coinParticles;

	public static UserDetails Instance
	{
		get
		{
			// Falls back to a scene search when accessed before Awake has registered an instance,
			// and can still return null if no UserDetails exists.
			if (_instance == null)
			{
				_instance = FindObjectOfType<UserDetails>();
			}
			return _instance;
		}
	}

	public void LoadGameProgress()
	{
		// Each field is overwritten only when its key exists, so a fresh install keeps the Details
		// defaults, such as 300 Currency.
		if (PlayerPrefs.HasKey("Currency"))
		{
			playerdetails.Currency = PlayerPrefs.GetInt("Currency");
		}

		if (PlayerPrefs.HasKey("PiggyBank"))
		{
			playerdetails.PiggyBankCoins = PlayerPrefs.GetInt("PiggyBank");
		}

		if (PlayerPrefs.HasKey("FreeGatchaRolls"))
		{
			playerdetails.FreeGatchaRolls = PlayerPrefs.GetInt("FreeGatchaRolls");
		}

		if (PlayerPrefs.HasKey("Highscore"))
		{
			playerdetails.Highscore = PlayerPrefs.GetInt("Highscore");
		}

		if (PlayerPrefs.HasKey("HighestLevel"))
		{
			playerdetails.HighestLevel = PlayerPrefs.GetInt("HighestLevel");
		}

		if (PlayerPrefs.HasKey("ArcadeHighscore"))
		{
			playerdetails.ArcadeHighscore = PlayerPrefs.GetInt("ArcadeHighscore");
		}

		if (PlayerPrefs.HasKey("ArcadeHighestLevel"))
		{
			playerdetails.ArcadeHighestLevel = PlayerPrefs.GetInt("ArcadeHighestLevel");
		}

		if (PlayerPrefs.HasKey("Detonators"))
		{
			playerdetails.amountOfDetonators = PlayerPrefs.GetInt("Detonators");
		}

		if (PlayerPrefs.HasKey("PowerupTimerLevel"))
		{
			playerdetails.PowerupTimerLevel = PlayerPrefs.GetInt("PowerupTimerLevel");
		}
		if (PlayerPrefs.HasKey("PowerupRageLevel"))
		{
			playerdetails.PowerupRageLevel = PlayerPrefs.GetInt("PowerupRageLevel");
		}
		if (PlayerPrefs.HasKey("PowerupScoreLevel"))
		{
			playerdetails.PowerupScoreLevel = PlayerPrefs.GetInt("PowerupScoreLevel");
		}
		if (PlayerPrefs.HasKey("PowerupSpeedLevel"))
		{
			playerdetails.PowerupSpeedLevel = PlayerPrefs.GetInt("PowerupSpeedLevel");
		}
		if (PlayerPrefs.HasKey("PowerupShieldLevel"))
		{
			playerdetails.PowerupShieldLevel = PlayerPrefs.GetInt("PowerupShieldLevel");
		}

		// Missing audio keys default to on.
		MusicOn = PlayerPrefs.GetInt("Music", 1) == 1;
		AudioOn = PlayerPrefs.GetInt("Audio", 1) == 1;

		// MusicManager applies the just-loaded audio flags if it already exists.
		if (MusicManager.Instance)
		{
			MusicManager.Instance.UpdateAudioSettings();
		}

		ForcedAdArcadeCount = PlayerPrefs.GetInt("ForcedAdArcadeCount", 0);
		ForcedAdQuestCount = PlayerPrefs.GetInt("ForcedAdQuestCount", 0);

		// FirstPlay keeps its default of 1 until NotFirstPlayThrough writes 0. Until then every
		// load raises the detonator count to at least 3: a saved 1 becomes 3, while 5 stays 5.
		isFirstPlayThrough = PlayerPrefs.GetInt("FirstPlay", 1) == 1;
		if (isFirstPlayThrough)
		{
			playerdetails.amountOfDetonators = Mathf.Max(playerdetails.amountOfDetonators, 3);
		}

		// Only the key's presence counts, not its value.
		hasShownTutorial = PlayerPrefs.HasKey("TutorialShown");

		if (PlayerPrefs.HasKey("RefillTime"))
		{
			// DateTimes are stored as the decimal string of ToBinary because PlayerPrefs has no
			// 64-bit integer type; a non-numeric stored string makes long.Parse throw.
			playerdetails.energyRefillTime = DateTime.FromBinary(long.Parse(PlayerPrefs.GetString("RefillTime")));
		}

		if (PlayerPrefs.HasKey("FreeFruitGatchaTime"))
		{
			playerdetails.freeFruitGatchaTime = DateTime.FromBinary(long.Parse(PlayerPrefs.GetString("FreeFruitGatchaTime")));
		}

		if (PlayerPrefs.HasKey("FruitCollected"))
		{
			playerdetails.fruitCollected = PlayerPrefs.GetInt("FruitCollected");
		}

		// Runs after the free gatcha time has been loaded above, because the notification delays
		// are computed from it.
		ResetRewardNotifications();
		LoadLevelStars();
		LoadBonusLevelTimers();

		if (CharacterManager.Instance)
		{
			CharacterManager.Instance.LoadCharacters();
			CharacterManager.Instance.CheckAchievements();
		}
	}

	void LoadLevelStars()
	{
		// Arrays are sized by GameManager's current LevelCount, so saved entries beyond it are
		// ignored and new levels read as 0.
		int[] levelStars = new int[GameManager.Instance.LevelCount];
		for (int i = 0; i < levelStars.Length; i++)
		{
			levelStars[i] = PlayerPrefs.GetInt(string.Format("LevelStars-{0}", i), 0);
		}
		playerdetails.levelStars = levelStars;

		if (PlayerPrefs.HasKey("TotalStars"))
		{
			playerdetails.totalStars = PlayerPrefs.GetInt("TotalStars");
		}
		else
		{
			// Without a saved total, each level value is treated as a three-bit star mask and its
			// set bits are added: a value of 5 (binary 101) adds 2 stars.
			for (int i = 0; i < levelStars.Length; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					int star = 1 << j;

					if ((star & playerdetails.levelStars[i]) == star)
					{
						playerdetails.totalStars++;
					}
				}
			}
		}

		int[] levelScores = new int[GameManager.Instance.LevelCount];
		for (int i = 0; i < levelScores.Length; i++)
		{
			levelScores[i] = PlayerPrefs.GetInt(string.Format("levelScores-{0}", i), 0);
		}
		playerdetails.levelScores = levelScores;

		int[] bonuslevelScores = new int[GameManager.Instance.LevelCount];
		for (int i = 0; i < bonuslevelScores.Length; i++)
		{
			bonuslevelScores[i] = PlayerPrefs.GetInt(string.Format("bonuslevelScores-{0}", i), 0);
		}
		playerdetails.bonuslevelScores = bonuslevelScores;
	}

	void LoadBonusLevelTimers()
	{
		DateTime[] bonusLevelTimes = new DateTime[GameManager.Instance.BonusLevelCount];
		for (int i = 0; i < bonusLevelTimes.Length; i++)
		{
			// Missing keys become DateTime.MinValue, earlier than any real time.
			bonusLevelTimes[i] = DateTime.FromBinary(long.Parse(PlayerPrefs.GetString(string.Format("BonusLevelTime-{0}", i),
					DateTime.MinValue.ToBinary().ToString())));
		}
		playerdetails.bonusLevelTimes = bonusLevelTimes;
	}

	public void SaveGameProgress()
	{
		// Does nothing until some UserDetails has registered itself in Awake.
		if (_instance == null || playerdetails == null)
		{
			return;
		}

		PlayerPrefs.SetInt("Currency", playerdetails.Currency);
		PlayerPrefs.SetInt("PiggyBank", playerdetails.PiggyBankCoins);
		PlayerPrefs.SetInt("FreeGatchaRolls", playerdetails.FreeGatchaRolls);
		PlayerPrefs.SetInt("HighestLevel", playerdetails.HighestLevel);
		PlayerPrefs.SetInt("ArcadeHighscore", playerdetails.ArcadeHighscore);
		PlayerPrefs.SetInt("ArcadeHighestLevel", playerdetails.ArcadeHighestLevel);
		PlayerPrefs.SetString("RefillTime", playerdetails.energyRefillTime.ToBinary().ToString());
		PlayerPrefs.SetString("FreeFruitGatchaTime", playerdetails.freeFruitGatchaTime.ToBinary().ToString());
		PlayerPrefs.SetInt("FruitCollected", playerdetails.fruitCollected);
		PlayerPrefs.SetInt("Detonators", playerdetails.amountOfDetonators);
		PlayerPrefs.SetInt("PowerupTimerLevel", playerdetails.PowerupTimerLevel);
		PlayerPrefs.SetInt("PowerupRageLevel", playerdetails.PowerupRageLevel);
		PlayerPrefs.SetInt("PowerupScoreLevel", playerdetails.PowerupScoreLevel);
		PlayerPrefs.SetInt("PowerupSpeedLevel", playerdetails.PowerupSpeedLevel);
		PlayerPrefs.SetInt("PowerupShieldLevel", playerdetails.PowerupShieldLevel);

		PlayerPrefs.SetInt("Audio", AudioOn ? 1 : 0);
		PlayerPrefs.SetInt("Music", MusicOn ? 1 : 0);

		PlayerPrefs.SetInt("ForcedAdArcadeCount", ForcedAdArcadeCount);
		PlayerPrefs.SetInt("ForcedAdQuestCount", ForcedAdQuestCount);

		// Highscore is not written above; SaveLevelStars recomputes and stores it.
		SaveLevelStars();
		SaveBonusLevelTimers();

		if (CharacterManager.Instance)
		{
			CharacterManager.Instance.SaveCharacters();
		}

		// Flushes every pending PlayerPrefs change to disk, including those written directly by
		// other methods here.
		PlayerPrefs.Save();
	}

	void SaveLevelStars()
	{
		for (int i = 0; i < playerdetails.levelStars.Length; i++)
		{
			PlayerPrefs.SetInt(string.Format("LevelStars-{0}", i), playerdetails.levelStars[i]);
		}

		PlayerPrefs.SetInt("TotalStars", playerdetails.totalStars);
		// Highscore becomes the sum of all level and bonus level scores and replaces any saved
		// value: level scores 100 and 250 plus a bonus 50 give 400.
		int totalScore = 0;
		for (int i = 0; i < playerdetails.levelScores.Length; i++)
		{
			PlayerPrefs.SetInt(string.Format("levelScores-{0}", i), playerdetails.levelScores[i]);
			totalScore += playerdetails.levelScores[i];
		}
		for (int i = 0; i < playerdetails.bonuslevelScores.Length; i++)
		{
			PlayerPrefs.SetInt(string.Format("bonuslevelScores-{0}", i), playerdetails.bonuslevelScores[i]);
			totalScore += playerdetails.bonuslevelScores[i];
		}

		PlayerPrefs.SetInt("Highscore", totalScore);
		playerdetails.Highscore = totalScore;
	}

	void SaveBonusLevelTimers()
	{
		for (int i = 0; i < playerdetails.bonusLevelTimes.Length; i++)
		{
			PlayerPrefs.SetString(string.Format("BonusLevelTime-{0}", i), playerdetails.bonusLevelTimes[i].ToBinary().ToString());
		}
	}

	public void NotFirstPlayThrough()
	{
		PlayerPrefs.SetInt("FirstPlay", 0);
		isFirstPlayThrough = false;
	}

	public void ShownTutorial()
	{
		PlayerPrefs.SetInt("TutorialShown", 1);
		hasShownTutorial = true;
	}

	public static void ShownTutorial(string tutorial)
	{
		// The tutorial name itself is the key, so it must not match any other key used here, such
		// as "Currency".
		PlayerPrefs.SetInt(tutorial, 1);
	}

	public static bool HasSeenTutorial(string tutorial)
	{
		return PlayerPrefs.GetInt(tutorial, 0) == 1;
	}

	public int CoinMultiplier()
	{
		// The result is 1, 2 or 4: a purchased double and the current character's DoubleCoins
		// bonus multiply to 4.
		int multiplier = 1;

		if (DoubleCoins)
		{
			multiplier *= 2;
		}

		CharacterManager cm = CharacterManager.Instance;
		if (cm != null && cm.CurrentBonus == CharacterManager.CharacterBonus.DoubleCoins)
		{
			multiplier *= 2;
		}

		return multiplier;
	}

	public void AddCoins(int coins, bool modified = true)
	{
		// Zero or negative amounts throw; spending goes through RemoveCoins.
		if (coins <= 0)
		{
			throw new ArgumentException("Coins must be greater than 0. See `RemoveCoins`");
		}

		if (modified)
		{
			coins *= CoinMultiplier();
		}

		// The multiplied amount goes to both the balance and the piggy bank, each capped at 99999.
		// For example, 30 coins at multiplier 4 add 120, and a balance of 99950 ends at 99999.
		playerdetails.Currency = Mathf.Clamp(playerdetails.Currency + coins, 0, 99999);
		playerdetails.PiggyBankCoins = Mathf.Clamp(playerdetails.PiggyBankCoins + coins, 0, 99999);
	}

	public void RemoveCoins(int coins)
	{
		if (coins <= 0)
		{
			throw new ArgumentException("Coins must be greater than 0. See `AddCoins`");
		}

		// No multiplier applies and the piggy bank is untouched; removing more than the balance
		// leaves 0 instead of failing.
		playerdetails.Currency = Mathf.Clamp(playerdetails.Currency - coins, 0, 99999);
	}

	public void ResetPiggyBank()
	{
		playerdetails.PiggyBankCoins = 0;
		// Written to PlayerPrefs at once, unlike the other coin methods.
		PlayerPrefs.SetInt("PiggyBank", playerdetails.PiggyBankCoins);
	}

	public void PlayCoinEffect()
	{
		StartCoroutine(CoinAnimation());
	}

	private IEnumerator CoinAnimation()
	{
		ParticleSystem coinStream = Instantiate(_coinParticles);
		// The realtime wait still runs when Time.timeScale is 0; if the scene has no attractor,
		// the spawned particles are left as they are.
		yield return new WaitForSecondsRealtime(1);

		ParticleAttractor attractor = FindObjectOfType<ParticleAttractor>();
		if (attractor != null)
		{
			attractor.Attract(coinStream);
		}
	}

	public void CheckDoubleCoins()
	{
		// Persisted flag set by GiveDoubleCoins; nothing in this class turns it off.
		DoubleCoins = (PlayerPrefs.GetInt("DOUBLECOINS", 0)) == 1;
	}

	public void GiveDoubleCoins()
	{
		PlayerPrefs.SetInt("DOUBLECOINS", 1);
		DoubleCoins = true;
	}

	public bool ClaimReward()
	{
		// Claimable once the stored UTC time has passed, and the next claim opens four hours
		// later; the new time is saved only by SaveGameProgress.
		if (DateTime.UtcNow < playerdetails.energyRefillTime)
		{
			return false;
		}

		playerdetails.energyRefillTime = DateTime.UtcNow.AddSeconds(Details.refillTimeLengthInSeconds);
		ResetRewardNotifications();

		return true;
	}

	public bool HasFulfilledFruitGatchaConditions()
	{
		if (DateTime.UtcNow < playerdetails.freeFruitGatchaTime)
		{
			return false;
		}

		// Both conditions are needed: the cooldown has passed and at least 8 fruit are collected.
		return playerdetails.fruitCollected >= 8;
	}

	public bool ClaimFreeFruitGatcha()
	{
		if (!HasFulfilledFruitGatchaConditions())
		{
			return false;
		}

		// A remote FreeGatchaTime value, read as a float, overrides the default of 28800 seconds.
		double timeInSeconds = RemoteSettings.GetFloat("FreeGatchaTime", (float)Details.freeFruitGatchTimeLengthInSeconds);

		playerdetails.freeFruitGatchaTime = DateTime.UtcNow.AddSeconds(timeInSeconds);
		// Collected fruit resets, so the next free roll needs another 8 fruit as well as the new
		// cooldown.
		playerdetails.fruitCollected = 0;
		ResetRewardNotifications();
		return true;
	}

	private void ResetRewardNotifications()
	{
		// Cancels every scheduled local notification, not only ones made here, before rebuilding
		// them.
		UM_NotificationController.Instance.CancelAllLocalNotifications();

		DateTime dateTime = DateTime.UtcNow;

		// The gatcha reminder is scheduled only while its time is still ahead, with the delay
		// rounded up to whole seconds.
		if (dateTime < playerdetails.freeFruitGatchaTime)
		{
			int timeDiff = Mathf.CeilToInt((float)(playerdetails.freeFruitGatchaTime - DateTime.UtcNow).TotalSeconds);
			UM_NotificationController.Instance.ScheduleLocalNotification(
				"Short Fused!", "Ready to conquer the maze? Free prize pull reset now! 👊", timeDiff
				);
		}

		// This reminder fires 91 hours after the start of the current UTC day, not 91 hours after
		// now: at 10:00 it is 81 hours, 291600 seconds, ahead. It is scheduled on every call.
		int afkTimeDiff = Mathf.CeilToInt((float)(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day).AddSeconds(Details.afkNotificationTimeInSeconds) - dateTime).TotalSeconds);
		UM_NotificationController.Instance.ScheduleLocalNotification(
			"Short Fused!", "Got what it takes to conquer the maze? Play now and set a new record! 😉", afkTimeDiff
			);
	}

	private void Awake()
	{
		// A second copy, for example from reloading a scene that holds one, destroys itself and
		// the first instance stays.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
		// Detached to the scene root because DontDestroyOnLoad works only on root objects.
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
		// A fresh Details replaces the static one before loading, so values left from a previous
		// instance do not carry over.
		playerdetails = new Details();

		LoadGameProgress();
		CheckDoubleCoins();
	}

	void OnApplicationPause(bool loseFocus)
	{
		// Saves on both pause and resume, since the flag is not checked.
		SaveGameProgress();
	}

	void OnApplicationQuit()
	{
		SaveGameProgress();
	}

	public static int GetLevelScore(int level)
	{
		int[] levelScores = playerdetails.levelScores;

		// Out-of-range levels read as 0 instead of throwing.
		if (level < 0 || level >= levelScores.Length)
		{
			return 0;
		}
		else
		{
			return levelScores[level];
		}
	}

	public static void SetLevelScore(int level, int score)
	{
		int[] levelScores = playerdetails.levelScores;

		if (level >= 0 && level < levelScores.Length)
		{
			// Keeps the best score and never goes below 0: a stored 500 with a new 300 stays 500.
			// Out-of-range levels are ignored.
			levelScores[level] = Mathf.Max(0, levelScores[level], score);
		}
	}
}
