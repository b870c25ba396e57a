/*
 * Drives the daily-reward bomb and the calendar reward through a booted game, checking coins,
 * saved PlayerPrefs and the texts on screen. Every test begins in Returning, which boots a
 * returning player and then uses Settle to wait out the calendar's first NTP request, so its
 * assertions see the server's answer and not a request still pending. Claim presses the calendar's
 * button and settles again, and ClaimedYesterday writes a save whose last claim falls on the
 * previous server day. The last two tests load settings that send the NTP request to a local port
 * with no server, and expect nothing to be paid.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The calendar's tests need the NTP server: chrony on the port of assets/remote-settings.json (.ci/chrony.sh start).</summary>
public class RewardTests
{
	/// <summary>A returning player's boot to the main menu, its calendar's first NTP answer in.</summary>
	static Start Returning(Action save = null)
	{
		var start = Start.Returning(save);
		// Without this wait a test's first claim could run while the first request is still open,
		// and read the wrong day.
		Settle(start);
		return start;
	}

	/// <summary>Runs frames until no NTP request is pending, or done: the server answers in real time, which the frames outrun.</summary>
	static void Settle(Start start, Func<bool> done = null)
	{
		// By default the wait ends once no GameObject named NTP.GetTime is left in the scene. The
		// tests read that object's presence as an open request.
		done = done ?? (() => GameObject.Find("NTP.GetTime") == null);
		// Each pass runs one frame and then sleeps 5 ms of real time so the UDP answer can arrive.
		// The 5-second real-time cap ends the loop even if done never turns true, so callers must
		// assert the outcome themselves.
		for (var until = DateTime.UtcNow.AddSeconds(5); !done() && DateTime.UtcNow < until; Thread.Sleep(5)) start.Host.Frames(1);
	}

	static void Claim(Start start, Func<bool> done = null)
	{
		// A caller's done lets a test with an unreachable server stop on the error text. The
		// closing wait 4 lets the payout finish before coins are read.
		start.Run("click CalendarClaimButton");
		Settle(start, done);
		start.Run("wait 4");
	}

	/// <summary>A calendar save: the next day to pay, and the last claim yesterday (server day).</summary>
	static void ClaimedYesterday(int day)
	{
		PlayerPrefs.SetInt("CalendarRewardDay", day);
		// The time is stored as DateTime.ToBinary text for yesterday's UTC midnight. With day n
		// saved, the next claim should pay day n+1: ClaimedYesterday(1) followed by a claim ends
		// with CalendarRewardDay 2.
		PlayerPrefs.SetString("CalendarRewardPreviousTime", DateTime.UtcNow.Date.AddDays(-1).ToBinary().ToString());
	}

	static CalendarReward Calendar => SceneBuilder.Get<CalendarReward>(MenuManager.Instance, "calendarReward");

	[Fact]
	public void DailyBombPaysOnceAndItsFuseBurnsOnAcrossARestart()
	{
		using var start = Returning();
		int coins = UserDetails.playerdetails.Currency;
		Assert.Contains("DailyRewardTimerText: CLAIM!", start.Run("show"));
		start.Run("click CalendarCloseButton", "click DailyRewardButton", "click DailyRewardBomb", "wait 5", "click DailyRewardPlayButton");
		// The bomb's payout varies, so only the 25 to 100 range is checked.
		Assert.InRange(UserDetails.playerdetails.Currency - coins, 25, 100);
		// A claim moves the refill time four hours ahead. The 3.9-hour lower bound allows for the
		// time the test itself has taken.
		Assert.InRange(UserDetails.playerdetails.energyRefillTime - DateTime.UtcNow, TimeSpan.FromHours(3.9), TimeSpan.FromHours(4));
		Assert.Matches("DailyRewardTimerText: 03:5", start.Run("show"));
		coins = UserDetails.playerdetails.Currency;
		// Once claimed, the button no longer offers the bomb.
		Assert.DoesNotContain("DailyRewardBomb", start.Run("click DailyRewardButton", "show"));
		start.Run("quit");
		start.Host.Boot();
		// After a quit and a fresh boot, the timer still reads 03:5x and no coins have been added.
		Assert.Matches("DailyRewardTimerText: 03:5", start.Run("wait 8", "show"));
		Assert.Equal(coins, UserDetails.playerdetails.Currency);
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void CalendarPaysDayOneByTheServersTimeThenShowsTheWait()
	{
		using var start = Returning();
		int coins = UserDetails.playerdetails.Currency;
		Claim(start);
		// With no save, the first claim is day one, which pays 50 coins.
		Assert.Equal(coins + 50, UserDetails.playerdetails.Currency);
		string shown = start.Run("show", "click CalendarClaimButton");
		Assert.Contains("CalendarTimerText: NEXT REWARD IN", shown);
		Assert.Contains("no button CalendarClaimButton on screen", shown);
		Assert.Equal(1, PlayerPrefs.GetInt("CalendarRewardDay"));
		Assert.True(!start.Log.Contains("Exception"), start.Log);
	}

	[Fact]
	public void DailyBombButtonIsReadyOnlyPastTheRefillTimeAndItsFuseBurnsByFifths()
	{
		using var start = Returning();
		var details = UserDetails.playerdetails;
		var button = UnityEngine.Object.FindObjectOfType<DailyRewardButton>();
		details.energyRefillTime = DateTime.UtcNow.AddHours(3);
		start.Host.Frames(1);
		Assert.False(UserDetails.Instance.ClaimReward());
		// With three of the four hours still to run, the second flame and fuse images are the ones
		// enabled.
		Assert.True(button.Flame[1].enabled && !button.Fuse[0].enabled && button.Fuse[1].enabled && !button.Flame[0].enabled);
		details.energyRefillTime = DateTime.UtcNow.AddMinutes(-1);
		start.Host.Frames(1);
		// Once the refill time is past, the last flame image shows and ClaimReward succeeds.
		Assert.True(button.Flame[4].enabled && !button.Fuse[0].enabled && !button.Flame[1].enabled);
		Assert.True(UserDetails.Instance.ClaimReward());
		Assert.InRange(details.energyRefillTime - DateTime.UtcNow, TimeSpan.FromHours(3.9), TimeSpan.FromHours(4));
	}

	[Fact]
	public void CalendarPaysTheNextDayOnlyOnceTheServersDayHasTurned()
	{
		using var start = Returning(() => ClaimedYesterday(1));
		int coins = UserDetails.playerdetails.Currency;
		Claim(start);
		// Day two pays 100 coins.
		Assert.Equal(coins + 100, UserDetails.playerdetails.Currency);
		// A second claim on the same server day leaves the coins unchanged.
		Calendar.Claim();
		Settle(start);
		Assert.Equal(coins + 100, UserDetails.playerdetails.Currency);
		Assert.Equal(2, PlayerPrefs.GetInt("CalendarRewardDay"));
	}

	[Fact]
	public void CharacterPrizeIsKeptToDaySevenThenTheCalendarWraps()
	{
		// Magnet is no daily-reward character, so only keeping the reservation can pay it.
		using var start = Returning(() => { ClaimedYesterday(6); PlayerPrefs.SetString("CalendarRewardCharacter", "magnet"); });
		var magnet = CharacterManager.Instance.ReturnCharacterById("magnet");
		int coins = UserDetails.playerdetails.Currency;
		start.Run("click CalendarClaimButton");
		Settle(start);
		// Day seven shows the reserved character as its prize and adds no coins.
		Assert.Contains("PrizeText: Magnet", start.Run("wait 1", "show"));
		start.Run("wait 3", "quit");
		Assert.True(magnet.Unlocked);
		Assert.Equal(coins, UserDetails.playerdetails.Currency);
		Assert.Equal(7, PlayerPrefs.GetInt("CalendarRewardDay"));

		// The next day the calendar wraps to day one and reserves a new prize, the daily-reward character.
		ClaimedYesterday(7);
		start.Host.Boot();
		start.Run("wait 8");
		Settle(start);
		Claim(start);
		Assert.True(CharacterManager.Instance.ReturnCharacterById("magnet").Unlocked);
		Assert.Equal(coins + 50, UserDetails.playerdetails.Currency);
		Assert.Equal(1, PlayerPrefs.GetInt("CalendarRewardDay"));
		// After the wrap, the reserved character is replaced by a new one.
		Assert.Equal("sleepy", PlayerPrefs.GetString("CalendarRewardCharacter"));
	}

	[Fact]
	public void CalendarPaysNothingWhenTheServerCannotBeReached()
	{
		using var start = Returning();
		// The settings file goes in the player's data directory, and loading it redirects the NTP
		// request to a local port where the test expects no answer.
		string settings = Path.Combine(Directory.CreateDirectory(start.Data).FullName, "remote-settings.json");
		File.WriteAllText(settings, "{ \"NTPHost\": \"127.0.0.1\", \"NTPPort\": 9 }");
		RemoteSettings.Load(settings);
		int coins = UserDetails.playerdetails.Currency;
		Claim(start, () => start.Run("show").Contains("CANNOT REACH SERVER"));
		Assert.Contains("CalendarTimerText: CANNOT REACH SERVER", start.Run("show"));
		Assert.Equal(coins, UserDetails.playerdetails.Currency);
		// No calendar progress is saved when the claim fails.
		Assert.False(PlayerPrefs.HasKey("CalendarRewardDay"));
	}

	[Fact]
	public void CalendarGivesUpOnAServerThatNeverAnswers()
	{
		using var start = Returning();
		// The socket is bound to a free loopback port and never read, so requests sent to it get
		// no reply.
		using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		string settings = Path.Combine(Directory.CreateDirectory(start.Data).FullName, "remote-settings.json");
		File.WriteAllText(settings, "{ \"NTPHost\": \"127.0.0.1\", \"NTPPort\": " + ((IPEndPoint)silent.Client.LocalEndPoint).Port + " }");
		RemoteSettings.Load(settings);
		int coins = UserDetails.playerdetails.Currency;
		start.Run("click CalendarClaimButton");
		Settle(start);
		// The request object is gone within Settle's five seconds, which shows the calendar gave
		// up waiting on its own.
		Assert.Null(GameObject.Find("NTP.GetTime"));
		Assert.Contains("CalendarTimerText: CANNOT REACH SERVER", start.Run("show"));
		Assert.Equal(coins, UserDetails.playerdetails.Currency);
	}
}
