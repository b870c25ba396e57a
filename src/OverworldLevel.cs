/*
 * Configures one numbered level tile from the level index, unlock flags and a star bitfield: tile
 * material and height, number position, filled stars, and for levels tied to a character, a
 * banner, that character's animation and either its price or empty star slots. The component stays
 * enabled only for the unlocked current level, whose Update makes it flash. Refresh reapplies the
 * setup from the stored Level and the player's latest stars and highest level.
 */
using UnityEngine;

public class OverworldLevel : MonoBehaviour
{
    public static readonly Vector3 tileScaleLocked = new Vector3(1, .1f, 1);
    public static readonly Vector3 tileScaleUnlocked = new Vector3(1, 1, 1);
    
    public static readonly Vector3 numberOffsetLocked = new Vector3(-0.4f, 0.1f, -0.4f);
    public static readonly Vector3 numberOffsetUnlocked = new Vector3(-0.4f, 0.55f, -0.4f);
    
    [SerializeField] Renderer tile;
    [SerializeField] tk2dTextMesh text;
    [SerializeField] GameObject banner;
    [SerializeField] AtlasAnimator _characterAnimator;

    [SerializeField] tk2dTextMesh starCost;
    [SerializeField] tk2dSprite[] stars;

    [Header("Materials")]
    [SerializeField] Material locked;
    [SerializeField] Material flashing;
    [SerializeField] Material unlocked;

    public bool IsCurrent { get; private set; }
    public bool IsUnlocked { get; private set; }
    public int Level { get; private set; }

    /// <summary>
    /// Set only for levels whose data requires a character; Overworld keeps those tiles for
    /// Refresh.
    /// </summary>
    public CharacterManager.Character CharacterRequired { get; private set; }

    public void Refresh()
    {
        // Passes isUnlocked true, but for character levels SetLevel recomputes IsUnlocked;
        // levelStars is indexed by Level directly.
        int bitfield = UserDetails.playerdetails.levelStars[Level];
        SetLevel(Level, true, Level == UserDetails.playerdetails.HighestLevel, bitfield);
    }
    public void SetLevel(int level, bool isUnlocked, bool isCurrent, int starsBitField)
    {
        Level = level;
        IsUnlocked = isUnlocked;
        IsCurrent = isCurrent;

        CharacterManager.Character character = null;

        bool isLocked = false;

        // Indices past the level data, such as greyscale filler slots, skip this block and show
        // only the number and the passed-in lock state.
        if (level < GameManager.Instance.Levels.Length)
        {
            Level levelData = GameManager.Instance.Levels[level];
            if (levelData != null)
            {
                if (levelData.RequiresCharacter)
                {
                    // Marks a character-gated level, which keeps full tile height even while not
                    // playable.
                    isLocked = true;
                    banner.SetActive(true);

                    character = CharacterManager.Instance.ReturnCharacterById(levelData.CharacterID);
                    _characterAnimator.gameObject.SetActive(true);
                    _characterAnimator.Atlas = character.Atlas;

                    // Overrides the passed-in flag: playable only with the required character
                    // selected and HighestLevel at or beyond this level.
                    IsUnlocked = CharacterManager.Instance.CurrentCharacter.CharacterID == character.CharacterID && !(UserDetails.playerdetails.HighestLevel < level);
                    CharacterRequired = character;

                    // Character not owned yet: one star icon and the price are shown, the other
                    // two star slots hidden.
                    if (!character.Unlocked)
                    {
                        stars[0].SetSprite("Star_Icon");
                        stars[1].color = Color.clear;
                        stars[2].color = Color.clear;

                        starCost.text = character.Price.ToString();
                    }
                    else
                    {
                        stars[0].SetSprite("StarBackdrop_Icon");
                        stars[1].color = Color.white;
                        stars[2].color = Color.white;

                        stars[1].SetSprite("StarBackdrop_Icon");
                        stars[2].SetSprite("StarBackdrop_Icon");

                        starCost.gameObject.SetActive(false);
                        banner.SetActive(true);
                    }

                    text.color = Color.clear;
                }
                else
                {
                    _characterAnimator.gameObject.SetActive(false);
                    banner.SetActive(IsUnlocked);
                }
            }
        }

        // Bit i of the bitfield fills star i; 5 (binary 101) fills stars 0 and 2 and leaves star 1
        // as a backdrop. This overwrites sprites chosen above.
        if (IsUnlocked || (CharacterRequired != null && CharacterRequired.Unlocked))
        {
            for (var i = 0; i < stars.Length; ++i)
            {
                var starFlag = (1 << i);
                stars[i].SetSprite((starFlag & starsBitField) == starFlag ? "Star_Icon" : "StarBackdrop_Icon");
            }
        }

        text.text = (level + 1).ToString();
        // Playable tiles are full height with a raised number; character-gated tiles that are not
        // playable keep that shape in the locked material; other locked tiles are flattened with a
        // low number.
        if (IsUnlocked)
        {
            tile.material = unlocked;
            text.transform.localPosition = numberOffsetUnlocked;
            tile.transform.parent.localScale = tileScaleUnlocked;
        }
        else if (isLocked)
        {
            tile.material = locked;
            text.transform.localPosition = numberOffsetUnlocked;
            tile.transform.parent.localScale = tileScaleUnlocked;
        }
        else
        {
            tile.material = locked;
            text.transform.localPosition = numberOffsetLocked;
            tile.transform.parent.localScale = tileScaleLocked;
        }

        // Only the current highest level flashes; every other tile disables itself so Update never
        // runs for it.
        enabled = IsUnlocked && IsCurrent;
    }

    void Update()
    {
        // Swaps material every whole second of real time, so changing Time.timeScale does not stop
        // it.
        tile.material = (Mathf.FloorToInt(Time.realtimeSinceStartup) % 2) == 0 ? unlocked : flashing;
    }
}
