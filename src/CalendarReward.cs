using System;
using UnityEngine;

/// <summary>
/// Seven-day login calendar. Claiming is allowed only when the time from the NTP server is at least
/// one day past the last claim. Progress is kept in PlayerPrefs under the keys below.
/// </summary>
public class CalendarReward : MonoBehaviour {

    private const string k_previousCalendarRewardKey = "CalendarRewardPreviousTime";
    private const string k_calendarRewardDayKey = "CalendarRewardDay";
    private const string k_calendarRewardCharacterKey = "CalendarRewardCharacter";
    private const double k_nextRewardInSeconds = 60.0 * 60.0 * 24.0;        // one day between rewards

    [SerializeField]
    private DailyRewardsPopupPanel _rewardsPopup;
    [SerializeField]
    private CalendarRewardDay[] _days;

    [SerializeField]
    private GameObject _rewards;
    [SerializeField]
    private GameObject _prizes;
    [SerializeField]
    private tk2dTextMesh _prizeText;

    [SerializeField]
    private tk2dTextMesh _timerText;
    [SerializeField]
    private tk2dUIItem _claimButton;

    private bool serverTimeReceived;
    private DateTime previousServerTime = DateTime.MinValue;
    private DateTime nextLocalTime = DateTime.UtcNow;
    private int nextRewardDay;

    /// <summary>
    /// The next claim is due exactly one day after the stored claim date. With the default
    /// MinValue, this is 0001-01-02, so a first claim is always due.
    /// </summary>
    private DateTime NextServerTime { get { return previousServerTime.AddSeconds(k_nextRewardInSeconds); } }
    private CharacterManager.Character CalendarCharacter
    {
        get
        {
            // A null or empty stored ID means no prize character is reserved. Day 7 then falls
            // back to coins.
            string characterID = PlayerPrefs.GetString(k_calendarRewardCharacterKey, null);
            return String.IsNullOrEmpty(characterID) ? null : CharacterManager.Instance.ReturnCharacterById(characterID);
        }
    }

    private Timer.Handle _resetDisplayTimer = new Timer.Handle();

    /// <summary>
    /// Show this instance.
    /// </summary>
    public void ShowViaShop()
    {
        _rewardsPopup.OpenViaShop();
    }

    /// <summary>
    /// Show this instance.
    /// </summary>
    public void Show()
    {
        _rewardsPopup.OpenPanelPressed();
    }

    /// <summary>
    /// Hide this instance.
    /// </summary>
    public void Hide()
    {
        _rewardsPopup.ClosePanelPressed();
    }

    /// <summary>
    /// Whether the local device thinks the reward can be claimed.
    /// NB: this can be easily gamed by changing the device' clock/timezone
    /// </summary>
    /// <returns><c>true</c>, if claim was caned, <c>false</c> otherwise.</returns>
    public bool CanClaim()
    {
        return nextLocalTime <= DateTime.UtcNow;
    }

    /// <summary>
    /// Claim this reward.
    /// </summary>
    public void Claim()
    {
        NTP.GetTime((success, time) =>
        {
            serverTimeReceived = success;

            // if the server time request failed or if the server is behind, then we cannot claim the reward
            if (!success || time < NextServerTime)
            {
                CheckCalendarTime();
            }
            else
            {
                // on a new calendar reset, this might be the chance to unlock a new prize character
                CheckCharacterPrize();

                // self serve and move onto the next reward day
                CalendarRewardDay dayReward = _days[nextRewardDay++];
                ClaimReward(dayReward);

                // update the calendar display
                _claimButton.enabled = false;
                ColourCycle colourCycle = _claimButton.GetComponent<ColourCycle>();
                if (colourCycle != null)
                {
                    colourCycle.enabled = false;
                    colourCycle.SetColourManually(new Color32(64, 64, 64, 64));
                }

                MusicManager.Instance.PlayEnemyExplosion();
                Timer.In(0.5f, () => MusicManager.Instance.PlayYaySound());

                // Truncated to midnight of the claim day, so the next reward opens at the start of
                // the following day rather than exactly 24 hours after the claim.
                previousServerTime = new DateTime(time.Year, time.Month, time.Day);
                // Converts the server-side wait into a local deadline, so the countdown does not
                // depend on the device clock's offset. For example, a claim at 15:00 server time
                // gives a wait of 9 hours, so the countdown ends 9 hours from now on the local
                // clock.
                nextLocalTime = DateTime.UtcNow.AddTicks((NextServerTime - time).Ticks);
                PlayerPrefs.SetInt(k_calendarRewardDayKey, nextRewardDay);
                PlayerPrefs.SetString(k_previousCalendarRewardKey, previousServerTime.ToBinary().ToString());
            }
        });
    }

    /// <summary>
    /// Shows the claimed reward.
    /// </summary>
    /// <param name="reward">Reward.</param>
    private void ClaimReward(CalendarRewardDay reward)
    {
        // Runs before the switch, so a Character day either has a reserved, still-locked character
        // or has been switched to coins by SetCharacter.
        CheckCharacterPrize();

        // show the nice beautiful prize animation
        _rewards.SetActive(false);
        _prizes.SetActive(true);

        Transform prize = Instantiate(reward.Icon, _prizes.transform, false).transform;
        prize.localPosition = Vector3.zero;
        prize.localScale = Vector3.zero;
        // Overwritten with the character's name below when a character is awarded.
        _prizeText.text = reward.Amount.ToString();

        Go.to(prize, 1f, new GoTweenConfig()
            .scale(2f)
            .setEaseType(GoEaseType.BounceOut)
            .onComplete(tweenIn =>
            {
                Go.to(prize, 0.5f, new GoTweenConfig()
                    .setDelay(1f)
                    .scale(0f)
                    .setEaseType(GoEaseType.BackIn)
                    .onComplete(tweenOut =>
                    {
                        Destroy(prize.gameObject);
                        ResetDisplay();
                    })
                );
            })
        );

        // actually award the thing
        switch (reward.Reward)
        {
            case CalendarRewardDay.eReward.Character:
                var character = CalendarCharacter;
                if (character != null)
                {
                    _prizeText.text = character.Name;
                    character.Unlocked = true;
                }
                else
                {
                    // if we are out of characters, then award gold coin bags
                    goto case CalendarRewardDay.eReward.Coin;
                }
                break;
            case CalendarRewardDay.eReward.Coin:
                UserDetails.playerdetails.Currency += reward.Amount;
                break;
            case CalendarRewardDay.eReward.Detonator:
                UserDetails.playerdetails.amountOfDetonators += reward.Amount;
                break;
            case CalendarRewardDay.eReward.Gatcha:
                UserDetails.playerdetails.FreeGatchaRolls += reward.Amount;
                break;
        }
    }

    /// <summary>
    /// Check the calendar.
    /// Similar to CanClaim() but this time asks the server for the current time (expensive)
    /// </summary>
    private void CheckCalendarTime()
    {
        // Wraps after the last day, as in 7 claims followed by day 0. The reserved character is
        // also cleared so that a new one is chosen.
        if (nextRewardDay >= _days.Length)
        {
            // the player has been through all the (current) calendar rewards, so reset back to the first one
            nextRewardDay = 0;
            PlayerPrefs.SetInt(k_calendarRewardDayKey, nextRewardDay);
            PlayerPrefs.DeleteKey(k_calendarRewardCharacterKey);
        }

        // contact the NTP server and determine the server time
        NTP.GetTime((success, time) =>
        {
            serverTimeReceived = success;

            // how long until the button can be enabled (as far as we are concerned)
            if(success)
            {
                // On failure, nextLocalTime is left unchanged, and Update then shows the "cannot
                // reach server" text.
                nextLocalTime = DateTime.UtcNow.AddTicks((NextServerTime - time).Ticks);
            }
            
            // these is NO WAY OUT when the device is offline...
            ResetDisplay();
        });
    }

    /// <summary>
    /// Checks the character prize.
    /// </summary>
    private void CheckCharacterPrize()
    {
        var prizeCharacter = CalendarCharacter;
        // Keeps the current reserved character until it has been unlocked, so the same character
        // stays on offer across the week.
        if (prizeCharacter != null && !prizeCharacter.Unlocked)
        {
            return;
        }

        var availableCharacters = 
            Array.FindAll(CharacterManager.Instance.Characters,
                (c) => c.DailyRewardOnly && !c.Unlocked
        );

        if(availableCharacters.Length > 0)
        {
            prizeCharacter = availableCharacters.Random();
        }
        else
        {
            prizeCharacter = null;
        }

        // Storing null clears the reservation when no daily-reward-only character is still locked.
        PlayerPrefs.SetString(k_calendarRewardCharacterKey, prizeCharacter == null ? null : prizeCharacter.CharacterID);
        // Index 6 is the seventh tile. This assumes _days holds at least seven entries.
        _days[6].SetCharacter(prizeCharacter);
    }

    /// <summary>
    /// Updates the display.
    /// </summary>
    private void ResetDisplay()
    {
        _rewards.SetActive(true);
        _prizes.SetActive(false);

        // the 7th day icon is dynamic, usually for racking up enough daily logins for the week
        var prizeCharacter = CalendarCharacter;
        _days[6].SetCharacter(prizeCharacter);

        bool canClaim = CanClaim();

        for (int i = 0; i < _days.Length; i++)
        {
            var rewardState = CalendarRewardDay.eState.Hidden;
            // Days before nextRewardDay show as claimed. Only the current day can be available,
            // and only once the deadline has passed.
            if (i < nextRewardDay)
            {
                rewardState = CalendarRewardDay.eState.Claimed;
            }

            if(i == nextRewardDay && canClaim)
            {
                rewardState = CalendarRewardDay.eState.Available;
            }

            _days[i].SetState(rewardState);
        }

        _claimButton.enabled = canClaim;
        var colourCycle = _claimButton.GetComponent<ColourCycle>();
        if(colourCycle != null)
        {
            colourCycle.enabled = canClaim;
            if (canClaim)
            {
                colourCycle.SetColourManually(colourCycle.ColourstoCycle[0]);
            }
            else
            {
                colourCycle.SetColourManually(new Color32(64, 64, 64, 64));
            }
        }
        
        // Cancelled first so that only one recheck is ever pending. The recheck fires once the
        // local deadline is reached.
        _resetDisplayTimer.Cancel();
        if (DateTime.UtcNow < nextLocalTime)
        {
            Timer.In((float)(nextLocalTime - DateTime.UtcNow).TotalSeconds, CheckCalendarTime, _resetDisplayTimer);
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        nextRewardDay = PlayerPrefs.GetInt(k_calendarRewardDayKey, 0);
        if (PlayerPrefs.HasKey(k_previousCalendarRewardKey))
        {
            // Reads back the ToBinary value written by Claim. A non-numeric stored string makes
            // long.Parse throw.
            previousServerTime = DateTime.FromBinary(long.Parse(PlayerPrefs.GetString(k_previousCalendarRewardKey)));
        }

        // Until NTP answers, the countdown uses the stored server date as a local deadline.
        nextLocalTime = NextServerTime;
    }

    /// <summary>
    /// Raises the disabled event.
    /// </summary>
    private void OnDisable()
    {
        _resetDisplayTimer.Cancel();
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    private void OnEnable()
    {
        CheckCalendarTime();
        CheckCharacterPrize();
        ResetDisplay();
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        var currentTime = DateTime.UtcNow;
        if (currentTime <= nextLocalTime)
        {
            var remainingTime = nextLocalTime - currentTime;
            // Only the Hours component is shown, so a wait of a day or more would drop the days.
            // The deadline is normally under one day away.
            _timerText.text = String.Format("NEXT REWARD IN {0:00}:{1:00}:{2:00}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
        }
        else
        {
            _timerText.text = serverTimeReceived ? string.Empty : "CANNOT REACH SERVER";
        }
    }
}
