/*
 * Each frame, this reads one game value picked by the serialized ScoreType and writes it into a
 * tk2d text mesh. The values come from UserDetails static state, the player details, the
 * GameManager session and the CharacterManager. previousInt holds the last value written, so most
 * cases rebuild the text only when the value changes. The coin and star displays also drive a
 * sibling ScorePulse: a change enlarges the text, and after 0.75 s of no change it shrinks back.
 * The detonator display also swaps a sprite between a coloured and a grey icon.
 */
using UnityEngine;

public class ScoreDisplay : MonoBehaviour
{
    /// <summary>
    /// Unity serializes enum fields by index, so inserting a member anywhere but the end changes
    /// what existing scene objects display; every member has its own case in Update.
    /// </summary>
    public enum ScoreTypeEnum
    {
        In_Game_Score,
        In_Game_Highscore,
        Menu_Highscore,
        Menu_Coins,
        Menu_Unlocks,
        Menu_HighestLevel,
        Bonus_Coins,
        Piggy_Bank_Coins,
        Menu_Arcade_Score,
        Panel_Arcade_Score,
        Panel_Arcade_Level,
        Panel_Arcade_HighScore,
        Panel_Arcade_Highest_Level,
        Menu_Arcade_Level,
        Menu_Score,
        Menu_Panel_Highscore,
        Menu_TotalStars,
        AmountOfDetonators,
        CurrentLevel,
        GatchaTokens,
    }

    [SerializeField]
    ScoreTypeEnum ScoreType;
    [SerializeField]
    tk2dTextMesh score;

    /// <summary>
    /// Unscaled seconds since the last pulse-out on the coin and star displays; -1 means no
    /// pulse-in is pending, so the else-if branches stop counting.
    /// </summary>
    private float time;
    private ScorePulse scorePulse;
    private tk2dSprite sprite;
    /// <summary>
    /// Starting at -1 makes the first frame write the text for any value other than -1; every
    /// cached case compares against this before writing.
    /// </summary>
    private int previousInt = -1;

    /// <summary>
    /// Either lookup can return null; ScorePulse is checked before every use, but the sprite is
    /// used unchecked by the detonator case, which needs a tk2dSprite on this object or a child.
    /// </summary>
    void Awake()
    {
        scorePulse = GetComponent<ScorePulse>();
        sprite = GetComponentInChildren<tk2dSprite>();
    }

    // Update is called once per frame
    void Update ()
    {
        //Don't update if things aren't loaded yet.
        if(UserDetails.Instance == null || UserDetails.playerdetails == null)
        {
            return;
        }

        // Only the bonus-level branch of In_Game_Score and the uncached In_Game_Highscore case
        // leave this at -1, and neither reads it.
        int scoreValue = -1;

        switch(ScoreType)
        {
            case ScoreTypeEnum.In_Game_Score:

                // Arcade mode is checked before the bonus-level flag, so an arcade run always
                // shows the running arcade score.
                if (UserDetails.ARCADEMODE)
                {
                    scoreValue = UserDetails.ArcadeScore;
                    if (previousInt != scoreValue)
                    {
                        previousInt = scoreValue;
                        score.text = scoreValue.ToString();
                    }
                }
                else
                {
                    if (GameManager.Instance.IsBonusLevel)
                    {
                        // The text is cleared only while nothing has been written yet; setting
                        // previousInt to 0 keeps later frames from clearing it again, and a score
                        // written before the bonus level began stays on screen.
                        if (previousInt == -1)
                        {
                            score.text = string.Empty;
                            previousInt = 0;
                        }
                    }
                    else
                    {
                        scoreValue = GameManager.Instance.SessionStats.score;
                        if (previousInt != scoreValue)
                        {
                            previousInt = scoreValue;
                            score.text = scoreValue.ToString();
                        }
                    }
                }

            break;

            // This case has no change check, so the formatted text is rebuilt on every frame.
            case ScoreTypeEnum.In_Game_Highscore:

                if (UserDetails.ARCADEMODE)
                {
                    score.text = string.Format("HIGH {0}", UserDetails.playerdetails.ArcadeHighscore);
                }
                else
                {
                    if (GameManager.Instance.IsBonusLevel)
                    {
                        score.text = string.Empty;
                    }
                    else
                    {
                        score.text = string.Format("HIGH {0}", UserDetails.GetLevelScore(GameManager.Instance.CurrentLevel));
                    }
                }
            break;

            case ScoreTypeEnum.Menu_Score:
                scoreValue = GameManager.Instance.SessionStats.score;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "SCORE " + scoreValue;
                }
                break;

            case ScoreTypeEnum.Menu_Panel_Highscore:

                // The stored best score for the level currently loaded in GameManager, not the
                // session score.
                scoreValue = UserDetails.GetLevelScore(GameManager.Instance.CurrentLevel);
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "HIGH SCORE " + scoreValue;
                }

            break;

            case ScoreTypeEnum.Menu_Highscore:

                scoreValue = UserDetails.playerdetails.Highscore;
                if(previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "HIGH SCORE " + scoreValue;
                }

            break;

            case ScoreTypeEnum.Menu_HighestLevel:

                scoreValue = UserDetails.playerdetails.HighestLevel;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "HIGHEST LEVEL " + scoreValue;
                }

            break;

            case ScoreTypeEnum.Menu_Arcade_Score:

                scoreValue = UserDetails.playerdetails.ArcadeHighscore;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "ARCADE HIGH SCORE " + scoreValue;
                }
            break;

            case ScoreTypeEnum.Menu_Arcade_Level:

                // Stored zero-based, shown one-based like the panel's readout.
                scoreValue = UserDetails.playerdetails.ArcadeHighestLevel + 1;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "ARCADE HIGHEST LEVEL " + scoreValue;
                }
                break;
            case ScoreTypeEnum.Panel_Arcade_Score:

                scoreValue = UserDetails.ArcadeScore;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "You Scored " + scoreValue;
                }
                break;

            case ScoreTypeEnum.Panel_Arcade_Level:

                // ArcadeLevel is zero-based as well; a stored 0 reads "You Reached LEVEL 1".
                scoreValue = UserDetails.ArcadeLevel + 1;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "You Reached LEVEL " + scoreValue;
                }

                break;

            case ScoreTypeEnum.Panel_Arcade_HighScore:

                scoreValue = UserDetails.playerdetails.ArcadeHighscore;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "HIGHSCORE " + scoreValue;
                }

                break;

            case ScoreTypeEnum.Panel_Arcade_Highest_Level:

                scoreValue = UserDetails.playerdetails.ArcadeHighestLevel + 1;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = "HIGHEST LEVEL " + scoreValue;
                }

                break;

            case ScoreTypeEnum.Menu_Coins:

                // Capped so the text never passes five digits: with 123456 coins it reads 99999,
                // and gains above the cap no longer change the value, so they neither rewrite the
                // text nor pulse.
                scoreValue = Mathf.Min(99999, UserDetails.playerdetails.Currency);
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = scoreValue.ToString();

                    // A change enlarges the text through PulseOut and restarts the timer, so quick
                    // successive gains keep it enlarged.
                    if (scorePulse)
                    {
                        time = 0.0f;
                        scorePulse.PulseOut();
                    }
                }
                else if(time >= 0.0f)
                {
                    time += Time.unscaledDeltaTime;

                    if(time > 0.75f)
                    {
                        time = -1.0f;
                        if (scorePulse)
                        {
                            scorePulse.PulseIn();
                        }
                    }
                }

            break;

            case ScoreTypeEnum.Bonus_Coins:

                // Same cap as Menu_Coins, but without any pulsing.
                scoreValue = Mathf.Min(99999, UserDetails.playerdetails.Currency);
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = scoreValue.ToString();
                }

            break;

            case ScoreTypeEnum.Menu_Unlocks:

                // Only the unlocked count is compared, so a change in CharacterCount alone does
                // not refresh the "unlocked/total" text.
                scoreValue = CharacterManager.Instance.UnlockedCount;
                if(previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = string.Format("{0}/{1}", CharacterManager.Instance.UnlockedCount, CharacterManager.Instance.CharacterCount);
                }

            break;

            // Same pulse-out and delayed pulse-in timing as Menu_Coins, but the value is not
            // capped.
            case ScoreTypeEnum.Menu_TotalStars:
                scoreValue = UserDetails.playerdetails.totalStars;
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = scoreValue.ToString();

                    if (scorePulse)
                    {
                        time = 0.0f;
                        scorePulse.PulseOut();
                    }
                }
                else if (time >= 0.0f)
                {
                    time += Time.unscaledDeltaTime;

                    if (time > 0.75f)
                    {
                        time = -1.0f;
                        if (scorePulse)
                        {
                            scorePulse.PulseIn();
                        }
                    }
                }
                break;

            case ScoreTypeEnum.Piggy_Bank_Coins:

                // The cap here is 9999, one digit fewer than the coin displays.
                scoreValue = Mathf.Min(9999, UserDetails.playerdetails.PiggyBankCoins);
                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = scoreValue.ToString();
                }

                break;

                case ScoreTypeEnum.AmountOfDetonators:
                    scoreValue = UserDetails.playerdetails.amountOfDetonators;

                    if (previousInt != scoreValue)
                    {
                        previousInt = scoreValue;
                        score.text = scoreValue.ToString();
                        // The icon turns grey only at zero or below; with 3 detonators it keeps
                        // the coloured sprite.
                        sprite.SetSprite(scoreValue > 0 ? "powerup_detonate" : "powerup_detonate_grey");
                    }
                break;

                case ScoreTypeEnum.CurrentLevel:
                    // A bonus level outside arcade mode maps to 0, so moving from a numbered level
                    // onto a bonus level changes the value and forces a rewrite.
                    if (UserDetails.ARCADEMODE)
                    {
                        scoreValue = UserDetails.ArcadeLevel + 1;
                    }
                    else if (GameManager.Instance.IsBonusLevel)
                    {
                        scoreValue = 0;
                    }
                    else
                    {
                        scoreValue = GameManager.Instance.CurrentLevel + 1;
                    }

                    if (previousInt != scoreValue)
                    {
                        previousInt = scoreValue;

                        // The bonus flag is tested again here, so in arcade mode a bonus level
                        // shows "BONUS LEVEL" even though the value came from ArcadeLevel.
                        if (GameManager.Instance.IsBonusLevel)
                        {
                            score.text = "BONUS LEVEL";
                        }
                        else
                        {
                            score.text = "Level " + scoreValue;
                        }
                    }
                break;

                case ScoreTypeEnum.GatchaTokens:

                scoreValue = UserDetails.playerdetails.FreeGatchaRolls;

                if (previousInt != scoreValue)
                {
                    previousInt = scoreValue;
                    score.text = scoreValue.ToString();
                }

                break;
        }
    }
}
