/*
 * Fills the pause menu's three objective rows, and hides the whole panel in arcade mode or on a
 * bonus level. Each row shows the objective's description. It also shows a tick and a filled star
 * when the objective is set in the saved star bitmask or already satisfied by the current session
 * stats.
 */
using UnityEngine;

public class PauseMenuObjectives : MonoBehaviour
{
	#region Fields/Properties

	[SerializeField]
	private tk2dSprite[] ticks;

	[SerializeField]
	private tk2dSprite[] stars;

	[SerializeField]
	private tk2dTextMesh[] objectiveText;

    #endregion

    #region Methods

    public void UpdatePauseObjectives()
	{
		bool challengeMode = !UserDetails.ARCADEMODE && !GameManager.Instance.IsBonusLevel;
		gameObject.SetActive(challengeMode);
		if (!challengeMode)
		{
			return;
		}

		SessionStats sessionStats = GameManager.Instance.GetCurrentSessionStats();
		int levelStars = UserDetails.playerdetails.levelStars[sessionStats.level];

		Level level = LevelController.Instance.CurrentLevel;
		// Assumes ticks, stars and objectiveText each hold at least three entries.
		for (int i = 0; i < 3; i++)
		{
			ObjectiveData objectiveData = level.GetObjectiveData(i);

			int mask = 1 << i;			
			bool loadedObjectiveComplete = (levelStars & mask) == mask;
			bool currentObjectiveComplete = objectiveData.IsComplete(level, sessionStats);

			this.ticks[i].gameObject.SetActive(loadedObjectiveComplete || currentObjectiveComplete);
			this.stars[i].SetSprite((loadedObjectiveComplete || currentObjectiveComplete) ? "Star_Icon" : "Star_Icon_Outline");
			this.objectiveText[i].text = objectiveData.GetDescription(level);
		}
	}

	#endregion
}
