/*
 * Plain data holder for one player's saved progress: currency, scores, star masks, powerup levels
 * and UTC times at which timed rewards open again. UserDetails fills it from PlayerPrefs at
 * startup and writes it back when saving.
 */
using System;
using UnityEngine;

public class Details
{
    public int PiggyBankCoins;
    /// <summary>
    /// This starting balance survives only when no saved Currency key exists.
    /// </summary>
    public int Currency = 300;
    public int FreeGatchaRolls;
	public int Highscore;
	public int HighestLevel;
	public int ArcadeHighscore;
	public int ArcadeHighestLevel;
	public int[] levelStars;
	public int totalStars;
	public int[] levelScores;
	public int[] bonuslevelScores;
	public int amountOfDetonators;
	public int fruitCollected;
	public DateTime energyRefillTime = DateTime.UtcNow;
	public DateTime freeFruitGatchaTime = DateTime.UtcNow;
	public int LastLevelPlayed = -1;
	public DateTime[] bonusLevelTimes;
	public const double bonusTimeLengthInSeconds = 86400;
	/// <summary>
	/// 4 hours is 14400 seconds and 8 hours is 28800 seconds.
	/// </summary>
	public const double refillTimeLengthInSeconds = 4 * 60 * 60;
	public const double freeFruitGatchTimeLengthInSeconds = 8 * 60 * 60;
	public const double afkNotificationTimeInSeconds = 91 * 60 * 60;
	public int PowerupTimerLevel;
	public int PowerupRageLevel;
	public int PowerupScoreLevel;
	public int PowerupSpeedLevel;
	public int PowerupShieldLevel;
}
