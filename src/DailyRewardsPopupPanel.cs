/*
 * A daily rewards popup that, when it was opened from the shop, reopens the shop popup after it
 * closes.
 */
using UnityEngine;

public class DailyRewardsPopupPanel : PopUpPanel
{
    #region Variables

    [SerializeField] PopUpPanel _shopPopup;

    bool _openedViaShop;


    #endregion

    #region Public Methods

    /// <summary>
    /// Override to add shop return check
    /// </summary>
    public override void ClosePanelPressed()
    {
        base.ClosePanelPressed();

        // The flag is cleared before reopening, so later closes that did not come from the shop do
        // not return to it.
        if(_openedViaShop)
        {
            _openedViaShop = false;
            MenuManager.Instance.OpenPopup(_shopPopup);
        }
    }

    public void OpenViaShop()
    {
        _openedViaShop = true;

        OpenPanelPressed();
    }

    #endregion
}
