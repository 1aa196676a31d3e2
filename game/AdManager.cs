/*
 * Runs the MoPub ad flow on Android: SDK startup, one bottom banner and two interstitials, one at
 * game start and one at game end. Start initializes the SDK, picks phone or tablet ad units and
 * subscribes to MoPub events. The events then set the flags that the public Request and Show
 * methods check. Once the SDK reports it is ready, a coroutine requests the start interstitial and
 * Analytics is asked to check GDPR consent. Both interstitials share one frequency cap.
 */
using UnityEngine;
using System.Collections;

public class AdManager : MonoBehaviour {

    /// <summary>
    /// Singleton reference, set by the first Awake; any later copy destroys itself.
    /// </summary>
    public static AdManager instance;

	/// <summary>
	/// endGameRequested blocks duplicate end-game requests until a show or a failure clears it. The
	/// two loaded flags are set only by OnInterstitialLoadedEvent.
	/// </summary>
	private bool endGameRequested;
	private bool startLoaded;
	private bool endGameLoaded;

    /// <summary>
    /// Stops repeat CreateBanner calls while a banner is pending; a banner failure clears it so a
    /// later RequestBanner can try again.
    /// </summary>
    private bool bannerRequested;

    //interstitial capping
    private float last_interstitial = -300f;
    /// <summary>
    /// Minimum gap in real-time seconds between any two interstitials. With last_interstitial
    /// starting at -300, the first check compares t &lt; -300 + 120 = -180, so it never blocks.
    /// </summary>
    private float capping_interstitial = 120f;

    private bool isTablet;

    private string endGameInterstitialID;
    private string bannerID;
    private string startInterstitialID;

    /// <summary>
    /// Set only in OnSdkInitializedEvent; until then RequestBanner and both interstitial requests
    /// return without doing anything.
    /// </summary>
    private bool moPubInitiated;

    /// <summary>
    /// Limits the start interstitial to one showing per run.
    /// </summary>
    private bool startInterstitialShown;

    /// <summary>
    /// Stored by RequestBanner so that the banner-loaded callback can make the game resize its UI.
    /// </summary>
    private GameManager gameManager;

    /// <summary>
    /// Runs before Start, so isTablet is known by the time InitiateMopub picks the ad unit IDs.
    /// </summary>
    void Awake()
    {
        //ensure we only have one instance of this game object in scene
        if (instance != null && instance != this)
        {
            // The return keeps the duplicate from overwriting instance or surviving scene loads.
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        // A logical width of at least 720 density-independent pixels counts as a tablet; at 320
        // dpi, a 1440 px wide screen gives 1440 / 2 = 720. An unknown dpi (0) counts as a phone.
        isTablet = (Screen.dpi > 0 && Screen.width / (Screen.dpi / 160f) >= 720);

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        InitiateMopub();
    }


    /// <summary>
    /// The unit IDs must be set before the plugin-loading calls below, because those calls receive
    /// the IDs as arrays.
    /// </summary>
    private void InitiateMopub()
    {

        MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration
        {
            AdUnitId = "YOUR_MOPUB_PHONE_BANNER_AD_UNIT_ID", // Ad unit used for SDK initialization, typically a banner
            AdvancedBidders = new MoPubBase.AdvancedBidder[0],
            NetworksToInit = new MoPubBase.RewardedNetwork[0],
            MediationSettings = new MoPubBase.MediationSetting[0]
        });

        if (isTablet)
        {
            bannerID = "YOUR_MOPUB_TABLET_BANNER_AD_UNIT_ID";

            startInterstitialID = "YOUR_MOPUB_TABLET_START_INTERSTITIAL_AD_UNIT_ID";
            endGameInterstitialID = "YOUR_MOPUB_TABLET_END_GAME_INTERSTITIAL_AD_UNIT_ID";
        }
        else
        {
            bannerID = "YOUR_MOPUB_PHONE_BANNER_AD_UNIT_ID";

            startInterstitialID = "YOUR_MOPUB_PHONE_START_INTERSTITIAL_AD_UNIT_ID";
            endGameInterstitialID = "YOUR_MOPUB_PHONE_END_GAME_INTERSTITIAL_AD_UNIT_ID";
        }

        string[] bannerPlaceholderID = { bannerID };
        MoPubAndroid.LoadBannerPluginsForAdUnits(bannerPlaceholderID);

        string[] interstitialsPlaceholderID = { startInterstitialID, endGameInterstitialID };
        MoPubAndroid.LoadInterstitialPluginsForAdUnits(interstitialsPlaceholderID);

        // Handlers are registered once, because the duplicate returns in Awake before Start can
        // run.
        MoPubManager.OnSdkInitializedEvent += OnSdkInitializedEvent;
        MoPubManager.OnAdLoadedEvent += OnAdLoadedEvent;
        MoPubManager.OnAdFailedEvent += OnAdFailedEvent;

        MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailedEvent;
    }

    //Called when the SDK has finished initializing
    void OnSdkInitializedEvent(string adUnitId)
    {
        moPubInitiated = true;
        // Waits one second, then requests the start interstitial; that request does nothing on the
        // first open ever.
        StartCoroutine(WaitAndContinueAdInitiation());

        if (Analytics.instance != null)
        {
            Analytics.instance.CheckGDPR();
        }

    }


    void OnAdLoadedEvent(string adUnitId, float height)
    {
        // A static flag, so it stays set across scenes; RequestBanner and DestroyBanner read it to
        // reuse or hide the existing banner.
        StaticData.bannerLoaded = true;

        if (gameManager != null)
        {
            gameManager.SetUISizes();
        }

        MoPubAndroid.ShowBanner(adUnitId, true);
    }

    void OnAdFailedEvent(string adUnitId, string error)
    {
        bannerRequested = false;
    }

    void OnInterstitialFailedEvent(string adUnitId, string error)
    {
        // Only the end-game unit is reset on failure, so the next RequestEndGameInterstitial can
        // ask again. A failed start interstitial is not requested again.
        if (adUnitId == endGameInterstitialID)
        {
			endGameLoaded = false;
			endGameRequested = false;
        }
    }

    void OnInterstitialLoadedEvent(string adUnitId)
    {
        // Every loaded unit that is not the start unit counts as the end-game interstitial.
        if (adUnitId == startInterstitialID)
        {
            startLoaded = true;
        }
        else
        {
            endGameLoaded = true;
        }
    }

    IEnumerator WaitAndContinueAdInitiation()
    {
        yield return new WaitForSeconds(1);
        RequestStartInterstitial();
    }

    private void RequestStartInterstitial()
    {
        // Skipped before SDK init and during the first session after install.
        if (!moPubInitiated || (Analytics.instance != null && Analytics.instance.firstOpenEver))
        {
            return;
        }

        MoPubAndroid.RequestInterstitialAd(startInterstitialID);
    }


    /// <summary>
    /// Every call also prompts Analytics to register for push tokens and to step its plugin setup,
    /// even when the ad request itself is skipped.
    /// </summary>
    public void RequestEndGameInterstitial()
    {
        if(Analytics.instance != null)
        {
            Analytics.instance.RegisterFCM();
            Analytics.instance.InitializePlugins();
        }

        if (!moPubInitiated || endGameRequested || (Analytics.instance != null && Analytics.instance.firstOpenEver))
        {
            return;
        }
        endGameRequested = true;
        // Clearing the loaded flag makes ShowEndGameInterstitial wait for the new load callback.
        endGameLoaded = false;
        MoPubAndroid.RequestInterstitialAd(endGameInterstitialID);
    }

    public void DestroyInterstitial()
    {
        //not available for moPub
    }

    /// <summary>
    /// There are three cases: before init nothing happens; a banner loaded earlier is shown again;
    /// otherwise one banner is created at the bottom centre, unless one is already pending.
    /// </summary>
    public void RequestBanner(GameManager script)
    {
        if (!moPubInitiated)
        {
            return;
        }

        if (StaticData.bannerLoaded)
        {
            MoPubAndroid.ShowBanner(bannerID, true);
            return;
        }

        if (bannerRequested) return;
		bannerRequested = true;

        gameManager = script;

        MoPubAndroid.CreateBanner(bannerID, MoPubBase.AdPosition.BottomCenter);
    }

    /// <summary>
    /// Needs a loaded ad that has not yet been shown, plus the cap. If the start ad is shown at
    /// t=50 s, no interstitial can show before t=170 s.
    /// </summary>
    public void ShowStartInterstitial()
    {
        if (!startLoaded || startInterstitialShown)
        {
            return;
        }

        //CAPPING
        if (Time.realtimeSinceStartup < (last_interstitial + capping_interstitial))
        {
            return;
        }
        
        MoPubAndroid.ShowInterstitialAd(startInterstitialID);
        startInterstitialShown = true;

        last_interstitial = Time.realtimeSinceStartup;
    }


    /// <summary>
    /// After showing, both end-game flags are cleared, so a new request is required before the next
    /// show. The cap is shared with the start interstitial.
    /// </summary>
    public void ShowEndGameInterstitial()
    {
        if (!endGameLoaded)
        {
            return;
        }

        //CAPPING
        if (Time.realtimeSinceStartup < (last_interstitial + capping_interstitial))
        {
            return;
        }

        last_interstitial = Time.realtimeSinceStartup;

        MoPubAndroid.ShowInterstitialAd(endGameInterstitialID);
        endGameRequested = false;
        endGameLoaded = false;
    }


    /// <summary>
    /// Hides the banner rather than destroying it, so RequestBanner can show it again through the
    /// bannerLoaded path.
    /// </summary>
    public void DestroyBanner()
    {
        if (StaticData.bannerLoaded)
        {
            MoPubAndroid.ShowBanner(bannerID, false);
        }
    }

}
