/*
 * Plays a purchase flourish for a powerup: particles, an explosion sound, and the powerup's icon
 * popping in and out.
 */
using UnityEngine;

public class PowerupUpgradePurchasedEffect : MonoBehaviour
{
	#region Serialized Fields

	[SerializeField]
	private ParticleSystem _particles;

	[SerializeField]
	private tk2dBaseSprite _sprite;

	#endregion

	#region Methods

	public void Play(Powerup.ePowerupType powerupType)
	{
	    Powerup.SetPowerupSprite(_sprite, powerupType);

		_particles.Play();
		MusicManager.Instance.PlayEnemyExplosion();

		_sprite.gameObject.SetActive(true);
		_sprite.transform.localScale = new Vector3(0, 0, 1);
		// Stopping earlier tweens lets a repeat purchase restart the pop from zero. The icon
		// bounces to full size over 1 second, holds for 1 second, shrinks over 0.5 seconds and is
		// then deactivated.
		Go.killAllTweensWithTarget(_sprite.transform);
		Go.to(_sprite.transform, 1f, new GoTweenConfig()
			.scale(Vector3.one)
			.setEaseType(GoEaseType.BounceOut)
			.onComplete((tweenIn) => 
            {
				Go.to(_sprite.transform, 0.5f, new GoTweenConfig()
					.setDelay(1f)
					.scale(0)
					.setEaseType(GoEaseType.BackIn)
					.onComplete((tweenOut) => 
                    {
						_sprite.gameObject.SetActive(false);
					}));
			}));
	}
	#endregion
}
