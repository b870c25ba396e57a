/*
 * Loops a demo in which a hand moves first and the character follows from (0, 0, 1.5) to (0, 0,
 * -1.5), after which both are reset.
 */
using System.Collections;
using UnityEngine;
public class TutorialMove : ITutorial {
    [SerializeField] Transform character;
    [SerializeField] Transform hand;

    protected override IEnumerator ShowTutorial() {
        while(true) {
            ResetTutorial();

            Go.to(hand, 1.5f, new GoTweenConfig().localPosition(new Vector3(-1.5f, 0, -2)).setEaseType(GoEaseType.QuadInOut));
            // The character starts 1.25 seconds after the hand. Its 1.5-second tween ends at 2.75
            // seconds, leaving 0.75 seconds at rest before the 3.5-second pass repeats.
            yield return new WaitForSeconds(1.25f);
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(0, 0, -1.5f)).setEaseType(GoEaseType.QuadInOut));
            yield return new WaitForSeconds(2.25f);
        }
    }

    protected override void ResetTutorial() {
        hand.localPosition = new Vector3(-1.5f, 0, 1);
        character.localPosition = new Vector3(0, 0, 1.5f);
    }
}
