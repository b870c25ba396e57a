/*
 * Scales a target transform with Go tweens to draw attention to a number, and returns it to the
 * base scale captured when the component is enabled. Callbacks chain the tweens: ScaleUp leads
 * into ScaleDown, and with AutoPulse, ScaleDown and RepeatedScaleUp trigger each other in an
 * endless loop. PulseOut and PulseIn form a separate hold-and-release pair that also switches an
 * optional ColourCycle. OnDisable kills the tweens and restores the base scale.
 */
using UnityEngine;
using System;

public class ScorePulse : MonoBehaviour {

    public Transform ScoreToScale;
    public Vector3 ScaleToSize = new Vector3(2.0f, 2.0f, 2.0f);
    public float Speed = 0.05f;
    /// <summary>
    /// OnDisable and ResetScale restore this scale, so when the object is enabled again it is read
    /// at base size rather than mid-tween.
    /// </summary>
    private Vector3 Scale;
    /// <summary>
    /// This is set only by StartScale and cleared only by OnDisable, so StartScale tweens at most
    /// once per enable.
    /// </summary>
    private bool Pulsing;
    public bool AutoPulse;

    public ColourCycle colourCycle;
    private Color startColor;

	void OnEnable ()
    {
        Scale = ScoreToScale.localScale;

        if(AutoPulse)
        {
            ScaleUp();
        }
    }

    public void StartScale()
    {
        if (!Pulsing)
        {
            Pulsing = true;

            Go.to(ScoreToScale, 0.75f, new GoTweenConfig().scale(ScaleToSize).setEaseType(GoEaseType.QuadInOut));
        }
    }

    public void PulseScale(bool PauseScale = false)
    {
        if ( !PauseScale)
        {
            ScaleUp();
        }
        else
        {
            ScaleUpPause();
        }
    }

    /// <summary>
    /// Without AutoPulse this grows then shrinks once; with AutoPulse the shrink starts the
    /// repeating loop.
    /// </summary>
    public void ScaleUp()
    {
        Action<AbstractGoTween> callback = (x) => {
            ScaleDown(x);
        };
        Go.to(ScoreToScale, Speed, new GoTweenConfig().scale(ScaleToSize).setEaseType(GoEaseType.QuadInOut).onComplete(callback));
    }

    public void ScaleUpPause()
    {
        Action<AbstractGoTween> callback = (x) => {
            PauseScale(x);
        };
        Go.to(ScoreToScale, Speed, new GoTweenConfig().scale(ScaleToSize).setEaseType(GoEaseType.QuadInOut).onComplete(callback));
    }

    /// <summary>
    /// A second tween to the same ScaleToSize over 0.5 s holds the full size before ScaleDown
    /// begins.
    /// </summary>
    public void PauseScale(AbstractGoTween tween)
    {
        Action<AbstractGoTween> callback = (x) => {
            ScaleDown(x);
        };
        Go.to(ScoreToScale, 0.5f, new GoTweenConfig().scale(ScaleToSize).setEaseType(GoEaseType.QuadInOut).onComplete(callback));
    }

    public void ScaleDown(AbstractGoTween tween)
    {
        //				If we are pulsing repeatedly automatically, set to true, other wise false
        Go.to(ScoreToScale, Speed, AutoPulse ? new GoTweenConfig().scale(Scale).setEaseType(GoEaseType.QuadInOut).onComplete((x) => RepeatedScaleUp(x)) :
            new GoTweenConfig().scale(Scale).setEaseType(GoEaseType.QuadInOut));
    }

    public void RepeatedScaleUp(AbstractGoTween tween)
    {
        //				If we are pulsing repeatedly automatically, set to true, other wise false
        Go.to(ScoreToScale, Speed, AutoPulse ? new GoTweenConfig().scale(ScaleToSize).setEaseType(GoEaseType.QuadInOut).onComplete((x) => ScaleDown(x)) :
            new GoTweenConfig().scale(ScaleToSize).setEaseType(GoEaseType.QuadInOut));
    }

    /// <summary>
    /// Stays enlarged with no return tween until PulseIn, ResetScale or disabling brings it back.
    /// </summary>
    public void PulseOut(float pulsescale = 1.3f)
    {
        if(colourCycle)
        {
            colourCycle.enabled = true;
        }

        Go.to(ScoreToScale, Speed, new GoTweenConfig().scale(pulsescale).setEaseType(GoEaseType.QuadInOut));
    }

    public void PulseOutAndReturn(float pulsescale = 1.3f)
    {
        if (colourCycle)
        {
            colourCycle.enabled = true;
        }

        Go.to(ScoreToScale, Speed, new GoTweenConfig().scale(pulsescale).setEaseType(GoEaseType.QuadInOut).onComplete((x) => ScaleDown(x)));
    }

    public void PulseIn()
    {
        Go.to(ScoreToScale, Speed, new GoTweenConfig().scale(Scale).setEaseType(GoEaseType.QuadInOut) );

        if(colourCycle)
        {
            colourCycle.enabled = false;
            // The colour is reset to white after the cycle stops, so the text does not keep
            // whatever tint the cycle reached.
            colourCycle.SetColourManually(Color.white);
        }
    }


    public void ResetScale()
    {
        // Tweens are killed first; a running tween would otherwise overwrite the restored scale on
        // its next update.
        Go.killAllTweensWithTarget(ScoreToScale);
        ScoreToScale.localScale = Scale;
    }

    void OnDisable()
    {
        Pulsing = false;
        Go.killAllTweensWithTarget(ScoreToScale);
        ScoreToScale.localScale = Scale;
    }
}
