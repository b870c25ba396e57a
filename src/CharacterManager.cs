/*
 * Keeps the roster of playable characters, which one is selected and which are unlocked, and
 * persists both to PlayerPrefs. Awake calls LoadCharacters, which restores the saved selection and
 * unlock flags, falls back to a random unlocked character, and passes the chosen character's cloud
 * type to the cloud sprite controller. SelectCharacter and SelectRandom make the same cloud call
 * whenever the selection changes, and SaveCharacters writes the state back under the same keys.
 * The static GetCurrentSpeedMultiplier turns the selected character's bonus into a speed factor
 * that enemies multiply into their movement speed.
 */
using UnityEngine;
using UnityEngine.U2D;

using SA.Common.Pattern;

public class CharacterManager : MonoBehaviour
{
    /// <summary>
    /// Factors returned by GetCurrentSpeedMultiplier for the SlowMo and SpeedUp bonuses; every
    /// other bonus maps to 1.
    /// </summary>
    public const float slowMoModifier = 0.75f;
    public const float speedUpModifier = 1.25f;

    private static CharacterManager instance;

    [SerializeField] private CloudSpriteController _cloudSpriteController;

    public bool SortableList;

    /// <summary>
    /// Looks up the scene instance with FindObjectOfType on first access and caches it; while none
    /// exists the search repeats on each access, so Instance can still be null.
    /// </summary>
    public static CharacterManager Instance
    {
        get
        {
            return instance != null ? instance :
                instance = FindObjectOfType<CharacterManager>();
        }
    }

    [SerializeField]
    private Character[] characters;

    public Character[] Characters
    {
        // Array.Clone is shallow: callers can reorder the copy without touching the roster, but
        // the Character objects are shared, so setting Unlocked through the copy changes the
        // roster.
        get { return characters.Clone() as Character[]; }
    }

    public Character CurrentCharacter { get; private set; }
    public CharacterBonus CurrentBonus
    {
        get
        {
            // Gives None while nothing is selected, so GetCurrentSpeedMultiplier then yields 1.
            return CurrentCharacter == null ? CharacterBonus.None : 
                CurrentCharacter.Bonus;
        }
    }
    public int CharacterCount
    {
        get { return characters.Length; }
    }
    public int UnlockedCount
    {
        get
        {
            int count = 0;
            foreach (var character in characters)
                if (character.Unlocked)
                    count++;
            return count;
        }
    }

    /// <summary>
    /// Holds the selected CharacterID; formatUnlockKey makes one int key per character, e.g. ID
    /// "abc" gives "CharacterUnlocked-abc", storing 1 for unlocked and 0 otherwise.
    /// </summary>
    public static readonly string selectedCharacterKey =
        "SelectedCharacter";

    public static readonly string formatUnlockKey =
        "CharacterUnlocked-{0}";

    public static float GetCurrentSpeedMultiplier()
    {
        // Reading Instance runs the lazy lookup, which assigns the instance field, so the switch
        // can then read the field directly.
        if (Instance != null)
        {
            switch (instance.CurrentBonus)
            {
                case CharacterBonus.SlowMo:
                    return slowMoModifier;
                case CharacterBonus.SpeedUp:
                    return speedUpModifier;
            }
        }
        return 1f;
    }

    public void LoadCharacters()
    {
        // With no saved key the default is null, which normally matches no character and leads to
        // the random fallback below.
        var selectedCharacterID = PlayerPrefs.GetString(
            selectedCharacterKey, null);

        // If several characters share the saved ID, the last one in the array wins.
        for (int i = 0; i < characters.Length; ++i)
        {
            if (characters[i].CharacterID == selectedCharacterID)
            {
                CurrentCharacter = characters[i];
            }

            // The unlock is an OR, so a character unlocked in the inspector stays unlocked even
            // when its stored flag is 0, and loading never relocks anyone.
            characters[i].Unlocked = characters[i].Unlocked ||
                PlayerPrefs.GetInt(string.Format(
                    formatUnlockKey, characters[i].CharacterID), 0) == 1;
        }

        // Runs when the saved ID matches no character; SelectRandom also sets the clouds, so on
        // this path they are set twice.
        if (CurrentCharacter == null)
            SelectRandom();

        _cloudSpriteController.ChangeClouds(CurrentCharacter.CloudType);
    }

    public void SaveCharacters()
    {
        // The selection key is written only when something is selected, so otherwise an earlier
        // saved ID is kept.
        if (CurrentCharacter != null)
        {
            PlayerPrefs.SetString(
                selectedCharacterKey, CurrentCharacter.CharacterID);
        }
        // Writes every character's flag, zeros included; LoadCharacters ORs each flag with the
        // serialized value, so a 0 never relocks a character.
        for (int i = 0; i < characters.Length; ++i)
        {
            PlayerPrefs.SetInt(
                string.Format(
                    formatUnlockKey, characters[i].CharacterID),
                    characters[i].Unlocked ? 1 : 0);
        }
    }

    public void SelectCharacter(Character character)
    {
        // A null or locked request is replaced by a random unlocked character rather than ignored.
        if (character == null || !character.Unlocked)
        {
            SelectRandom();
        }
        else
        {
            CurrentCharacter = character;
        }

        _cloudSpriteController.ChangeClouds(CurrentCharacter.CloudType);
    }

    public void SelectRandom()
    {
        // Select random unlocked character
        var unlocked =
            System.Array.FindAll(characters, character => character.Unlocked);

        // Picks only from the unlocked subset, so a locked character is never chosen here.
        CurrentCharacter = unlocked.Random();

        _cloudSpriteController.ChangeClouds(CurrentCharacter.CloudType);
    }

    public bool CanUnlockStarCharacter()
    {
        // True as soon as any locked, star-priced character costs no more than the player's total
        // stars, e.g. 30 stars against a price of 30; characters not priced in stars are skipped.
        var currentStars = UserDetails.playerdetails.totalStars;
        foreach (var character in characters)
        {
            if(character.PriceIsStars && !character.Unlocked && currentStars >= character.Price)
            {
                return true;
            }
        }
        return false;
    }

    // Returns the character with the given id
    public Character ReturnCharacterById(string idCheck)  
    {
        // A linear scan that returns the first match; with no match it logs an error and returns
        // null, so callers must check the result.
        foreach (var character in characters)
        {
            if (character.CharacterID == idCheck)
            {
                return character;
            }
        }
        Debug.LogErrorFormat("Character not found with id = '{0}'", idCheck);
        return null;
    }

    public void CheckAchievements()
    {
        // Does nothing unless the game service is connected; on each call it resends every
        // unlocked character's non-empty AchievementID, with no record of which were already
        // reported.
        UM_GameServiceManager gameServices = Singleton<UM_GameServiceManager>.Instance;

        if (!gameServices.IsConnected)
            return;

        for (int i = 0; i < characters.Length; ++i)
        {
            if (string.IsNullOrEmpty(characters[i].AchievementID))
            {
                continue;
            }

            if (characters[i].Unlocked)
            {
                gameServices.UnlockAchievement(characters[i].AchievementID);
            }
        }
    }

    void Awake()
    {
        LoadCharacters();
    }

    /// <summary>
    /// Serializable so the roster is edited and stored through the inspector; only Unlocked can be
    /// changed from code.
    /// </summary>
    [System.Serializable]
    public class Character
    {
        [SerializeField]
        private string name;

        [SerializeField]
        private CharacterBonus bonus;

        [SerializeField]
        private SpriteAtlas atlas;

        /// <summary>
        /// The ID is the suffix of the PlayerPrefs unlock key and the stored selection value, so
        /// renaming it orphans any saved unlock and selection.
        /// </summary>
        [Tooltip("Once distributed, don't change")]
        [SerializeField]
        private string characterID;

        [SerializeField]
        private bool unlocked;

        [SerializeField]
        private int price;

        [SerializeField]
        private bool priceIsStars;

        [SerializeField]
        private string achievementID;

        [SerializeField]
        private string cloudType;

        [SerializeField]
        private bool gatchaOnly;

        [SerializeField]
        private bool dailyRewardOnly;

        [SerializeField]
        private bool characterSelectIcon = true;

        public string Name
        {
            get { return name; }
        }

        public CharacterBonus Bonus
        {
            get { return bonus; }
        }

        public SpriteAtlas Atlas
        {
            get { return atlas; }
        }

        public string CharacterID
        {
            get { return characterID; }
        }

        public bool Unlocked
        {
            get { return unlocked; }
            set { unlocked = value; }
        }

        public int Price
        {
            get { return price; }
        }

        public bool PriceIsStars
        {
            get { return priceIsStars; }
        }

        public string AchievementID
        {
            get { return achievementID; }
        }

        public string CloudType
        {
            get { return cloudType; }
        }

        public bool GatchaOnly
        {
            get { return gatchaOnly; }
        }
        public bool DailyRewardOnly
        {
            get { return dailyRewardOnly; }
        }
        public bool CharacterSelectIcon
        {
            get{ return characterSelectIcon; }
        }
    }

    /// <summary>
    /// In this file only SlowMo and SpeedUp change anything, through GetCurrentSpeedMultiplier.
    /// </summary>
    public enum CharacterBonus
    {
        None,
        DoubleCoins,
        DoubleScore,
        MoreCoins,
        RageOnly,
        SpeedOnly,
        SlowMo,
        SpeedUp
    }
}
