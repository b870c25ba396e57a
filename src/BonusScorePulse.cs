/*
 * Pulses the sibling ScorePulse out with 1.3 and, a little over 0.85 s later, back in. Nothing
 * happens if that component is absent.
 */
using UnityEngine;

public class BonusScorePulse : MonoBehaviour {

    private float time = 0;
    private bool DoEffect = false;

	// Update is called once per frame
	void Update () {

        if (DoEffect)
        {
            time += Time.deltaTime;
            if (time > 0.85f)
            {
                // time resets only when the delay elapses, not when a new pulse starts.
                time = 0;
                if (GetComponent<ScorePulse>())
                {
                    GetComponent<ScorePulse>().PulseIn();
                    DoEffect = false;
                }
            }
        }	
    }

    public void DoPulseEffect()
    {
        if(GetComponent<ScorePulse>())
        {
            GetComponent<ScorePulse>().PulseOut(1.3f);
            DoEffect = true;

        }
    }
}
