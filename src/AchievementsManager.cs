/*
 * Tracks a fixed, ordered list of achievements and works on one active entry at a time. A
 * persistent singleton builds the list, restores saved state from PlayerPrefs and subscribes to
 * static gameplay events. Each event becomes an action/item pair passed to AddProgress, which
 * counts only toward the active entry and saves after every call. The popup reads the active entry
 * through the Get methods, calls SetClaimed after paying out, and then calls NextAchievement to
 * recompute the index from the claimed flags.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plain data for one achievement. Action and Item must match an AddProgress pair for progress to
/// count, and Name is also the PlayerPrefs key prefix.
/// </summary>
public class Achievement
{
    public string Name = "NO_NAME";
    public string Action = "COLLECT";
    public int Progress = 0;
    public int Target = 0;
    public bool Achieved = false;
    public bool Claimed = false;
    public int Reward = 0;
    public string CompleteText = "COLLECTED";
    public string Item = "COINS";
}

public class AchievementsManager: MonoBehaviour 
{
    private static AchievementsManager instance = null;

    public int ActiveAchievementIndex = 0;
    /// <summary>
    /// Static, so the list belongs to the type rather than to the singleton object. Every getter
    /// indexes it with ActiveAchievementIndex.
    /// </summary>
    public static List<Achievement> AchievementsList = new List<Achievement>();

    public static AchievementsManager Instance { get { return instance; } }

    /// <summary>
    /// Each handler maps its event to the action and item strings used in the list; the event
    /// argument itself is not read.
    /// </summary>
    private void OnEnemyKilled(Enemy enemy)
    {
        Instance.AddProgress("DEFEAT", "ENEMIES", 1);
    }

    private void OnBitCollected(Bit bit) 
    {
        Instance.AddProgress("COLLECT", "PIECES", 1);
    }

    private void OnCoinCollected(Coin coin) 
    {
        Instance.AddProgress("COLLECT", "COINS", 1);
    }

    private void OnFruitCollect(Fruit fruit) 
    {
        Instance.AddProgress("COLLECT", "FRUIT", 1);
    }

    private void OnPowerupCollected(Powerup powerup) 
    {
        Instance.AddProgress("COLLECT", "POWERUPS", 1);
    }

    private void Awake()
    {
        // A second copy destroys its own GameObject and returns before loading or subscribing, so
        // only the surviving instance hooks the events.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else 
        {
            instance = this;
        }

        // if we don't unparent, it will destroy our object too!
        transform.parent = null; 
        DontDestroyOnLoad(this.gameObject);

        // The list has to be built before LoadGameProgress, which only restores values for entries
        // already in it.
        PopulateAchievements();

        LoadGameProgress();

        //achievements
        Enemy.OnEnemyKilled += OnEnemyKilled;
        Bit.OnBitCollected += OnBitCollected;
        Coin.OnCoinCollected += OnCoinCollected;
        Fruit.OnFruitCollected += OnFruitCollect;
        Powerup.OnPowerupCollected += OnPowerupCollected;
    }

    private void OnDestroy()
    {
        Enemy.OnEnemyKilled -= OnEnemyKilled;
        Bit.OnBitCollected -= OnBitCollected;
        Coin.OnCoinCollected -= OnCoinCollected;
        Fruit.OnFruitCollected -= OnFruitCollect;
        Powerup.OnPowerupCollected -= OnPowerupCollected;
    }

    /// <summary>
    /// Saves on both pause and resume, because pauseStatus is not checked.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        SaveGameProgress();
    }

    private void OnApplicationQuit()
    {
        SaveGameProgress();      
    }

    /// <summary>
    /// Writes three keys per entry: the name for progress, and name + "Achieved" and name +
    /// "Claimed" for the flags, each stored as the string "True" or "False".
    /// </summary>
    public void SaveGameProgress()
    {
        foreach(Achievement a in AchievementsList)
        {
            PlayerPrefs.SetInt(a.Name, a.Progress);

            if(a.Achieved == true) 
            {
                PlayerPrefs.SetString(a.Name + "Achieved", "True");
            }
            else
            {
                PlayerPrefs.SetString(a.Name + "Achieved", "False");
            }

            if (a.Claimed== true)
            {
                PlayerPrefs.SetString(a.Name + "Claimed", "True");
            }
            else
            {
                PlayerPrefs.SetString(a.Name + "Claimed", "False");
            }
        }
    }

    /// <summary>
    /// Keys that were never saved leave the entry's defaults in place, and any stored flag string
    /// other than "True" reads as false. ActiveAchievement runs last so the index reflects the
    /// restored claimed flags.
    /// </summary>
    public void LoadGameProgress()
    {
        foreach(Achievement a in AchievementsList)
        {
            if(PlayerPrefs.HasKey(a.Name)) 
            {
                a.Progress = PlayerPrefs.GetInt(a.Name);
            }

            if(PlayerPrefs.HasKey(a.Name + "Achieved"))
            {
               
                    string temp = PlayerPrefs.GetString(a.Name + "Achieved");
                    if(temp == "True")
                    {
                        a.Achieved = true;
                    }
                    else
                    {
                        a.Achieved = false;
                    }
            }

            if (PlayerPrefs.HasKey(a.Name + "Claimed"))
            {

                string temp = PlayerPrefs.GetString(a.Name + "Claimed");
                if (temp == "True")
                {
                    a.Claimed = true;
                }
                else
                {
                    a.Claimed = false;
                }
            }
        }
        ActiveAchievement(); 
    }

    /// <summary>
    /// Forty entries in eight tiers of five, each tier going coins, fruit, pieces, powerups,
    /// enemies, with rewards rising from 5 to 150. List order is the order the player works through
    /// them, and names must stay unique because they key the saved data.
    /// </summary>
    public void PopulateAchievements()
    {
        AchievementsList.Add(AddAchievement("NAME1","COLLECT", 1, "COINS", reward: 5));
        AchievementsList.Add(AddAchievement("NAME2","COLLECT", 1, "FRUIT", reward: 5));
        AchievementsList.Add(AddAchievement("NAME3","COLLECT", 8, "PIECES", reward: 5));
        AchievementsList.Add(AddAchievement("NAME5","COLLECT", 2, "POWERUPS", reward: 5));
        AchievementsList.Add(AddAchievement("NAME6","DEFEAT", 2, "ENEMIES", reward: 5, completetext: "DEFEATED"));

        AchievementsList.Add(AddAchievement("NAME7","COLLECT", 4, "COINS", reward: 15));
        AchievementsList.Add(AddAchievement("NAME8","COLLECT", 2, "FRUIT", reward: 15));
        AchievementsList.Add(AddAchievement("NAME9","COLLECT", 16, "PIECES", reward: 15));
        AchievementsList.Add(AddAchievement("NAME11","COLLECT", 4, "POWERUPS", reward: 15));
        AchievementsList.Add(AddAchievement("NAME12","DEFEAT", 4, "ENEMIES", reward: 15, completetext: "DEFEATED"));

        AchievementsList.Add(AddAchievement("NAME13", "COLLECT", 8, "COINS", reward: 25));
        AchievementsList.Add(AddAchievement("NAME14", "COLLECT", 4, "FRUIT", reward: 25));
        AchievementsList.Add(AddAchievement("NAME15", "COLLECT", 32, "PIECES", reward: 25));
        AchievementsList.Add(AddAchievement("NAME17", "COLLECT", 8, "POWERUPS", reward: 25));
        AchievementsList.Add(AddAchievement("NAME18", "DEFEAT", 8, "ENEMIES", reward: 25, completetext: "DEFEATED"));

        AchievementsList.Add(AddAchievement("NAME19", "COLLECT", 16, "COINS", reward: 35));
        AchievementsList.Add(AddAchievement("NAME20", "COLLECT", 8, "FRUIT", reward: 35));
        AchievementsList.Add(AddAchievement("NAME21", "COLLECT", 64, "PIECES", reward: 35));
        AchievementsList.Add(AddAchievement("NAME23", "COLLECT", 16, "POWERUPS", reward: 35));
        AchievementsList.Add(AddAchievement("NAME24", "DEFEAT", 16, "ENEMIES", reward: 35, completetext: "DEFEATED"));

        AchievementsList.Add(AddAchievement("NAME25", "COLLECT", 32, "COINS", reward: 50));
        AchievementsList.Add(AddAchievement("NAME26", "COLLECT", 16, "FRUIT", reward: 50));
        AchievementsList.Add(AddAchievement("NAME27", "COLLECT", 128, "PIECES", reward: 50));
        AchievementsList.Add(AddAchievement("NAME29", "COLLECT", 32, "POWERUPS", reward: 50));
        AchievementsList.Add(AddAchievement("NAME30", "DEFEAT", 32, "ENEMIES", reward: 50, completetext: "DEFEATED"));

        AchievementsList.Add(AddAchievement("NAME31", "COLLECT", 64, "COINS", reward: 75));
        AchievementsList.Add(AddAchievement("NAME32", "COLLECT", 32, "FRUIT", reward: 75));
        AchievementsList.Add(AddAchievement("NAME33", "COLLECT", 128, "PIECES", reward: 75));
        AchievementsList.Add(AddAchievement("NAME35", "COLLECT", 64, "POWERUPS", reward: 75));
        AchievementsList.Add(AddAchievement("NAME36","DEFEAT", 64, "ENEMIES", reward: 75, completetext: "DEFEATED"));

        AchievementsList.Add(AddAchievement("NAME37", "COLLECT", 64, "COINS", reward: 100));
        AchievementsList.Add(AddAchievement("NAME38", "COLLECT", 64, "FRUIT", reward: 100));
        AchievementsList.Add(AddAchievement("NAME39", "COLLECT", 64, "PIECES", reward: 100));
        AchievementsList.Add(AddAchievement("NAME41", "COLLECT", 64, "POWERUPS", reward: 100));
        AchievementsList.Add(AddAchievement("NAME42", "DEFEAT", 64, "ENEMIES", reward: 100, completetext: "DEFEATED"));

        AchievementsList.Add(AddAchievement("NAME43", "COLLECT", 128, "COINS", reward: 150));
        AchievementsList.Add(AddAchievement("NAME44", "COLLECT", 128, "FRUIT", reward: 150));
        AchievementsList.Add(AddAchievement("NAME45", "COLLECT", 128, "PIECES", reward: 150));
        AchievementsList.Add(AddAchievement("NAME47", "COLLECT", 128, "POWERUPS", reward: 150));
        AchievementsList.Add(AddAchievement("NAME48", "DEFEAT", 128, "ENEMIES", reward: 150, completetext: "DEFEATED"));
    }

    /// <summary>
    /// Builds one entry. completetext defaults to "COLLECTED", and only the enemy entries pass
    /// "DEFEATED".
    /// </summary>
    private Achievement AddAchievement(string name, string action, int target, string item, int reward, string completetext = "COLLECTED")
    {
        Achievement a = new Achievement();
        a.Name = name;
        a.Action = action;
        a.Target = target;
        a.Item = item;
        a.Reward = reward;
        a.CompleteText = completetext;
       
        return a;
    }


    /// <summary>
    /// The index is the count of achieved and claimed entries, so claiming must follow the list
    /// order for it to point at the next unclaimed one; once all are claimed it stays on the last.
    /// </summary>
    public void ActiveAchievement()
    {
        ActiveAchievementIndex = 0;

        foreach (Achievement a in AchievementsList)
        {
           
            // The Count - 1 cap keeps the index in range for the direct list lookups in
            // AddProgress and the getters.
            if (a.Achieved && a.Claimed && ActiveAchievementIndex < AchievementsList.Count - 1)
            {
                ActiveAchievementIndex++;
            }
        }
    }

    public void IncrementAchievementsToNextLevel(bool Increment)
    {
    }
    public void AddProgress(string action, string item, int increment = 1)
    {
        // Outside arcade mode nothing is recorded or saved.
        if (UserDetails.ARCADEMODE == false)
        {
            return;
        }

        // Only the active entry can gain progress. With NAME3 active (target 8 pieces), a coin
        // pickup changes nothing, while the eighth bit brings Progress to 8.
        if(AchievementsList[ActiveAchievementIndex].Action == action && AchievementsList[ActiveAchievementIndex].Item == item)
        { 
            AchievementsList[ActiveAchievementIndex].Progress+= increment;
        }

        // This check runs even when the action did not match. Clamping to Target keeps the shown
        // figure at most Target/Target.
        if (AchievementsList[ActiveAchievementIndex].Progress >= AchievementsList[ActiveAchievementIndex].Target)
        {
            AchievementsList[ActiveAchievementIndex].Progress = AchievementsList[ActiveAchievementIndex].Target;
            AchievementsList[ActiveAchievementIndex].Achieved = true;
        }
        // Every call rewrites all entries, so saved progress stays current without waiting for a
        // pause or quit.
        SaveGameProgress();

    }

    /// <summary>
    /// Marks every entry whose progress has reached its target, without clamping Progress or
    /// saving.
    /// </summary>
    public void CheckAllAchieved()
    {
        foreach(Achievement a in AchievementsList)
        {
            if(a.Progress >= a.Target)
            {
                a.Achieved = true;
            }
        }
    }

    /// <summary>
    /// Recounts from the claimed flags rather than adding one, so calling it more than once gives
    /// the same index.
    /// </summary>
    public void NextAchievement()
    {
        ActiveAchievement();
    }
 
    public string GetDisplayText()
    {
        // For example, this gives COLLECT, a newline, then 3/8 PIECES.
        string src = AchievementsList[ActiveAchievementIndex].Action + "\n" + AchievementsList[ActiveAchievementIndex].Progress + "/" + AchievementsList[ActiveAchievementIndex].Target + " "  + AchievementsList[ActiveAchievementIndex].Item;
        return src;
    }

    public string GetCompletedDisplayText()
    {
        // Uses Target for both numbers whatever Progress holds, for example DEFEATED, a newline,
        // then 2/2 ENEMIES.
        string src = AchievementsList[ActiveAchievementIndex].CompleteText + "\n" + AchievementsList[ActiveAchievementIndex].Target + "/" + AchievementsList[ActiveAchievementIndex].Target + " " + AchievementsList[ActiveAchievementIndex].Item;
        return src;
    }

    public bool GetAchieved()
    {
        // This is what decides whether the popup offers the claim button.
        return AchievementsList[ActiveAchievementIndex].Achieved && !AchievementsList[ActiveAchievementIndex].Claimed;
    }

    public int GetReward()
    {
        return AchievementsList[ActiveAchievementIndex].Reward;
    }

    public void SetClaimed()
    {
        // Not saved here; the flag reaches PlayerPrefs on the next AddProgress, pause or quit.
        AchievementsList[ActiveAchievementIndex].Claimed = true;
    }

}
