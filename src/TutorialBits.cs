/*
 * Loops an animated demo in which a character walks a square of four 1.5-second legs. Along the
 * way the pickups in bits disappear one after another, and each matching uiBits sprite swaps from
 * its "_Grey" variant to the plain one. ResetTutorial runs at the top of every pass to restore the
 * start state, which is what lets the coroutine repeat forever. bits and uiBits are paired by
 * index, and both need at least eight entries.
 */
using System.Collections;
using UnityEngine;
public class TutorialBits : ITutorial {
    [SerializeField] Transform character;
    [SerializeField] GameObject[] bits;
    [SerializeField] tk2dSprite[] uiBits;

    /// <summary>
    /// The waits in each leg add up to exactly 1.5 seconds, the tween length, so the character
    /// reaches a corner just as the next leg starts. For example, leg one is 0.75 + 0.375 + 0.375.
    /// A full pass takes 6 seconds.
    /// </summary>
    protected override IEnumerator ShowTutorial() {
        AtlasAnimator animator = character.GetComponentInChildren<AtlasAnimator>();
        SpriteRenderer renderer = animator.GetComponent<SpriteRenderer>();
        
        while(true) {
            ResetTutorial();
        
            // step 1
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(1.5f, 0, -1.5f)));
            yield return new WaitForSeconds(0.75f);
            bits[0].SetActive(false);
            // Removing "_Grey" from the current sprite name, e.g. "X_Grey" to "X", selects the
            // coloured variant of the same sprite.
            uiBits[0].SetSprite(uiBits[0].CurrentSprite.name.Replace("_Grey", string.Empty));
            yield return new WaitForSeconds(0.375f);
    
            // step 2
            bits[1].SetActive(false);
            uiBits[1].SetSprite(uiBits[1].CurrentSprite.name.Replace("_Grey", string.Empty));
            yield return new WaitForSeconds(0.375f);
        
            // step 3
            animator.Animation = AtlasAnimation.GetAnimation("FrontMove");
            renderer.flipX = true;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(-1.5f, 0, -1.5f)));
            yield return new WaitForSeconds(0.375f);
            bits[2].SetActive(false);
            uiBits[2].SetSprite(uiBits[2].CurrentSprite.name.Replace("_Grey", string.Empty));
            yield return new WaitForSeconds(0.375f);

            // step 4
            bits[3].SetActive(false);
            uiBits[3].SetSprite(uiBits[3].CurrentSprite.name.Replace("_Grey", string.Empty));
            yield return new WaitForSeconds(0.75f);

            // step 5
            animator.Animation = AtlasAnimation.GetAnimation("BackMove");
            renderer.flipX = true;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(-1.5f, 0, 1.5f)));
            yield return new WaitForSeconds(0.375f);
            bits[4].SetActive(false);
            uiBits[4].SetSprite(uiBits[4].CurrentSprite.name.Replace("_Grey", string.Empty));
            yield return new WaitForSeconds(0.375f);

            // step 6
            bits[5].SetActive(false);
            uiBits[5].SetSprite(uiBits[5].CurrentSprite.name.Replace("_Grey", string.Empty));
            yield return new WaitForSeconds(0.375f);

            // step 7
            bits[6].SetActive(false);
            uiBits[6].SetSprite(uiBits[6].CurrentSprite.name.Replace("_Grey", string.Empty));
            yield return new WaitForSeconds(0.375f);
    
            // step 8
            animator.Animation = AtlasAnimation.GetAnimation("BackMove");
            renderer.flipX = false;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(1.5f, 0, 1.5f)));
            yield return new WaitForSeconds(0.375f);
            bits[7].SetActive(false);
            uiBits[7].SetSprite(uiBits[7].CurrentSprite.name.Replace("_Grey", string.Empty));
            // The longer wait leaves the character at rest on (1.5, 0, 1.5), the corner where
            // ResetTutorial places it, before the next pass begins.
            yield return new WaitForSeconds(1.125f);
        }
    }

    protected override void ResetTutorial() {
        character.localPosition = new Vector3(1.5f, 0, 1.5f);
        AtlasAnimator animator = character.GetComponentInChildren<AtlasAnimator>();
        SpriteRenderer renderer = animator.GetComponent<SpriteRenderer>();
        animator.Animation = AtlasAnimation.GetAnimation("FrontMove");
        renderer.flipX = false;
        // uiBits is indexed with the same i as bits, so it must be at least as long as bits.
        for(int i = 0; i < bits.Length; ++i) {
            bits[i].SetActive(true);
            // Stripping "_Grey" before appending it keeps a name that is already grey from gaining
            // a second suffix, so "X_Grey" stays "X_Grey".
            uiBits[i].SetSprite(uiBits[i].CurrentSprite.name.Replace("_Grey", string.Empty)+"_Grey");
        }
    }
}
