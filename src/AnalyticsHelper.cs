/*
 * Keeps the player's tracking consent in PlayerPrefs and forwards it to the ad SDKs through
 * AdsHelper.GiveConsent. It also sends custom events to Unity Analytics and, when present, to
 * Google Analytics. A stored -1 (the default) means never asked, 1 means allowed and 0 means
 * refused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsHelper
{
    #region Static
    public static readonly AnalyticsHelper Instance = new AnalyticsHelper();
    #endregion

    // Prefs
    public const string _playerTrackingConsentKey = "PlayerTrackingConsent";

    private AnalyticsHelper() { }

    public bool HasAskedForTrackingConsent => PlayerPrefs.GetInt(_playerTrackingConsentKey, -1) != -1;
    public bool HasTrackingConsent => PlayerPrefs.GetInt(_playerTrackingConsentKey, -1) == 1;

    public void Initialize()
    {
        // We have not asked for tarcking consent, therefore return
        if (!HasAskedForTrackingConsent)
            return;

        // Beldelin - In order for the tapjoy SDK to initialize correctly.
        // We have to defer until some time AFTER Awake so the SDK can initialize correctly
        Timer.In(1.0f, () => 
        {
            if (HasTrackingConsent)
                AllowTrackingConsent();
            else
                DisallowTrackingConsent();
        });
    }

    public void AllowTrackingConsent()
    {
        AdsHelper.GiveConsent(true);      
        PlayerPrefs.SetInt(_playerTrackingConsentKey, 1);
    }

    public void DisallowTrackingConsent()
    {
        AdsHelper.GiveConsent(false);
        PlayerPrefs.SetInt(_playerTrackingConsentKey, 0);
    }
    
    public void Event(string eventName, EventData eventData = null)
    {
        Analytics.CustomEvent(eventName, eventData);

        // Google Analytics is optional: if its instance is missing, the event goes only to Unity
        // Analytics. Each hit uses a fixed category with the event name as its action.
        if (GoogleAnalyticsV3.instance != null)
        {
            GoogleAnalyticsV3.instance.LogEvent(new EventHitBuilder()
                .SetEventCategory("beldelin")
                .SetEventAction(eventName));
        }
    }

    public void Transaction(string productID, decimal cost, string currency)
    {
        Analytics.Transaction(productID, cost, currency);
        Event("Purchased_" + productID);
    }

    public class EventData : Dictionary<string, object>
    {}
}
