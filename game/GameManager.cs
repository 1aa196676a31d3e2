using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using SimpleJSON;

public class GameManager : MonoBehaviour
{
	public GameObject dominoPrefab;
	public GameObject dominoUIPrefab;
	public GameObject faceUpDominoUIPrefab;
	public GameObject lineDominoUIPrefab;
	public GameObject shadowDominoPrefab;
	public Transform board;
	/// <summary>
	/// Indexed as dominoIdx * 7 + value, so each design holds seven face sprites for the values 0
	/// to 6; with dominoIdx 2 a five uses entry 19.
	/// </summary>
	public Sprite[] faceSprites;
	/// <summary>
	/// One tile body sprite per design, indexed by StaticData.dominoIdx.
	/// </summary>
	public Sprite[] dominoesSprites;
	public Transform cam;
	public Canvas mainCanvas;
	public Transform mainPlayerHand;
	public Transform topOpponentHand;
	public Transform leftOpponentHand;
	public Transform rightOpponentHand;
	public Transform boneYard;
	public Transform handsParent;
	public Transform topPartTransform;
	
	/// <summary>
	/// Grandparent of the player's hand row. SetUISizes sizes it as the bottom hand area, and a
	/// dragged tile is reparented here so it can leave the row.
	/// </summary>
	private Transform mainPlayerHandParent;
	public RectTransform boneYardContainer;
	/// <summary>
	/// One entry per seat. Seat 0 is the touch player; in scoring, seats 0 and 1 count for your
	/// side and seats 2 and 3 for the opponent side.
	/// </summary>
	PlayerManager[] players;
	/// <summary>
	/// Board objects indexed by tile id 0 to 27, created once per scene by InstantiateDominoes.
	/// </summary>
	DominoManager[] dominoManagers;
	/// <summary>
	/// Ids of the tiles on the board in the order they were laid, with index 0 the first tile.
	/// LayDominoesOnBoard depends on this order because each tile is placed relative to a tile laid
	/// before it.
	/// </summary>
	List<int> layed_ids = new List<int>();
	/// <summary>
	/// Ids not yet dealt, drawn or laid. It starts with all 28, and InstantiateBoneyard shuffles it
	/// in place.
	/// </summary>
	List<int> boneyardDominoes = new List<int>();
	/// <summary>
	/// Counts tiles laid onto another tile. The first tile does not raise it, so a value above zero
	/// means at least two tiles are on the board; it also sets each new tile's sorting order.
	/// </summary>
	int layed_increment_id = 0;
	/// <summary>
	/// Span limits, in grid cells, that adjustVec uses to decide when a line of tiles must turn.
	/// </summary>
	int maxX = 0, maxY = 0;
	/// <summary>
	/// Bounding box of the grid cells used so far. Both corners restart at the origin, so min_point
	/// never rises above zero and max_point never drops below it.
	/// </summary>
	Vector2Int min_point = new Vector2Int (0, 0);
	Vector2Int max_point = new Vector2Int (0, 0);
	/// <summary>
	/// Maps a tile id to its UI image while the tile sits in a hand or the boneyard. Entries remain
	/// after a laid tile's image is destroyed.
	/// </summary>
	Dictionary<int, RectTransform> dominosUIRects = new Dictionary<int, RectTransform> ();
	public Transform groundTrans;
	/// <summary>
	/// When spinners are allowed, the first double laid becomes the spinner, and spinnerPosed then
	/// stops any later double from being marked.
	/// </summary>
	bool gameHasSpinner = true, spinnerPosed = false;
	bool gameHasBoneyard = true;
	/// <summary>
	/// Tiles dealt to each seat; SetRules lowers it to 5 when there are more than two players.
	/// </summary>
	int startDominoCount = 7;
	/// <summary>
	/// gamePaused and handEnded stop Update from reading touches. handEnded and gameEnded both stop
	/// SetUISizes, and gameEnded alone stops SaveGame.
	/// </summary>
	bool gamePaused = false, handEnded = false, gameEnded = false;
	/// <summary>
	/// Touch state for the first finger: fingerDown is true only on the frame a touch begins,
	/// fingerIsDown while it is held, and fingerUp only on the frame it is released.
	/// </summary>
	bool fingerUp, fingerIsDown, fingerDown;
	/// <summary>
	/// True while seat 0 must draw from the boneyard; Update then handles only taps on boneyard
	/// tiles.
	/// </summary>
	bool onBoneYard = false;
	RectTransform touchedDomino;
	DominoManagerUI touchedDM;
	Vector2 touchPosition;
	/// <summary>
	/// Realtime at which the current tile was picked up. It drives the 0.1 s glide under the finger
	/// and the 0.3 s quick-tap rule on release.
	/// </summary>
	float tTouch;
	float screenRatio;
	float boardRatio;
	float boardHeightUI;
	float paddingDownUI;
	/// <summary>
	/// Vertical offset, in UI units, of the board area's centre from the screen centre. It is only
	/// set with two players and otherwise stays zero.
	/// </summary>
	float centerBoardFromCenterScreenUI;
	/// <summary>
	/// UI height below which a dragged tile counts as still over the hand: no target is chosen and
	/// it is not dropped.
	/// </summary>
	float minValidDropY;
	float widthDominoMainPlayerUI = 75, widthDominoOpponentsUI = 50;
	/// <summary>
	/// Seat whose turn it is; Update ignores touches unless this is 0.
	/// </summary>
	int playerTurn;
	
	List<RaycastResult> raycastResults = new List<RaycastResult>();
	/// <summary>
	/// For the seat to move, each playable tile id maps to the laid tile ids it can attach to, or
	/// to a single -1 when the board is empty. Tiles with no target are absent, so an empty
	/// dictionary means the seat cannot play.
	/// </summary>
	Dictionary<int, List<int>> possibleMoves = new Dictionary<int, List<int>>();
	/// <summary>
	/// UI positions of the touched tile's targets, in the same order as its list in possibleMoves.
	/// </summary>
	List<Vector2> possibleMatchUIPosition = new List<Vector2>();
	GraphicRaycaster m_Raycaster;
	PointerEventData m_PointerEventData;
	EventSystem m_EventSystem;
	
	Vector2 screenSize, screenSizeUI;
	
	/// <summary>
	/// currentClosestMove and closestMove index into the touched tile's target list, with -1
	/// meaning none is chosen.
	/// </summary>
	int currentClosestMove, closestMove, touchedDominoMovesCount;
	float distanceCheck, distanceCheck_tmp;

	/// <summary>
	/// Stop AdjustCamera from starting a second easing coroutine while one is running; the running
	/// coroutine follows the updated targets.
	/// </summary>
	bool adjustingCamera = false, adjustingCameraPos = false;
	Camera mainCam;
	float cameraSize, targetCameraSize;
	Vector3 targetCameraPos;
	Ray cameraRay;
	RaycastHit groundHit;
	public AnimationCurve smoothInSmoothOut, smoothOut, bloopOut;
	
	int pointsTarget;
	public TextHelp txtHelp;
	bool showItsYourTurnHint = false;
	float tItsYourTurnHint;
	
	/// <summary>
	/// Points won by each side in this scene's hand: [0] for your side, [1] for the opponent side.
	/// </summary>
	int[] playersHandPoints = new int[2];

	// Top bar
	public Text handTitle, yourPointsTitle, yourOpponentTitle, handCount, yourPointsCount, yourOpponentCount;
	/// <summary>
	/// Six entries in the order hand title, hand count, your title, your count, opponent title,
	/// opponent count; titles sit at even indices.
	/// </summary>
	float[] topBarPreferredWidths;
	RectTransform[] topBarRects;
	public RectTransform menuBtn;
	float topBarPadding = 15, topBarTextPadding = 4;

	/// <summary>
	/// [0] marks a target or the chosen target, and [1] marks the other targets while one is
	/// chosen.
	/// </summary>
	public Color[] hightLightColor;
	/// <summary>
	/// Colour of a hand tile's divider: [0] when the tile is playable, [1] when it is not.
	/// </summary>
	public Color[] lineColors;

	public RectTransform endOfHandContainer;
	public Text endOfHandTitle, endOfHandRule, endOfHandYouTitle, endOfHandOpponentTitle, continueBtnTxt;
	public Text endOfHandYouHandCount, endOfHandYouTotalCount, endOfHandOpponentHandCount, endOfHandOpponentTotalCount;
	public Text[] endOfHandHandText, endOfHandTotalText;

	public GameObject endOfGameContainer;
	public RectTransform endOfGameBody;
	public Text endOfGameTitle, endOfGameYouTitle, endOfGameOpponentTitle, endOfGameMenuTxt, endOfGameStartNewGameTxt;
	public Text endOfGameYouHandCount, endOfGameYouTotalCount, endOfGameOpponentHandCount, endOfGameOpponentTotalCount;
	public Text[] endOfGameHandText, endOfGameTotalText;
	
	int winningPlayer = 0;
	/// <summary>
	/// Set while IncrementScore is counting the score texts up.
	/// </summary>
	bool incrementingScore = false;

	public Sprite[] bgSprites;
	public Color[] bgColors;
	public Image bgImg, boneYardImg, endOfHandImg;
	
	public GameObject[] shadowEndofhandTopPlayer;
	
	// Loading Container
	public CanvasGroup loadingContainer;
	public Text loadingContainerText;
	bool animatingContainer = false;
	
	// Settings
	public GameObject settingsContainer;
	public RectTransform settingsBody;
	public Text settingsDesignText, settingsSoundText, settingsMusicText, thisGameIsSavedAutomatically, settingsMainMenuTxt, settingsRestartTxt;
	public Image soundImg;
	public Image musicImg;
	public Sprite hasSoundSprite, hasNoSoundSprite, hasMusicSprite, hasNoMusicSprite;
	
	// AllFives Animate Text
	public Transform allFivesTextContainer;
	/// <summary>
	/// Preview labels for All Fives, one per child of allFivesTextContainer. They are only filled
	/// when the game type is All Fives.
	/// </summary>
	RectTransform[] allFivesTextRect;
	Text[] allFivesTextText;
	public RectTransform topPartAllFivePtText;
	/// <summary>
	/// Board tiles whose open ends the last scoring call counted; DisplayAllFivePoints animates a
	/// copy on each.
	/// </summary>
	List<Transform> allFivesEndsToAnimate = new List<Transform>();
	
	// Design
	public GameObject designContainer;
	public RectTransform designBody;
	public Text designYouCollectedTxt, designTipTxt, designBgTxt, designDominoesTxt, designStarCountTxt;
	public Image[] bgBorderImgs, dominoBorderImgs;
	public Transform[] bgBtns, dominoesBtns;
	public Transform bgPricesContainer, dominoesPricesContainer;
	
	// Unlock
	public GameObject unlockContainer;
	/// <summary>
	/// Says whether the unlock panel refers to a background (true) or a tile design (false).
	/// idxItemToUnlock holds the item's 1-based index.
	/// </summary>
	bool itemToUnlockIsBG;
	int idxItemToUnlock;


	/// <summary>
	/// Offset from the finger to the tile's anchor at pickup. Update shrinks it to zero over 0.1 s
	/// so the tile slides under the finger.
	/// </summary>
	Vector2 initDiffFingerDomino;
	
	public SoundManager _SM;
	public RatingManager ratingManager;
	public RectTransform starFullEndOfGame;

	private void Awake()
	{
		// Width over height; a 1080 by 1920 portrait screen gives 0.5625, and both SetUISizes and
		// AdjustCamera scale with it.
		screenRatio = (float) Screen.width / Screen.height;
		m_Raycaster = mainCanvas.GetComponent<GraphicRaycaster>();
		m_EventSystem = FindObjectOfType<EventSystem>();
		
		screenSize = new Vector2(Screen.width, Screen.height);
		// UI space is treated as 600 units wide, with the height following the aspect, so 1080 by
		// 1920 pixels gives 600 by about 1066.67.
		screenSizeUI = new Vector2(600, 600 * screenSize.y / screenSize.x);

		boneYardContainer.gameObject.SetActive(false);
		// Parked 580 units to the right, the same off-screen spot that ShowingHidingBoneYard
		// slides the panel from and back to.
		boneYardContainer.anchoredPosition = new Vector2(580, 0);

		endOfHandContainer.gameObject.SetActive(false);
		settingsContainer.SetActive(false);
		endOfGameContainer.SetActive(false);
		designContainer.SetActive(false);
		unlockContainer.SetActive(false);

		mainPlayerHandParent = mainPlayerHand.parent.parent;
		onBoneYard = false;
		// Must run after mainPlayerHandParent is set, because it sizes that object. No tiles are
		// linked yet, so it does not move the camera here.
		SetUISizes();

		if(StaticData.playerCount == 2)
		{
			leftOpponentHand.gameObject.SetActive(false);
			rightOpponentHand.gameObject.SetActive(false);
		}
		
		mainCam = Camera.main;
		// The targets start at the camera's current values, so the first AdjustCamera eases from
		// the scene's own setup.
		cameraSize = mainCam.orthographicSize;
		targetCameraSize = cameraSize;
		targetCameraPos = cam.position;

		// Builds the top-bar arrays that DisplayHandAndScoreTexts reads later, so it has to run
		// before Start.
		InitiateHandAndScoreTexts();

		SetThemeAndBackground();

		// The shadow objects shown behind the revealed top hand at the end of a hand start out
		// hidden.
		int childCount = shadowEndofhandTopPlayer.Length;
		for (int i = 0; i < childCount; i++) {
			shadowEndofhandTopPlayer[i].SetActive(false);
		}

		// Only All Fives shows score previews. Each child of the container becomes one label, so
		// the child count caps how many previews can show at once.
		if(StaticData.gameType == (int) GameType.AllFives)
		{
			allFivesTextContainer.gameObject.SetActive(true);
			childCount = allFivesTextContainer.childCount;
			allFivesTextRect = new RectTransform[childCount];
			allFivesTextText = new Text[childCount];
			for (int i = 0; i < childCount; i++) {
				allFivesTextRect[i] = allFivesTextContainer.GetChild (i).GetComponent<RectTransform> ();
				allFivesTextText[i] = allFivesTextRect[i].GetComponentInChildren<Text> ();
				allFivesTextRect [i].gameObject.SetActive (false);
			}
		}
		else
		{
			allFivesTextContainer.gameObject.SetActive (false);
		}
		topPartAllFivePtText.gameObject.SetActive (false);

		if(AdManager.instance != null)
		{
			AdManager.instance.RequestEndGameInterstitial();
			AdManager.instance.RequestBanner(this);
		}
	}
	
	
	/// <summary>
	/// Lays out the hand area, derives the size and shape of the board area from the screen ratio,
	/// and refits the camera once tiles are linked. It does nothing once the hand or game is over.
	/// </summary>
	public void SetUISizes()
	{
		if(gameEnded || handEnded)
			return;
		
		float paddingTopUI = 100;
		// The padding shrinks as the screen widens. A ratio of 0.5625 gives 148.125, a main tile
		// width of about 74.06 and an opponent width of about 49.38.
		paddingDownUI = -270 * screenRatio + 300;
		widthDominoMainPlayerUI = paddingDownUI * 0.5f;
		widthDominoOpponentsUI = widthDominoMainPlayerUI / 3 * 2;

		mainPlayerHandParent.GetComponent<RectTransform>().sizeDelta = new Vector2(screenSizeUI.x, paddingDownUI + paddingTopUI);
		txtHelp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, paddingDownUI + paddingTopUI + 20);
		topOpponentHand.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 100 * screenRatio - 175);
		
		// Board width over height, with room left for the side opponents; the two-player branch
		// below replaces it.
		boardRatio = (screenSizeUI.x - 2 * widthDominoOpponentsUI) / (screenSizeUI.y - paddingTopUI -  3 * widthDominoOpponentsUI);
		// From here on, paddingDownUI is the full height of the hand area, including the 100 units
		// of top padding: 248.125 in the example.
		paddingDownUI = mainPlayerHandParent.GetComponent<RectTransform>().sizeDelta.y;
		
		// The board spans from the top of the hand area to the top opponent's row.
		boardHeightUI = screenSizeUI.y - paddingDownUI - Mathf.Abs(topOpponentHand.parent.GetComponent<RectTransform>().anchoredPosition.y);
		// Continuing the example, the top row sits at 100 * 0.5625 - 175 = -118.75, so
		// boardHeightUI is about 1066.67 - 248.125 - 118.75 = 699.79. With two players the ratio
		// becomes 600 / 699.79, about 0.857, and the centre offset about 64.69.
		if(StaticData.playerCount == 2)
		{
			// In a two-player game the board takes the whole width. Its centre offset feeds the
			// camera's vertical shift in AdjustCamera.
			boardRatio = screenSizeUI.x / boardHeightUI;
			centerBoardFromCenterScreenUI = paddingDownUI + boardHeightUI / 2 - screenSizeUI.y / 2;
		}
		
		maxX = 20;
		// Grid height limit matching the board's shape; in the example 20 / 0.857 rounds to 23.
		// LayDominoesOnBoard raises maxX as tiles accumulate and recomputes this value the same
		// way.
		maxY = Mathf.RoundToInt(maxX / boardRatio);
		
		// Half a main tile below the top of the hand area, about 248.125 - 37.03 = 211.09 in the
		// example.
		minValidDropY = paddingDownUI - widthDominoMainPlayerUI * 0.5f;
		
		// Refits the camera to the new layout only once at least two tiles are on the board.
		if(layed_increment_id > 0)
			AdjustCamera ();
	}
	
	/// <summary>
	/// Applies the background chosen by StaticData.bgIdx to every panel. The sprite goes to the
	/// background and loading screen, and the matching tint goes to the boneyard, end-of-hand,
	/// settings, end-of-game and design panels and to the second Image under the unlock panel,
	/// counting inactive children.
	/// </summary>
	void SetThemeAndBackground()
	{
		bgImg.sprite = bgSprites [StaticData.bgIdx];
		boneYardImg.color = bgColors [StaticData.bgIdx];
		endOfHandImg.color = bgColors [StaticData.bgIdx];
		loadingContainer.GetComponent<Image> ().sprite = bgSprites [StaticData.bgIdx];
		settingsBody.GetComponent<Image>().color = bgColors [StaticData.bgIdx];
		endOfGameBody.GetComponent<Image>().color = bgColors [StaticData.bgIdx];
		designBody.GetComponent<Image>().color = bgColors [StaticData.bgIdx];
		unlockContainer.GetComponentsInChildren<Image>(true)[1].color = bgColors [StaticData.bgIdx];
	}
	
	/// <summary>
	/// Builds the scene's tiles, then either resumes the saved hand or deals a new one, and finally
	/// fills the top bar. InstantiateDominoes must come first because every later step finds tiles
	/// through dominoManagers and starts from a full boneyard.
	/// </summary>
	private void Start()
	{
		DisplayPrices ();
		StartCoroutine(AnimationLoadingContainer (false));
		
		InstantiateDominoes();
		if(StaticData.pleaseLoadMe && !string.IsNullOrEmpty(StaticData.savedGame))
		{
			// Resuming Game
			StaticData.pleaseLoadMe = false;
			// Saved values are stored as strings and read back with AsInt. A missing key leaves
			// StaticData or playerTurn unchanged.
			JSONNode N = JSON.Parse (StaticData.savedGame);
			if(N["playercount"] != null)
				StaticData.playerCount = N["playercount"].AsInt;
			
			// The player count from the save has to be applied before the seats are created.
			InstantiatePlayers();
			SetRules ();
			
			if(N["handcount"] != null)
				StaticData.handCount = N["handcount"].AsInt;
			if(N["you"] != null)
				StaticData.yourPoints = N["you"].AsInt;
			if(N["opponent"] != null)
				StaticData.opponentPoints = N["opponent"].AsInt;
			if(N["turn"] != null)
				playerTurn = N["turn"].AsInt;
			
			// A save made mid-hand holds the board and the hands. One made after a hand ended has
			// neither, and a fresh hand is dealt below.
			if(N["players"] != null)
			{
				int laidCount = N["laid"].Count;
				
				// Each laid entry is [tile id, first_connected_id] in lay order, so replaying them
				// through LayDomino rebuilds the same links. The first entry's link is ignored and
				// passed as -1.
				for (int i = 0; i < laidCount; i++) {
					if(i == 0)
						LayDomino(N["laid"][i][0].AsInt, -1);
					else
						LayDomino(N["laid"][i][0].AsInt, N["laid"][i][1].AsInt);
					boneyardDominoes.Remove(N["laid"][i][0].AsInt);
				}
				
				// Hands are rebuilt from the saved ids, which also removes those ids from the
				// boneyard, so InstantiateBoneyard afterwards shows only what is left.
				for (int j = 0; j < StaticData.playerCount; j++) {
					laidCount = N ["players"] [j] ["ids"].Count;
					for (int i = 0; i < laidCount; i++) {
						InstantiateDominoesInHand(N["players"][j]["ids"][i].AsInt, j);
					}
				}
				InstantiateBoneyard();
				// Positions are computed once, after every tile is back, rather than once per
				// replayed tile.
				LayDominoesOnBoard();
			}
			else
			{
				// Hand ended, not the game
				DistributeStartDominoes ();
			}
			
			DisplayPlayerHands();
			// false keeps the saved seat instead of advancing past it.
			NextTurn(false);
		}
		else
		{
			// New Game
			SetRules ();
			InstantiatePlayers();
			DistributeStartDominoes ();
			DisplayPlayerHands();
			// All Fives and the first hand of a game pick the opener from the dealt hands. Later
			// hands start from the seat stored by ContinueBtn, and NextTurn(true) moves one seat
			// past it.
			if (StaticData.gameType == (int)GameType.AllFives || StaticData.handCount == 1)
				DecideWhichPlayerStarts();
			else
			{
				playerTurn = StaticData.playerTurn;
				NextTurn (true);
			}

		}

		handCount.text = StaticData.handCount.ToString();
		yourPointsCount.text = StaticData.yourPoints.ToString();
		yourOpponentCount.text = StaticData.opponentPoints.ToString ();
		DisplayHandAndScoreTexts();

		if(Analytics.instance != null)
		{
			Analytics.instance.GA ("board", "", "", 0);
		}
	}
	
	/// <summary>
	/// Sets the deal size and the rules of the game type. Traditional and Block play to 100 points
	/// without spinners, with a boneyard only in Traditional; All Fives plays to 150 with both. Any
	/// other game type keeps the field defaults.
	/// </summary>
	private void SetRules()
	{
		if(StaticData.playerCount > 2)
		{
			startDominoCount = 5;
		}
		
		if(StaticData.gameType == (int) GameType.Traditional)
		{
			pointsTarget = 100;
			gameHasBoneyard = true;
			gameHasSpinner = false;
		}
		else if(StaticData.gameType == (int) GameType.BlockGame)
		{
			pointsTarget = 100;
			gameHasBoneyard = false;
			gameHasSpinner = false;
		}
		else if(StaticData.gameType == (int) GameType.AllFives)
		{
			pointsTarget = 150;
			gameHasBoneyard = true;
			gameHasSpinner = true;
		}
	}
	
	/// <summary>
	/// Finds the strongest dealt tile and gives its seat the first turn, starting from seat 0's
	/// first tile. A tile takes over if it is a higher double than the double held so far, any
	/// double over a non-double, or a non-double with a larger pip sum than the non-double held so
	/// far. Ties keep the earlier tile, so a [2|5] loses to a [1|1], which loses to a [4|4]. It
	/// assumes each hand still holds startDominoCount tiles, which is true right after dealing.
	/// </summary>
	void DecideWhichPlayerStarts()
	{
		int pickedId = players[0].idsInHand[0];
		bool pickedIsDouble = dominoManagers[pickedId].isDouble();
		int tmpid;
		bool tmpisDouble;
		for (int i = 0; i < StaticData.playerCount; i++) {
			for (int j = 0; j < startDominoCount; j++) {
				tmpid = players[i].idsInHand[j];
				tmpisDouble = dominoManagers[tmpid].isDouble();
				if((pickedIsDouble && tmpisDouble && dominoManagers[tmpid].values[0] > dominoManagers[pickedId].values[0]) ||
				   (!pickedIsDouble && tmpisDouble) ||
				   (!pickedIsDouble && !tmpisDouble && (dominoManagers[tmpid].values[0] + dominoManagers[tmpid].values[1] > dominoManagers[pickedId].values[0] + dominoManagers[pickedId].values[1])))
				{
					playerTurn = i;
					pickedId = tmpid;
					pickedIsDouble = tmpisDouble;
				}
			}
		}
		// The message depends on whether any double was dealt at all.
		if(pickedIsDouble)
			txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.playerStarts), false);
		else
			txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.nobodyStarts), false);
		
		// false, so the chosen seat plays first rather than the seat after it.
		NextTurn (false);
	}
	
	/// <summary>
	/// Creates one PlayerManager per seat, numbered from 0.
	/// </summary>
	private void InstantiatePlayers()
	{
		players = new PlayerManager[StaticData.playerCount];
		for (int i = 0; i < StaticData.playerCount; i++) {
			players [i] = new PlayerManager(i);
		}
	}
	
	/// <summary>
	/// Creates the 28 board tiles of a double-six set, one for each pair i &lt;= j, so values[0]
	/// &lt;= values[1] always. Ids 0 to 6 are [0|0] to [0|6], id 7 is [1|1], and so on up to [6|6]
	/// as id 27. Each tile starts inactive and in the boneyard list; sprite renderer 0 is the body
	/// and renderers 1 and 2 are the faces.
	/// </summary>
	private void InstantiateDominoes()
	{
		dominoManagers = new DominoManager[28];
		int id = 0;
		for (int i = 0; i <= 6; i++) {
			for (int j = i; j <= 6; j++) {
				GameObject dominoObj = Object.Instantiate (dominoPrefab, board);
				DominoManager dominoObjManager = dominoObj.AddComponent<DominoManager>();
				dominoObjManager.trans = dominoObj.transform;
				dominoObjManager.domino_id = id;
				dominoObjManager.values[0] = i;
				dominoObjManager.values[1] = j;
				
				dominoObjManager.dominoBody = dominoObj.GetComponentsInChildren<SpriteRenderer>(true)[0];
				dominoObj.GetComponentsInChildren<SpriteRenderer>(true)[0].sprite = dominoesSprites[StaticData.dominoIdx];
				dominoObj.GetComponentsInChildren<SpriteRenderer>(true)[1].sprite = GetFaceSprite(i);
				dominoObj.GetComponentsInChildren<SpriteRenderer>(true)[2].sprite = GetFaceSprite(j);
				
				dominoManagers [id] = dominoObjManager;
				dominoObj.SetActive (false);
				boneyardDominoes.Add (id);
				id++;
			}
		}
	}

	Sprite GetFaceSprite(int value)
	{
		return faceSprites[StaticData.dominoIdx*7 + value];
	}
	
	/// <summary>
	/// Deals startDominoCount rounds, one tile per seat per round, picked at random from the
	/// boneyard, then lays out the rest as the boneyard. dominosUIRects is cleared first because
	/// adding an id that is already present would throw.
	/// </summary>
	void DistributeStartDominoes()
	{
		dominosUIRects.Clear ();
		int boneCount = boneyardDominoes.Count;
		for (int j = 0; j < startDominoCount; j++) {
			for (int i = 0; i < StaticData.playerCount; i++) {
				// boneCount drops in step with InstantiateDominoesInHand removing the id, so the
				// random range always covers the whole remaining list.
				int picked_id = boneyardDominoes[Random.Range(0, boneCount)];
				InstantiateDominoesInHand (picked_id, i);
				boneCount--;
			}
		}
		InstantiateBoneyard ();
	}

	/// <summary>
	/// Shuffles the remaining ids and creates a face-down UI tile for each, in two rows inside the
	/// boneyard panel.
	/// </summary>
	void InstantiateBoneyard()
	{
		int boneCount = boneyardDominoes.Count;
		int swapIndex;
		int n = boneCount;

		// Fisher-Yates shuffle: each position, working back from the end, swaps with a random
		// position at or before it, so every order is equally likely.
		while (n > 1) {  
			n--;
			swapIndex = Random.Range(0, n + 1);
			int tmp = boneyardDominoes[swapIndex];
			boneyardDominoes[swapIndex] = boneyardDominoes[n];
			boneyardDominoes[n] = tmp;
		}

		float boneYardWidth = boneYard.GetComponent<RectTransform> ().sizeDelta.x;
		float boneYardHeight = boneYard.GetComponent<RectTransform> ().sizeDelta.y;
		// The tiles are split across two rows, so 14 leftover tiles give 7 per row.
		// Mathf.RoundToInt rounds halves to even, so 13 tiles put 6 in the first row and the
		// remaining 7 in the second.
		int nbDominoesPerLine = Mathf.RoundToInt (boneCount / 2f);
		// Equal gaps around and between the tiles of a row; n tiles leave n + 1 gaps.
		float paddingSideUI = (boneYardWidth - nbDominoesPerLine * widthDominoMainPlayerUI) / (nbDominoesPerLine + 1);
		float paddingBoneYardUI = (boneYardHeight - 2 * widthDominoMainPlayerUI * 2) / 3;
		float xStartUI = -boneYardWidth / 2 + paddingSideUI + widthDominoMainPlayerUI / 2;
		float yStartUI = boneYardHeight / 2 - paddingBoneYardUI - widthDominoMainPlayerUI;
		
		for (int i = 0; i < boneCount; i++) {
			int picked_id = boneyardDominoes [i];
			GameObject domino_obj = Instantiate (dominoUIPrefab, boneYard);
			domino_obj.GetComponent<Image> ().sprite = dominoesSprites[StaticData.dominoIdx];
			domino_obj.GetComponent<Image> ().raycastTarget = true;
			domino_obj.AddComponent<DominoManagerUI>();
			domino_obj.GetComponent<DominoManagerUI> ().domino_id = picked_id;
			domino_obj.GetComponent<DominoManagerUI> ().dominoImg = domino_obj.GetComponent<Image> ();
			
			// The two face images and the divider line are created disabled, so the tile shows its
			// back until Update reveals it on a draw.
			for (int j = 0; j < 2; j++) {
				GameObject faceUp_obj = Instantiate (faceUpDominoUIPrefab, domino_obj.transform);
				faceUp_obj.GetComponent<Image> ().sprite = GetFaceSprite (dominoManagers[picked_id].values [j]);
				RectTransform rect = faceUp_obj.GetComponent<RectTransform> ();
				rect.localScale = Vector2.one;
				rect.sizeDelta = Vector2.one * widthDominoMainPlayerUI * 0.93f;
				rect.anchoredPosition = new Vector2 (widthDominoMainPlayerUI * 0.47f - j * widthDominoMainPlayerUI * 0.93f, 0);
				faceUp_obj.GetComponent<Image> ().enabled = false;
			}
			
			GameObject line_obj = Instantiate (lineDominoUIPrefab, domino_obj.transform);
			RectTransform rectLine = line_obj.GetComponent<RectTransform> ();
			rectLine.localScale = Vector2.one;
			rectLine.sizeDelta = new Vector2 (2, widthDominoMainPlayerUI * 0.8f);
			rectLine.anchoredPosition = new Vector2 (0, 0);
			line_obj.GetComponent<Image> ().enabled = false;
			
			// The child images are ordered body, face, face, line, and Update and
			// OpponnentPickFromBoneYard index the children in that order.
			dominosUIRects.Add (picked_id, domino_obj.GetComponent<RectTransform> ());
			dominosUIRects [picked_id].sizeDelta = new Vector2 (widthDominoMainPlayerUI * 2, widthDominoMainPlayerUI);
			dominosUIRects [picked_id].anchoredPosition = new Vector2 (xStartUI, yStartUI);
			
			xStartUI += widthDominoMainPlayerUI + paddingSideUI;
			// The row break happens only once, so every tile after the first row goes into the
			// second.
			if(i == nbDominoesPerLine - 1)
			{
				xStartUI = -boneYardWidth / 2 + paddingSideUI + widthDominoMainPlayerUI / 2;
				yStartUI -= (widthDominoMainPlayerUI * 2) + paddingBoneYardUI;
			}
		}
	}

	/// <summary>
	/// Moves a tile from the boneyard into seat i's hand and creates its UI image: face up with
	/// faces and a divider for seat 0, a plain back for the opponents. Seats above 3 get no image.
	/// Because dominosUIRects.Add throws on an existing key, a tile can be dealt only once per
	/// scene.
	/// </summary>
	void InstantiateDominoesInHand(int picked_id, int i)
	{
		boneyardDominoes.Remove(picked_id);
		players[i].DistributeDomino(picked_id);
		GameObject domino_obj = null;
		if(i == 0)
		{
			domino_obj = Instantiate (dominoUIPrefab, mainPlayerHand);
			domino_obj.GetComponent<Image> ().raycastTarget = true;
			domino_obj.AddComponent<DominoManagerUI>();
			domino_obj.GetComponent<DominoManagerUI> ().domino_id = picked_id;
			domino_obj.GetComponent<DominoManagerUI> ().dominoImg = domino_obj.GetComponent<Image> ();
			for (int j = 0; j < 2; j++) {
				GameObject faceUp_obj = Instantiate (faceUpDominoUIPrefab, domino_obj.transform);
				faceUp_obj.GetComponent<Image> ().sprite = GetFaceSprite (dominoManagers[picked_id].values [j]);
				RectTransform rect = faceUp_obj.GetComponent<RectTransform> ();
				rect.localScale = Vector2.one;
				rect.sizeDelta = Vector2.one * widthDominoMainPlayerUI * 0.93f;
				rect.anchoredPosition = new Vector2 (widthDominoMainPlayerUI * 0.47f - j * widthDominoMainPlayerUI * 0.93f, 0);
			}
			RectTransform lineRect = Instantiate (lineDominoUIPrefab, domino_obj.transform).GetComponent<RectTransform> ();
			lineRect.localScale = Vector2.one;
			lineRect.sizeDelta = new Vector2 (2, widthDominoMainPlayerUI * 0.8f);
			lineRect.anchoredPosition = new Vector2 (0, 0);
		}
		else if(i == 1)
		{
			domino_obj = Instantiate (dominoUIPrefab, topOpponentHand);
		}
		else if(i == 2)
		{
			domino_obj = Instantiate (dominoUIPrefab, leftOpponentHand);
		}
		else if(i == 3)
		{
			domino_obj = Instantiate (dominoUIPrefab, rightOpponentHand);
		}
		if(domino_obj != null)
		{
			domino_obj.GetComponent<Image>().sprite = dominoesSprites[StaticData.dominoIdx];
			dominosUIRects.Add (picked_id, domino_obj.GetComponent<RectTransform> ());
			// Seat 0 uses the main tile size and sits low in the hand area; opponent tiles use the
			// smaller width.
			if(i == 0)
			{
				dominosUIRects [picked_id].sizeDelta = new Vector2 (widthDominoMainPlayerUI * 2, widthDominoMainPlayerUI);
				dominosUIRects [picked_id].anchoredPosition = new Vector2 (0, -widthDominoMainPlayerUI * 0.87f);
			}
			else
			{
				dominosUIRects [picked_id].sizeDelta = new Vector2 (widthDominoOpponentsUI * 2, widthDominoOpponentsUI);
				dominosUIRects [picked_id].anchoredPosition = new Vector2 (0, widthDominoMainPlayerUI * 0.27f);
			}
		}
	}
	
	
	/// <summary>
	/// Handles seat 0's input each frame: drawing from the open boneyard, the idle turn hint, and
	/// picking up, dragging and dropping a playable tile. It returns at once while paused, after
	/// the hand, or on an opponent's turn.
	/// </summary>
	private void Update()
	{
		if(gamePaused || handEnded)
			return;
		if(playerTurn > 0)
			return;
		
		fingerUp = false;
		// Only the first touch is tracked.
		if (Input.touchCount > 0 && Input.touches [0].phase == TouchPhase.Began) {
			fingerDown = true;
			fingerIsDown = true;
		} else {
			if (fingerDown)
				fingerDown = false;
		}

		if (Input.touchCount > 0 && Input.touches [0].phase == TouchPhase.Ended) {
			fingerIsDown = false;		
			fingerUp = true;		
		}

		// A touch that disappears without an Ended phase is still treated as a release.
		if (fingerIsDown && Input.touchCount == 0) {
			fingerIsDown = false;
			fingerUp = true;
		}

		if (fingerIsDown) {
			touchPosition = Input.touches[0].position;
		}

		// While the boneyard is open, only a tap on one of its tiles does anything, and the drag
		// code below is skipped.
		if(onBoneYard)
		{
			if(fingerDown)
			{
				m_PointerEventData = new PointerEventData(m_EventSystem);
				m_PointerEventData.position = touchPosition;
				raycastResults.Clear();
				m_Raycaster.Raycast(m_PointerEventData, raycastResults);
				foreach (RaycastResult result in raycastResults)
				{
					touchedDM = result.gameObject.GetComponent<DominoManagerUI> ();
					if (touchedDM != null) {
						int touched_id = touchedDM.domino_id;
						// Tiles already drawn keep their DominoManagerUI, so this list check
						// prevents drawing the same tile twice.
						if(boneyardDominoes.Contains(touched_id))
						{
							_SM.PlaySound("domino", 0.8f);
							boneyardDominoes.Remove(touched_id);
							players[playerTurn].DistributeDomino(touched_id);
							// Enables the two faces and the divider that InstantiateBoneyard
							// created hidden, then moves the tile into the hand at hand size.
							Image[] tmpToutch = touchedDM.GetComponentsInChildren<Image> (true);
							tmpToutch [1].enabled = true;
							tmpToutch [2].enabled = true;
							tmpToutch [3].enabled = true;
							touchedDM.transform.SetParent (mainPlayerHand);
							dominosUIRects [touched_id].sizeDelta = new Vector2 (widthDominoMainPlayerUI * 2, widthDominoMainPlayerUI);
							dominosUIRects [touched_id].anchoredPosition = new Vector2 (0, -widthDominoMainPlayerUI * 0.87f);
							DisplayPlayerHands ();
							
							touchedDM = null;
							touchedDomino = null;
							
							BuildListOfPossibleMoves ();
							// The panel closes once the new tile gives a move. Otherwise it stays
							// open for another draw, unless the boneyard is now empty, in which
							// case seat 0 passes.
							if (possibleMoves.Count > 0) {
								HideBoneYard();
							} else {
								if(boneyardDominoes.Count == 0)
								{
									txtHelp.DisplayMsg (Language.instance.Get ((int)XMLTag.youCantPlay), false);
									players[0].hasPassed = true;
									HideBoneYard ();
									NextTurn(true);
								}
							}
							// One tile per tap.
							break;
						}
					}
				}
			}
			return;
		}
		
		// After four seconds on seat 0's turn without a touch, the your-turn message shows once;
		// any touch cancels it.
		if(showItsYourTurnHint)
		{
			tItsYourTurnHint += Time.deltaTime;
			if (tItsYourTurnHint > 4)
			{
				txtHelp.DisplayMsg(Language.instance.Get((int)XMLTag.yourTurn), false);
				showItsYourTurnHint = false;
			}
		}
		
		if (fingerIsDown)
		{
			showItsYourTurnHint = false;
			if(fingerDown)
			{
				touchedDomino = null;
				touchedDM = null;
				
				m_PointerEventData = new PointerEventData(m_EventSystem);
				m_PointerEventData.position = touchPosition;
				raycastResults.Clear();
				m_Raycaster.Raycast(m_PointerEventData, raycastResults);
				// The first tile under the finger that has an entry in possibleMoves is picked up;
				// unplayable tiles are skipped.
				foreach (RaycastResult result in raycastResults)
				{
					touchedDM = result.gameObject.GetComponent<DominoManagerUI> ();
					if (touchedDM != null ) {
						
						if(!possibleMoves.ContainsKey(touchedDM.domino_id))
						{
							touchedDM = null;
							continue;
						}
						
						tTouch = Time.realtimeSinceStartup;
						touchedDomino = touchedDM.GetComponent<RectTransform> ();
						touchedDM.initPosition = touchedDomino.anchoredPosition;
						
						currentClosestMove = -1;
						closestMove = -1;
						touchedDominoMovesCount = possibleMoves[touchedDM.domino_id].Count;
						
						possibleMatchUIPosition.Clear();
						Vector2 tmpMousePos;
						// Target screen positions are computed only once two tiles are on the
						// board; before that, the drop falls back to the first target.
						if(layed_increment_id > 0)
						{
							for (int j = 0; j < touchedDominoMovesCount; j++) {
								// Each target's world position goes to viewport space, then to
								// pixels, then to the same bottom-centred UI space that the
								// dragged tile uses.
								tmpMousePos = mainCam.WorldToViewportPoint (dominoManagers[possibleMoves[touchedDM.domino_id][j]].trans.position);
								possibleMatchUIPosition.Add (pixelToBottomCenterUI(new Vector2 (tmpMousePos.x * screenSize.x, tmpMousePos.y * screenSize.y)));
							}
						}
						
						HighLightPossibleMoves(true);
						// Reparenting the tile out of the hand row lets it move anywhere over the
						// hand area.
						touchedDM.transform.SetParent (mainPlayerHandParent);
						initDiffFingerDomino = pixelToBottomCenterUI (touchPosition) - touchedDomino.anchoredPosition;
						
						break;
					}
				}
			}
			else if(touchedDomino != null)
			{
				// Drag on touchedDomino
				if(Time.realtimeSinceStartup - tTouch < 0.1f)
				{
					// During the first 0.1 s the pickup offset shrinks linearly; half of it
					// remains at 0.05 s, so the tile slides under the finger instead of jumping.
					touchedDomino.anchoredPosition = pixelToBottomCenterUI (touchPosition) - initDiffFingerDomino * (0.1f - (Time.realtimeSinceStartup - tTouch)) / 0.1f;
				}
				else
				{
					touchedDomino.anchoredPosition = pixelToBottomCenterUI (touchPosition);
				}
				
				if(layed_increment_id > 0)
				{
					// Closest move of possibleMatchUIPosition for touchedDomino
					
					closestMove = -1;
					// Above the hand area, the nearest target by straight-line UI distance is
					// chosen; below it, closestMove stays -1.
					if(touchedDomino.anchoredPosition.y > minValidDropY)
					{
						for (int j = 0; j < touchedDominoMovesCount; j++) {
							distanceCheck_tmp = Vector2.Distance(touchedDomino.anchoredPosition, possibleMatchUIPosition[j]);
								if(j == 0)
								{
									closestMove = j;
									distanceCheck = distanceCheck_tmp;
								}
								else if(distanceCheck_tmp < distanceCheck)
								{
									distanceCheck = distanceCheck_tmp;
									closestMove = j;
								}
						}
					}
					
					// Colours change only when the choice changes, not every frame.
					if(closestMove != currentClosestMove)
					{
						currentClosestMove = closestMove;
						HighLightClosestMove();
					}
				}
			}
		}
		else if (fingerUp)
		{
			if(touchedDomino != null)
			{
				// Drop Domino
				HighLightPossibleMoves(false);
				bool canDrop = false;
				cameraRay = mainCam.ScreenPointToRay(touchPosition);
				if (Physics.Raycast (cameraRay, out groundHit, 20) ) {
					if (groundHit.transform == groundTrans) {
						canDrop = true;
					}
				}
				
				if(touchedDomino.anchoredPosition.y < minValidDropY)
				{
					canDrop = false;
				}

				// In Traditional and Block, a quick tap of under 0.3 s on a tile with exactly one
				// target plays it wherever the finger is.
				if (Time.realtimeSinceStartup - tTouch < 0.3f) {
					if (StaticData.gameType == (int)GameType.Traditional || StaticData.gameType == (int)GameType.BlockGame) {
						if (possibleMoves [touchedDM.domino_id].Count == 1)
							canDrop = true;
					}
				}
				
				if(canDrop)
				{
					
					_SM.PlaySound("domino", 0.8f);

					// The tile's animation starts where the finger released it, lying flat and
					// turned 90 degrees.
					dominoManagers [touchedDM.domino_id].lastLocalPosition = new Vector3(groundHit.point.x, 0, groundHit.point.z);
					dominoManagers [touchedDM.domino_id].lastLocalEulerAngles = new Vector3 (0, 90, 0);
					// When no target has been chosen, the first target in the list is used.
					if (currentClosestMove < 0 || currentClosestMove >= possibleMoves [touchedDM.domino_id].Count)
						currentClosestMove = 0;
					
					// LayDomino records the link before LayDominoesOnBoard recomputes the
					// positions, which read those links.
					LayDomino (touchedDM.domino_id, possibleMoves[touchedDM.domino_id][currentClosestMove]);

					LayDominoesOnBoard();

					// The hand is updated step by step: the UI image is destroyed, the id removed
					// and the count lowered before the row is re-spaced.
					Object.Destroy (touchedDomino.gameObject);
					players [0].idsInHand.Remove (touchedDM.domino_id);
					players [0].dominoes_in_hand--;

					DisplayPlayerHands ();

					if(StaticData.gameType == (int) GameType.AllFives)
					{
						// In All Fives, a scoring move shows the points animation before the turn
						// passes. The coroutine then calls NextTurn, and until then no tile can be
						// picked up.
						if (CalculateAllFivesPoints()>0)
						{
							possibleMoves.Clear();
							StartCoroutine (DisplayAllFivePoints ());
						}
						else
						{
							NextTurn(true);
						}
					}
					else
					{
						NextTurn(true);
					}
					
				}
				else
				{
					// A rejected drop returns the tile to its saved spot in the hand.
					touchedDM.transform.SetParent (mainPlayerHand);
					touchedDomino.anchoredPosition = touchedDM.initPosition;
					touchedDomino = null;
				}
			}
			fingerDown = false;
			fingerIsDown = false;
		}
		
	}
	
	/// <summary>
	/// Colours the touched tile's targets. With no choice made, all get colour 0; otherwise the
	/// chosen one gets colour 0 and the rest colour 1.
	/// </summary>
	void HighLightClosestMove()
	{
		if(currentClosestMove < 0)
		{
			for (int j = 0; j < touchedDominoMovesCount; j++) {
				dominoManagers[possibleMoves[touchedDM.domino_id][j]].dominoBody.color = hightLightColor [0];
			}
		} 
		else 
		{
			for (int j = 0; j < touchedDominoMovesCount; j++) {
				if(currentClosestMove == j)
					dominoManagers[possibleMoves[touchedDM.domino_id][j]].dominoBody.color = hightLightColor [0];
				else
					dominoManagers[possibleMoves[touchedDM.domino_id][j]].dominoBody.color = hightLightColor [1];
			}
		}
	}
	
	/// <summary>
	/// With set true, colours every target of the touched tile and, in All Fives, places a label
	/// near each target showing what the open ends would sum to after the move. With set false, it
	/// restores white. The -1 entry of an empty board has no tile and is skipped.
	/// </summary>
	void HighLightPossibleMoves(bool set)
	{
		int tmp_id;
		int j = 0;
		for (int i = 0; i < touchedDominoMovesCount; i++) {
			tmp_id = possibleMoves [touchedDM.domino_id] [i];
			if(tmp_id != -1)
			{
				if(set)
				{
					dominoManagers[tmp_id].dominoBody.color = hightLightColor[0];
					
					if(StaticData.gameType == (int) GameType.AllFives)
					{
						// Sum of every other open end; the target's own end is left out because
						// the new tile covers it.
						int possibleScore = CalculateAllFivesPoints (true, tmp_id);
						// A double adds both halves, matching how CalculateAllFivesPoints counts a
						// double at the end of the line. A non-double adds its unmatched half: on
						// a target [3|5] already linked on its 3, a new [5|2] matches the 5 and
						// adds 2.
						if(dominoManagers[touchedDM.domino_id].isDouble())
						{
							possibleScore = possibleScore + dominoManagers[touchedDM.domino_id].values[0] + dominoManagers[touchedDM.domino_id].values[1];
						}
						else
						{
							int matchingValue = dominoManagers[tmp_id].values[0];
							// The end of the target that is still free is the value the new tile
							// must match. A lone target has two, and the tile links to the first
							// one it holds.
							if(dominoManagers[tmp_id].connected_dominoes.ContainsValue(dominoManagers[tmp_id].values[0])
								|| (dominoManagers[touchedDM.domino_id].values[0] != matchingValue && dominoManagers[touchedDM.domino_id].values[1] != matchingValue))
								matchingValue = dominoManagers[tmp_id].values[1];

							if(dominoManagers[touchedDM.domino_id].values[0] == matchingValue)
								possibleScore = possibleScore + dominoManagers[touchedDM.domino_id].values[1];
							else
								possibleScore = possibleScore + dominoManagers[touchedDM.domino_id].values[0];
						}

						// Any nonzero sum is shown, whether or not it is a multiple of five.
						if(possibleScore!=0)
						{
							Vector3 dirOffset;
							
							// The label sits beside the target. For a horizontal target it goes 2
							// units along z plus half the tile length along x. Otherwise it goes 2
							// units along x: to the left when the target is at or right of x = 0,
							// to the right when it is left of it.
							if (dominoManagers [tmp_id].top_pos.y == dominoManagers [tmp_id].bottom_pos.y) {
								dirOffset = new Vector3 ((dominoManagers [tmp_id].top_pos.x - dominoManagers [tmp_id].bottom_pos.x) * 0.5f, 0f, 2f);
							} else if (dominoManagers [tmp_id].top_pos.x >= 0) {
								dirOffset = new Vector3 (-2, 0, (dominoManagers [tmp_id].top_pos.y - dominoManagers [tmp_id].bottom_pos.y) * 0.5f);
							} else {
								dirOffset = new Vector3 (2, 0, (dominoManagers [tmp_id].top_pos.y - dominoManagers [tmp_id].bottom_pos.y) * 0.5f);
							}

							Vector3 wsToSS = mainCam.WorldToScreenPoint (dominoManagers [tmp_id].trans.position + dirOffset);
							
							// Labels are filled in order, with j counting only those shown; the
							// loop after this hides the rest.
							allFivesTextRect [j].gameObject.SetActive (true);
							allFivesTextRect[j].anchoredPosition = new Vector2 (wsToSS.x/screenSize.x * screenSizeUI.x, wsToSS.y/screenSize.y * screenSizeUI.y);
							allFivesTextText[j].text = possibleScore.ToString ();
							j++;
						}
					}
				}
				else
				{
					dominoManagers[tmp_id].dominoBody.color = Color.white;
				}
			}
		}

		if(StaticData.gameType == (int) GameType.AllFives)
		{
			for (int i = j; i < allFivesTextRect.Length; i++) {
				allFivesTextRect [i].gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Converts screen pixels to UI units with the origin at the bottom centre; on a 1080 by 1920
	/// screen, pixel (540, 960) becomes (0, about 533.3).
	/// </summary>
	Vector2 pixelToBottomCenterUI(Vector2 vec)
	{
		return new Vector2 (-screenSizeUI.x / 2 + (vec.x / screenSize.x * screenSizeUI.x), vec.y / screenSize.y * screenSizeUI.y);
	}

	/// <summary>
	/// Ends the hand, or passes play to the next seat and prepares its move. The hand ends when the
	/// seat whose turn just finished has no tiles left, or when every seat has passed; in a
	/// two-player Block game, for example, two passes in a row end it. With increment false the
	/// current seat keeps the turn.
	/// </summary>
	void NextTurn(bool increment = true)
	{
		bool gameHasToEnd = true;
		if(players[playerTurn].dominoes_in_hand > 0)
		{
			for (int i = 0; i < StaticData.playerCount; i++) {
				if (!players[i].hasPassed) {
					gameHasToEnd = false;
					break;
				}
			}
		}

		if(gameHasToEnd)
		{
			EndOfHand();
			return;
		}

		if(increment)
			playerTurn++;
		if(playerTurn == StaticData.playerCount)
			playerTurn = 0;
		
		// During an opponent's turn all of seat 0's tiles are greyed out.
		if(playerTurn > 0)
		{
			for (int i = 0; i < players[0].dominoes_in_hand; i++) {
				dominosUIRects[players[0].idsInHand[i]].GetComponent<Image> ().color = Color.gray;
				dominosUIRects[players[0].idsInHand[i]].GetComponentsInChildren<Image> () [3].color = lineColors [1];
			}
		}
		// From here on, possibleMoves describes the seat to move.
		BuildListOfPossibleMoves ();
		
		if (possibleMoves.Count == 0)
		{
			if(playerTurn == 0)
			{
				// Seat 0 draws only when the game has a boneyard that is not empty; otherwise it
				// passes after a one-second delay.
				if(gameHasBoneyard && boneyardDominoes.Count > 0)
				{
					ShowBoneYard();
				}
				else
				{
					txtHelp.DisplayMsg (Language.instance.Get ((int)XMLTag.youCantPlay), false); // You can't play, you are passing
					players[playerTurn].hasPassed = true;
					StartCoroutine (DelayThenPass());
				}
			}
			else
			{
				// Opponent
				if(gameHasBoneyard && boneyardDominoes.Count > 0)
				{
					StartCoroutine(OpponnentPickFromBoneYard());
				}
				else
				{
					txtHelp.DisplayMsg (Language.instance.Get ((int)XMLTag.opponentCantPlay), false); // Opponent can't play, he is passing
					players[playerTurn].hasPassed = true;
					StartCoroutine (DelayThenPass());
					
				}
			}
			return;
		}
		else
		{
			// A seat that can play clears its pass flag, so passes end the hand only when every
			// seat passes with no move in between.
			players[playerTurn].hasPassed = false;
		}
		
		
		// Opponents play after a one-second delay, while seat 0 waits for touches in Update with
		// the hint timer reset.
		if(playerTurn > 0)
		{
			StartCoroutine(DelayAndPlayOpponent());
		}
		if(playerTurn == 0)
		{
			showItsYourTurnHint = true;
			tItsYourTurnHint = 0;
		}
	}

	/// <summary>
	/// Leaves the pass message on screen for a second before moving on.
	/// </summary>
	IEnumerator DelayThenPass()
	{
		yield return new WaitForSeconds (1);
		NextTurn (true);
	}

	/// <summary>
	/// Scores the hand. It sums the pips left in each hand, decides the winner, adds the points to
	/// StaticData and playersHandPoints, then shows either the end of the game or the end-of-hand
	/// panel. handEnded is set first so that Update stops reading input and SaveGame stores only
	/// the totals.
	/// </summary>
	void EndOfHand()
	{
		handEnded = true;

		_SM.PlaySound("hint", 0.8f);
		
		int[] points = new int[StaticData.playerCount];
		int[] yourTeamPoints = new int[2];
		winningPlayer = 0;
		int tmpVid;
		int smallestDominoId = -1;
		int playerWithSmallest = 0;
		// Check total points for each player
		for (int i = 0; i < StaticData.playerCount; i++) {
			for (int j = 0; j < players[i].dominoes_in_hand; j++) {
				tmpVid = players[i].idsInHand[j];
				points[i] += dominoManagers[tmpVid].values[0] + dominoManagers[tmpVid].values[1];
				// Tracks the single tile with the lowest pip sum across all hands; it is used only
				// to break a tie.
				if(smallestDominoId == -1 || dominoManagers[tmpVid].values[0] + dominoManagers[tmpVid].values[1] < dominoManagers[smallestDominoId].values[0] + dominoManagers[smallestDominoId].values[1])
				{
					smallestDominoId = tmpVid;
					playerWithSmallest = i;
				}
			}
			
			// Side totals: seats 0 and 1 against seats 2 and 3.
			if(i < 2)
				yourTeamPoints [0] += points [i];
			else
				yourTeamPoints [1] += points [i];
			
			// Detect player who won this hand
			if(players[i].dominoes_in_hand == 0 || i == 0) // player domino count = 0, so he won, or we init with the first player in case all players have at least 1 domino in hand
			{
				winningPlayer = i;
			}
			else
			{
				// A seat still holding tiles takes the lead only if its sum is lower than that of
				// every earlier seat. With sums 10, 5 and 8, seat 1 leads and seat 2 does not.
				bool hasLoweHand = true;
				for (int j = 0; j < i; j++) {
					if(points[i] >= points[j])
					{
						hasLoweHand = false;
						break;
					}
				}
				if(hasLoweHand)
					winningPlayer = i;
			}
		}
		
		// Display the result and do math stuff
		
		// If nobody emptied their hand, the side with the smallest hand wins
		if(players [winningPlayer].dominoes_in_hand > 0)
		{
			// Blocked hand. With more than two players, the side with the lower total wins,
			// represented by seat 0 or seat 2; with two players, the lower hand wins. An equal
			// total goes to the seat holding the smallest tile. Two players left with 12 and 9
			// give seat 1 the hand and 12 points.
			if(StaticData.playerCount > 2)
			{
				if(yourTeamPoints [0] < yourTeamPoints [1])
					winningPlayer = 0;
				else if(yourTeamPoints [0] > yourTeamPoints [1])
					winningPlayer = 2;
				else
					winningPlayer = playerWithSmallest;
			}
			else
			{
				if(points [0] < points [1])
					winningPlayer = 0;
				else if(points [0] > points [1])
					winningPlayer = 1;
				else
					winningPlayer = playerWithSmallest;
			}
			if(StaticData.playerCount == 2)
				txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.playerCantPlay), false);
			else
			{
					txtHelp.DisplayMsg (Language.instance.Get ((int)XMLTag.teamCantPlay), false);
			}
		}
		// Otherwise a side emptied its hand and won this round; the other side lost it
		else if((StaticData.playerCount > 2 && winningPlayer > 1) || (StaticData.playerCount == 2 && winningPlayer == 1))
		{
			txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.youdontWin), false);
		}
		else
		{
			txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.youWin), false);
		}
		
		// Get the points
		int totalPoints = 0;
		
		// The winner collects the pips of the seats opposite. With two players that is just the
		// other hand. With more, the loop below adds the rest, so winner 0 gets seats 1, 2 and 3,
		// and winner 2 gets seats 3, 0 and 1.
		if(winningPlayer == 0)
		{
			totalPoints += points[1];
		}
		else if(winningPlayer == 1)
		{
			totalPoints += points[0];
		}
		else if(winningPlayer == 2)
		{
			totalPoints += points[3];
		}
		else if(winningPlayer == 3)
		{
			totalPoints += points[2];
		}
		
		if(StaticData.playerCount > 2)
		{
			if(winningPlayer < 2)
			{
				totalPoints += points[2];
				totalPoints += points[3];
			}
			else
			{
				totalPoints += points[0];
				totalPoints += points[1];
			}
		}
		
		if(StaticData.gameType == (int) GameType.AllFives)
		{
			// All Fives rounds the award to the nearest five, so 23 becomes 25 and 22 becomes 20.
			totalPoints = Mathf.RoundToInt(Mathf.Round(totalPoints/5.0f)*5);
		}
		
		// Give the points to the winning side
		
		if((StaticData.playerCount == 2 && winningPlayer==0) || (StaticData.playerCount > 2 && winningPlayer < 2))
		{
			playersHandPoints [0] += totalPoints;
			StaticData.yourPoints += totalPoints;
		}
		else
		{
			StaticData.opponentPoints += totalPoints;
			playersHandPoints [1] += totalPoints;
		}
		
		// Check if game ended, and who won
		gameEnded = false;
		// Reaching the target ends the game and clamps that side's score to it; your side is
		// checked first.
		if(StaticData.yourPoints >= pointsTarget)
		{
			gameEnded = true;
			StaticData.yourPoints = pointsTarget;
		}
		else if(StaticData.opponentPoints >= pointsTarget)
		{
			gameEnded = true;
			StaticData.opponentPoints = pointsTarget;
		}
		
		if(gameEnded)
		{
			EndOfGame();
		}
		else
		{
			StartCoroutine (showEndOfGameContainer());
		}
	}

	/// <summary>
	/// Counts the displayed scores up to the values in StaticData, one step every 0.1 s, updating
	/// the top bar and the end-of-hand totals. The starting values are parsed from the top-bar
	/// texts, so those must hold plain integers.
	/// </summary>
	IEnumerator IncrementScore()
	{
		// When another count is already running, this waits only one frame before continuing.
		if(incrementingScore)
			yield return null;

		int fromYou = int.Parse(yourPointsCount.text);
		int fromThem = int.Parse(yourOpponentCount.text);

		if(fromYou == StaticData.yourPoints && fromThem == StaticData.opponentPoints)
			yield break;
		
		incrementingScore = true;
		int speed = 1;
		// Large gaps count in steps of 2, so going from 40 to 65 shows 42, 44 and so on up to 64,
		// then 65 after clamping.
		if(StaticData.yourPoints - fromYou > 20 || StaticData.opponentPoints - fromThem > 20)
		{
			speed = 2;
		}
		while(fromYou < StaticData.yourPoints || fromThem < StaticData.opponentPoints)
		{
			fromYou += speed;
			fromThem += speed;

			if(fromYou > StaticData.yourPoints)
				fromYou = StaticData.yourPoints;
			if(fromThem > StaticData.opponentPoints)
				fromThem = StaticData.opponentPoints;

			yourPointsCount.text = fromYou.ToString ();
			yourOpponentCount.text = fromThem.ToString ();
			endOfHandYouTotalCount.text = fromYou.ToString ();
			endOfHandOpponentTotalCount.text = fromThem.ToString ();
			DisplayHandAndScoreTexts();
			yield return new WaitForSeconds (0.1f);
		}

		yourPointsCount.text = StaticData.yourPoints.ToString();
		yourOpponentCount.text = StaticData.opponentPoints.ToString ();
		endOfHandYouTotalCount.text = StaticData.yourPoints.ToString ();
		endOfHandOpponentTotalCount.text = StaticData.opponentPoints.ToString ();
		incrementingScore = false;
	}
	
	IEnumerator DelayAndPlayOpponent()
	{
		yield return new WaitForSeconds (1.0f);
		PlayOpponent();
	}
	
	/// <summary>
	/// Plays for the opponent seat to move. It always takes the first tile that the possibleMoves
	/// dictionary enumerates and that tile's first target; both callers start it only after finding
	/// at least one move.
	/// </summary>
	void PlayOpponent()
	{
		// Pick the first playable domino
		int picked_id = 0;
		foreach (KeyValuePair <int, List<int>> pair in possibleMoves)
		{
			picked_id = pair.Key;
			break;
		}
		// Moves the image three levels up and converts its anchored position to pixels to get a
		// screen point over the opponent's row. The conversion adds half the UI size, treating
		// that position as measured from the screen centre.
		dominosUIRects [picked_id].SetParent (dominosUIRects [picked_id].parent.parent.parent);
		Vector2 rectSSpos = new Vector2((dominosUIRects[picked_id].anchoredPosition.x + screenSizeUI.x / 2) / screenSizeUI.x * screenSize.x, (dominosUIRects[picked_id].anchoredPosition.y + screenSizeUI.y / 2) / screenSizeUI.y * screenSize.y);
		cameraRay = mainCam.ScreenPointToRay(rectSSpos);
		
		// The ground hit point becomes the start of the tile's flight to its cell; if the ray
		// misses, the previous start is kept.
		if (Physics.Raycast (cameraRay, out groundHit, 20) )
		{
			if (groundHit.transform == groundTrans) {
				dominoManagers[picked_id].lastLocalPosition = new Vector3(groundHit.point.x, 0, groundHit.point.z);
			}
		}
		dominoManagers[picked_id].lastLocalEulerAngles = new Vector3 (0, 90, 0);
		
		_SM.PlaySound("domino", 0.8f);
		// Same order as a player's drop: link, reposition, then remove the tile from the hand.
		LayDomino (picked_id, possibleMoves[picked_id][0]);
		LayDominoesOnBoard();
		
		Object.Destroy (dominosUIRects [picked_id].gameObject);
		players [playerTurn].idsInHand.Remove (picked_id);
		players [playerTurn].dominoes_in_hand--;
		DisplayPlayerHands ();

		if(StaticData.gameType == (int) GameType.AllFives)
		{
			if (CalculateAllFivesPoints()>0)
			{
				StartCoroutine (DisplayAllFivePoints ());
			}
			else
			{
				NextTurn(true);
			}
		}
		else
		{
			NextTurn(true);
		}
	}
	
	/// <summary>
	/// Draws random boneyard tiles for the opponent until one is playable or the boneyard is empty,
	/// animating each into the opponent's row, and then plays or passes.
	/// </summary>
	IEnumerator OpponnentPickFromBoneYard()
	{
		yield return new WaitForSeconds (0.5f);
		txtHelp.DisplayMsg (Language.instance.Get ((int)XMLTag.boneyard), false); // Opponent can't play, he picks from the bone yard
		yield return new WaitForSeconds (0.5f);
		while(possibleMoves.Count == 0 && boneyardDominoes.Count > 0)
		{
			int picked_id = boneyardDominoes[Random.Range(0, boneyardDominoes.Count)];
			boneyardDominoes.Remove(picked_id);
			players[playerTurn].DistributeDomino(picked_id);
			
			// Turns the boneyard image into an opponent's back. The faces and divider (children 1
			// to 3) and the DominoManagerUI are destroyed, and raycasts are disabled so seat 0
			// cannot tap it.
			Image[] tmpToutch = dominosUIRects [picked_id].GetComponentsInChildren<Image> (true);
			Object.Destroy(tmpToutch[2].gameObject);
			Object.Destroy(tmpToutch[1].gameObject);
			Object.Destroy(tmpToutch[3].gameObject);
			Object.Destroy(dominosUIRects [picked_id].GetComponent<DominoManagerUI>());

			tmpToutch[0].raycastTarget = false;
			
			dominosUIRects [picked_id].sizeDelta = new Vector2 (widthDominoOpponentsUI * 2, widthDominoOpponentsUI);
			// The target is found by briefly parenting the tile into the opponent's row at its
			// hand position and reading that position back under handsParent, so the start and end
			// are in the same space.
			dominosUIRects[picked_id].transform.SetParent(handsParent);
			Vector2 initPos = dominosUIRects[picked_id].anchoredPosition;
			if(playerTurn == 1)
				dominosUIRects[picked_id].transform.SetParent(topOpponentHand);
			else if(playerTurn == 2)
				dominosUIRects[picked_id].transform.SetParent(leftOpponentHand);
			else if(playerTurn == 3)
				dominosUIRects[picked_id].transform.SetParent(rightOpponentHand);
			dominosUIRects[picked_id].anchoredPosition = new Vector2 (0, widthDominoMainPlayerUI * 0.27f);
			dominosUIRects[picked_id].transform.SetParent(handsParent);
			Vector2 targetPos = dominosUIRects[picked_id].anchoredPosition;
			dominosUIRects[picked_id].anchoredPosition = initPos;
			float t = 0;
			Vector2 diffPos = targetPos - initPos;
			// A linear move that takes about a third of a second.
			while(t < 1)
			{
				dominosUIRects[picked_id].anchoredPosition = initPos + diffPos * t;
				t += Time.deltaTime * 3f;
				yield return null;
			}
			if(playerTurn == 1)
				dominosUIRects[picked_id].transform.SetParent(topOpponentHand);
			else if(playerTurn == 2)
				dominosUIRects[picked_id].transform.SetParent(leftOpponentHand);
			else if(playerTurn == 3)
				dominosUIRects[picked_id].transform.SetParent(rightOpponentHand);
			dominosUIRects[picked_id].anchoredPosition = new Vector2 (0, widthDominoMainPlayerUI * 0.27f);
			
			DisplayPlayerHands ();
			// Moves are rebuilt for the same seat after each draw; this is what ends the loop.
			BuildListOfPossibleMoves ();
			yield return new WaitForSeconds (0.5f);
		}
		
		if(possibleMoves.Count == 0)
		{
			// Opponent can't play, he passes
			players[playerTurn].hasPassed = true;
			
			NextTurn(true);
		}
		else
		{
			players[playerTurn].hasPassed = false;
			PlayOpponent();
		}
	}

	/// <summary>
	/// Opens the boneyard for seat 0. The onBoneYard flag is set at once, and the guard stops a
	/// second call from starting another slide.
	/// </summary>
	void ShowBoneYard()
	{
		if (onBoneYard)
			return;

		txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.pickFromTheBoneyard), false);

		onBoneYard = true;

		StartCoroutine (ShowingHidingBoneYard (true));
	}

	/// <summary>
	/// Slides the boneyard panel between x = 580 and 0 along bloopOut over about a third of a
	/// second. Showing waits one second first and runs t from 0 to 1; hiding runs t from 1 to 0 and
	/// then deactivates the panel.
	/// </summary>
	IEnumerator ShowingHidingBoneYard(bool show)
	{
		if(show)
		{
			yield return new WaitForSeconds (1);
			_SM.PlaySound("hint", 0.8f);
		}
		float t = 1;
		if(show)
		{
			boneYardContainer.gameObject.SetActive (true);
			t = 0;
		}
		while((show && t < 1) || (!show && t > 0))
		{
			boneYardContainer.anchoredPosition = new Vector2 (580 - 580 * bloopOut.Evaluate(t), 0);
			t += Time.deltaTime * 3 * (show ? 1 : -1);
			yield return null;
		}
		
		if(show)
		{
			boneYardContainer.anchoredPosition = new Vector2 (0, 0);
		}
		else
		{
			boneYardContainer.gameObject.SetActive (false);
			boneYardContainer.anchoredPosition = new Vector2 (580, 0);
		}
	}

	/// <summary>
	/// Closes the boneyard; it does nothing if the boneyard is not open.
	/// </summary>
	void HideBoneYard()
	{
		if (!onBoneYard)
			return;
		
		onBoneYard = false;
		
		StartCoroutine (ShowingHidingBoneYard (false));
	}

	/// <summary>
	/// Re-spaces every hand as a centred row with 5-unit gaps, keeping each tile's height. Seven
	/// main tiles of width 75 span 7 * 75 + 6 * 5 = 555 units, so the first centre is at -277.5 +
	/// 37.5 = -240.
	/// </summary>
	void DisplayPlayerHands()
	{
		float xPadding = 5;
		for (int i = 0; i < StaticData.playerCount; i++) {
			float domWidth = widthDominoMainPlayerUI;
			if(i > 0)
				domWidth = widthDominoOpponentsUI;
			
			float width = players [i].dominoes_in_hand * domWidth + (players [i].dominoes_in_hand - 1) * xPadding;
			float xStartPos = -width / 2;
			float tmpScale = 1;
			Transform parent;
			if (i == 0)
				parent = mainPlayerHand;
			else if (i == 1)
				parent = topOpponentHand;
			else if (i == 2)
				parent = leftOpponentHand;
			else
				parent = rightOpponentHand;
			
			// Only the bottom and top rows shrink to fit 595 units; nine tiles of width 75 span
			// 715 units, giving a scale of about 0.832.
			if (i == 0 || i == 1) {
				if (width > 600 - xPadding) {
					tmpScale = (600 - xPadding) / width;
				}
			}
			parent.GetComponent<RectTransform> ().localScale = Vector2.one * tmpScale;
			
			for (int j = 0; j < players[i].dominoes_in_hand; j++) {
				xStartPos = xStartPos + domWidth / 2;
				dominosUIRects [players [i].idsInHand [j]].anchoredPosition = new Vector2 (xStartPos, dominosUIRects [players [i].idsInHand [j]].anchoredPosition.y);
				xStartPos = xStartPos + domWidth / 2 + xPadding;
				dominosUIRects [players [i].idsInHand [j]].localScale = Vector2.one;
			}
		}
	}
	
	/// <summary>
	/// Fills possibleMoves for the seat in playerTurn by testing each tile in its hand against
	/// every laid tile. On seat 0's turn it also colours that seat's tiles white when playable and
	/// grey when not. On an empty board every tile gets the single target -1.
	/// </summary>
	void BuildListOfPossibleMoves()
	{
		possibleMoves.Clear();
		int dominoId;
		int layedCount = layed_ids.Count;
		for (int i = 0; i < players[playerTurn].dominoes_in_hand; i++) {
			dominoId = players[playerTurn].idsInHand[i];
			List<int> tmpList = new List<int>();
			if(layedCount == 0)
			{
				tmpList.Add(-1);
			}
			else
			{
				for (int j = 0; j < layedCount; j++) {
					
					// A double accepts a tile that shows its value while it has fewer than two
					// links, or fewer than four if it is the spinner.
					if(dominoManagers[layed_ids[j]].isDouble())
					{
						if((dominoManagers[layed_ids[j]].isSpinner && dominoManagers[layed_ids[j]].connected_count < 4 || dominoManagers[layed_ids[j]].connected_count < 2) && 
						   (dominoManagers[layed_ids[j]].values[0] == dominoManagers[dominoId].values[0] || dominoManagers[layed_ids[j]].values[0] == dominoManagers[dominoId].values[1]))
						{
							tmpList.Add(layed_ids[j]);
						}
					} else {
						
						// A non-double accepts a tile while it has fewer than two links and one of
						// its halves matches the tile without already being the value of a link; a
						// [2|6] linked on its 2 accepts a [6|1] on the 6.
						if(dominoManagers[layed_ids[j]].connected_count < 2)
						{
							for (int k = 0; k < 2; k++) {
								if(dominoManagers[layed_ids[j]].values[k] == dominoManagers[dominoId].values[0] || dominoManagers[layed_ids[j]].values[k] == dominoManagers[dominoId].values[1])
								{
									if(!dominoManagers [layed_ids [j]].connected_dominoes.ContainsValue (dominoManagers [layed_ids [j]].values [k]))
									{
										tmpList.Add(layed_ids[j]);
										break;
									}
								}
							}
						}
					}
				}
			}
			if(tmpList.Count > 0)
			{
				if(!possibleMoves.ContainsKey(dominoId))
				{
					possibleMoves.Add(dominoId, tmpList);
				}
				if(playerTurn == 0)
				{
					dominosUIRects[dominoId].GetComponent<Image>().color = Color.white;
					// Child image 3 is the divider line.
					dominosUIRects [dominoId].GetComponentsInChildren<Image> () [3].color = lineColors [0];
				}
			}
			else
			{
				if(playerTurn == 0)
				{
					dominosUIRects[dominoId].GetComponent<Image>().color = Color.gray;
					dominosUIRects [dominoId].GetComponentsInChildren<Image> () [3].color = lineColors [1];
				}
			}
		}
	}


	/// <summary>
	/// Puts a tile on the board and records its link to the tile it attaches to, with connected_id
	/// -1 marking the first tile. Positions are not computed here; LayDominoesOnBoard computes them
	/// afterwards from these links.
	/// </summary>
	void LayDomino(int id, int connected_id)
	{
		dominoManagers [id].gameObject.SetActive (true);
		layed_ids.Add(id);

		if (connected_id == -1)
		{
			dominoManagers[id].layed_id = 0;
			dominoManagers[id].connected_count = 0;
		}
		else
		{
			layed_increment_id++;
			dominoManagers[id].layed_id = layed_increment_id;
			dominoManagers[id].first_connected_id = connected_id;
			int valueToConnect;
			// The link value is the number the two tiles share. A double links on its own value,
			// and a tile placed on a double links on the double's value. On a non-double, the link
			// uses the end not yet taken, or the first matching half when the target is alone; a
			// [3|1] on a [3|5] already linked on its 5 links on 3.
			if (dominoManagers [id].isDouble ())
				valueToConnect = dominoManagers [id].values [0];
			else if (dominoManagers [connected_id].isDouble ())
				valueToConnect = dominoManagers [connected_id].values [0];
			else if (dominoManagers [connected_id].connected_dominoes.ContainsValue (dominoManagers [connected_id].values [0])) {
				valueToConnect = dominoManagers [connected_id].values [1];
			} else if (dominoManagers [connected_id].connected_dominoes.ContainsValue (dominoManagers [connected_id].values [1])) {
				valueToConnect = dominoManagers [connected_id].values [0];
			} else if (dominoManagers [connected_id].values [0] == dominoManagers [id].values [0] || dominoManagers [connected_id].values [0] == dominoManagers [id].values [1]) {
				valueToConnect = dominoManagers [connected_id].values [0];
			} else {
				valueToConnect = dominoManagers [connected_id].values [1];
			}
			// The link is stored on both tiles under the other tile's id, with the same value.
			dominoManagers[connected_id].connected_dominoes.Add(id, valueToConnect);
			dominoManagers[id].connected_dominoes.Add(connected_id, valueToConnect);
			dominoManagers[id].connected_count = 1;
			dominoManagers[connected_id].connected_count++;
		}

		// Later tiles draw above earlier ones: the body at twice the counter, and the faces and
		// fourth renderer one above that.
		dominoManagers [id].GetComponentsInChildren<SpriteRenderer>(true)[0].sortingOrder = layed_increment_id * 2;
		dominoManagers [id].GetComponentsInChildren<SpriteRenderer>(true)[1].sortingOrder = layed_increment_id * 2 + 1;
		dominoManagers [id].GetComponentsInChildren<SpriteRenderer>(true)[2].sortingOrder = layed_increment_id * 2 + 1;
		dominoManagers [id].GetComponentsInChildren<SpriteRenderer>(true)[3].sortingOrder = layed_increment_id * 2 + 1;

		if(gameHasSpinner && !spinnerPosed)
		{
			// Under the rules set by SetRules, only All Fives reaches this.
			if(dominoManagers[id].isDouble())
			{
				dominoManagers[id].isSpinner = true;
				spinnerPosed = true;
				txtHelp.DisplayMsg(Language.instance.Get ((int) XMLTag.spinner), false);
			}
		}
	}
	
	/// <summary>
	/// Recomputes the grid cells of every laid tile in lay order, each placed relative to the tile
	/// it first linked to, then starts their move animations and refits the camera. bottom_pos and
	/// top_pos are two cells two units apart; the tile is drawn at bottom_pos, with a rotation set
	/// by where top_pos lies.
	/// </summary>
	void LayDominoesOnBoard()
	{
		int layed_ids_count = layed_ids.Count;
		
		// The horizontal limit grows by 1.5 cells per tile but never drops below 20, so 16 tiles
		// give 24.
		maxX = Mathf.CeilToInt(layed_ids_count * 1.5f);
		if (maxX < 20)
			maxX = 20;
		maxY = Mathf.RoundToInt(maxX / boardRatio);
		
		// The bounding box restarts and grows as tiles are placed, so adjustVec sees only the
		// tiles placed before the current one.
		min_point = new Vector2Int (0, 0);
		max_point = new Vector2Int (0, 0);
		
		for (int i = 0; i < layed_ids_count; i++) {
			int tmpId = layed_ids [i];

			Vector2Int pos0 = new Vector2Int(0, 0);
			Vector2Int pos1 = new Vector2Int(0, 0);
			
			if(i == 0)
			{
				// A first double stands across the line at (0,-1) and (0,1), with initVec (2,0) as
				// the direction its first neighbour goes; a first non-double lies along the line
				// at (-1,0) and (1,0).
				if(dominoManagers[tmpId].isDouble())
				{
					pos0 = new Vector2Int(0, -1);
					pos1 = new Vector2Int(0, 1);
					dominoManagers[tmpId].initVec = new Vector2Int(2, 0);
				} else {
					pos0 = new Vector2Int(-1, 0);
					pos1 = new Vector2Int(1, 0);
				}
				updateMinPointMaxPoint(pos0);
				updateMinPointMaxPoint(pos1);
			}
			else
			{
				int connected_id = dominoManagers[tmpId].first_connected_id;
				int linkValue = dominoManagers[tmpId].connected_dominoes[connected_id];
				
				Vector2Int toDoVec = dominoManagers[connected_id].top_pos - dominoManagers[connected_id].bottom_pos;
				
				if(dominoManagers[connected_id].isDouble())
				{
					// A spinner's third and fourth links go perpendicular to the line; for a
					// first-tile spinner, initVec (2,0) gives (0,-2) and then (0,2). From the
					// centre (0,0), the third tile's cells are (0,-3) and (0,-5), unless adjustVec
					// turns it.
					if(dominoManagers[connected_id].isSpinner && dominoManagers[connected_id].connected_so_far > 1)
					{
						// Vertical spinner
						if(dominoManagers[connected_id].connected_so_far == 2)
							toDoVec = new Vector2Int(-dominoManagers[connected_id].initVec.y, -dominoManagers[connected_id].initVec.x);
						else
							toDoVec = new Vector2Int(dominoManagers[connected_id].initVec.y, dominoManagers[connected_id].initVec.x);

						pos0 = middlePos (dominoManagers [connected_id].bottom_pos, dominoManagers [connected_id].top_pos) + toDoVec + halfVec (toDoVec);
						updateMinPointMaxPoint (pos0);
						toDoVec = adjustVec (toDoVec, pos0);
						pos1 = pos0 + toDoVec;
						// Each of these swaps keeps bottom_pos on the cell of values[0] and
						// top_pos on the cell of values[1].
						if(linkValue == dominoManagers[tmpId].values[1])
						{
							Vector2Int tmp = pos1;
							pos1 = pos0;
							pos0 = tmp;
						}
					}
					else
					{
						// Horizontal
						Vector2Int initVec = dominoManagers[connected_id].initVec;
						// Tiles on a double's sides continue along its initVec from its centre.
						// The first tile's second link is the exception: connected_so_far is 1
						// there, so the direction reverses and the line grows on the other side. A
						// first double at the origin therefore puts its first neighbour at
						// (2,0)-(4,0) and its second at (-2,0)-(-4,0).
						if(dominoManagers[connected_id].connected_so_far == 1 && layed_ids[0] == connected_id)
							initVec = toNegative(initVec);
						
						pos0 = middlePos (dominoManagers [connected_id].bottom_pos, dominoManagers [connected_id].top_pos) + initVec;
						pos1 = pos0 + initVec;
						updateMinPointMaxPoint(pos0);
						updateMinPointMaxPoint(pos1);
						
						if(linkValue == dominoManagers [tmpId].values [1])
						{
							Vector2Int tmp = pos1;
							pos1 = pos0;
							pos0 = tmp;
						}
					}
					// Counts the links placed so far on this double during this pass. The reset
					// below happens when the double itself is placed, which lay order puts before
					// any of its neighbours.
					dominoManagers[connected_id].connected_so_far++;
				}
				else
				{
					// The line grows away from the end the link uses; a link on values[0] leaves
					// from bottom_pos in the reverse direction. With a first [3|5] at
					// (-1,0)-(1,0), a tile linked on the 5 starts from (1,0) with step (2,0) and
					// gets cells (3,0) and (5,0).
					Vector2Int startPos = dominoManagers [connected_id].top_pos;
					if(linkValue == dominoManagers [connected_id].values [0])
					{
						toDoVec = toNegative(toDoVec);
						startPos = dominoManagers [connected_id].bottom_pos;
					}
					
					// A double placed on a non-double stands across the line, centred at the start
					// plus the step, with cells one unit either side. If not turned, a step of
					// (2,0) from (1,0) gives centre (3,0) and cells (3,-1) and (3,1). The step is
					// stored as initVec for the tiles that follow, and adjustVec looks ahead by
					// the double's link count plus one.
					if(dominoManagers [tmpId].isDouble())
					{
						// First instance of Horizontal double
						toDoVec = adjustVec (toDoVec, startPos, dominoManagers [tmpId].connected_dominoes.Count + 1);
						pos1 = startPos + toDoVec;
						dominoManagers[tmpId].initVec = toDoVec;
						pos0 = pos1;
						if(toDoVec.x == 0)
						{
							pos1.x -= 1;
							pos0.x += 1;
						}
						else
						{
							pos1.y -= 1;
							pos0.y += 1;
						}
						updateMinPointMaxPoint(pos1);
						updateMinPointMaxPoint(pos0);
					}
					else
					{
						int addition = 1;
						// When this tile already has a later neighbour, the look-ahead widens to
						// leave room for it: a spinner neighbour adds its link count plus 3, and
						// another double its link count plus 2.
						if(dominoManagers[tmpId].connected_dominoes.Count > 1)
						{
							// Second instance
							
							// Iterate the doubles, and add or not the spinner for integrating the turning
							foreach(KeyValuePair<int, int> pair in dominoManagers[tmpId].connected_dominoes)
							{
								if(pair.Key == connected_id)
									continue;
								
								if(dominoManagers[pair.Key].isSpinner)
								{
									addition = dominoManagers [pair.Key].connected_dominoes.Count + 3;
								}
								else if(dominoManagers[pair.Key].isDouble())
								{
									addition = dominoManagers [pair.Key].connected_dominoes.Count + 2;
								}
							}
						}
						toDoVec = adjustVec(toDoVec, startPos, addition);
						
						pos1 = startPos + toDoVec;
						pos0 = pos1 + toDoVec;
						updateMinPointMaxPoint(pos0);
						if(linkValue == dominoManagers [tmpId].values [0])
						{
							Vector2Int tmp = pos1;
							pos1 = pos0;
							pos0 = tmp;
						}
					}
				}
			}
			
			// connected_so_far restarts at 0 for the first tile and at 1 for every other tile,
			// counting the one link to the tile it was placed from.
			if(i == 0)
				dominoManagers[tmpId].connected_so_far = 0;
			else
				dominoManagers[tmpId].connected_so_far = 1;
			
			dominoManagers [tmpId].bottom_pos = pos0;
			dominoManagers [tmpId].top_pos = pos1;
			
			LayDominoInItsCoordinates(tmpId);
		}
		
		AdjustCamera ();
	}
	
	/// <summary>
	/// Fits the orthographic camera to the bounding box of all laid cells and eases its size and
	/// position toward that fit.
	/// </summary>
	void AdjustCamera()
	{
		int layed_ids_count = layed_ids.Count;
		min_point = new Vector2Int (0, 0);
		max_point = new Vector2Int (0, 0);
		for (int i = 0; i < layed_ids_count; i++) {
			updateMinPointMaxPoint (dominoManagers [layed_ids [i]].bottom_pos);
			updateMinPointMaxPoint (dominoManagers [layed_ids [i]].top_pos);
		}
		// Width in cells plus 2, then one more as margin; a box from x -5 to 7 gives 15.
		float camWidth = Mathf.Abs (min_point.x) + Mathf.Abs (max_point.x) + 2;
		camWidth++; 	// Margin
		if (StaticData.playerCount > 2) {
			// With side opponents, the width grows so the board clears their columns; with
			// opponent tiles 50 wide it grows by 600 / 425, about 1.41.
			camWidth = camWidth * screenSizeUI.x / (screenSizeUI.x - (widthDominoOpponentsUI * 3.5f));
		}
		
		float camHeight = camWidth / screenRatio;
		// Height needed for the rows, scaled from the board area to the whole screen. In the
		// two-player example, a box from y -3 to 3 needs (6 + 4) / 699.79 * 1066.67, about 15.24.
		// That is less than 15 / 0.5625 = 26.67, so the width decides.
		float currentCamHeight = ((Mathf.Abs (min_point.y) + Mathf.Abs (max_point.y) + 4) / boardHeightUI) * screenSizeUI.y;

		if (currentCamHeight > camHeight)
			camHeight = currentCamHeight;
		
		// The orthographic size is half the height and never below 10, here 13.33.
		float bounds_y = camHeight / 2;
		bounds_y = Mathf.Max (bounds_y, 10);

		targetCameraSize = bounds_y;

		// Shifts the camera so the board sits in the board area rather than mid-screen, here by
		// 26.67 * 64.69 / 1066.67, about 1.62 units.
		float yPadding = bounds_y * 2f * centerBoardFromCenterScreenUI / screenSizeUI.y;
		targetCameraPos = new Vector3 ((min_point.x + max_point.x) / 2f, cam.position.y, (min_point.y + max_point.y) / 2f - yPadding);

		if (!adjustingCamera)
			StartCoroutine (AdjustCameraSize ());
		if (!adjustingCameraPos)
			StartCoroutine (AdjustCameraPos ());
	}
	
	void updateMinPointMaxPoint(Vector2Int point)
	{
		min_point.x = Mathf.Min (min_point.x, point.x);
		min_point.y = Mathf.Min (min_point.y, point.y);
		max_point.x = Mathf.Max (max_point.x, point.x);
		max_point.y = Mathf.Max (max_point.y, point.y);
	}
	
	Vector2Int toNegative(Vector2Int vec)
	{
		return new Vector2Int (-vec.x, -vec.y);
	}
	
	/// <summary>
	/// Rounds the midpoint of two cells; (0,-1) and (0,1) give (0,0).
	/// </summary>
	Vector2Int middlePos(Vector2Int vec1, Vector2Int vec2)
	{
		return new Vector2Int (Mathf.RoundToInt((vec1.x + vec2.x) / 2f), Mathf.RoundToInt((vec1.y + vec2.y) / 2f));
	}
	
	/// <summary>
	/// Half of a step, rounded, so (0,-2) gives (0,-1).
	/// </summary>
	Vector2Int halfVec(Vector2Int vec)
	{
		return new Vector2Int (Mathf.RoundToInt(vec.x / 2f), Mathf.RoundToInt(vec.y / 2f));
	}
	
	/// <summary>
	/// Span of the box if it were extended to a new end. The box always contains the origin, so
	/// adding the absolute values gives its width.
	/// </summary>
	bool IsTooFar(int min, int max, int d)
	{
		return Mathf.Abs (min) + Mathf.Abs(max) > d;
	}
	
	/// <summary>
	/// Returns the step a line should take from start_pos: unchanged, or turned 90 degrees when
	/// multiplier steps would push the box wider than maxX or taller than maxY. Horizontal lines
	/// turn toward row y = 0 and vertical lines toward column x = 0. On those exact lines, a
	/// rightward line turns to negative y, a leftward one to positive y, an upward one to positive
	/// x and a downward one to negative x.
	/// </summary>
	Vector2Int adjustVec(Vector2Int vec, Vector2Int start_pos, int multiplier = 1)
	{
		Vector2Int endpt = start_pos + vec * multiplier;
		// Example: from (19,2) with step (2,0), a box from -3 to 19 and maxX 20, the end at 21
		// would span 24, so the step becomes (0,-2).
		if((endpt.x < min_point.x && IsTooFar(endpt.x, max_point.x, maxX)) || (endpt.x > max_point.x && IsTooFar(endpt.x, min_point.x, maxX)) ||
		   (endpt.y < min_point.y && IsTooFar(endpt.y, max_point.y, maxY)) || (endpt.y > max_point.y && IsTooFar(endpt.y, min_point.y, maxY)))
		{
			// Move forward too far
			if(vec.y == 0)
			{
				// Horizontal
				if((start_pos.y > 0 && vec.x < 0) || (start_pos.y < 0 && vec.x > 0))
					return new Vector2Int(0, vec.x);
				else
					return new Vector2Int(0, -vec.x);
			}
			else
			{
				//Vertical
				if((start_pos.x > 0 && vec.y > 0) || (start_pos.x < 0 && vec.y < 0))
					return new Vector2Int(-vec.y, 0);
				else 
					return new Vector2Int(vec.y, 0);
			}
		}
		return vec;
	}
	
	/// <summary>
	/// Turns the cell pair into a world pose, with board x as world x and board y as world z. The y
	/// rotation is 0 when top_pos is right of bottom_pos, 180 when it is left, -90 when it is above
	/// in the same column and 90 when it is below.
	/// </summary>
	void LayDominoInItsCoordinates(int id)
	{
		int posX0 = dominoManagers [id].bottom_pos.x;
		int posY0 = dominoManagers [id].bottom_pos.y;
		int posX1 = dominoManagers [id].top_pos.x;
		int posY1 = dominoManagers [id].top_pos.y;
		
		Vector3 newEulerAngles = new Vector3 (0, 0, 0);
		if (posX1 <= posX0) {
			if (posX1 < posX0)
				newEulerAngles.y = 180;
			else if (posY1 > posY0)
				newEulerAngles.y = -90;
			else 
				newEulerAngles.y = 90;
		}

		StartCoroutine(MoveDominoToNewPlace(id, new Vector3(posX0, 0, posY0), newEulerAngles));
	}
	
	/// <summary>
	/// Moves and turns the tile linearly from its last pose over about a third of a second, then
	/// records the target as its new last pose. Tiles that did not move get a zero difference and
	/// stay still. Euler angles are interpolated as plain numbers, so going from 90 to -90 turns
	/// through 180 degrees.
	/// </summary>
	IEnumerator MoveDominoToNewPlace(int id, Vector3 targetPos, Vector3 targetRot)
	{
		float t = 0;
		Vector3 diffPos = targetPos - dominoManagers [id].lastLocalPosition;
		Vector3 diffRot = targetRot - dominoManagers [id].lastLocalEulerAngles;
		while (t < 1) {
			dominoManagers [id].trans.localPosition = dominoManagers [id].lastLocalPosition + diffPos * t;
			dominoManagers [id].trans.localEulerAngles = dominoManagers [id].lastLocalEulerAngles + diffRot * t;
			t += Time.deltaTime * 3.0f;
			yield return null;
		}
		dominoManagers [id].lastLocalPosition = targetPos;
		dominoManagers [id].lastLocalEulerAngles = targetRot;
		dominoManagers [id].trans.localPosition = targetPos;
		dominoManagers [id].trans.localEulerAngles = targetRot;
	}
	
	/// <summary>
	/// Eases the orthographic size toward targetCameraSize, closing a share of the gap each frame
	/// that grows with frame time, and snaps once within 0.05. The flag lets AdjustCamera change
	/// the target midway without starting a second loop.
	/// </summary>
	IEnumerator AdjustCameraSize()
	{
		if (adjustingCamera)
			yield break;
		
		adjustingCamera = true;
		
		while (Mathf.Abs (targetCameraSize - cameraSize) > 0.05f) {
			cameraSize = Mathf.Lerp (cameraSize, targetCameraSize, Time.deltaTime * 4.0f);
			Camera.main.orthographicSize = cameraSize;
			yield return null;
		}

		Camera.main.orthographicSize = targetCameraSize;
		cameraSize = targetCameraSize;
		
		adjustingCamera = false;
	}
	
	/// <summary>
	/// Same easing, applied to the camera position.
	/// </summary>
	IEnumerator AdjustCameraPos()
	{
		if (adjustingCameraPos)
			yield break;
		
		adjustingCameraPos = true;
		
		while (Vector3.Distance (targetCameraPos, cam.position) > 0.05f) {
			cam.position = Vector3.Lerp (cam.position, targetCameraPos, Time.deltaTime * 4.0f);
			yield return null;
		}
		
		cam.position = targetCameraPos;
		
		adjustingCameraPos = false;
	}

	/// <summary>
	/// Sums the open ends of the line. With estimation true, it returns a preview of placing the
	/// touched tile on connected_id, leaving that target out. Otherwise it records which tiles were
	/// counted and writes "+sum" into the label that DisplayAllFivePoints reads back. When that sum
	/// is a multiple of five it adds it to the side of the seat in playerTurn and returns it; any
	/// other sum returns 0.
	/// </summary>
	int CalculateAllFivesPoints(bool estimation = false, int connected_id = 0)
	{
		int totalSize = layed_ids.Count;
		
		if(totalSize == 0)
		{
			return 0;
		}
		DominoManager tmpDManager;
		int points = 0;

		if(!estimation)
			allFivesEndsToAnimate.Clear();

		for (int i = 0; i < totalSize; i++) {
			tmpDManager = dominoManagers[layed_ids[i]];
			// connected_count is 0 only for a first tile with nothing linked yet, which is then
			// the only tile on the board; both halves count and the loop stops. A lone [5|5]
			// scores 10.
			if(tmpDManager.connected_count == 0)
			{
				// First domino
				points = tmpDManager.values[0] + tmpDManager.values[1];
				// A preview onto a lone non-double keeps only the half that the new tile leaves
				// free.
				if(estimation && !tmpDManager.isDouble())
				{
					if(dominoManagers[touchedDM.domino_id].values[0] == tmpDManager.values[0] || dominoManagers[touchedDM.domino_id].values[1] == tmpDManager.values[0])
						points -= tmpDManager.values[0];
					else
						points -= tmpDManager.values[1];
				}
				allFivesEndsToAnimate.Add(tmpDManager.trans);
				break;
			}
			else if(tmpDManager.connected_count <=1)
			{

				// Tiles with exactly one link are line ends: a non-double counts its unlinked half
				// and a double counts both halves, while tiles with two or more links count
				// nothing. Ends of 3, a double [3|3] and 6 make 3 + 6 + 6 = 15, which scores.
				if(!estimation || tmpDManager.domino_id != connected_id)
				{

					// Calculate ends
					if(!tmpDManager.isDouble())
					{
						if(tmpDManager.connected_dominoes.ContainsValue (tmpDManager.values[0]))
						{
							points += tmpDManager.values[1];
						}
						else
						{
							points += tmpDManager.values[0];
						}
					}
					else
					{
						points += tmpDManager.values[0] + tmpDManager.values[1];
					}

					if(!estimation)
						allFivesEndsToAnimate.Add(tmpDManager.trans);
				}
			}
		}
		if(estimation)
		{
			return points;
		}
		else
		{
			topPartAllFivePtText.GetComponentInChildren<Text>(true).text = "+" + points.ToString();

			// A sum of zero also passes this test and returns 0, which callers treat as no score.
			if(points % 5 == 0)
			{
				if((StaticData.playerCount == 2 && playerTurn == 0) || (StaticData.playerCount > 2 && playerTurn < 2))
				{
					StaticData.yourPoints += points;
				}
				else
				{
					StaticData.opponentPoints += points;
				}

				// Scores are clamped at the target; DisplayAllFivePoints then ends the game.
				if(StaticData.yourPoints >= pointsTarget)
				{
					StaticData.yourPoints = pointsTarget;
				}
				else if(StaticData.opponentPoints >= pointsTarget)
				{
					StaticData.opponentPoints = pointsTarget;
				}

				return points;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Animates an All Fives score, then ends the game or passes the turn; it must follow a scoring
	/// call to CalculateAllFivesPoints, whose label text and counted ends it reads. A shadow copy
	/// grows and fades over each counted end while the "+points" label fades in. The label then
	/// flies into the scoring side's counter, shrinking to a fifth of its size, before the score
	/// counts up.
	/// </summary>
	IEnumerator DisplayAllFivePoints()
	{
		yield return new WaitForSeconds(0.5f);
		_SM.PlaySound("match", 0.8f);
		// The points are read back from the label text that CalculateAllFivesPoints wrote, without
		// the leading plus.
		int pts = int.Parse(topPartAllFivePtText.GetComponentInChildren<Text>(true).text.TrimStart(new char[] { '+' }));
		if((StaticData.playerCount == 2 && playerTurn == 0) || (StaticData.playerCount > 2 && playerTurn < 2))
			txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.allFivePointsSelf, "10", pts.ToString()), false);
		else
			txtHelp.DisplayMsg (Language.instance.Get ((int) XMLTag.allFivePointsOpponent, "10", pts.ToString()), false);

		int arrSize = allFivesEndsToAnimate.Count;
		Transform[] counterPart = new Transform[arrSize];
		SpriteRenderer[] counterPartSR = new SpriteRenderer[arrSize];

		for (int i = 0; i < arrSize; i++) {
			GameObject tmpAllFivePart = Object.Instantiate(shadowDominoPrefab, allFivesEndsToAnimate[i]);
			counterPart[i] = tmpAllFivePart.transform;
			counterPartSR[i] = tmpAllFivePart.GetComponent<SpriteRenderer>();
			counterPartSR[i].sortingOrder = 0;

			// Each copy takes the pose of its end tile's first child.
			counterPart[i].localPosition = allFivesEndsToAnimate[i].GetChild(0).localPosition;
			counterPart[i].localRotation = allFivesEndsToAnimate[i].GetChild(0).localRotation;
			counterPart[i].localScale = allFivesEndsToAnimate[i].GetChild(0).localScale;
		}

		float t = 0;
		float tmpScl;
		// Needs at least one counted end, which a nonzero score always has.
		float initScale = counterPart[0].localScale.x;
		Color tmpColor = new Color(1,1,1,1);
		topPartAllFivePtText.gameObject.SetActive (true);
		topPartAllFivePtText.SetParent (topPartTransform);
		topPartAllFivePtText.anchoredPosition = new Vector2 (0, -220f);
		topPartAllFivePtText.localScale = new Vector3 (1, 1, 1);
		CanvasGroup cg = topPartAllFivePtText.GetComponent<CanvasGroup> ();
		while(t < 1)
		{
			// The growth curve is read at five times t, so it runs through its first unit in the
			// first fifth of the animation, about 0.17 s of the 0.83 s.
			tmpScl = initScale * (1 + smoothOut.Evaluate(t*5));
			tmpColor.a = 1-t;
			cg.alpha = t;
			for (int i = 0; i < arrSize; i++) {
				counterPart[i].localScale = new Vector3(tmpScl, tmpScl, tmpScl);
				counterPartSR[i].color = tmpColor;
			}

			t += Time.deltaTime * 1.2f;
			yield return null;
		}
		for (int i = 0; i < arrSize; i++) {
			Object.Destroy(counterPart[i].gameObject);
		}
		
		yield return new WaitForSeconds(0.3f);
		// After reparenting, easing anchoredPosition to zero brings the label onto the scoring
		// counter.
		if((StaticData.playerCount == 2 && playerTurn == 0) || (StaticData.playerCount > 2 && playerTurn < 2))
			topPartAllFivePtText.SetParent (yourPointsCount.transform);
		else
			topPartAllFivePtText.SetParent (yourOpponentCount.transform);
		t = 0;
		Vector2 initPos = topPartAllFivePtText.anchoredPosition;
		while(t < 1)
		{
			float tmpWithSmooth = smoothInSmoothOut.Evaluate(t);
			topPartAllFivePtText.anchoredPosition = initPos * (1 - tmpWithSmooth);
			topPartAllFivePtText.localScale = new Vector3(1 - tmpWithSmooth * 0.8f, 1 - tmpWithSmooth * 0.8f, 1 - tmpWithSmooth * 0.8f);
			
			t += Time.deltaTime * 4f;
			yield return null;
		}

		// The count-up runs on its own while the turn moves on.
		StartCoroutine(IncrementScore());

		topPartAllFivePtText.gameObject.SetActive (false);

		if(StaticData.yourPoints >= pointsTarget || StaticData.opponentPoints >= pointsTarget)
		{
			EndOfGame();
		}
		else
		{
			NextTurn(true);
		}
	}


	/// <summary>
	/// Sets the localised top-bar titles and places the fixed parts: the hand title after the menu
	/// button, and each count at its title's width plus 4 units.
	/// </summary>
	void InitiateHandAndScoreTexts()
	{
		// Initiate texts and sizes
		handTitle.text = Language.instance.Get ((int) XMLTag.hand);
		yourPointsTitle.text = Language.instance.Get ((int) XMLTag.you);
		yourOpponentTitle.text = Language.instance.Get ((int) XMLTag.opponent);

		topBarPreferredWidths = new float[] {handTitle.preferredWidth, 0.0f, yourPointsTitle.preferredWidth, 0.0f, yourOpponentTitle.preferredWidth, 0.0f};
		topBarRects = new RectTransform[] {handTitle.GetComponent<RectTransform>(),
			handCount.GetComponent<RectTransform>(),
			yourPointsTitle.GetComponent<RectTransform>(),
			yourPointsCount.GetComponent<RectTransform>(),
			yourOpponentTitle.GetComponent<RectTransform>(),
			yourOpponentCount.GetComponent<RectTransform>()};

		topBarPadding = 15.0f;
		topBarTextPadding = 4.0f;

		topBarRects [0].anchoredPosition = new Vector2 (topBarPadding * 2 + menuBtn.sizeDelta.x, -topBarPadding);
		topBarRects [1].anchoredPosition = new Vector2 (topBarPreferredWidths [0] + topBarTextPadding, 0);
		topBarRects [3].anchoredPosition = new Vector2 (topBarPreferredWidths [2] + topBarTextPadding, 0);
		topBarRects [5].anchoredPosition = new Vector2 (topBarPreferredWidths [4] + topBarTextPadding, 0);
	}

	void DisplayHandAndScoreTexts()
	{
		// Display texts values, so the size changed, then we move the "opponent score" and "your score"
		topBarPreferredWidths [1] = handCount.preferredWidth;
		topBarPreferredWidths [3] = yourPointsCount.preferredWidth;
		topBarPreferredWidths [5] = yourOpponentCount.preferredWidth;

		// The opponent pair is right-aligned; on a 600-unit-wide UI with an 80-unit title and a
		// 30-unit count, it starts at 600 - 15 - 30 - 4 - 80 = 471.
		topBarRects [4].anchoredPosition = new Vector2 (screenSizeUI.x - topBarPadding - topBarPreferredWidths [5] - topBarTextPadding - topBarPreferredWidths [4], -topBarPadding);

		// Center the text "your points X" between the left and right parts
		float paddingLeft = topBarRects [0].anchoredPosition.x + topBarPreferredWidths [0] + topBarTextPadding + topBarPreferredWidths [1];
		float paddingRight = topBarRects[4].anchoredPosition.x - paddingLeft;
		float paddingMid = topBarPreferredWidths [2] + topBarTextPadding + topBarPreferredWidths [3];
		// With the left part ending at 200, the gap to 471 is 271, so a pair 100 units wide starts
		// at 200 + (271 - 100) / 2 = 285.5.
		topBarRects [2].anchoredPosition = new Vector2 (paddingLeft + (paddingRight - paddingMid) * 0.5f, -topBarPadding);
	}

	/// <summary>
	/// Shows the end-of-hand panel. It fills the panel's texts, reveals the top opponent's
	/// remaining tiles face up and slides that row down, then raises the panel from 800 units below
	/// and starts the score count. If seat 1 has no tiles left, a one-second pause replaces the
	/// reveal.
	/// </summary>
	IEnumerator showEndOfGameContainer()
	{
		endOfHandTitle.text = Language.instance.Get ((int)XMLTag.end_of_this_hand);
		endOfHandYouTitle.text = Language.instance.Get ((int) XMLTag.you);
		endOfHandOpponentTitle.text = Language.instance.Get ((int) XMLTag.opponent);
		continueBtnTxt.text = Language.instance.Get ((int) XMLTag.continue_);

		endOfHandHandText[0].text = Language.instance.Get ((int)XMLTag.hand);
		endOfHandHandText[1].text = Language.instance.Get ((int)XMLTag.hand);
		endOfHandTotalText[0].text = Language.instance.Get ((int)XMLTag.total);
		endOfHandTotalText[1].text = Language.instance.Get ((int)XMLTag.total);

		endOfHandYouHandCount.text = playersHandPoints [0].ToString ();
		endOfHandYouTotalCount.text = StaticData.yourPoints.ToString ();
		endOfHandOpponentHandCount.text = playersHandPoints [1].ToString ();
		endOfHandOpponentTotalCount.text = StaticData.opponentPoints.ToString ();
		endOfHandRule.text = Language.instance.Get ((int)XMLTag.pointsTarget, "100", pointsTarget.ToString ());

		yield return new WaitForSeconds(0.5f);
		float t = 0;
		float tmpVal;
		if(players[1].dominoes_in_hand > 0)
		{
			int childCount = shadowEndofhandTopPlayer.Length;
			for (int i = 0; i < childCount; i++) {
				shadowEndofhandTopPlayer[i].SetActive(true);
			}
			// The faces are sized for the smaller opponent tile: the usual face layout times the
			// opponent-to-main width ratio, which is two thirds as SetUISizes sets it.
			float tmpScl = widthDominoOpponentsUI / widthDominoMainPlayerUI;
			for (int i = 0; i < players[1].dominoes_in_hand; i++) {
				int picked_id = players[1].idsInHand[i];

				Transform tmpParent = dominosUIRects[picked_id].transform;
				for (int j = 0; j < 2; j++) {

					GameObject faceUp_obj = Instantiate(faceUpDominoUIPrefab, tmpParent);

					faceUp_obj.GetComponent<Image>().sprite = GetFaceSprite(dominoManagers[picked_id].values[j]);

					RectTransform faceRect = faceUp_obj.GetComponent<RectTransform>();
					faceRect.localScale = Vector2.one;
					faceRect.sizeDelta = Vector2.one * widthDominoMainPlayerUI * 0.93f * tmpScl;
					faceRect.anchoredPosition = new Vector2(widthDominoMainPlayerUI * 0.47f * tmpScl - j * widthDominoMainPlayerUI * 0.93f * tmpScl, 0);
				}
				RectTransform lineRect = Instantiate(lineDominoUIPrefab, tmpParent).GetComponent<RectTransform>();
				lineRect.localScale = Vector2.one;
				lineRect.sizeDelta = new Vector2(2 * tmpScl, widthDominoMainPlayerUI * 0.8f * tmpScl);
				lineRect.anchoredPosition = new Vector2(0, 0);
			}
			
			RectTransform rectParent = topOpponentHand.parent.GetComponent<RectTransform>();
			RectTransform rect = topOpponentHand.GetComponent<RectTransform>();
			float yPos = rect.anchoredPosition.y;
			float yPosParent = rectParent.anchoredPosition.y;

			// The parent and the row both drop by 0.87 main tile widths over half a second along
			// bloopOut.
			while(t < 1)
			{
				tmpVal = bloopOut.Evaluate(t);
				rectParent.anchoredPosition = new Vector2(0, yPosParent - tmpVal * widthDominoMainPlayerUI * 0.87f);
				rect.anchoredPosition = new Vector2(0, yPos - tmpVal * widthDominoMainPlayerUI * 0.87f);
				
				t += Time.deltaTime * 2.0f;
				yield return null;
			}
			
			rectParent.anchoredPosition = new Vector2(0, yPosParent - widthDominoMainPlayerUI * 0.87f);
			rect.anchoredPosition = new Vector2(0, yPos - widthDominoMainPlayerUI * 0.87f);
		}
		else
		{
			yield return new WaitForSeconds(1);
		}
		
		endOfHandContainer.gameObject.SetActive(true);
		t = 0;
		while(t < 1)
		{
			tmpVal = smoothInSmoothOut.Evaluate(t);
			endOfHandContainer.anchoredPosition = new Vector2(0, -800 + 800 * tmpVal);
			
			t += Time.deltaTime * 2.0f;
			yield return null;
		}
		endOfHandContainer.anchoredPosition = new Vector2(0, 0);

		if(StaticData.gameType ==(int) GameType.AllFives)
			txtHelp.DisplayMsg (Language.instance.Get ((int)XMLTag.pressContinueToNextHand), true);
		else
			txtHelp.DisplayMsg (Language.instance.Get ((int)XMLTag.pressContinueToNextRound), true);

		StartCoroutine (IncrementScore ());
	}
	
	/// <summary>
	/// Moves on to the next hand. It raises the hand count and stores the current seat so that
	/// Start begins the next hand after it, then scene 1 loads after the fade.
	/// </summary>
	public void ContinueBtn()
	{
		_SM.PlaySound ("click", 0.8f);
		StaticData.handCount++;

		StaticData.playerTurn = playerTurn;

		StartCoroutine(AnimationLoadingContainer(true));
		StartCoroutine (WaitAndLoadScene ());
	}

	/// <summary>
	/// After a second, shows an interstitial and loads scene 1, unless ShowRating returns true, in
	/// which case this method loads nothing.
	/// </summary>
	IEnumerator WaitAndLoadScene()
	{
		yield return new WaitForSeconds (1.0f);
		if(!ratingManager.ShowRating())
		{
			if(AdManager.instance != null)
			{
				AdManager.instance.ShowEndGameInterstitial();
			}
			SceneManager.LoadScene(1);
		}
	}
	
	/// <summary>
	/// Fades the loading screen in or out over about a third of a second. Fading out also
	/// deactivates it, and fading in holds full opacity for another 0.2 s.
	/// </summary>
	IEnumerator AnimationLoadingContainer(bool show)
	{
		loadingContainerText.text = Language.instance.Get ((int) XMLTag.loading);
		float t = 0;
		loadingContainer.gameObject.SetActive (true);
		while (t < 1) {
			if(show)
			{
				loadingContainer.alpha = t;
			}
			else
			{
				loadingContainer.alpha = 1 - t;
			}
			t += Time.deltaTime * 3;
			yield return null;
		}

		if (show) {
			loadingContainer.alpha = 1;
			yield return new WaitForSeconds (0.2f);
		} else {
			loadingContainer.gameObject.SetActive (false);
		}
	}
	
	
	/// <summary>
	/// Opens the settings panel and pauses input. It is refused once the hand or game is over, or
	/// while another panel is animating.
	/// </summary>
	public void ShowSettings()
	{
		if (handEnded || gameEnded)
			return;
		
		if(animatingContainer)
			return;
		
		_SM.PlaySound ("click", 0.8f);
		
		gamePaused = true;
		settingsDesignText.text = Language.instance.Get ((int) XMLTag.design);
		settingsSoundText.text = Language.instance.Get ((int) XMLTag.glb_sound);
		settingsMusicText.text = Language.instance.Get ((int) XMLTag.glb_music);
		thisGameIsSavedAutomatically.text = Language.instance.Get ((int) XMLTag.thisGameIsSavedAutomatically);
		settingsMainMenuTxt.text = Language.instance.Get ((int) XMLTag.mainMenu);
		settingsRestartTxt.text = Language.instance.Get ((int) XMLTag.restart);
		
		if(StaticData.hasSound)
			soundImg.sprite = hasSoundSprite;
		else
			soundImg.sprite = hasNoSoundSprite;
		
		if(StaticData.hasMusic)
			musicImg.sprite = hasMusicSprite;
		else
			musicImg.sprite = hasNoMusicSprite;
		
		StartCoroutine(AnimatingContainer(true, settingsContainer, settingsBody));
	}

	/// <summary>
	/// Closes the settings panel and lets Update read touches again.
	/// </summary>
	public void HideSettings()
	{
		if(animatingContainer)
			return;
		
		_SM.PlaySound ("click", 0.8f);
		
		gamePaused = false;
		StartCoroutine(AnimatingContainer(false, settingsContainer, settingsBody));
	}
	
	/// <summary>
	/// Flips sound on or off. The "nosound" PlayerPrefs key is written when sound is turned off and
	/// removed when it is turned on, and the click plays only after sound is turned on.
	/// </summary>
	public void ToggleSound()
	{
		StaticData.hasSound = !StaticData.hasSound;
		if(StaticData.hasSound)
		{
			_SM.PlaySound ("click", 0.8f);
			soundImg.sprite = hasSoundSprite;
			if(PlayerPrefs.HasKey("nosound"))
				PlayerPrefs.DeleteKey("nosound");
		}
		else
		{
			soundImg.sprite = hasNoSoundSprite;
			PlayerPrefs.SetInt("nosound", 1);
		}
	}
	
	/// <summary>
	/// Flips music on or off. The "nomusic" key is handled the same way, and the music manager,
	/// when present, starts or stops playback.
	/// </summary>
	public void ToggleMusic()
	{
		StaticData.hasMusic = !StaticData.hasMusic;
		if(StaticData.hasMusic)
		{
			musicImg.sprite = hasMusicSprite;
			if(PlayerPrefs.HasKey("nomusic"))
				PlayerPrefs.DeleteKey("nomusic");
			if(MusicManager.instance!=null)
				MusicManager.instance.PlayMusic ();
		}
		else
		{
			musicImg.sprite = hasNoMusicSprite;
			PlayerPrefs.SetInt("nomusic", 1);
			if(MusicManager.instance!=null)
				MusicManager.instance.StopMusic ();
		}
	}
	
	/// <summary>
	/// Slides a panel body in from below while its dark backdrop fades to half opacity, or reverses
	/// that and deactivates the panel. The start offset is the body height plus half the space
	/// around it, so a 400-unit body on a 1066.67-unit screen starts 733.33 units down.
	/// animatingContainer blocks the other panel buttons until it finishes.
	/// </summary>
	IEnumerator AnimatingContainer(bool show, GameObject container, RectTransform body)
	{
		animatingContainer = true;
		
		Image blackBG = container.GetComponent<Image>();
		Color c = blackBG.color;
		if(show)
		{
			container.SetActive(true);
		}
		float t = 0;
		float bottomY = body.sizeDelta.y + (screenSizeUI.y - body.sizeDelta.y) * 0.5f;

		while(t < 1)
		{
			float tmpAnim;
			if(show)
			{
				tmpAnim = smoothInSmoothOut.Evaluate(t);
			}
			else
			{
				tmpAnim = smoothInSmoothOut.Evaluate(1 - t);
			}
			body.anchoredPosition = new Vector2(0, -bottomY + tmpAnim * bottomY);
			c.a = tmpAnim * 0.5f;
			blackBG.color = c;

			t += Time.deltaTime * 3;
			
			yield return null;
		}
		
		if(!show)
		{
			container.SetActive(false);
		}
		else
		{
			body.anchoredPosition = new Vector2(0, 0);
			c.a = 0.5f;
			blackBG.color = c;
		}
		animatingContainer = false;
	}

	/// <summary>
	/// Saves the hand before leaving for scene 0.
	/// </summary>
	public void GoToMenuBtn()
	{
		_SM.PlaySound ("click", 0.8f);
		SaveGame ();
		StartCoroutine (GoingToMenu ());
	}

	/// <summary>
	/// Fades in the loading screen, removes the banner ad and loads scene 0.
	/// </summary>
	IEnumerator GoingToMenu()
	{
		float t = 0;
		loadingContainer.gameObject.SetActive (true);
		while(t < 1)
		{
			loadingContainer.alpha = t;
			t += Time.deltaTime * 3;
			yield return null;
		}
		loadingContainer.alpha = 1;
		
		if(AdManager.instance != null)
		{
			AdManager.instance.DestroyBanner();
		}
		
		yield return new WaitForSeconds (0.2f);
		SceneManager.LoadScene (0);
	}
	
	/// <summary>
	/// Saves whenever the app is paused, so the hand can be resumed.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			SaveGame ();
		}
	}
	
	/// <summary>
	/// Writes the hand to PlayerPrefs under "savedgame_" plus the game type, as JSON in the shape
	/// Start reads. "laid" holds [id, first_connected_id] pairs in lay order and "players" one
	/// "ids" list per seat, alongside the hand count, both scores, the player count and the turn,
	/// all as strings. After a hand has ended only the scores and the next hand number are kept, so
	/// resuming deals a new hand. Nothing is saved once the game has ended.
	/// </summary>
	void SaveGame()
	{
		if(gameEnded)
			return;
		
		JSONNode N = JSON.Parse ("{}");
		
		// Save layed dominoes
		N ["started"] = System.DateTime.UtcNow.ToString ("yyyy-MM-dd HH:mm:ss");
		N ["laid"] = new JSONArray ();

		if(!handEnded)
		{
			for (int i = 0, imax = layed_ids.Count; i < imax; i++) {
				// In SimpleJSON, index -1 appends a new element.
				N["laid"][-1] = new JSONArray();
				N["laid"][i][-1] = layed_ids[i].ToString ();
				N["laid"][i][-1] = dominoManagers[layed_ids[i]].first_connected_id.ToString ();
				
			}
			
			// Save players hand
			N["players"] = new JSONArray();
			for (int i = 0; i < StaticData.playerCount; i++) {
				N["players"][i]["ids"] = new JSONArray();
				for (int j = 0, jmax = players[i].dominoes_in_hand; j < jmax; j++) {
					N["players"][i]["ids"][-1] = players[i].idsInHand[j].ToString();
				}
			}
			
			N["handcount"] = StaticData.handCount.ToString();
		}
		else
		{
			N["handcount"] = (StaticData.handCount+1).ToString();
		}
		
		
		
		// Save handcount, yourpoints, opponent points
		N["you"] = StaticData.yourPoints.ToString();
		N["opponent"] = StaticData.opponentPoints.ToString();
		N["playercount"] = StaticData.playerCount.ToString();
		N["turn"] = playerTurn.ToString();
		
		PlayerPrefs.SetString("savedgame_"+StaticData.gameType, N.ToString ());
	}

	/// <summary>
	/// Shows the end-of-game panel. A win for your side adds a star, saves it, deletes the saved
	/// hand and plays the star animation; otherwise the saved entry is left in PlayerPrefs.
	/// </summary>
	void EndOfGame()
	{
		// An All Fives play can end the game mid-hand, so the game is marked ended here too.
		gameEnded = true;
		starFullEndOfGame.gameObject.SetActive (false);

		string savedgame = "savedgame_" + StaticData.gameType;
		if(StaticData.yourPoints > StaticData.opponentPoints)
		{
			StaticData.stars++;
			PlayerPrefs.SetInt("stars", StaticData.stars);
			if(PlayerPrefs.HasKey(savedgame))
				PlayerPrefs.DeleteKey(savedgame);
			endOfGameTitle.text = Language.instance.Get ((int) XMLTag.you_have_reached_100_pts);
			StartCoroutine(StarWinAnimation());
		}
		else
		{
			endOfGameTitle.text = Language.instance.Get ((int)XMLTag.This_game_has_ended);
		}

		endOfGameYouTitle.text = Language.instance.Get ((int) XMLTag.you);
		endOfGameOpponentTitle.text = Language.instance.Get ((int) XMLTag.opponent);
		endOfGameMenuTxt.text = Language.instance.Get ((int) XMLTag.mainMenu);
		endOfGameStartNewGameTxt.text = Language.instance.Get ((int)XMLTag.startNewGame);
		
		endOfGameHandText[0].text = Language.instance.Get ((int)XMLTag.hand);
		endOfGameHandText[1].text = Language.instance.Get ((int)XMLTag.hand);
		endOfGameTotalText[0].text = Language.instance.Get ((int)XMLTag.total);
		endOfGameTotalText[1].text = Language.instance.Get ((int)XMLTag.total);
		
		endOfGameYouHandCount.text = playersHandPoints [0].ToString ();
		endOfGameYouTotalCount.text = StaticData.yourPoints.ToString ();
		endOfGameOpponentHandCount.text = playersHandPoints [1].ToString ();
		endOfGameOpponentTotalCount.text = StaticData.opponentPoints.ToString ();
		
		StartCoroutine(AnimatingContainer(true, endOfGameContainer, endOfGameBody));
	}

	/// <summary>
	/// After a second, pops the star in along bloopOut over about a third of a second.
	/// </summary>
	IEnumerator StarWinAnimation()
	{
		yield return new WaitForSeconds (1);

		starFullEndOfGame.gameObject.SetActive (true);
		float t = 0;
		while(t < 1)
		{
			float tmpVal = bloopOut.Evaluate(t);
			starFullEndOfGame.localScale = new Vector3(tmpVal, tmpVal, tmpVal);
			t += Time.deltaTime * 3;
			yield return null;
		}
		starFullEndOfGame.localScale = new Vector3(1, 1, 1);
	}

	/// <summary>
	/// Deletes the saved hand, resets StaticData for a new game and reloads scene 1.
	/// </summary>
	public void RestartGame()
	{
		string savedgame = "savedgame_" + StaticData.gameType;
		if(PlayerPrefs.HasKey(savedgame))
			PlayerPrefs.DeleteKey(savedgame);
		StaticData.RefreshDataForNewGame();
		SceneManager.LoadScene(1);
	}
	
	/// <summary>
	/// Opens the design panel showing the star count, with the current selections marked.
	/// </summary>
	public void ShowDesignContainer()
	{
		if(animatingContainer)
			return;
		
		_SM.PlaySound ("click", 0.8f);

		designYouCollectedTxt.text = Language.instance.Get ((int) XMLTag.you_collected);
		designTipTxt.text = Language.instance.Get ((int) XMLTag.You_can_use_the_star_to_buy_new_design);
		designBgTxt.text = Language.instance.Get ((int) XMLTag.backgrounds);
		designDominoesTxt.text = Language.instance.Get ((int) XMLTag.dominoes);

		designStarCountTxt.text = StaticData.stars.ToString();
		SetDesignBtnBorders();

		StartCoroutine(AnimatingContainer(true, designContainer, designBody));
	}

	/// <summary>
	/// Shows a price tag on each item not yet owned. Child i stands for item i + 1, because the
	/// owned lists hold 1-based numbers, while the price arrays are indexed from 0.
	/// </summary>
	void DisplayPrices()
	{
		int childCount = bgPricesContainer.childCount;
		for (int i = 0; i < childCount; i++) {
			bgPricesContainer.GetChild (i).gameObject.SetActive (!StaticData.bgAvailables.Contains (i + 1));
			bgPricesContainer.GetChild (i).GetComponentInChildren<Text> (true).text = StaticData.bgPrices [i].ToString ();
		}
		childCount = dominoesPricesContainer.childCount;
		for (int i = 0; i < childCount; i++) {
			dominoesPricesContainer.GetChild (i).gameObject.SetActive (!StaticData.dominoesAvailables.Contains (i + 1));
			dominoesPricesContainer.GetChild (i).GetComponentInChildren<Text> (true).text = StaticData.dominoesPrices [i].ToString ();
		}
	}

	public void HideDesign()
	{
		if(animatingContainer)
			return;
		
		_SM.PlaySound ("click", 0.8f);
		
		StartCoroutine(AnimatingContainer(false, designContainer, designBody));
	}
	
	/// <summary>
	/// Applies and saves an owned background. For a background not owned, it opens the unlock panel
	/// with either a not-enough-stars message or the price and buy option. The unlock panel's Text
	/// children are used by position: 0 is the title, 1 the message and 2 the price.
	/// </summary>
	public void ChangeBackground(int idx)
	{
		if(StaticData.bgAvailables.Contains(idx))
		{
			_SM.PlaySound ("hint", 0.8f);
			StaticData.bgIdx = idx;
			SetThemeAndBackground();
			PlayerPrefs.SetInt("bgIdx", idx);
			SetDesignBtnBorders();
		}
		else
		{
			itemToUnlockIsBG = true;
			idxItemToUnlock = idx;
			unlockContainer.SetActive(true);
			unlockContainer.GetComponentsInChildren<Text>(true)[0].text = Language.instance.Get ((int) XMLTag.unlock_this_background);
			if(StaticData.bgPrices[idx-1] > StaticData.stars)
			{
				_SM.PlaySound ("cash", 0.8f);
				unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(true);
				unlockContainer.GetComponentsInChildren<Text>(true)[1].text = Language.instance.Get ((int) XMLTag.not_enough_collected_stars);
				unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(false);
			}
			else
			{
				_SM.PlaySound ("locked", 0.8f);
				unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(false);
				unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(true);
				unlockContainer.GetComponentsInChildren<Text>(true)[2].text = StaticData.bgPrices[idx-1].ToString();
			}
		}
	}
	
	/// <summary>
	/// Applies an owned tile design to all 28 board tiles and to every hand or boneyard image still
	/// present. For a design not owned, it opens the unlock panel the same way ChangeBackground
	/// does.
	/// </summary>
	public void ChangeDominoes(int idx)
	{
		if(StaticData.dominoesAvailables.Contains(idx))
		{
			_SM.PlaySound ("hint", 0.8f);
			StaticData.dominoIdx = idx;
			PlayerPrefs.SetInt("dominoIdx", idx);
			SetDesignBtnBorders();

			for (int i = 0; i < 28; i++) {
				dominoManagers[i].GetComponentsInChildren<SpriteRenderer>(true)[0].sprite = dominoesSprites[StaticData.dominoIdx];
				dominoManagers[i].GetComponentsInChildren<SpriteRenderer>(true)[1].sprite = GetFaceSprite (dominoManagers [i].values [0]);
				dominoManagers[i].GetComponentsInChildren<SpriteRenderer>(true)[2].sprite = GetFaceSprite (dominoManagers [i].values [1]);
				
				// Laid tiles keep their entry after their image is destroyed; Unity reports a
				// destroyed object as null, so this check skips them.
				if (dominosUIRects.ContainsKey (i) && dominosUIRects [i] != null) {
					Image[] tmpDImgs = dominosUIRects [i].GetComponentsInChildren<Image> (true);
					tmpDImgs [0].sprite = dominoesSprites[StaticData.dominoIdx];
					// Only images with face children get face sprites; an opponent's back has only
					// a body.
					if (tmpDImgs.Length > 2) {
						tmpDImgs [1].sprite = GetFaceSprite (dominoManagers [i].values [0]);
						tmpDImgs [2].sprite = GetFaceSprite (dominoManagers [i].values [1]);
					} 
				}
			}
		}
		else
		{
			itemToUnlockIsBG = false;
			idxItemToUnlock = idx;
			unlockContainer.SetActive(true);
			unlockContainer.GetComponentsInChildren<Text>(true)[0].text = Language.instance.Get ((int) XMLTag.unlock_this_background);
			if (StaticData.dominoesPrices[idx-1] > StaticData.stars)
			{
				_SM.PlaySound ("cash", 0.8f);
				unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(true);
				unlockContainer.GetComponentsInChildren<Text>(true)[1].text = Language.instance.Get ((int) XMLTag.not_enough_collected_stars);
				unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(false);
			}
			else
			{
				_SM.PlaySound ("locked", 0.8f);
				unlockContainer.GetComponentsInChildren<Text>(true)[1].transform.parent.gameObject.SetActive(false);
				unlockContainer.GetComponentsInChildren<Text>(true)[2].transform.parent.gameObject.SetActive(true);
				unlockContainer.GetComponentsInChildren<Text>(true)[2].text = StaticData.dominoesPrices[idx-1].ToString();
			}
		}
	}
	
	public void HideUnlockContainer()
	{
		_SM.PlaySound ("click", 0.8f);
		unlockContainer.SetActive(false);
	}
	
	/// <summary>
	/// Buys the item the unlock panel shows. It appends the item's index to the "purchases" JSON,
	/// deducts its price, marks it owned, then applies it through ChangeBackground or
	/// ChangeDominoes, which now find it owned. The star count is floored at zero and saved, and
	/// the price tags are refreshed.
	/// </summary>
	public void UnlockItem()
	{
		JSONNode N = JSON.Parse ("{}");
		if(PlayerPrefs.HasKey("purchases"))
		{
			N = JSON.Parse (PlayerPrefs.GetString("purchases"));
		}
		
		if(itemToUnlockIsBG)
		{
			if(N["backgrounds"] == null)
				N["backgrounds"] = new JSONArray();
			N ["backgrounds"] [-1] = idxItemToUnlock.ToString ();

			StaticData.stars -= StaticData.bgPrices [idxItemToUnlock - 1];
			StaticData.bgAvailables.Add (idxItemToUnlock);
			HideUnlockContainer ();
			ChangeBackground (idxItemToUnlock);
		}
		else
		{
			if(N["dominoes"] == null)
				N["dominoes"] = new JSONArray();
			N ["dominoes"] [-1] = idxItemToUnlock.ToString ();

			StaticData.stars -= StaticData.dominoesPrices [idxItemToUnlock - 1];
			StaticData.dominoesAvailables.Add (idxItemToUnlock);
			HideUnlockContainer ();
			ChangeDominoes (idxItemToUnlock);
		}

		PlayerPrefs.SetString("purchases", N.ToString ());

		if (StaticData.stars < 0)
			StaticData.stars = 0;
		designStarCountTxt.text = StaticData.stars.ToString();
		PlayerPrefs.SetInt("stars", StaticData.stars);
		
		DisplayPrices ();
	}
	
	/// <summary>
	/// Gives the selected background and tile design a white border and brings each to the front of
	/// its row; the other items take the background's tint. It covers six items per row.
	/// </summary>
	void SetDesignBtnBorders()
	{
		for (int i = 0; i < 6; i++) {
			if(i == StaticData.bgIdx)
			{
				bgBorderImgs[i].color = Color.white;
				bgBtns[i].SetAsLastSibling();
			}
			else
			{
				bgBorderImgs[i].color = bgColors[StaticData.bgIdx];
			}
			
			if(i == StaticData.dominoIdx)
			{
				dominoBorderImgs[i].color = Color.white;
				dominoesBtns[i].SetAsLastSibling();
			}
			else
			{
				dominoBorderImgs[i].color = bgColors[StaticData.bgIdx];
			}
		}
	}
}
