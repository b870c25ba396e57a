/*
 * Shows the arcade-mode achievement panel, which slides in with the active achievement's progress
 * or, once it is met, a claim button, and slides out on Hide. Its text and figures all come from
 * AchievementsManager's active entry. Claiming runs a coroutine that pays the reward into the
 * player's coins in shrinking chunks, marks the entry claimed and advances the manager. It then
 * re-shows the panel with the next entry or hides it, depending on IsShown at that moment.
 */
using UnityEngine;
using System.Collections;
public class AchievementPopUp : MonoBehaviour
{

    public tk2dCameraAnchor _anchor;
    public tk2dTextMesh RewardText;
    public tk2dTextMesh RewardText2;
    public GameObject AchievementPanel;
    public GameObject ClaimButton;
    public tk2dTextMesh AchievementText;

    /// <summary>
    /// Anchor y offsets in pixels. The first is used while the menu is in PreGame_Display, and the
    /// second in every other menu state.
    /// </summary>
    public float _levelStartOffset = -670.0f;
    public float _levelCompleteOffset = -330.0f;
 
    public AudioSource audiosrc;
    public bool IsShown { get; private set; }

    private void Awake()
    {
        IsShown = false;
        ClaimButton.SetActive(false);
        Vector3 pos = AchievementPanel.transform.localPosition;
        pos.x = 30;//offscreen
        AchievementPanel.transform.localPosition = pos;
    }


    public void Show()
    {
        // Outside arcade mode the panel is left as it is and IsShown does not change.
        if(UserDetails.ARCADEMODE == false)
        {
            return;
        }

        Vector2 pos = _anchor.AnchorOffsetPixels;
        pos.y = MenuManager.Instance.MenuState == MenuManager.State.PreGame_Display ? _levelStartOffset : _levelCompleteOffset;
        _anchor.AnchorOffsetPixels = pos;

        IsShown = true;

        AchievementText.text = AchievementsManager.Instance.GetDisplayText();
        ClaimButton.SetActive(false);

        AchievementProcessing();
        
        // Snaps the panel to x = -30 and then tweens it to x = 0 after a 0.25 s delay, so each
        // call replays the slide from the same start.
        Vector3 position = AchievementPanel.transform.localPosition;
        position.x = -30;
        AchievementPanel.transform.localPosition = position;
        position.x = 0;

        // Killing earlier tweens first stops a half-finished Show or Hide from fighting this tween
        // over the same transform.
        Go.killAllTweensWithTarget(AchievementPanel.transform);

        Go.to(AchievementPanel.transform, 0.5f, new GoTweenConfig()
       .localPosition(position)
       .setEaseType(GoEaseType.QuadInOut)
       .setDelay(0.25f)
        );
    }

    public void Hide()
    {
        IsShown = false;
        ClaimButton.SetActive(false);
        Vector3 position = AchievementPanel.transform.localPosition;
        position.x = 30;


        Go.killAllTweensWithTarget(AchievementPanel.transform);
        Go.to(AchievementPanel.transform, 0.5f, new GoTweenConfig()
           .localPosition(position)
           .setEaseType(GoEaseType.QuadInOut)
        );
    }

    public void ClaimReward()
    {
        int reward = AchievementsManager.Instance.GetReward();
        RewardText.text = RewardText2.text = reward.ToString();
        // The button is deactivated before the payout starts, so it cannot be pressed again while
        // the coroutine runs.
        ClaimButton.SetActive(false);
        StartCoroutine(GiveReward(reward));
    }

    public IEnumerator GiveReward(int coins)
    {
        if (UserDetails.AudioOn)
        {
            audiosrc.Play();
        }

        while (coins > 0)
        {

            // Each tick pays one coin plus a fifth of what is left, which never exceeds the
            // remainder, so coins lands exactly on 0. For example, 15 pays 4, 3, 2, 2, 1, 1, 1, 1
            // over eight 0.05 s ticks.
            int removeamount = 1 + (coins / 5);
            UserDetails.Instance.AddCoins(removeamount, false);
            coins -= removeamount;

            string temp = coins.ToString();

            // Remainders of 100 or more are shown as 999.
            if (temp.Length >= 3)
            {
                temp = "999";
            }
            RewardText.text = RewardText2.text = temp;
            yield return new WaitForSecondsRealtime(0.05f);
        }

        audiosrc.Stop();

        AchievementsManager.Instance.SetClaimed();
        AchievementsManager.Instance.NextAchievement();

        // IsShown is read again after the 0.5 s wait, so a Hide during the slide-out sends the
        // panel away instead of re-showing it with the next achievement.
        if (IsShown)
        {

            Vector3 position = AchievementPanel.transform.localPosition;
            position.x = 30;

            Go.killAllTweensWithTarget(AchievementPanel.transform);
            Go.to(AchievementPanel.transform, 0.5f, new GoTweenConfig()
               .localPosition(position)
               .setEaseType(GoEaseType.QuadInOut)
            );
            yield return new WaitForSecondsRealtime(0.5f);
        }

        if (IsShown)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void AchievementProcessing()
    {
        // A met but unclaimed entry gets the completed text and claim button; otherwise the panel
        // shows progress and a reward capped at 9999 for display.
        if (AchievementsManager.Instance.GetAchieved())
        {
            ClaimButton.SetActive(true);
            AchievementText.text = AchievementsManager.Instance.GetCompletedDisplayText();
        }
        else
        {
            //change text
            AchievementText.text = AchievementsManager.Instance.GetDisplayText();
            //change reward
            string src = AchievementsManager.Instance.GetReward().ToString();
            if (src.Length >= 4)
            {
                src = "9999";
            }
            RewardText.text = RewardText2.text = src;
           
        }
    }

}
