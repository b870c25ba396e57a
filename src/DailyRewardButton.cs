/*
 * Shows the daily reward countdown on a bomb icon: once the stored refill time has passed, the
 * button animates and a press claims the reward. Until then, the remaining time is shown as text
 * and as a burning fuse.
 */
using UnityEngine;

public class DailyRewardButton : MonoBehaviour {

	public tk2dSpriteAnimator BombIcon;
	public MeshRenderer[] Fuse = new MeshRenderer[4];
	public MeshRenderer[] Flame = new MeshRenderer[4];
	public tk2dTextMesh TimerText;

	bool isAvailable = false;

	public void OnButtonPress() {
		if(isAvailable)
        {
			MusicManager.Instance.PlayUISound(MusicManager.eUISound.Positive);
			MenuManager.Instance.ClaimDailyReward();
		}
		else
        {
			MusicManager.Instance.PlayUISound(MusicManager.eUISound.Negative);
        }
			
	}

	#region MonoBehaviour

	void Update() {

		System.DateTime refill = UserDetails.playerdetails.energyRefillTime;
		System.DateTime now = System.DateTime.UtcNow;

		// Compared against UtcNow, so energyRefillTime must be stored in UTC.
		if (refill < now)
		{
			TimerText.text = "CLAIM!";
			BombIcon.Play();
			isAvailable = true;

			for(int i = 0; i < 5; i++)   //this part is here to turn off the timer bar in case the daily energy is claimed
            {
				Fuse[i].enabled = false;
				Flame[i].enabled = false;
			}
			Fuse[4].enabled = true;
			Flame[4].enabled = true;
		}

		else
        {
			// Resets to all fuse segments on and all flames off. The branches below then turn off
			// burnt segments and light the single flame at the burn point.
			for(int i = 0; i < 5; i++)
            {
				Fuse[i].enabled = true;
				Flame[i].enabled = false;
			}
			BombIcon.Stop();
			BombIcon.Sprite.SetSprite("DailyReward");
			isAvailable = false;
			System.TimeSpan timeleft = refill - now;

			// Only the Hours component is shown, so a wait of a day or more would not show the
			// days.
			TimerText.text = string.Format("{0:00}:{1:00}:{2:00}", timeleft.Hours, timeleft.Minutes, timeleft.Seconds);

			// The fraction of a 4-hour wait still remaining; e.g. 3 hours left
			// gives 0.75, showing Flame[1] with one fuse segment burnt.
			double fractionRemaining = (float)timeleft.TotalSeconds / (double)(60 * 60 * 4);

			if(fractionRemaining>0.8f)
            {
				Flame[0].enabled = true;
			}

			else if(fractionRemaining > 0.6f)
            {
				Fuse[0].enabled = false;
				Flame[1].enabled = true;
			}

			else if (fractionRemaining > 0.4f)
			{
				Fuse[0].enabled = false;
				Fuse[1].enabled = false;
				Flame[2].enabled = true;
			}

			else if (fractionRemaining > 0.2f)
			{
				Fuse[0].enabled = false;
				Fuse[1].enabled = false;
				Fuse[2].enabled = false;
				Flame[3].enabled = true;
			}

			else if (fractionRemaining > 0)
			{
				Fuse[0].enabled = false;
				Fuse[1].enabled = false;
				Fuse[2].enabled = false;
				Fuse[3].enabled = false;
				Flame[4].enabled = true;
			}
		}		
	}
	#endregion
}
