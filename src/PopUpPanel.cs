/*
 * Shows and hides a display panel that starts hidden, and reports each open to MenuManager with
 * this panel and each close without one.
 */
using UnityEngine;

public class PopUpPanel : MonoBehaviour {

	[SerializeField]
	private GameObject DisplayPanel;

	void Awake () {
		DisplayPanel.SetActive (false);
	}

	public void OpenPanelPressed () {
		DisplayPanel.SetActive (true);
		MenuManager.Instance.OpenPopup (this);
	}

	public virtual void ClosePanelPressed () {
		DisplayPanel.SetActive (false);
		MenuManager.Instance.ClosePopup ();
	}
}
