/*
 * Shows an arrow and an exclamation mark only while the scene's LevelTimer reports warning time,
 * and hides both otherwise. Until it has a timer, each frame searches the scene for one and keeps
 * both hidden; either renderer may be left unassigned.
 */
using UnityEngine;

public class WarningIndicator : MonoBehaviour {

    public Renderer IndicationArrow;
    public Renderer ExclamationMark;
    public LevelTimer timer;
    public bool TutorialOnly = false;

    private void Update()
    {
        if (timer == null)
        {
            // A timer found here is used from the next frame on.
            timer = FindObjectOfType<LevelTimer>();

            if (IndicationArrow != null)
                IndicationArrow.enabled = false;
            if (ExclamationMark != null)
                ExclamationMark.enabled = false;

        }
        else
        {
            if (timer.InWarningTime())
            {
                if (ExclamationMark != null)
                    ExclamationMark.enabled = true;
                if (IndicationArrow != null)
                    IndicationArrow.enabled = true;
            }
            else
            {
                if(IndicationArrow != null)
                    IndicationArrow.enabled = false;
                if (ExclamationMark != null)
                    ExclamationMark.enabled = false;
            }
        }
    }
}
