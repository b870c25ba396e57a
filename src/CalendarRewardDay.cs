/*
 * Drives one calendar day cell: which reward it gives, how many, and how it looks. CalendarReward
 * reads Reward, Amount and Icon when a day is claimed. On each refresh it calls SetCharacter on
 * the seventh cell first and then SetState on every cell. SetCharacter can overwrite the
 * serialized reward and swap which child objects act as icon and value, so those properties follow
 * the last call.
 */
using UnityEngine;

public class CalendarRewardDay : MonoBehaviour {

    public enum eReward
    {
        Coin,
        Detonator,
        Gatcha,
        Character
    }

    public enum eState
    {
        Hidden,
        Available,
        Claimed
    }

    [SerializeField]
    private eReward _reward;
    [SerializeField]
    private int _amount;

    [SerializeField]
    private ColourCycle _background; 
    [SerializeField]
    private GameObject _icon;
    [SerializeField]
    private GameObject _value;

    [SerializeField]
    private GameObject _tick;
    [SerializeField]
    private tk2dUIItem _button;

    public eState State { get; private set; }
    public eReward Reward { get { return _reward; } }
    public int Amount { get { return _amount; } }

    /// <summary>
    /// Gets the calendar prize icon.
    /// </summary>
    /// <value>The icon.</value>
    public GameObject Icon { get { return _icon; } }

    /// <summary>
    /// Sets the prize character.
    /// </summary>
    /// <param name="character">Character.</param>
    public void SetCharacter(CharacterManager.Character character)
    {
        // Each call needs direct children named Icon, Name, Coins and Value. If one is missing,
        // Find returns null and the .gameObject access throws.
        var calendarIcon = transform.Find("Icon").gameObject;
        var calendarName = transform.Find("Name").gameObject;
        var calendarCoin = transform.Find("Coins").gameObject;
        var calendarValue = transform.Find("Value").gameObject;

        // With no character, the cell falls back to coins whatever reward it was set up with. A
        // claim then adds Amount to Currency through the Coin branch.
        if (character == null)
        {
            _reward = eReward.Coin;

            calendarIcon.SetActive(false);
            calendarName.SetActive(false);
            _icon = calendarCoin;
            _value = calendarValue;
        }
        else
        {
            _reward = eReward.Character;

            calendarCoin.SetActive(false);
            calendarValue.SetActive(false);
            _icon = calendarIcon;
            _value = calendarName;

            // The prize character is shown facing front with its FrontMove animation, using the
            // character's own atlas.
            var atlasAnimator = _icon.GetComponentInChildren<AtlasAnimator>();
            if (atlasAnimator != null)
            {
                atlasAnimator.Atlas = character.Atlas;
                atlasAnimator.Sprite = "front4";
                atlasAnimator.Animation = AtlasAnimation.GetAnimation("FrontMove");
            }

            var textMesh = _value.GetComponent<tk2dTextMesh>();
            if (textMesh)
            {
                textMesh.text = character.Name;
            }
        }

        _icon.SetActive(true);
        // State here is still the value from the previous SetState call, which is Hidden before
        // the first one. A character's name stays visible even on a hidden day.
        _value.SetActive(State != eState.Hidden || _reward == eReward.Character);
    }

    /// <summary>
    /// Changes the state.
    /// </summary>
    /// <param name="state">State.</param>
    public void SetState(eState state)
    {
        // The background is reset first, so each case starts from a stopped colour cycle on its
        // first colour. Only Available restarts the cycling.
        _background.enabled = false;
        _background.SetColourManually(_background.ColourstoCycle[0]);

        switch (state)
        {
            case eState.Hidden:
                // Hidden days keep a prize character's name on show but hide coin values.
                _value.SetActive(_reward == eReward.Character);
                _tick.SetActive(false);
                _button.enabled = false;

                _background.SetColourManually(new Color32(64, 64, 64, 64));
                break;

            case eState.Available:
                _value.SetActive(true);
                _tick.SetActive(false);
                _button.enabled = true;

                _background.enabled = true;
                _background.SetColourManually(_background.ColourstoCycle[0]);
                break;

            case eState.Claimed:
                _value.SetActive(true);
                _tick.SetActive(true);
                _button.enabled = false;
                break;
        }

        // The state is stored last so SetCharacter can read it on the next refresh.
        State = state;
    }
}
