/*
 * Shows one powerup's upgrade level and next price, and buys the next level when its button is
 * pressed. Setup redraws the level pips, the price text and the button from the stored level. It
 * runs on enable and after each purchase. A purchase also charges coins, raises the matching level
 * field in the player details and plays the purchase effect.
 */
using UnityEngine;

public class PowerupUpgradeWidget : MonoBehaviour
{
	#region Serialized Fields

	[SerializeField]
	private Powerup.ePowerupType _powerupType;

	[SerializeField]
	private tk2dTextMesh _price;

	[SerializeField]
	private tk2dUIItem _upgradeButton;

	[SerializeField]
	private PowerupUpgradePurchasedEffect _purchaseEffect;

	[SerializeField]
	private tk2dBaseSprite[] _levels;

	[SerializeField]
	private ThemeColor _upgradeColor;

	[SerializeField]
	private ThemeColor _maxColor;

	#endregion

	#region Properties

	public Powerup.ePowerupType PowerupType
	{
		get { return _powerupType; }
	}

	#endregion

	#region Methods

	public void UpgradePressed()
	{
		int powerupLevel = Powerup.GetPowerupLevel(_powerupType);
		// A negative level is treated as an unknown powerup type, and nothing is charged.
		if (powerupLevel < 0)
		{
            Debug.LogErrorFormat("Invalid ePowerupType: {0}", _powerupType);
			return;
		}

		int playerCurrency = UserDetails.playerdetails.Currency;
		int price = GetLevelPrice(powerupLevel);
		bool canAfford = price <= playerCurrency;
		// Level 5 is the cap. At that level GetLevelPrice returns -1, which passes the
		// affordability test, so the max-level check is what stops the purchase.
		bool atMaxLevel = powerupLevel >= 5;
		if (atMaxLevel || !canAfford)
		{
			MusicManager.Instance.PlayUISound(MusicManager.eUISound.Negative);
			return;
		}

		MusicManager.Instance.PlayUISound(MusicManager.eUISound.Positive);

		UserDetails.Instance.RemoveCoins(price);
		switch (_powerupType)
		{
			case Powerup.ePowerupType.Score:
				UserDetails.playerdetails.PowerupScoreLevel++;
				break;
			case Powerup.ePowerupType.Timer:
				UserDetails.playerdetails.PowerupTimerLevel++;
				break;
			case Powerup.ePowerupType.Rage:
				UserDetails.playerdetails.PowerupRageLevel++;
				break;
			case Powerup.ePowerupType.Speed:
				UserDetails.playerdetails.PowerupSpeedLevel++;
				break;
			case Powerup.ePowerupType.Shield:
				UserDetails.playerdetails.PowerupShieldLevel++;
				break;
		}

		Setup();
		_purchaseEffect.Play(_powerupType);
	}

	private void Setup()
	{
		int currentLevel = Powerup.GetPowerupLevel(_powerupType);
		int upgradePrice = GetLevelPrice(currentLevel);

		for (int i = 0; i < _levels.Length; i++)
		{
			// Pips below the current level are lit; for example, at level 2 the first two are
			// white and the rest are half-transparent black.
			_levels[i].color = i < currentLevel ? Color.white : new Color(0, 0, 0, 0.5f);
		}

		bool maxLevel = currentLevel >= 5;
		_price.text = maxLevel ? "MAX" : upgradePrice.ToString();
		_upgradeButton.enabled = !maxLevel;
		_upgradeButton.GetComponent<tk2dBaseSprite>().color = maxLevel ? _maxColor : _upgradeColor;
	}

	public static int GetLevelPrice(int level)
	{
		switch (level)
		{
			case 0:
				return 100;
			case 1:
				return 250;
			case 2:
				return 500;
			case 3:
				return 1000;
			case 4:
				return 2000;
			// Cost to go from the given level to the next; any level outside 0 to 4 gives -1.
			default:
				return -1;
		}
	}

    #endregion

    #region MonoBehaviour

    private void OnEnable()
	{
		Setup();
	}

	#endregion
}
