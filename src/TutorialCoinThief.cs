/*
 * Loops a demo in which a thief collects every coin, then the character drops in from above and
 * runs into the thief, which bursts and releases particles. ResetTutorial runs at the top of each
 * pass. It hides the character, puts the thief back at spawnPoint with full scale, and shows every
 * coin again.
 */
using System.Collections;
using UnityEngine;
public class TutorialCoinThief : ITutorial {
    [SerializeField] Transform character;
    [SerializeField] Transform thief;
    [SerializeField] GameObject[] coins;
    [SerializeField] ParticleSystem coinParticles;
    [SerializeField] ParticleSystem killParticles;
    [SerializeField] Vector3 spawnPoint;

    protected override void ResetTutorial() {
        character.gameObject.SetActive(false);
        character.localPosition = spawnPoint;

        thief.gameObject.SetActive(true);
        thief.localPosition = spawnPoint;
        // Scale must be restored here because the kill tween shrinks the thief to zero.
        thief.localScale = Vector3.one;

        foreach(GameObject coin in coins) {
            coin.gameObject.SetActive(true);
        }
    }

    protected override IEnumerator ShowTutorial() {
        while(true) {
            ResetTutorial();
            
            // collect all coins
            for(int i = 0; i < coins.Length; ++i) {
                GameObject coin = coins[i];
                // Coins are visited in array order. The wait equals the tween time, so each coin
                // is hidden just as the thief arrives on it.
                Go.to(thief, 0.4f, new GoTweenConfig().localPosition(coin.transform.localPosition));
                yield return new WaitForSeconds(0.4f);

                ParticleSystem collectFx = Instantiate(coinParticles);
                collectFx.transform.position = coin.transform.position;
                coin.SetActive(false);
            }

            yield return new WaitForSeconds(0.1f);

            // Starting 30 units above spawnPoint makes the linear 0.5-second tween read as a drop
            // onto the spawn tile.
            character.localPosition = spawnPoint + Vector3.up * 30;
            character.gameObject.SetActive(true);
            Go.to(character, 0.5f, new GoTweenConfig().localPosition(spawnPoint).setEaseType(GoEaseType.Linear));
            yield return new WaitForSeconds(0.5f);

            // At this point the thief still stands on the last coin's position, or on spawnPoint
            // if coins is empty.
            Go.to(character, 1, new GoTweenConfig().localPosition(thief.localPosition).setEaseType(GoEaseType.Linear));
            yield return new WaitForSeconds(1);

            ParticleSystem deathFx = Instantiate(killParticles);
            deathFx.transform.position = thief.transform.position;

            Go.to(thief, 0.4f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.BackOut)
                .onComplete(delegate(AbstractGoTween t) {
                    Go.to(thief, 0.2f, new GoTweenConfig().scale(0).setEaseType(GoEaseType.BackOut));
                }));
            // The grow and shrink tweens last 0.4 + 0.2 = 0.6 seconds, so the thief sits at zero
            // scale for 0.25 seconds before the released coins appear.
            yield return new WaitForSeconds(0.85f);

            ParticleSystem releaseFx = Instantiate(coinParticles);
            releaseFx.transform.position = thief.transform.position;
            yield return new WaitForSeconds(1);
        }
    }
}
