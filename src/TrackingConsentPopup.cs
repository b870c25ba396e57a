/*
 * Button handlers for the tracking consent popup: each records the choice through AnalyticsHelper,
 * then closes the panel.
 */
using UnityEngine;

public class TrackingConsentPopup : MonoBehaviour
{
    [SerializeField]
    private PopUpPanel _popup = null;

    public void AllowTracking()
    {
        AnalyticsHelper.Instance.AllowTrackingConsent();

        _popup.ClosePanelPressed();
    }

    public void DisableTracking()
    {
        AnalyticsHelper.Instance.DisallowTrackingConsent();

        _popup.ClosePanelPressed();
    }
}
