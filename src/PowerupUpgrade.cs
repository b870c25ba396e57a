/*
 * Forwards Show and Hide to the PopUpPanel on the same object, opening or closing it.
 */
using UnityEngine;

public class PowerupUpgrade : MonoBehaviour
{
    public void Show()
    {
        GetComponent<PopUpPanel>().OpenPanelPressed();
    }

    public void Hide()
    {
        GetComponent<PopUpPanel>().ClosePanelPressed();
    }
}
