/*
 * Labels the data usage setting by polling the analytics tracking consent each frame and
 * rebuilding the text only when it changes, e.g. "Data Usage (On)".
 */
using UnityEngine;

public class DataUsageLabel : MonoBehaviour {

	[SerializeField] tk2dTextMesh _label;
	bool _lastState;

	[SerializeField] string _prefix = "Data Usage";
	[SerializeField] string _onPostfix = "(On)";
	[SerializeField] string _offPostfix = "(Off)";

	#region MonoBehaviour

	void Start() {
		_lastState = AnalyticsHelper.Instance.HasTrackingConsent;
		MakeLabel();
	}

	void Update() {
		if(_lastState != AnalyticsHelper.Instance.HasTrackingConsent) {
			// Because the flag differs from the cached value, flipping it gives the current
			// consent.
			_lastState = !_lastState;
			MakeLabel();
		}
	}
	#endregion

	void MakeLabel() {
		_label.text = string.Format("{0} {1}", _prefix, _lastState ? _onPostfix : _offPostfix);
	}
}
