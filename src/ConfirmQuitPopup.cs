/*
 * Popup whose action quits the running application via Application.Quit.
 */
using UnityEngine;

public class ConfirmQuitPopup : PopUpPanel
{
	public void QuitApplication()
	{
		Application.Quit();
	}
}
