/*
 * Pause-menu quit flow. Quit swaps the pause menu for a confirmation panel, and No swaps back. Yes
 * restores the pause menu, unpauses, flags the session as quit by the user and then starts the
 * failure path.
 */
using UnityEngine;

public class QuitButton : MonoBehaviour
{
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private GameManager gameManager;
    [SerializeField]
    private GameObject PauseMenu;
    [SerializeField]
    private GameObject AreYouSureMenu;

    public void QuitButtonPressed()
    {
        PauseMenu.SetActive(false);
        AreYouSureMenu.SetActive(true);
    }

    public void YesPressed()
    {
        PauseMenu.SetActive(true);
        AreYouSureMenu.SetActive(false);

        menuManager.TogglePause();

        gameManager.sessionStats.UserQuit = true;

        gameManager.StartFailure();
    }

    public void NoPressed()
    {
        PauseMenu.SetActive(true);
        AreYouSureMenu.SetActive(false);
    }
}
