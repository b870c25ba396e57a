/*
 * Loops a demo in which the character walks a square and collects four letter pickups. Each pickup
 * reveals the matching character of _word in uiLetters, and ResetTutorial blanks every slot back
 * to "_" at the start of each pass. Start assigns each letter object its character from _word
 * once, before the loop runs.
 */
using System.Collections;
using UnityEngine;
public class TutorialLetters : ITutorial {
    [SerializeField] Transform character;
    [SerializeField] GameObject[] letters;
    [SerializeField] tk2dTextMesh[] uiLetters;
    /// <summary>
    /// letters and uiLetters are indexed by position in this four-character word. Both need at
    /// least four entries, and Start also needs letters to have no more than four.
    /// </summary>
    const string _word = "WORD";
    
    void Start() {
        for(int i = 0; i < letters.Length; ++i) {
            // Subtracting 65, the character code of 'A', maps 'A' to 0 and 'W' to 22 before the
            // cast.
            Letter.eCharacter c = (Letter.eCharacter)(_word[i] - 65);
            letters[i].GetComponent<Letter>().Character = c;
        }
    }
    
    protected override IEnumerator ShowTutorial() {
        AtlasAnimator animator = character.GetComponentInChildren<AtlasAnimator>();
        SpriteRenderer renderer = animator.GetComponent<SpriteRenderer>();
        
        while(true) {
            ResetTutorial();
        
            // step 1
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(1.5f, 0, -1.5f)));
            // The waits in leg one sum to 1.5 seconds: 0.75 + 0.375 + the 0.375 that opens step 2.
            yield return new WaitForSeconds(0.75f);
            letters[0].SetActive(false);
            uiLetters[0].text = _word[0].ToString();
            yield return new WaitForSeconds(0.375f);
    
            // step 2
            yield return new WaitForSeconds(0.375f);
            animator.Animation = AtlasAnimation.GetAnimation("FrontMove");
            renderer.flipX = true;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(-1.5f, 0, -1.5f)));
            yield return new WaitForSeconds(0.375f);
            letters[1].SetActive(false);
            uiLetters[1].text = _word[1].ToString();
            yield return new WaitForSeconds(0.375f);

            // step 3
            letters[2].SetActive(false);
            uiLetters[2].text = _word[2].ToString();
            yield return new WaitForSeconds(0.75f);

            // step 4
            animator.Animation = AtlasAnimation.GetAnimation("BackMove");
            renderer.flipX = true;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(-1.5f, 0, 1.5f)));
            // Leg three is 0.375 + 0.375, then the letter, then 0.375, plus step 5's 0.375, which
            // makes 1.5 seconds.
            yield return new WaitForSeconds(0.375f);
            yield return new WaitForSeconds(0.375f);
            letters[3].SetActive(false);
            uiLetters[3].text = _word[3].ToString();
            yield return new WaitForSeconds(0.375f);

            // step 5
            yield return new WaitForSeconds(0.375f);

            // step 6
            animator.Animation = AtlasAnimation.GetAnimation("BackMove");
            renderer.flipX = false;
            Go.to(character, 1.5f, new GoTweenConfig().localPosition(new Vector3(1.5f, 0, 1.5f)));
            yield return new WaitForSeconds(0.375f);
            // The final leg collects nothing; it returns the character to its start corner before
            // the reset.
            yield return new WaitForSeconds(1.125f);
        }
    }

    protected override void ResetTutorial() {
        character.localPosition = new Vector3(1.5f, 0, 1.5f);
        AtlasAnimator animator = character.GetComponentInChildren<AtlasAnimator>();
        SpriteRenderer renderer = animator.GetComponent<SpriteRenderer>();
        animator.Animation = AtlasAnimation.GetAnimation("FrontMove");
        renderer.flipX = false;
        for(int i = 0; i < letters.Length; ++i) {
            letters[i].SetActive(true);
            // "_" is the placeholder shown until the letter is collected.
            uiLetters[i].text = "_";
        }
    }
}
