/*
 * Shows a segmented countdown bar for the active powerup. DisplayBar sets the icon and colours
 * every section, then enables the component so Update runs. Update counts down, hides sections as
 * the remaining fraction falls, and calls ClearBar when time runs out or the player has not moved.
 * ClearBar stops the powerup music, hides the bar and disables the component.
 */
using UnityEngine;

public class PowerUpRunningOut : MonoBehaviour {

	[SerializeField]
	private tk2dBaseSprite _icon;

	[SerializeField]
	private GameObject _bar;

	[SerializeField]
	private tk2dBaseSprite[] _sections;

	private float _time;
	private float _duration;
	private int _previousSection;

	public void ClearBar()
	{
		MusicManager.Instance.StopPowerUp();
		_bar.SetActive(false);
		_icon.gameObject.SetActive(false);
		enabled = false;
	}

	public void DisplayBar(Powerup.ePowerupType powerup)
	{
		if(powerup == Powerup.ePowerupType.None)
			return;

		_time = _duration = Powerup.GetPowerupDuration(powerup);
		// Starting at the full count means the first Update can only hide sections.
		_previousSection = _sections.Length;

		Powerup.SetPowerupSprite(_icon, powerup);
		_bar.SetActive(true);
		_icon.gameObject.SetActive(true);

		Color c = Powerup.GetPowerupColor(powerup);
		for(int i=0;i<_sections.Length;i++)
		{
			_sections[i].gameObject.SetActive(true);
			_sections[i].color = c;
		}
		enabled = true;
	}

	void Update() {
		if(!UserDetails.PlayerMoved)
		{
			ClearBar();
			return;
		}

		_time -= Time.deltaTime;

		if(_time > 0f)
		{
			float ratio = (_time/_duration);
			// With 5 sections, duration 10 and 7 left, ratio 0.7 gives 3.5, which Mathf.RoundToInt
			// rounds to 4.
			int sections = Mathf.RoundToInt( ratio * _sections.Length);
			int startCollapse = _previousSection;
			// The post-decrement compares before decrementing, so indices from _previousSection-1
			// down to sections are hidden; with 5 and 4, index 4 goes. Sections are never shown
			// again here.
			while(startCollapse-- > sections)
			{
				_sections[startCollapse].gameObject.SetActive(false);
            }

            _previousSection = sections;
		}
		else
		{
			ClearBar();
		}
	}
}
