/*
 * Drives the main menu: on load it copies stars, the chosen background and domino design, the
 * sound setting and purchased items from PlayerPrefs into the shared StaticData, then animates the
 * logo and mode buttons in. The new-game, settings and design panels all slide through one
 * coroutine, AnimatingContainer, and their open and close handlers return early while a slide
 * runs. Opening a mode lays out its rule texts and reads that mode's saved game to offer a load
 * button. The design panel spends stars on backgrounds and domino sets and writes the purchases
 * and star count back to PlayerPrefs.
 */
using Facebook.Unity;
using SimpleJSON;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SoomlaTraceback;
using Firebase;
using Firebase.Messaging;
using Firebase.Analytics;
using System.Collections.Generic;

public class MenuManager : MonoBehaviour {

    public RectTransform[] dominoesLogo;
    public RectTransform logoHolder;
    public AnimationCurve logoAC;
    public AnimationCurve smoothInSmoothOut;
    public RectTransform[] gameModeBtns;

    public Sprite[] bgSprites;
    public Color[] bgColors;
    public Image bgImg;

    // NewGame
    public GameObject newGameContainer;
    public RectTransform newGameBody;
    /// <summary>
    /// Set for the whole run of AnimatingContainer, so a second open or close tap during a slide is
    /// ignored instead of starting an overlapping coroutine on the same panel.
    /// </summary>
    bool animatingContainer;
    public Text newGameTitle;
    public Text newGameMainRule;
    public Text newGameBoneyard;
    public Text newGameSpinner;
    public RectTransform newGameTitleRect;
    public RectTransform newGameMainRuleRect;
    public RectTransform newGameBoneyardRect;
    public RectTransform newGameSpinnerRect;
    public RectTransform[] newGameDots;
    public Text newGameLoadSavedGame;
    public Text newGameStartNewGame;
    public Text newGameSavedStats;
    public Text newGameStarted;
    public RectTransform newGameLoadSaveGameBtn;
    public RectTransform newGameStartNewGameBtn;
    public CanvasGroup loadingContainer;
    public Text loadingContainerText;

    Vector2 screenSize;
    /// <summary>
    /// Screen size in canvas units with the width fixed at 600, e.g. a 1080x1920 screen gives 600 x
    /// 1066.7; AnimatingContainer uses its height to push panels off screen.
    /// </summary>
    Vector2 screenSizeUI;

    // Settings
    public GameObject settingsContainer;
    public RectTransform settingsBody;
    public Text settingsTitle;
    public Text settingsSoundText;
    public Text settingsMusicText;
    public Image soundImg;
    public Image musicImg;
    public Sprite hasSoundSprite;
    public Sprite hasNoSoundSprite;
    public Sprite hasMusicSprite;
    public Sprite hasNoMusicSprite;
    public Text settingsBottomTxt;

    // Design
    public Text designBottomTxt;
    public RectTransform bottomBtns;
    public GameObject designContainer;
    public RectTransform designBody;
    public Text designYouCollectedTxt;
    public Text designTipTxt;
    public Text designBgTxt;
    public Text designDominoesTxt;
    public Text designStarCountTxt;
    public Image[] bgBorderImgs;
    public Image[] dominoBorderImgs;
    public Transform[] bgBtns;
    public Transform[] dominoesBtns;
    public Transform bgPricesContainer;
    public Transform dominoesPricesContainer;

    // Unlock
    public GameObject unlockContainer;
    /// <summary>
    /// Remembered by ChangeBackground or ChangeDominoes when they open the unlock popup, and read
    /// by UnlockItem to know which list, price table and item index to charge for.
    /// </summary>
    bool itemToUnlockIsBG;
    int idxItemToUnlock;

    public SoundManager _SM;

    /// <summary>
    /// LoadSavedData must run first because DisplayPrices reads the owned-item lists and
    /// SetThemeAndBackground reads bgIdx that it fills in.
    /// </summary>
    void Awake() {
        LoadSavedData();
        DisplayPrices();
        SetThemeAndBackground();
        newGameContainer.SetActive(false);
        settingsContainer.SetActive(false);
        designContainer.SetActive(false);
        unlockContainer.SetActive(false);

        screenSize = new Vector2(Screen.width, Screen.height);
        screenSizeUI = new Vector2(600, 600 * screenSize.y / screenSize.x);

        // Ad
        if (AdManager.instance != null) {
            AdManager.instance.DestroyBanner();
        }
    }

    /// <summary>
    /// StaticData.bgIdx indexes both bgSprites and bgColors, so both arrays need an entry for every
    /// background index that can be chosen or bought.
    /// </summary>
    void SetThemeAndBackground() {
        bgImg.sprite = bgSprites[StaticData.bgIdx];
        newGameBody.GetComponent<Image>().color = bgColors[StaticData.bgIdx];
        loadingContainer.GetComponent<Image>().sprite = bgSprites[StaticData.bgIdx];
        settingsBody.GetComponent<Image>().color = bgColors[StaticData.bgIdx];
        designBody.GetComponent<Image>().color = bgColors[StaticData.bgIdx];
        // Index 1 of all Images under the unlock popup, inactive ones included, is taken as its
        // panel, so this depends on the popup's hierarchy order.
        unlockContainer.GetComponentsInChildren<Image>(true)[1].color = bgColors[StaticData.bgIdx];
    }

    void LoadSavedData() {
        // StaticData survives scene loads, so when the menu is reopened after a game this returns
        // at once; otherwise the free item 0 and every purchase would be appended to the lists
        // again.
        if (StaticData.gameHasStarted) {
            return;
        }

        StaticData.gameHasStarted = true;
        if (PlayerPrefs.HasKey("stars")) {
            StaticData.stars = PlayerPrefs.GetInt("stars");
        }

        if (PlayerPrefs.HasKey("bgIdx")) {
            StaticData.bgIdx = PlayerPrefs.GetInt("bgIdx");
        }

        if (PlayerPrefs.HasKey("dominoIdx")) {
            StaticData.dominoIdx = PlayerPrefs.GetInt("dominoIdx");
        }

        // Only the presence of the key matters; ToggleSound writes it when sound is turned off and
        // deletes it when turned on.
        if (PlayerPrefs.HasKey("nosound")) {
            StaticData.hasSound = false;
        }

        // Index 0 of both the backgrounds and the domino sets is always owned, which is why it has
        // no price tag in DisplayPrices.
        StaticData.bgAvailables.Add(0);
        StaticData.dominoesAvailables.Add(0);
        // The stored value is an object with optional "backgrounds" and "dominoes" arrays;
        // UnlockItem stores the indices as strings and AsInt turns them back into numbers.
        if (PlayerPrefs.HasKey("purchases")) {
            JSONNode purchases = JSON.Parse(PlayerPrefs.GetString("purchases"));
            if (purchases.IsObject) {
                if (purchases["backgrounds"] != null) {
                    int count = purchases["backgrounds"].Count;
                    for (int i = 0; i < count; i++) {
                        StaticData.bgAvailables.Add(purchases["backgrounds"][i].AsInt);
                    }
                }
                if (purchases["dominoes"] != null) {
                    int count = purchases["dominoes"].Count;
                    for (int i = 0; i < count; i++) {
                        StaticData.dominoesAvailables.Add(purchases["dominoes"][i].AsInt);
                    }
                }
            } else {
                // A stored value that does not parse to an object is dropped, so only the free
                // items stay available and the next purchase starts a fresh object.
                PlayerPrefs.DeleteKey("purchases");
            }
        }
    }

    void Start() {
        newGameLoadSavedGame.text = Language.instance.Get(31);
        newGameStartNewGame.text = Language.instance.Get((int) XMLTag.startNewGame);

        loadingContainerText.text = Language.instance.Get((int) XMLTag.loading);

        designBottomTxt.text = Language.instance.Get((int) XMLTag.design);
        settingsBottomTxt.text = Language.instance.Get(42);

        gameModeBtns[0].GetComponentInChildren<Text>().text = Language.instance.Get(24);
        gameModeBtns[2].GetComponentInChildren<Text>().text = Language.instance.Get(25);
        gameModeBtns[1].GetComponentInChildren<Text>().text = Language.instance.Get(26);

        StartCoroutine(LogoAnimation());
        StartCoroutine(ShowBtnsAnimation());
        if(Analytics.instance != null) {
            Analytics.instance.GA("menu", "", "", 0);
        }
    }

    /// <summary>
    /// Over about five seconds (t grows 0.2 per second) the holder rises from y -20 to 0 while each
    /// logo piece moves from y 0 out to the position it has in the scene.
    /// </summary>
    IEnumerator LogoAnimation() {
        float t = 0;
        // The scene-authored positions are captured before the first frame changes them, so they
        // serve as the targets.
        float[] finalYs = {dominoesLogo[0].anchoredPosition.y, dominoesLogo[1].anchoredPosition.y, dominoesLogo[2].anchoredPosition.y, dominoesLogo[3].anchoredPosition.y};
        while (t < 1) {
            float ac = logoAC.Evaluate(t);
            logoHolder.anchoredPosition = new Vector2(0, -20 + 20 * ac);
            for (int i = 0; i < 4; i++) {
                dominoesLogo[i].anchoredPosition = new Vector2(0, (ac * finalYs[i]));
            }

            t += Time.deltaTime * 0.2f;
            yield return null;
        }

        // t usually ends a little past 1, so the final positions are set exactly after the loop.
        logoHolder.anchoredPosition = new Vector2(0, 0);
        for (int i = 0; i < 4; i++) {
            dominoesLogo[i].anchoredPosition = new Vector2(0, (finalYs[i]));
        }

    }

    /// <summary>
    /// Fades the three mode buttons and the bottom bar in over about 1.7 seconds (t grows 0.6 per
    /// second), sliding them into place along the logo curve.
    /// </summary>
    IEnumerator ShowBtnsAnimation() {
        float t = 0;
        CanvasGroup[] cgs = {gameModeBtns[0].GetComponent<CanvasGroup>(), gameModeBtns[1].GetComponent<CanvasGroup>(), gameModeBtns[2].GetComponent<CanvasGroup>(), bottomBtns.GetComponent<CanvasGroup>()};
        while (t < 1) {
            float ac = logoAC.Evaluate(t);
            for (int i = 0; i < 4; i++) {
                // Alpha follows raw t while positions follow the curve, so fading is linear even
                // when the movement eases.
                cgs[i].alpha = t;
            }
            // Button 0 goes from y 5 to 0, button 2 from -90 to -100 and button 1 from -185 to
            // -200, so the buttons spread apart as they settle.
            gameModeBtns[0].anchoredPosition = new Vector2(0, 5 - 5 * ac);
            gameModeBtns[2].anchoredPosition = new Vector2(0, -90 - 10 * ac);
            gameModeBtns[1].anchoredPosition = new Vector2(0, -185 - 15 * ac);
            bottomBtns.anchoredPosition = new Vector2(0, -30 + 30 * ac);
            t += Time.deltaTime * 0.6f;
            yield return null;
        }

        // The loop covers only the three mode buttons; the bottom bar's alpha is set separately
        // below.
        for (int i = 0; i < 3; i++) {
            cgs[i].alpha = 1;
        }
        gameModeBtns[0].anchoredPosition = new Vector2(0, 0);
        gameModeBtns[2].anchoredPosition = new Vector2(0, -100);
        gameModeBtns[1].anchoredPosition = new Vector2(0, -200);
        cgs[3].alpha = 1;
        bottomBtns.anchoredPosition = new Vector2(0, 0);
    }

    /// <summary>
    /// Called with a game mode value; stores it as the current game type, fills in that mode's rule
    /// texts, sizes the panel to fit, and shows a load button only when a readable save exists for
    /// the mode.
    /// </summary>
    public void OpenNewGameContainer(int mode) {
        if (animatingContainer) {
            return;
        }

        _SM.PlaySound("click");

        StaticData.gameType = mode;
        // The title string index follows the mode, e.g. mode 1 reads entry 25.
        newGameTitle.text = Language.instance.Get(24 + mode);
        if (mode == (int) GameType.Traditional) {
            newGameMainRule.text = Language.instance.Get(27);
            newGameBoneyard.text = Language.instance.Get(38);
            newGameSpinner.text = Language.instance.Get(30);
        } else if(mode == (int) GameType.BlockGame) {
            newGameMainRule.text = Language.instance.Get(27);
            newGameBoneyard.text = Language.instance.Get(29);
            newGameSpinner.text = Language.instance.Get(30);
        } else if (mode == (int) GameType.AllFives) {
            newGameMainRule.text = Language.instance.Get(40);
            newGameBoneyard.text = Language.instance.Get(38);
            newGameSpinner.text = Language.instance.Get(39);
        }

        // Stacks the texts downward from the title with 15 units between each block and a dot
        // marker between rules; e.g. a title at y -20 with height 40 puts the main rule at -75.
        float _spacing = 15;
        float _pos = newGameTitleRect.anchoredPosition.y - newGameTitle.preferredHeight - _spacing;
        newGameMainRuleRect.anchoredPosition = new Vector2(0, _pos);
        _pos -= (newGameMainRule.preferredHeight + _spacing);
        newGameDots[0].anchoredPosition = new Vector2(0, _pos);
        _pos -= _spacing;
        newGameBoneyardRect.anchoredPosition = new Vector2(0, _pos);
        _pos -= (newGameBoneyard.preferredHeight + _spacing);
        newGameDots[1].anchoredPosition = new Vector2(0, _pos);
        _pos -= _spacing;
        newGameSpinnerRect.anchoredPosition = new Vector2(0, _pos);
        _pos -= (newGameSpinner.preferredHeight + _spacing);

        // _pos is now negative and its absolute value is the height used by the texts; adding the
        // start button and a 20 unit margin gives the panel height.
        _pos = Mathf.Abs(_pos) + newGameStartNewGameBtn.sizeDelta.y + 20;

        // One save slot per mode; StartNewGame deletes the same key.
        string key = "savedgame_" + mode;
        bool showLoadBtn = false;

        if (PlayerPrefs.HasKey(key)) {
            showLoadBtn = true;
            try {
                JSONNode savedGame = JSON.Parse(PlayerPrefs.GetString(key));
                if (savedGame.IsObject) {

                    string str = "";
                    if (savedGame["handcount"] != null) {
                        // Each part of the stats line is added only when its fields exist, so a
                        // save without them leaves an empty or partial line.
                        str = Language.instance.Get((int) XMLTag.hand) + " " + savedGame["handcount"].Value + " - ";
                    }
                    if (savedGame["you"] != null && savedGame["opponent"] != null) {
                        str += (Language.instance.Get(33) + " " + savedGame["you"].Value + " / " + savedGame["opponent"].Value + " " + Language.instance.Get(34));
                    }

                    newGameSavedStats.text = str;

                    str = "";
                    if (savedGame["started"] != null) {
                        // The start time must be stored in exactly this format and is compared
                        // with UtcNow, so it is read as a UTC time; a value that fails to parse
                        // throws into the catch below and hides the load button.
                        DateTime started = DateTime.ParseExact(savedGame["started"].Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        DateTime now = DateTime.UtcNow;

                        // Elapsed time is rounded up and shown in the largest unit below the next
                        // threshold: 30 seconds shows 1 minute, 90 minutes shows 2 hours, 25 hours
                        // shows 2 days.
                        int m = Mathf.CeilToInt((float)(now - started).TotalMinutes);
                        if (m < 60) {
                            str = Language.instance.Get(36, "3", m.ToString());
                        } else {
                            int h = Mathf.CeilToInt((float)(now - started).TotalHours);
                            if (h < 24) {
                                str = Language.instance.Get(37, "3", h.ToString());
                            } else {
                                int d = Mathf.CeilToInt((float)(now - started).TotalDays);
                                str = Language.instance.Get(35, "3", d.ToString());
                            }
                        }
                    }
                    newGameStarted.text = str;


                    // LoadSavedGame relies on this text being stored here while the panel is open.
                    StaticData.savedGame = savedGame.ToString();
                } else {
                    showLoadBtn = false;
                }
            } catch {
                // Any parse failure hides the load button, though a stats line already written
                // above stays in its text field.
                showLoadBtn = false;
            }
            
        }

        if (showLoadBtn) {
            // Room for the load button and another 20 unit margin is added only when it is shown.
            _pos += newGameLoadSaveGameBtn.sizeDelta.y + 20;
            newGameLoadSaveGameBtn.gameObject.SetActive(true);
        } else {
            newGameLoadSaveGameBtn.gameObject.SetActive(false);
        }

        newGameBody.sizeDelta = new Vector2(newGameBody.sizeDelta.x, _pos);

        StartCoroutine(AnimatingContainer(true, newGameContainer, newGameBody));
    }

    /// <summary>
    /// Slides body up from below the screen and fades the container's own Image to half alpha when
    /// showing; when hiding it runs the same curve backwards and deactivates the container at the
    /// end.
    /// </summary>
    IEnumerator AnimatingContainer(bool show, GameObject container, RectTransform body) {
        animatingContainer = true;
        Image blackBG = container.GetComponent<Image>();
        Color c = blackBG.color;
        if (show) {
            container.SetActive(true);
        }

        float t = 0;
        // Distance from the rest position to below the screen bottom: the body height plus half
        // the space left around it, e.g. a 500 high body on a 1066.7 high canvas gives 500 +
        // 283.35 = 783.35.
        float h = body.sizeDelta.y + (screenSizeUI.y - body.sizeDelta.y) * 0.5f;
        while (t < 1) {
            float ac;
            if (show) {
                ac = smoothInSmoothOut.Evaluate(t);
            } else {
                ac = smoothInSmoothOut.Evaluate(1 - t);
            }

            body.anchoredPosition = new Vector2(0, -h + (ac * h));
            c.a = ac * 0.5f;
            blackBG.color = c;
            
            // t grows 3 per second, so a slide lasts about a third of a second.
            t += Time.deltaTime * 3;
            yield return null;
        }
        if (!show) {
            container.SetActive(false);
        } else {
            // Shown panels are snapped to their exact rest position and dim level, since the last
            // frame may stop short of the curve's end.
            body.anchoredPosition = new Vector2(0, 0);
            c.a = 0.5f;
            blackBG.color = c;
        }

        animatingContainer = false;
    }

    public void HideNewGameContainer() {
        if (animatingContainer) {
            return;
        }

        _SM.PlaySound("click");
        StartCoroutine(AnimatingContainer(false, newGameContainer, newGameBody));
    }

    /// <summary>
    /// Deletes the current mode's save and resets the game data, so the next scene starts fresh and
    /// the old save cannot be loaded again.
    /// </summary>
    public void StartNewGame() {
        _SM.PlaySound("click");

        StaticData.pleaseLoadMe = false;

        string key = "savedgame_" + StaticData.gameType;
        if (PlayerPrefs.HasKey(key)) {
            PlayerPrefs.DeleteKey(key);
        }

        StaticData.RefreshDataForNewGame();
        StartCoroutine(StartingNewGame());
    }

    /// <summary>
    /// Uses the saved-game text that OpenNewGameContainer put into StaticData.savedGame for the
    /// same mode.
    /// </summary>
    public void LoadSavedGame() {
        _SM.PlaySound("click");
        StaticData.pleaseLoadMe = true;
        StartCoroutine(StartingNewGame());
    }

    /// <summary>
    /// Fades the loading overlay in over about a third of a second, waits 0.2 seconds, shows the
    /// start interstitial if an ad manager exists, then loads scene index 1.
    /// </summary>
    IEnumerator StartingNewGame() {
        float t = 0;
        loadingContainer.gameObject.SetActive(true);
        while (t < 1) {
            loadingContainer.alpha = t;
            t += Time.deltaTime * 3;
            yield return null;
        }
        loadingContainer.alpha = 1;

        yield return new WaitForSeconds(0.2f);

        if (AdManager.instance != null) {
            AdManager.instance.ShowStartInterstitial();
        }

        SceneManager.LoadScene(1);
    }

    // Settings -------------------------

    public void ShowSettings() {
        if (animatingContainer) {
            return;
        }

        _SM.PlaySound("click");
        settingsTitle.text = Language.instance.Get(42);
        settingsSoundText.text = Language.instance.Get((int) XMLTag.glb_sound);
        settingsMusicText.text = Language.instance.Get((int) XMLTag.glb_music);
        if (StaticData.hasSound) {
            soundImg.sprite = hasSoundSprite;
        } else {
            soundImg.sprite = hasNoSoundSprite;
        }
        if (StaticData.hasMusic) {
            musicImg.sprite = hasMusicSprite;
        } else {
            musicImg.sprite = hasNoMusicSprite;
        }

        StartCoroutine(AnimatingContainer(true, settingsContainer, settingsBody));
    }

    public void HideSettings() {
        if (animatingContainer) {
            return;
        }

        _SM.PlaySound("click");
        StartCoroutine(AnimatingContainer(false, settingsContainer, settingsBody));
    }

    /// <summary>
    /// The setting is kept in PlayerPrefs by the presence of "nosound", which LoadSavedData reads
    /// on the next launch.
    /// </summary>
    public void ToggleSound() {
        StaticData.hasSound = !StaticData.hasSound;
        if (StaticData.hasSound) { 
            soundImg.sprite = hasSoundSprite;
            if (PlayerPrefs.HasKey("nosound")) {
                PlayerPrefs.DeleteKey("nosound");
            }
            // The click plays only after sound has just been turned on, so it is heard as
            // confirmation.
            _SM.PlaySound("click");
        } else {
            soundImg.sprite = hasNoSoundSprite;
            PlayerPrefs.SetInt("nosound", 1);
        }
    }
    /// <summary>
    /// Persists through the "nomusic" key, which MusicManager reads in its Awake, and starts or
    /// stops playback at once.
    /// </summary>
    public void ToggleMusic() {
        StaticData.hasMusic = !StaticData.hasMusic;
        if (StaticData.hasMusic) {
            musicImg.sprite = hasMusicSprite;
            if (PlayerPrefs.HasKey("nomusic")) {
                PlayerPrefs.DeleteKey("nomusic");
            }
            if (MusicManager.instance != null) {
                MusicManager.instance.PlayMusic();
            }
        } else {
            musicImg.sprite = hasNoMusicSprite;
            PlayerPrefs.SetInt("nomusic", 1);
            if (MusicManager.instance != null) {
                MusicManager.instance.StopMusic();
            }
        }
    }


    // Design ----------------------

    public void ShowDesignContainer() {
        if (animatingContainer) {
            return;
        }

        _SM.PlaySound("click");

        designYouCollectedTxt.text = Language.instance.Get((int) XMLTag.you_collected);
        designTipTxt.text = Language.instance.Get((int) XMLTag.You_can_use_the_star_to_buy_new_design);
        designBgTxt.text = Language.instance.Get((int) XMLTag.backgrounds);
        designDominoesTxt.text = Language.instance.Get((int) XMLTag.dominoes);

        designStarCountTxt.text = StaticData.stars.ToString();

        SetDesignBtnBorders();

        StartCoroutine(AnimatingContainer(true, designContainer, designBody));
    }

    /// <summary>
    /// Price tag child i belongs to item i + 1 because item 0 is free; a tag is hidden once its
    /// item is owned, so this runs again after each purchase.
    /// </summary>
    void DisplayPrices() {
        int count = bgPricesContainer.childCount;
        for (int i = 0; i < count; i++) {
            bgPricesContainer.GetChild(i).gameObject.SetActive( ! StaticData.bgAvailables.Contains(i + 1));
            bgPricesContainer.GetChild(i).GetComponentInChildren<Text>(true).text = StaticData.bgPrices[i].ToString();
        }

        count = dominoesPricesContainer.childCount;
        for (int i = 0; i < count; i++) {
            dominoesPricesContainer.GetChild(i).gameObject.SetActive( ! StaticData.dominoesAvailables.Contains(i + 1));
            dominoesPricesContainer.GetChild(i).GetComponentInChildren<Text>(true).text = StaticData.dominoesPrices[i].ToString();
        }
    }

    public void HideDesign() {
        if (animatingContainer) {
            return;
        }

        _SM.PlaySound("click");
        StartCoroutine(AnimatingContainer(false, designContainer, designBody));
    }

    /// <summary>
    /// The bgPrices lookup uses idx - 1, matching the tag layout in DisplayPrices; idx 0 is always
    /// owned and so never reaches that branch.
    /// </summary>
    public void ChangeBackground(int idx) {
        // if he owned it -> set it as active
        // if he does not -> show unlock page
        if (StaticData.bgAvailables.Contains(idx)) {
            _SM.PlaySound("hint");
            StaticData.bgIdx = idx;
            SetThemeAndBackground();
            PlayerPrefs.SetInt("bgIdx", idx);

            SetDesignBtnBorders();
        } else {
            itemToUnlockIsBG = true;
            idxItemToUnlock = idx;
            unlockContainer.SetActive(true);
            unlockContainer.GetComponentsInChildren<Text>(true)[0].text = Language.instance.Get((int) XMLTag.unlock_this_background);
            // Text 0 of the popup is the title, text 1 the not-enough-stars message and text 2 the
            // price; the parent of the message or of the price is turned on depending on whether
            // the stars cover the cost.
            if (StaticData.bgPrices[idx - 1] > StaticData.stars) {
                _SM.PlaySound("cash");
                unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(true);
                unlockContainer.GetComponentsInChildren<Text>(true)[1].text = Language.instance.Get((int) XMLTag.not_enough_collected_stars);
                unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(false);
            } else {
                _SM.PlaySound("locked");
                unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(false);
                unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(true);
                unlockContainer.GetComponentsInChildren<Text>(true)[2].text = StaticData.bgPrices[idx - 1].ToString();
            }
        }
    }

    public void ChangeDominoes(int idx) {
        if (StaticData.dominoesAvailables.Contains(idx)) {
            StaticData.dominoIdx = idx;
            PlayerPrefs.SetInt("dominoIdx", idx);

            SetDesignBtnBorders();
            _SM.PlaySound("hint");
        } else {
            itemToUnlockIsBG = false;
            idxItemToUnlock = idx;
            unlockContainer.SetActive(true);
            unlockContainer.GetComponentsInChildren<Text>(true)[0].text = Language.instance.Get((int) XMLTag.unlock_this_background);
            if (StaticData.dominoesPrices[idx - 1] > StaticData.stars) {
                _SM.PlaySound("cash");
                unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(true);
                unlockContainer.GetComponentsInChildren<Text>(true)[1].text = Language.instance.Get((int) XMLTag.not_enough_collected_stars);
                unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(false);
            } else {
                _SM.PlaySound("locked");
                unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(false);
                unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(true);
                unlockContainer.GetComponentsInChildren<Text>(true)[2].text = StaticData.dominoesPrices[idx - 1].ToString();
            }
        }
    }

    public void HideUnlockContainer() {
        _SM.PlaySound("click");
        unlockContainer.SetActive(false);
    }

    /// <summary>
    /// Reads the stored purchase object or starts an empty one, appends the chosen index to the
    /// right array, subtracts its price, and then selects the item through ChangeBackground or
    /// ChangeDominoes, which now find it owned.
    /// </summary>
    public void UnlockItem() {
        JSONNode purchases = JSON.Parse("{}");
        if (PlayerPrefs.HasKey("purchases")) {
            purchases = JSON.Parse(PlayerPrefs.GetString("purchases"));
        }
        if (itemToUnlockIsBG) {
            if (purchases["backgrounds"] == null) {
                purchases["backgrounds"] = new JSONArray();
            }
            // Index -1 appends to the SimpleJSON array, stored as a string and read back by AsInt
            // in LoadSavedData.
            purchases["backgrounds"][-1] = idxItemToUnlock.ToString();

            StaticData.stars -= StaticData.bgPrices[idxItemToUnlock - 1];
            StaticData.bgAvailables.Add(idxItemToUnlock);
            HideUnlockContainer();
            // The item was just added to bgAvailables, so this takes the owned branch: it applies
            // the background, saves bgIdx and updates the borders.
            ChangeBackground(idxItemToUnlock);
        } else {
            if (purchases["dominoes"] == null) {
                purchases["dominoes"] = new JSONArray();
            }
            purchases["dominoes"][-1] = idxItemToUnlock.ToString();

            StaticData.stars -= StaticData.dominoesPrices[idxItemToUnlock - 1];
            StaticData.dominoesAvailables.Add(idxItemToUnlock);
            HideUnlockContainer();
            ChangeDominoes(idxItemToUnlock);
        }

        PlayerPrefs.SetString("purchases", purchases.ToString());
        // Stars are clamped at 0 before being shown and saved, so the stored count never goes
        // negative.
        if (StaticData.stars < 0) {
            StaticData.stars = 0;
        }
        designStarCountTxt.text = StaticData.stars.ToString();
        PlayerPrefs.SetInt("stars", StaticData.stars);

        DisplayPrices();
    }

    /// <summary>
    /// Loops over a fixed six buttons per row, so each border and button array needs at least six
    /// entries; the selected item gets a white border and the rest take the current theme colour.
    /// </summary>
    void SetDesignBtnBorders() {
        for (int i = 0; i < 6; i++) {
            if (i == StaticData.bgIdx) {
                bgBorderImgs[i].color = Color.white;
                // Moving the selected button to the end of its parent draws it above its
                // neighbours.
                bgBtns[i].SetAsLastSibling();
            } else {
                bgBorderImgs[i].color = bgColors[StaticData.bgIdx];
            }
            if (i == StaticData.dominoIdx) {
                dominoBorderImgs[i].color = Color.white;
                dominoesBtns[i].SetAsLastSibling();
            } else {
                dominoBorderImgs[i].color = bgColors[StaticData.bgIdx];
            }
        }
    }
}
