/*
 * Pulses a sprite's alpha back and forth between two limits, taking _pulseTime for each direction.
 * The direction flips at each end, using scaled time.
 */
using UnityEngine;

public class FadePulse : MonoBehaviour {

	[SerializeField] tk2dSprite _sprite;

	[SerializeField] float _pulseTime;
	[SerializeField, Range(0, 1)] float _minAlpha, _maxAlpha;
	[SerializeField] bool _fadeIn;

	float _time;

	#region MonoBehaviour

	void Awake() {
		_time = 0;
		// Falls back to a sprite on the same object, and disables itself if there is none.
		if(_sprite == null) {
			_sprite = GetComponent<tk2dSprite>();
			if(_sprite == null) {

				Debug.LogError("FadePulse wasn't given a tk2dSprite to use - and could not find one.");
				this.enabled = false;

			}
		}
	}

	void Update() {
		_time += Time.deltaTime;

		// For example, with _pulseTime 1, min 0.2 and max 1 while fading in, the alpha is 0.6 at
		// 0.5 seconds. It reaches 1 at 1 second, then fades back out.
		float value = Mathf.Clamp01(_time / _pulseTime);
		float finalValue = Mathf.Lerp(_fadeIn ? _minAlpha : _maxAlpha, _fadeIn ? _maxAlpha : _minAlpha, value);

		Color colour = _sprite.color;
		colour.a = finalValue;
		_sprite.color = colour;

		if(value >= 1) {
			_fadeIn = !_fadeIn;
			// Time past the end of a pulse is dropped rather than carried into the next one.
			_time = 0;
		}


	}
	#endregion
}
