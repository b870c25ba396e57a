/*
 * Loops a demo in which a character walks a square made of four 1.5-second tweens. Fruit pickups
 * vanish one by one, and each paired uifruit sprite swaps from its "_greyscale" variant to the
 * plain one. ResetTutorial runs at the top of each pass. It returns the character to (1.5, 0, 1.5)
 * facing front and greys all four fruit again.
 */
using System.Collections;
using UnityEngine;
public class TutorialFruit : ITutorial {
    [SerializeField] Transform character;
    [SerializeField] GameObject[] fruit;
    [SerializeField] tk2dSprite[] uifruit;

    protected override IEnumerator ShowTutorial() {
        AtlasAnimator animator = character.GetComponentInChildren<AtlasAnimator>();
        SpriteRenderer renderer = animator.GetComponent<SpriteRenderer>();
        
        while(true) {
            ResetTutorial();
        
            // step 1
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(1.5f, 0, -1.5f)));
            // The waits in each leg sum to 1.5 seconds; leg one is 0.75 + 0.375 + 0.375. Fruit
            // therefore disappears at 1.125 seconds into leg one, 0.375 and 1.125 seconds into leg
            // two, and 1.125 seconds into leg three.
            yield return new WaitForSeconds(0.75f);
            yield return new WaitForSeconds(0.375f);
            fruit[0].SetActive(false);
            // Removing "_greyscale" from the current name, e.g. "X_greyscale" to "X", selects the
            // coloured sprite.
            uifruit[0].SetSprite(uifruit[0].CurrentSprite.name.Replace("_greyscale", string.Empty));
            yield return new WaitForSeconds(0.375f);
    
            // step 2
            animator.Animation = AtlasAnimation.GetAnimation("FrontMove");
            renderer.flipX = true;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(-1.5f, 0, -1.5f)));
            yield return new WaitForSeconds(0.375f);
            fruit[1].SetActive(false);
            uifruit[1].SetSprite(uifruit[1].CurrentSprite.name.Replace("_greyscale", string.Empty));
            yield return new WaitForSeconds(0.375f);

            // step 3
            yield return new WaitForSeconds(0.375f);
            fruit[2].SetActive(false);
            uifruit[2].SetSprite(uifruit[2].CurrentSprite.name.Replace("_greyscale", string.Empty));
            yield return new WaitForSeconds(0.375f);

            // step 4
            animator.Animation = AtlasAnimation.GetAnimation("BackMove");
            renderer.flipX = true;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(-1.5f, 0, 1.5f)));
            yield return new WaitForSeconds(0.375f);
            yield return new WaitForSeconds(0.375f);
            yield return new WaitForSeconds(0.375f);
            fruit[3].SetActive(false);
            uifruit[3].SetSprite(uifruit[3].CurrentSprite.name.Replace("_greyscale", string.Empty));
            yield return new WaitForSeconds(0.375f);

            // step 5
            animator.Animation = AtlasAnimation.GetAnimation("BackMove");
            renderer.flipX = false;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(1.5f, 0, 1.5f)));
            yield return new WaitForSeconds(0.375f);
            // The last leg collects nothing. Its 1.5 seconds of waiting brings the character back
            // to the start corner before the reset.
            yield return new WaitForSeconds(1.125f);
        }
    }

    protected override void ResetTutorial() {
        character.localPosition = new Vector3(1.5f, 0, 1.5f);
        AtlasAnimator animator = character.GetComponentInChildren<AtlasAnimator>();
        SpriteRenderer renderer = animator.GetComponent<SpriteRenderer>();
        animator.Animation = AtlasAnimation.GetAnimation("FrontMove");
        renderer.flipX = false;
        // uifruit is indexed with fruit's i, so it must be at least as long as fruit.
        for(int i = 0; i < fruit.Length; ++i) {
            fruit[i].SetActive(true);
            // Stripping the suffix first keeps a sprite that is already grey from getting
            // "_greyscale" twice.
            uifruit[i].SetSprite(uifruit[i].CurrentSprite.name.Replace("_greyscale", string.Empty)+"_greyscale");
        }
    }
}
