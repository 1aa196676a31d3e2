/*
 * Collects install, device and attribution data, registers the player with a remote audience
 * service, and runs the GDPR consent screen, retention events and push-token upload. Awake builds
 * a user-agent string through an Android plugin, records the install date, restores any stored
 * audience id and asks for the advertising id. That request's callback starts RegisterUser, whose
 * network call waits until Start's Facebook deferred-link check has finished. AdManager calls
 * CheckGDPR once its SDK is ready, and calls RegisterFCM and InitializePlugins on each end-game
 * request. State that must survive runs is kept in PlayerPrefs keys such as install_date,
 * audienceid, firebase_uid_set and gdprconsent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Firebase.Analytics;
using Firebase.Messaging;
using System.Globalization;
using Facebook.Unity;
using UnityEngine.UI;
using UnityEngine.Events;

public class Analytics : MonoBehaviour {
    /// <summary>
    /// Set by the first Awake. A later duplicate destroys its own GameObject and skips all setup.
    /// </summary>
    public static Analytics instance;

	public static Analytics Instance { get { return instance; } }

	/// <summary>
	/// Filled lazily by GA, either with an existing GoogleAnalyticsV4 instance or with a copy of
	/// ga_Prefab.
	/// </summary>
	[HideInInspector]
	public GoogleAnalyticsV4 googleAnalytics;
	public GoogleAnalyticsV4 ga_Prefab;

    /// <summary>
    /// Together with applovinInitiated, this makes InitializePlugins act in two stages over
    /// successive calls.
    /// </summary>
    bool pluginInitiated;

    string last_clicked_placement = "";
    float last_time_clicked = -180f;

    bool uploadingData;

    private string game;

    private bool applovinInitiated;

    /// <summary>
    /// Format: identifier/version (Android os; locale; device; build). It is URL-escaped wherever
    /// it is sent.
    /// </summary>
    private string adwords_user_agent;

    private string idfa = "0000-00000-00000-00000";

    /// <summary>
    /// True when the platform reports tracking as disabled; it is sent as "1" or "0".
    /// </summary>
    private bool idfa_limitad;

    /// <summary>
    /// Public, because AdManager reads it to skip interstitial requests in the first session.
    /// </summary>
    public bool firstOpenEver;

    /// <summary>
    /// Empty until restored from PlayerPrefs or returned by registration. RegisterFCM does nothing
    /// while it is empty.
    /// </summary>
    private string audienceid = "";

    public GameObject GDPRcanvasPrefab;
    /// <summary>
    /// The live consent screen, kept so AcceptGDPRConsent can destroy it.
    /// </summary>
    private GameObject GDPRcanvas;

    /// <summary>
    /// Keeps the token subscription to a single one per run.
    /// </summary>
    private bool fcm_requested;

    [HideInInspector]
    public bool isMalay;

    void Awake()
    {
        //ensure we only have one instance of this game object in scene
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            // The plugin's values must be appended before the Malay check and the registration
            // calls, since both read this string.
            adwords_user_agent =
                    Application.identifier + "/" + Application.version;

            androidInfos = new AndroidJavaClass("games.loop.androidinfos.GetAndroidInfos");
            adwords_user_agent = (adwords_user_agent + " (Android "
                    + (androidInfos.CallStatic<string>("os_version")) + "; "
                    + (androidInfos.CallStatic<string>("locale")) + "; "
                    + (androidInfos.CallStatic<string>("device")) + "; "
                    + (androidInfos.CallStatic<string>("build")) + ")");

            // The "; " on both sides matches only the locale field. For example, a locale of ms_MY
            // produces "; ms_MY;" and sets the flag.
            if (adwords_user_agent.Contains("; ms_BN;") || adwords_user_agent.Contains("; ms_MY;") || adwords_user_agent.Contains("; ms_SG;"))
            {
                isMalay = true;
            }
            else
            {
                isMalay = false;
            }

            instance = this;

            // Takes the third dot-separated part of the identifier, lowercased; "a.b.Dominoes"
            // gives "dominoes". The identifier must have at least three parts.
            game = Application.identifier.Split('.')[2].ToLower();

            // Reset here so that only SetInstallDate, on the line after, can set it, and only when
            // no install date is stored yet.
            firstOpenEver = false;

            SetInstallDate();

            SetGDPRLanguage();
            
            //restore stored audienceid
            if (PlayerPrefs.HasKey("audienceid"))
            {
                // Restored before the advertising-id callback can fire, so RegisterUser sees the
                // stored id and skips registration.
                audienceid = PlayerPrefs.GetString("audienceid");
            }

            //get IDFA on iOS and AAID on Android 
            bool idfacalls = Application.RequestAdvertisingIdentifierAsync(
                delegate (string advertisingId, bool trackingEnabled, string error)
                {
                    // Both values are filled before RegisterUser runs, because SetLoopData and the
                    // registration URL include them.
                    idfa = advertisingId;
                    idfa_limitad = !trackingEnabled;

                    RegisterUser();
                }
            );

            // When the advertising-id request is not supported, registration goes ahead with the
            // default id values.
            if (!idfacalls) RegisterUser();

            InitiateSoomla();

            DontDestroyOnLoad(gameObject);
        }
    }

    void InitiateSoomla()
    {
        Soomla.Traceback.SoomlaTraceback.Initialize(
            "YOUR_SOOMLA_TRACEBACK_APP_KEY"
        );

    }

    /// <summary>
    /// The date is stored as yyyy-MM-dd in UTC and written only once, so it keeps the first launch
    /// date. SetRetentionInfo parses it back using the same format.
    /// </summary>
    void SetInstallDate()
    {
        string now = System.DateTime.UtcNow.ToString("yyyy-MM-dd");

        if (!PlayerPrefs.HasKey("install_date"))
        {
            //not set, so this is first open ever
            PlayerPrefs.SetString("install_date", now);
            firstOpenEver = true;
        }
    }

    /// <summary>
    /// The Facebook init callback starts the deferred-link check. RegisteringUser waits until that
    /// check completes.
    /// </summary>
    void Start()
    {
        // Initialize the Facebook Unity SDK
        FB.Init(delegate ()
        {
            // Signal an app activation
            FB.ActivateApp();

            FB.Mobile.FetchDeferredAppLinkData(DeepLinkCallback);

        });


        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);

        // Sets the Firebase user id once for an audience id that was restored from storage;
        // ProcessResult sets the same flag for new ids.
        if (!PlayerPrefs.HasKey("firebase_uid_set") && PlayerPrefs.HasKey("audienceid"))
        {
            FirebaseAnalytics.SetUserId(audienceid);
            PlayerPrefs.SetInt("firebase_uid_set", 1); //prevent future calls if we already got audience id
        }
    }

    private bool hasCheckedFBDeferredLink;
    /// <summary>
    /// Filled by DeepLinkCallback and sent along with the registration request.
    /// </summary>
    private bool isFBinstall;
    private string fb_deferred_link = "";

    /// <summary>
    /// Parses Facebook's raw deferred-link result. When a target_url is present, the install is
    /// marked as coming from Facebook and a Firebase event records the link.
    /// </summary>
    void DeepLinkCallback(IAppLinkResult result)
    {
        JSONNode jsoNode = JSON.Parse(result.RawResult);

        if (jsoNode != null && !jsoNode.IsNull && jsoNode.IsObject)
        {
            // see if this app was installed because of Facebook's deferred deep link feature
            if (jsoNode["target_url"] != null)
            {
                isFBinstall = true;

                // Only the prefix's length is used: Substring drops that many leading characters
                // without checking that they match.
                string remove = "sampleapp://apitrack?id=";

                try
                {
                    //remove the link prefix and just save the following characters
                    fb_deferred_link = WWW.EscapeURL(jsoNode["target_url"].Value.Substring(remove.Length));
                }
                catch (System.Exception e)
                {
                    // When the URL is shorter than the prefix, Substring throws and the whole URL
                    // is escaped instead.
                    fb_deferred_link = WWW.EscapeURL(jsoNode["target_url"].Value);
                }

                FirebaseAnalytics.LogEvent("FB_install", fb_deferred_link, 0d);
            }

        }
        // Set even when the result has no link or cannot be parsed, so RegisteringUser always
        // stops waiting once the callback has run.
        hasCheckedFBDeferredLink = true;
    }

    /// <summary>
    /// Java helper class created in Awake; it supplies the device fields and receives SetLoopData.
    /// </summary>
    private AndroidJavaClass androidInfos;

    /// <summary>
    /// A stored audience id means the user is already registered, so its data goes straight to the
    /// Android plugin. Otherwise a registration request starts.
    /// </summary>
    void RegisterUser()
    {
        if(PlayerPrefs.HasKey("audienceid"))
        {
            SetLoopData();
            return;
        }

        StartCoroutine(RegisteringUser());
    }

    /// <summary>
    /// Passes the audience id, game, version, escaped user agent, advertising id and the limit flag
    /// as "1" or "0" to the Java side.
    /// </summary>
    void SetLoopData()
    {
        androidInfos.CallStatic("SetLoopData", audienceid, game, Application.version, WWW.EscapeURL(adwords_user_agent), idfa, (idfa_limitad ? "1" : "0"));
    }

    IEnumerator RegisteringUser()
    {

        // Checks again every frame until DeepLinkCallback has set the flag.
        while(!hasCheckedFBDeferredLink)
        {
            yield return null;
        }

        string link = "https://track.studio.example/audience/newuser.php" +
                       "?g=" + game + "&v=" + Application.version + "&idfa=" + idfa + "&l=" + (idfa_limitad ? "1" : "0") +
                       "&ua=" + WWW.EscapeURL(adwords_user_agent) +
                "&fb=" + (isFBinstall ? "1": "0") + "&fblink=" + fb_deferred_link;

        WWW www = new WWW(link);

        yield return www;

        // An error or an empty body schedules the whole of RegisterUser again after 20 seconds. If
        // an id has been stored by then, the retry only calls SetLoopData.
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            ProcessResult(www.text);
        }
        else
        {
            Invoke("RegisterUser", 20);
        }

    }

    /// <summary>
    /// Accepts only a JSON object. An id is stored, sent to the plugin and set as the Firebase user
    /// id; a cc value is stored as audiencecc.
    /// </summary>
    void ProcessResult(string str)
    {
        JSONNode jsoNode = JSON.Parse(str);

        if (jsoNode == null || jsoNode.IsNull || !jsoNode.IsObject)
        {
            return;
        }

        if(jsoNode["id"] != null)
        {
            audienceid = jsoNode["id"].Value;
            PlayerPrefs.SetString("audienceid", audienceid);

            SetLoopData();

            FirebaseAnalytics.SetUserId(audienceid);

            PlayerPrefs.SetInt("firebase_uid_set", 1);
        }

        if(jsoNode["cc"] != null)
        {
            PlayerPrefs.SetString("audiencecc", jsoNode["cc"].Value);
        }

    }

    /// <summary>
    /// The five text tables, this one and the four after it, each have the same 14 keys. These are
    /// exactly the codes SetGDPRLanguage can assign, so the lookups in ShowGDPRConsent always find
    /// a key.
    /// </summary>
    public Dictionary<string, string> welcome =
                    new Dictionary<string, string>{
            {"EN","Welcome!"},
            {"FR","Bienvenue!"},
            {"DE","Herzlich willkommen!"},
            {"ES","¡Bienvenido!"},
            {"IT","Benvenuto!"},
            {"NL","Welkom!"},
            {"PT","Bem vinda!"},
            {"PL","Witamy!"},
            {"GR","Καλώς ορίσατε!"},
            {"HU","Üdvözöljük!"},
            {"BG","Добре дошли!"},
            {"RO","Bine ati venit!"},
            {"CZ","Vítejte!"},
            {"CR","Dobrodošli!"}
        };

    public Dictionary<string, string> tocontinueplaying =
            new Dictionary<string, string>{
            {"EN","To continue playing, you need to confirm that you agree to our Terms of Service and have read our Privacy Policy"},
            {"FR","Pour continuer à jouer, vous devez confirmer que vous acceptez nos conditions d'utilisation et que vous avez lu notre politique de confidentialité"},
            {"DE","Um weiter spielen zu können, müssen Sie bestätigen, dass Sie unseren Nutzungsbedingungen zustimmen und unsere Datenschutzrichtlinie gelesen haben"},
            {"ES","Para continuar jugando, debe confirmar que acepta nuestros Términos de Servicio y que ha leído nuestra Política de Privacidad."},
            {"IT","Per continuare a giocare, è necessario confermare l'accettazione dei nostri Termini di servizio e aver letto la nostra Informativa sulla privacy"},
            {"NL","Om door te spelen, moet je bevestigen dat je akkoord gaat met onze Servicevoorwaarden en ons Privacybeleid hebt gelezen"},
            {"PT","Para continuar jogando, você precisa confirmar que concorda com nossos Termos de Serviço e leu nossa Política de Privacidade."},
            {"PL","Aby kontynuować grę, musisz potwierdzić, że akceptujesz nasze Warunki korzystania z usługi i zapoznasz się z naszą Polityką prywatności"},
            {"GR","Για να συνεχίσετε να παίζετε, πρέπει να επιβεβαιώσετε ότι συμφωνείτε με τους Όρους Παροχής Υπηρεσιών και να διαβάσετε την Πολιτική Προστασίας Προσωπικών Δεδομένων"},
            {"HU","A játék folytatásához meg kell erősítenie, hogy elfogadja az Általános Szerződési Feltételeinket, és elolvasta adatvédelmi szabályzatunkat"},
            {"BG","За да продължите да играете, трябва да потвърдите, че сте съгласни с Общите ни условия и сте прочели нашата Декларация за поверителност"},
            {"RO","Pentru a continua să jucați, trebuie să confirmați că sunteți de acord cu Termenii și condițiile și că ați citit Politica noastră de confidențialitate"},
            {"CZ","Chcete-li pokračovat v přehrávání, musíte potvrdit souhlas s našimi smluvními podmínkami a přečíst si naše zásady ochrany osobních údajů"},
            {"CR","Da biste nastavili reprodukciju, morate potvrditi prihvaćanje naših Uvjeta pružanja usluge i pročitajte naše Pravila o privatnosti"}
        };

    public Dictionary<string, string> accept =
        new Dictionary<string, string>{
            {"EN","Accept"},
            {"FR","Accepter"},
            {"DE","Akzeptieren"},
            {"ES","Aceptar"},
            {"IT","Accetta"},
            {"NL","Accepteren"},
            {"PT","Aceitar"},
            {"PL","Akceptuj"},
            {"GR","Αποδοχή"},
            {"HU","Elfogadás"},
            {"BG","Приемане"},
            {"RO","Acceptați"},
            {"CZ","Přijmout"},
            {"CR","Prihvati"}
        };

    public Dictionary<string, string> termsofservice =
            new Dictionary<string, string>{
            {"EN","Terms of Service"},
            {"FR","Conditions d'utilisation"},
            {"DE","Nutzungsbedingungen"},
            {"ES","Términos de servicio"},
            {"IT","Termini di servizio"},
            {"NL","Servicevoorwaarden"},
            {"PT","Termos de serviço"},
            {"PL","Warunki usługi"},
            {"GR","Όροι χρήσης"},
            {"HU","Szolgáltatás feltételei"},
            {"BG","Условия за ползване"},
            {"RO","Termenii serviciului"},
            {"CZ","Smluvní podmínky"},
            {"CR","Uvjeti pružanja usluge"}
        };

    public Dictionary<string, string> privacypolicy =
            new Dictionary<string, string>{
            {"EN","Privacy Policy"},
            {"FR","Politique de confidentialité"},
            {"DE","Datenschutz-Bestimmungen"},
            {"ES","Política de privacidad"},
            {"IT","Politica sulla riservatezza"},
            {"NL","Privacybeleid"},
            {"PT","Política de Privacidade"},
            {"PL","Polityka prywatności"},
            {"GR","Πολιτική Απορρήτου"},
            {"HU","Adatvédelmi irányelvek"},
            {"BG","Правила за поверителност"},
            {"RO","Politica de confidentialitate"},
            {"CZ","Zásady ochrany osobních údajů"},
            {"CR","Pravila o privatnosti"}
        };

    /// <summary>
    /// Set in Awake from the system language; it stays EN for any language not mapped.
    /// </summary>
    private string GDPR_language = "EN";

    /// <summary>
    /// Stops if MoPub says no dialog is needed or consent is already given. Consent stored from an
    /// earlier run is re-granted to MoPub; otherwise the consent screen is shown.
    /// </summary>
    public void CheckGDPR()
    {
        if (!MoPubAndroid.ShouldShowConsentDialog) return;

        if (MoPubAndroid.CurrentConsentStatus == MoPubBase.Consent.Status.Consented) return;

        if (PlayerPrefs.HasKey("gdprconsent") && (PlayerPrefs.GetInt("gdprconsent") == 1))
        {
            MoPubAndroid.PartnerApi.GrantConsent();
            return;
        }

        //show prompt to accept policies
        ShowGDPRConsent();
    }

    void SetGDPRLanguage()
    {
        GDPR_language = "EN";

        if (Application.systemLanguage == SystemLanguage.French)
        {
            GDPR_language = "FR";
        }
        else if (Application.systemLanguage == SystemLanguage.German)
        {
            GDPR_language = "DE";
        }
        else if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            GDPR_language = "ES";
        }
        else if (Application.systemLanguage == SystemLanguage.Italian)
        {
            GDPR_language = "IT";
        }
        else if (Application.systemLanguage == SystemLanguage.Dutch)
        {
            GDPR_language = "NL";
        }
        else if (Application.systemLanguage == SystemLanguage.Portuguese)
        {
            GDPR_language = "PT";
        }
        else if (Application.systemLanguage == SystemLanguage.Polish)
        {
            GDPR_language = "PL";
        }
        else if (Application.systemLanguage == SystemLanguage.Greek)
        {
            GDPR_language = "GR";
        }
        else if (Application.systemLanguage == SystemLanguage.Hungarian)
        {
            GDPR_language = "HU";
        }
        else if (Application.systemLanguage == SystemLanguage.Bulgarian)
        {
            GDPR_language = "BG";
        }
        else if (Application.systemLanguage == SystemLanguage.Romanian)
        {
            GDPR_language = "RO";
        }
        else if (Application.systemLanguage == SystemLanguage.Czech)
        {
            GDPR_language = "CZ";
        }
        else if (Application.systemLanguage == SystemLanguage.SerboCroatian)
        {
            GDPR_language = "CR";
        }
    }

    /// <summary>
    /// Depends on the prefab's child order: the first five Text components get welcome, message,
    /// terms, privacy and accept, and the first three Buttons open terms, open privacy and accept.
    /// Inactive children are included.
    /// </summary>
    void ShowGDPRConsent()
    {
        GDPRcanvas = Instantiate(GDPRcanvasPrefab);
        Text[] textComps = GDPRcanvas.GetComponentsInChildren<Text>(true);

        textComps[0].text = welcome[GDPR_language];
        textComps[1].text = tocontinueplaying[GDPR_language];
        textComps[2].text = termsofservice[GDPR_language];
        textComps[3].text = privacypolicy[GDPR_language];
        textComps[4].text = accept[GDPR_language];

        // For Greek, Bulgarian and Romanian, the five texts switch to the built-in Arial font.
        if (instance.GDPR_language == "GR" || instance.GDPR_language == "BG" || instance.GDPR_language == "RO" )
        {
            for(int i = 0; i < 5; i++)
            {
                textComps[i].font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
        }

        Button[] buttonComps = GDPRcanvas.GetComponentsInChildren<Button>(true);
        buttonComps[0].GetComponentInChildren<Button>().onClick.AddListener(() => VisitEula());
        buttonComps[1].GetComponentInChildren<Button>().onClick.AddListener(() => VisitPrivacyPolicy());
        buttonComps[2].GetComponentInChildren<Button>().onClick.AddListener(() => AcceptGDPRConsent());
    }

    public void VisitPrivacyPolicy()
    {
        Application.OpenURL("https://www.studio.example/privacy.php");
    }

    public void VisitEula()
    {
        Application.OpenURL("https://www.studio.example/eula.php");
    }


    /// <summary>
    /// The stored flag lets CheckGDPR grant consent in later runs without showing the screen again.
    /// </summary>
    public void AcceptGDPRConsent()
    {
        Destroy(GDPRcanvas);
        PlayerPrefs.SetInt("gdprconsent", 1);
        MoPubAndroid.PartnerApi.GrantConsent();
    }

    /// <summary>
    /// Acts at most once per run, only after an audience id exists and at least 20 s have passed
    /// since startup. Later token events then upload the token.
    /// </summary>
    public void RegisterFCM()
    {
        if (string.IsNullOrEmpty(audienceid)) return;

        if (fcm_requested) return;

        //prevents from sending requests each time player restarts the game.
        if (Time.realtimeSinceStartup < 20.0f) return;

        fcm_requested = true;

        FirebaseMessaging.TokenReceived += OnTokenReceived;
    }

    void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        StartCoroutine(SendFCMToken(token.Token));
    }

    IEnumerator SendFCMToken(string token)
    {
        // The local UTC offset in whole hours: 120 minutes gives "2". Offsets that are not whole
        // hours are rounded.
        TimeSpan localZone = DateTime.Now - DateTime.UtcNow;
        string tz = Mathf.RoundToInt((float)localZone.TotalMinutes / 60).ToString();

        string lang = "EN";

        // Maps the game's stored language name to a two-letter code; a missing or unmatched name
        // stays EN.
        if (PlayerPrefs.HasKey("language"))
        {
            string ll = PlayerPrefs.GetString("language");

            if (ll == "Spanish") lang = "ES";
            else if(ll == "Italian") lang = "IT";
            else if(ll == "French") lang = "FR";
            else if (ll == "German") lang = "DE";
            else if (ll == "Japanese") lang = "JP";
            else if (ll == "Korean") lang = "KR";
            else if (ll == "Russian") lang = "RU";
            else if (ll == "ChineseSimplified" || ll == "ChineseTraditional") lang = "CN";
            else if (ll == "Portuguese") lang = "PT";
            else if (ll == "Arabic") lang = "AR";
            else if (ll == "Hungarian") lang = "HU";
            else if (ll == "Polish") lang = "PL";
            else if (ll == "Bulgarian") lang = "BG";
            else if (ll == "Romanian") lang = "RO";
            else if (ll == "Czech") lang = "CZ";
            else if (ll == "Greek") lang = "GR";
            else if (ll == "Turkish") lang = "TR";
            else if (ll == "Malay") lang = "MY";
            else if (ll == "Thai") lang = "TH";
            else if (ll == "Indonesian") lang = "ID";
        }

        string link = "https://track.studio.example/audience/fcm.php" +
                       "?t=" + token + "&tz=" + tz + "&l=" + lang + "&u=" + audienceid;

        WWW www = new WWW(link);

        // The response is not read, so a failed upload is not retried.
        yield return www;
    }

    /// <summary>
    /// The first call records retention events, the second starts AppLovin, and any later calls do
    /// nothing.
    /// </summary>
    public void InitializePlugins()
    {
        if (pluginInitiated)
        {
            if (!applovinInitiated)
            {
                applovinInitiated = true;
                AppLovin.InitializeSdk();
            }
            return;
        }

        pluginInitiated = true;

        SetRetentionInfo();
    }

    private void SetRetentionInfo()
    {
        // Skipped in the first session, since the stored install date is today.
        if (firstOpenEver || !PlayerPrefs.HasKey("install_date")) return;

        DateTime install_date = DateTime.ParseExact(PlayerPrefs.GetString("install_date"),
                                                     "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

        // Logs D3 to D7 for each day count already reached, each key only once. Five days after
        // install, D3, D4 and D5 are sent; D6 and D7 follow on later runs.
        for (int i = 3; i < 8; i++)
        {
            if ((DateTime.Now - install_date).TotalDays >= i)
            {
                string key = "D" + i.ToString();

                //send only once
                if (!PlayerPrefs.HasKey(key))
                {
                    PlayerPrefs.SetInt(key, 0);
                    FirebaseAnalytics.LogEvent(key, "reached", 0d);
                }
            }
        }
    }

    private int domino_ga_limit;

    public void GA(string page, string category = "", string action = "", int amount = 0)
    {
        // Only calls 1, 21, 41 and so on reach Google Analytics, because the counter must give a
        // remainder of 1 when divided by 20.
        domino_ga_limit++;

        if (domino_ga_limit % 20 != 1) return;

        googleAnalytics = GoogleAnalyticsV4.getInstance(); //will return null if not found
        if (googleAnalytics == null)
        {
            // The prefab's bundleVersion is set before it is copied, so the new instance reports
            // the app version.
            ga_Prefab.bundleVersion = Application.version;

            googleAnalytics = Instantiate(
                                    ga_Prefab,
                                    Vector3.zero,
                                    Quaternion.identity
            );
        }

        // With no category the call logs a screen view of page; otherwise it logs an event with
        // page as the event's first field.
        if (category == "")
        {
            googleAnalytics.LogScreen(page);
        }
        else
        {
            googleAnalytics.LogEvent(page, category, action, amount);
        }
    }

}
