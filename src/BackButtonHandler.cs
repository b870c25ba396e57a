/*
 * Lets a GameObject answer the back button by clicking its own tk2dUIItem or, failing that, an
 * interactable UI Button. It is registered only while enabled, so the most recently enabled
 * handler gets the first chance.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButtonHandler : MonoBehaviour, IBackButtonHandler
{
    public bool OnBackButton()
    {
        var item = GetComponent<tk2dUIItem>();
        if (item && item.isActiveAndEnabled)
        {
            item.SimulateClick();
            return true;
        }

        var button = GetComponent<Button>();
        if (button && button.isActiveAndEnabled && button.IsInteractable())
        {
            button.onClick.Invoke();
            return true;
        }

        return false;
    }

    private void OnEnable()
    {
        BackButtonController.AddHandler(this);
    }

    private void OnDisable()
    {
        BackButtonController.RemoveHandler(this);
    }
}
