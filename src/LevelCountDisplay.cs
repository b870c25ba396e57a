/*
 * Shows a LEVEL n or BONUS n label when a level spawns and hides it when the level despawns, a
 * round begins or the player first moves. Awake hooks these static events while deactivating the
 * object, and OnDestroy unhooks them.
 */
using UnityEngine;

public class LevelCountDisplay : MonoBehaviour
{
    public bool IsShown { get; private set; }

    [SerializeField]
    private tk2dTextMesh text;

    public void Hide()
    {
        if (!IsShown)
        {
            return;
        }

        IsShown = false;

        gameObject.SetActive(false);
    }

    public void Show()
    {
        if (IsShown)
        {
            return;
        }

        GameManager game = GameManager.Instance;

        // No label without a GameManager or a selected level; CurrentLevel is zero-based, so index
        // 0 shows 1.
        if (game == null || game.CurrentLevel < 0)
        {
            return;
        }

        IsShown = true;

        if ( game.sessionStats.isBonusLevel )
        {
            text.text = string.Format("BONUS {0}", game.CurrentLevel + 1);
        }
        else
        {
            text.text = string.Format("LEVEL {0}", game.CurrentLevel + 1);
        }

        gameObject.SetActive(true);
    }

    private void Awake()
    {
        gameObject.SetActive(false);

        LevelController.OnLevelSpawned += Show;
        LevelController.OnLevelDespawning += Hide;
        GameManager.OnRoundBegin += Hide;
    }

    private void OnDestroy()
    {
        LevelController.OnLevelSpawned -= Show;
        LevelController.OnLevelDespawning -= Hide;
        GameManager.OnRoundBegin -= Hide;
    }

    private void Update()
    {
        // Update only runs while the label is visible, so this hides it on the first frame after
        // movement.
        if ( UserDetails.PlayerMoved )
        {
            Hide();
        }
    }
}
