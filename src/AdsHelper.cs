/*
 * Wraps two ad SDKs for the game: AppLovin serves banners, interstitials and rewarded videos, and
 * Tapjoy serves an offerwall whose earned currency becomes coins. Awake configures and preloads
 * both SDKs and subscribes to their callbacks. The static Show methods check availability first,
 * and a miss starts a new load so a later call may succeed. SDK callbacks flip IsAdShown, which
 * pauses audio and time while a full-screen ad is up, and raise the completion events. Tapjoy
 * balances are compared with the last balance saved in PlayerPrefs, so only the increase is
 * credited.
 */
using System;
using UnityEngine;
using TapjoyUnity;

public class AdsHelper : MonoSingleton<AdsHelper>
{
    /// <summary>
    /// PlayerPrefs key holding the last currency balance reported, so the next report credits only
    /// the difference.
    /// </summary>
    const string tapjoyBalanceKey = "TapjoyBalance";
    const string tapjoyPlacementName = "Offerwall";

    /// <summary>
    /// Created only after a successful connect, so it stays null until then, and the offerwall
    /// checks treat null as not available.
    /// </summary>
    static TJPlacement tapjoyPlacement;

    static bool _isAdShown;

    public static bool IsAdShown
    {
        get
        {
            return _isAdShown;
        }
        private set
        {
            // Only a real change acts, so repeated show or hide callbacks do not pause or unpause
            // audio twice.
            if (_isAdShown != value)
            {
                _isAdShown = value;
                // Also affect the game as well
                if (_isAdShown)
                {
                    MusicManager.Instance.PauseAllAudio();
                    Time.timeScale = 0;
                }
                else
                {
                    MusicManager.Instance.UnpauseAllAudio();
                    // Restores time to the menu's pause state rather than always to 1, so an ad
                    // closing over a paused game leaves the game paused.
                    Time.timeScale = MenuManager.Instance.GamePaused ? 0 : 1;
                }
            }
        }
    }

    public static bool IsBannerShown { get; private set; }

    void Awake()
	{
        IsAdShown = false;
        IsBannerShown = false;

		AppLovin.SetSdkKey ("YOUR_APPLOVIN_SDK_KEY");
		AppLovin.InitializeSdk ();
		// Registers this GameObject's name as the listener for SDK callbacks, which arrive in
		// onAppLovinEventReceived.
		AppLovin.SetUnityAdListener (gameObject.name);
		AppLovin.PreloadInterstitial (null);
		AppLovin.LoadRewardedInterstitial (null);

        MenuManager.OnMenuStateChanged += OnMenuStateChanged;

        Tapjoy.OnConnectSuccess += TapjoyOnConnectSuccess;
        TJPlacement.OnContentShow += TapjoyOnContentShow;
        TJPlacement.OnContentDismiss += TapjoyOnContentDismiss;
        Tapjoy.OnGetCurrencyBalanceResponse += TapjoyOnGetCurrencyBalance;
        Tapjoy.OnEarnedCurrency += TapjoyOnEarnedCurrency;

        Tapjoy.SubjectToGDPR(true);
        TapjoyTryConnect();
    }

    /// <summary>
    /// Displays an in-game banner ad at the bottom of the screen
    /// </summary>
    public static void ShowBanner()
    {
        IsBannerShown = true;

        // taking into account the pixel densities for adjusting the banner ad width
        float screenSize = RemoteSettings.GetFloat("BannerSize", 0.6f);
        float windowWidth = Screen.width * screenSize;
        // Screen.dpi can report 0 when it is unknown; 160 is then used, so the divisor below
        // becomes 1 and the width stays in pixels.
        float referenceDpi = Screen.dpi > 0 ? Screen.dpi : 160;
        // Converts the pixel width to density-independent units: a width of 1080 with BannerSize
        // 0.6 gives 648 px, and at 480 dpi 648 / (480/160) = 216.
        int adWidth = Mathf.CeilToInt(windowWidth / (referenceDpi / 160));

        AppLovin.SetAdWidth(adWidth);
        AppLovin.ShowAd(-10000,-40000);
    }

    public static void HideBanner()
    {
        IsBannerShown = false;
        AppLovin.HideAd();
    }
    public static void GiveConsent(bool consent)
    {
        AppLovin.SetHasUserConsent(consent ? "true" : "false");
        Tapjoy.SetUserConsent(consent ? "1" : "0");
    }

    /// <summary>
    /// Determines if an interstitial is available
    /// </summary>
    /// <returns></returns>
    public static bool IsInterstitialAvailable()
    {
        // A miss is not just reported: it also starts a preload, so a later check may return true.
        if (AppLovin.HasPreloadedInterstitial(null))
        {
            return true;
        }
        
        AppLovin.PreloadInterstitial(null);
        return false;
    }

    /// <summary>
    /// Displays an interstitial to the user
    /// </summary>
    public static void ShowInterstitial()
    {
        if (IsInterstitialAvailable())
        {
            // The SDK takes mute as a string, mirroring the player's audio setting.
            AppLovin.SetMuted(UserDetails.AudioOn ? "false" : "true");
            AppLovin.ShowInterstitial();
            AnalyticsHelper.Instance.Event("Interstitial_Ad_Shown");
        }
    }

    /// <summary>
    /// Determines if a rewarded video is available
    /// </summary>
    /// <returns></returns>
    public static bool IsVideoAvailable()
    {
        // As with interstitials, a miss here also starts loading a rewarded video for a later
        // check.
        if (AppLovin.IsIncentInterstitialReady(null))
        {
            return true;
        }
        AppLovin.LoadRewardedInterstitial(null);
        return false;
    }

    /// <summary>
    /// Displays a rewarded video to the player
    /// </summary>
    public static void ShowVideo()
    {
        if (IsVideoAvailable())
        {
            AppLovin.SetMuted(UserDetails.AudioOn ? "false" : "true");
            AppLovin.ShowRewardedInterstitial();
            AnalyticsHelper.Instance.Event("Video_Ad_Shown");
        }
    }

    /// <summary>
    /// Determines if an offerwall is available (see: https://ltv.tapjoy.com/user/summary)
    /// </summary>
    /// <returns></returns>
    public static bool IsOfferwallAvailable()
    {
        // Needs both a connection and the placement created in TapjoyOnConnectSuccess; if either
        // is missing, a connect is attempted and the offerwall reports unavailable for now.
        if (Tapjoy.IsConnected && tapjoyPlacement != null)
        {
            if (tapjoyPlacement.IsContentReady())
            {
                return true;
            }
            else
            {
                tapjoyPlacement.RequestContent();
                return false;
            }
        }
        TapjoyTryConnect();
        return false;
    }

    /// <summary>
    /// Shows an offerwall (see: https://ltv.tapjoy.com/user/summary).  It's recommended
    /// that a coin balance can be displayed along side the offerwall, to let the player
    /// know their balance.
    /// </summary>
    public static void ShowOfferwall()
    {
        if (IsOfferwallAvailable())
		{
			tapjoyPlacement.ShowContent();
		}
    }
    #region Events
    public static event Action OnInterstitialComplete = delegate { };
    public static event Action<bool> OnVideoComplete = delegate { };
    public static event Action<bool, int> OnOfferwallComplete = delegate { };
    #endregion

    #region Applovin
    private void onAppLovinEventReceived(string eventString)
	{
		if (string.IsNullOrEmpty (eventString))
			return;
        // Breakdown array
        string[] eventArgs = eventString.Split('|');
        // The first '|'-separated token names the event; unknown names fall through and are
        // ignored.
        switch (eventArgs[0])
        {
            case "DISPLAYEDINTER":
            case "DISPLAYEDREWARDED":
                IsAdShown = true;
                break;
            case "LOADEDBANNER":
            case "DISPLAYEDBANNER":
                // A banner that loads or appears after HideBanner, or without ShowBanner, is
                // hidden again, so a banner stays up only while IsBannerShown is true.
                if (!IsBannerShown)
                    HideBanner();
                break;
            case "HIDDENINTER":
                IsAdShown = false;
                // Preloading right after dismissal keeps the next interstitial ready for
                // IsInterstitialAvailable.
                AppLovin.PreloadInterstitial(null); // Preload again
                OnInterstitialComplete();
                break;
            case "HIDDENREWARDED":
                IsAdShown = false;
                AppLovin.LoadRewardedInterstitial(null); // Reload again
                break;
            case "REWARDAPPROVEDINFO":
                // Rewarded results come from these reward callbacks, not from HIDDENREWARDED, so
                // listeners get true only for an approved reward.
                OnVideoComplete(true);
                break;
            case "REWARDREJECTED":
            case "REWARDTIMEOUT":
                OnVideoComplete(false);
                break;
        }
    }
    #endregion
    #region Tapjoy
    private void OnApplicationPause(bool isPaused)
    {
        // Acts only on resume: the balance is refreshed, or a connect is retried if the connection
        // is down.
        if (isPaused)
            return;
        if (Tapjoy.IsConnected)
            Tapjoy.GetCurrencyBalance();
        else
            TapjoyTryConnect();
    }
    private void OnMenuStateChanged(MenuManager.State state)
    {
        if (Tapjoy.IsConnected)
            if (state == MenuManager.State.Menu_Main || 
                state == MenuManager.State.InGame_Active)
                    Tapjoy.GetCurrencyBalance();
    }
    static void TapjoyTryConnect()
    {
        if (!Tapjoy.IsConnected)
            Tapjoy.Connect("YOUR_TAPJOY_SDK_KEY");
    }
    void TapjoyOnConnectSuccess()
    {
        Tapjoy.GetCurrencyBalance();
        // The placement is created here, once connected, and its content is requested at once so
        // the offerwall can be ready on first use.
        tapjoyPlacement = TJPlacement.CreatePlacement(tapjoyPlacementName);
        tapjoyPlacement.RequestContent();
    }
    void TapjoyOnContentShow(TJPlacement placement)
    {
        IsAdShown = true;
    }
    void TapjoyOnContentDismiss(TJPlacement placement)
    {
        IsAdShown = false;
        // Check to see how many actual coins they got pre-queued (if they bailed, then they won't get a bonus coins)
        Tapjoy.GetCurrencyBalance();
        // Beldelin Tapjoy Bugfix - Adding tiumer to check balance after 4s
        Timer.In(4f, Tapjoy.GetCurrencyBalance);
        OnOfferwallComplete(false, 0);
        if (!placement.IsContentReady())
        {
            placement.RequestContent();
        }
    }
    void TapjoyOnGetCurrencyBalance(string currency, int balance)
    {
        int oldBalance = PlayerPrefs.GetInt(tapjoyBalanceKey, 0);
        // Credits only growth: a stored 50 and a reported 80 add 30 coins and save 80; a lower
        // report adds nothing but still overwrites the stored value.
        if (oldBalance < balance)
            UserDetails.Instance.AddCoins(balance - oldBalance);
        // Set PlayerPrefs
        PlayerPrefs.SetInt(tapjoyBalanceKey, balance);
    }
    void TapjoyOnEarnedCurrency(string currency, int amount)
    {
        // Earned currency is not credited here; a balance request routes crediting through
        // TapjoyOnGetCurrencyBalance and its stored-balance comparison.
        Tapjoy.GetCurrencyBalance();
    }
    #endregion
}
