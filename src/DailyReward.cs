/*
 * Plays the daily reward claim as a timed sequence: a bomb explodes, a random coin amount is
 * revealed, and coins are paid out in small steps. The stored coroutine handle blocks the back
 * button until the payout ends and the play button returns.
 */
using System.Collections;
using UnityEngine;

public class DailyReward : MonoBehaviour, IBackButtonHandler {

	[SerializeField] ParticleSystem ExplosionParticle;
	[SerializeField] GameObject BombObject;
	[SerializeField] tk2dTextMesh RewardText;
	[SerializeField] AudioSource audiosource;
	[SerializeField] AudioSource SecondaryAudioSource;

	[SerializeField] GameObject PlayButton;
	[SerializeField] BonusScorePulse ScorePulse;
	

	Coroutine claimCoroutine;

	public void DisplayClaimScreen()
	{
		this.gameObject.SetActive(true);
		BombObject.SetActive(true);
		PlayButton.SetActive(false);

		Go.killAllTweensWithTarget(RewardText.transform);
		RewardText.text = string.Empty;
		// Puts the reward text back at (0, -4) at full scale, so a repeat claim starts from the
		// same place after the last rise tween.
		Vector3 pos = RewardText.transform.localPosition; pos.x = 0; pos.y = -4; RewardText.transform.localPosition = pos;
		RewardText.transform.localScale = Vector3.one;
	}

	public void HideClaimScreen() {
		this.gameObject.SetActive(false);
	}

	public void ClaimReward() {
		claimCoroutine = StartCoroutine(ClaimRewardAnimation());
	}

	public IEnumerator ClaimRewardAnimation(){

		ScreenShake.Shake(1, 0.75F);
		Instantiate(ExplosionParticle, transform.position - new Vector3(0, 4, 0), Quaternion.Euler(new Vector3(210, 0, 0)));
		BombObject.SetActive(false);

		yield return new WaitForSecondsRealtime(0.4f);

		if (UserDetails.AudioOn)
		{
			SecondaryAudioSource.Play();
		}

		UserDetails.Instance.PlayCoinEffect();
		yield return new WaitForSecondsRealtime(0.75f);

		// Range with int bounds gives 0 to 10: 0 to 4 pays 25 (5 in 11), 5 to 7 pays 50, 8 to 9
		// pays 75, and only 10 pays 100.
		int randomint = Random.Range(0, 11);
		int count = 0;
		
		if(randomint <= 4)
		{
			count = 25;
		}

		else if(randomint <= 7)
		{
			count = 50;
		}

		else if(randomint <= 9)
		{
			count = 75;
		}

		else
		{
			count = 100;
		}

		RewardText.text = string.Format("+{0} Coins!", count);

		Vector3 position = RewardText.transform.localPosition;
		position.y = 1;

		Go.to(RewardText.transform, 3f, new GoTweenConfig()
			.localPosition(position)
			.setEaseType(GoEaseType.BackOut)
		);

		yield return new WaitForSecondsRealtime(1.5f * 0.25f);

		ScorePulse.DoPulseEffect();

		// The claim is recorded before the coins are added.
		UserDetails.Instance.ClaimReward();
		int audiocounter = 0;

		// Pays 5 coins every 0.125 seconds with a sound every fifth step, i.e. every 25 coins; 75
		// coins takes 15 steps and plays the sound 3 times.
		while(count > 0)
		{
			count -= 5;
			UserDetails.Instance.AddCoins(5, false);
			audiocounter++;

			if (audiocounter >= 5)
			{
				audiocounter = 0;

				if (UserDetails.AudioOn)
				{
					audiosource.Play();
				}
			}

			yield return new WaitForSecondsRealtime(0.125f);
		}
		claimCoroutine = null;
		PlayButton.SetActive(true);

		yield break;
	}

	public bool OnBackButton() {
		// Returning true consumes the back press even while the animation runs, so the screen
		// cannot be closed until it ends.
		if(claimCoroutine == null)
			HideClaimScreen();

		return true;
	}

	void OnDisable() {
		BackButtonController.RemoveHandler(this);
	}

	void OnEnable() {
		BackButtonController.AddHandler(this);
	}
}
