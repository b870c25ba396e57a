/*
 * Shows a menu badge when a locked character is affordable and has not yet been seen. Each frame
 * Update hides the badge and scans the characters, skipping any already seen or unlocked. The last
 * affordable one is recorded, and the badge is shown if this instance's location matches the
 * current menu state. Opening character selection marks the recorded character as seen.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSelectIndicator : MonoBehaviour
{
    public enum IndicatorLocationEnum
    {
        MainMenu = 1,
        Overworld = 2,
        LevelComplete = 3
    }

    [SerializeField]
    private GameObject SelectionIndicator;
    [SerializeField]
    private GameObject StarCharacterIndicator;

    [SerializeField]
    private IndicatorLocationEnum IndicatorLocation = IndicatorLocationEnum.MainMenu;

    private CharacterManager.Character[] allCharacters;

    /// <summary>
    /// Indices of characters already seen in character selection. These live only in memory for
    /// this component's lifetime.
    /// </summary>
    private List<int> hasBeenChecked = new List<int>();

    /// <summary>
    /// 999 means no character is currently recorded.
    /// </summary>
    private int currentIndicatedIndex = 999;

    private void Update()
    {
        // Hiding first means the badge stays on only while some character still qualifies in this
        // frame.
        SelectionIndicator.SetActive(false);
        CheckIndicator();

        if (MenuManager.Instance.MenuState == MenuManager.State.Menu_CharacterSelection)
        {
            SetViewedCharacter();
        }
    }

    /// <summary>
    /// The array is cached here because OnEnable runs before the first Update, which reads it.
    /// </summary>
    private void OnEnable()
    {
        allCharacters = CharacterManager.Instance.Characters;
    }

    private void CheckIndicator()
    {
        for (int i = 0; i < allCharacters.Length; i++)
        {
            if (hasBeenChecked.Contains(i)) { continue; }
            var character = allCharacters[i];
            if (character.Unlocked) { continue; }

            // Star-priced characters are compared with totalStars. The coin branch leaves out
            // gatcha-only and daily-reward-only characters. For example, Price 500 with 600 coins
            // qualifies.
            if (UserDetails.playerdetails.totalStars >= character.Price && character.PriceIsStars)
            {
                SetIndicatorAtIndex(i, true);
            }
            else if (UserDetails.playerdetails.Currency >= character.Price && !character.PriceIsStars 
                && !character.GatchaOnly && !character.DailyRewardOnly)
            {
                SetIndicatorAtIndex(i, false);
            }
        }
    }

    private void SetIndicatorAtIndex(int index, bool canBuyWithStars)
    {
        // Only the badge depends on the location match. The star icon and the recorded index are
        // set in every menu state.
        if (IndicatorLocation == IndicatorLocationEnum.MainMenu && 
            MenuManager.Instance.MenuState == MenuManager.State.Menu_Main) 
        { SelectionIndicator.SetActive(true); }
        if (IndicatorLocation == IndicatorLocationEnum.Overworld && 
            MenuManager.Instance.MenuState == MenuManager.State.Overworld) 
        { SelectionIndicator.SetActive(true); }
        if (IndicatorLocation == IndicatorLocationEnum.LevelComplete && 
            MenuManager.Instance.MenuState == MenuManager.State.LevelComplete) 
        { SelectionIndicator.SetActive(true); }

        StarCharacterIndicator.SetActive(canBuyWithStars);
        // Later indices overwrite earlier ones, so the highest qualifying index is kept.
        currentIndicatedIndex = index;
    }

    private void SetViewedCharacter()
    {
        if (currentIndicatedIndex != 999)
        {
            hasBeenChecked.Add(currentIndicatedIndex);
            currentIndicatedIndex = 999;
        }
    }

}
