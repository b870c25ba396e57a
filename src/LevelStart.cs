/*
 * Fills the pre-level goals panel each time it is enabled: the tutorial gets the second button
 * set, otherwise the first, and one of three displays is shown for arcade, bonus or normal levels.
 * Normal levels get a one-based title, each objective's description and a filled or outlined star
 * from the saved star bitmask. The buttons close the GameStartPopUp panel and either switch menu
 * state or start play through GameManager.Begin.
 */
using UnityEngine;

public class LevelStart : MonoBehaviour
{
    [SerializeField]
    private GameObject NormalDisplay;

    [SerializeField]
    private GameObject BonusDisplay;

    [SerializeField]
    private GameObject ArcadeDisplay;

    [SerializeField]
    private tk2dTextMesh titleText;

    [SerializeField]
    private PopUpPanel GameStartPopUp;

    [SerializeField]
    private tk2dSprite[] stars;

    [SerializeField]
    private tk2dTextMesh[] objectiveText;

    [SerializeField]
    private GameObject ButtonSet1;

    [SerializeField]
    private GameObject ButtonSet2;

    [SerializeField]
    private tk2dTextMesh GetReadyText;

    [SerializeField]
    private AchievementPopUp _achievementPopup;

    Level currentLevel;
    /// <summary>
    /// The achievement popup is only opened in arcade mode but is hidden on every disable.
    /// </summary>
    private void OnDisable()
    {
        _achievementPopup.Hide();
    }
    private void OnEnable()
    {
        if ( UserDetails.TutorialActive )
        {
            ButtonSet1.SetActive(false);
            ButtonSet2.SetActive(true);
        }
        else
        {
            ButtonSet1.SetActive(true);
            ButtonSet2.SetActive(false);
        }

        SessionStats sessionStats = GameManager.Instance.SessionStats;

        currentLevel = LevelController.Instance.CurrentLevel;

        if (UserDetails.ARCADEMODE)
        {
            ArcadeDisplay.SetActive(true);

            NormalDisplay.SetActive(false);

            BonusDisplay.SetActive(false);

            titleText.text = "ARCADE";
             _achievementPopup.Show();
        }
        else
        {
            NormalDisplay.SetActive(!sessionStats.isBonusLevel);

            BonusDisplay.SetActive(sessionStats.isBonusLevel);

            ArcadeDisplay.SetActive(false);

            if (sessionStats.isBonusLevel)
            {
                titleText.text = "BONUS\nGOALS";
            }
            else
            {
                int level = GameManager.Instance.CurrentLevel;

                titleText.text = string.Format("Level {0}\nGOALS", level + 1);

                Level currentLevel = LevelController.Instance.CurrentLevel;

                // Bit i set means objective i's star was earned; 3 (binary 011) fills stars 0 and
                // 1 and outlines star 2.
                int levelStars = UserDetails.playerdetails.levelStars[level];

                // Assumes three objectives and at least three entries in stars and objectiveText.
                for (int i = 0; i < 3; ++i)
                {
                    ObjectiveData objective = currentLevel.GetObjectiveData(i);

                    objectiveText[i].text = objective.GetDescription(currentLevel);

                    int mask = ( 1 << i );

                    stars[i].SetSprite((mask & levelStars) == mask ? "Star_Icon" : "Star_Icon_Outline");
                }
            }
        }
    }

    //button events
    public void BackButton()
    {
        MenuManager.Instance.MenuState = MenuManager.State.Overworld;

        GameStartPopUp.ClosePanelPressed();
    }

    public void MenuButton()
    {
        MenuManager.Instance.MenuState = MenuManager.State.Menu_Main;

        GameStartPopUp.ClosePanelPressed();
    }

    public void PlayButton()
    {
        GameStartPopUp.ClosePanelPressed();

        GameManager.Instance.Begin( );
    }
}
