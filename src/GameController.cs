/*
 * Runs the main loop of a cat-merging idle game. Crates fall on a timer, tapping a crate spawns a
 * cat of the crate's level, and a dropped cat that lands within one unit of another cat of the
 * same level merges with it into the next level. Cats are split into layers of six levels each.
 * Only the current layer's cats take input, and MoveToLevel switches layers with an animated
 * background zoom. Start rebuilds the field and pays offline income from the persistent profile
 * singleton, which stores coins, crystals, per-level cat and crate counts and timestamps; the
 * pause and focus handlers write timestamps back to it. Shops, popups, tutorial steps, the magneto
 * auto-merge, universe respawn and interstitial pacing all hang off this controller, and popups
 * usually turn off object colliders while open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Purchasing;
using Spine;
using Spine.Unity;
using Dordevel;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Epoch for every stored timestamp. GetCurrentTime counts whole seconds of local time since
    /// this date, so lastTimestamp and lastCrateGeneratedTimestamp are second offsets from it.
    /// </summary>
    public static readonly DateTime BaseDateTime = new DateTime(2000, 1, 1);
    
    public static GameObject[] FishSprites = new GameObject[30];
    /// <summary>
    /// Every live cat on all layers. SpawnCat adds to it; MergeCats, RemoveCatAtLevel and
    /// RespawnUniverse remove from it. Per-layer visibility is set on each cat rather than by
    /// keeping separate lists.
    /// </summary>
    private List<Cat> _cats = new List<Cat>();
    [SerializeField] private UICanvasController canvasController;
    public BlurOptimized Blur;
    public Text ProgressText;
    public GameObject Spark;
    public Image ProgressImage, ProgressAnim;
    public GameObject ProgressButton, MagnetoClose, PlanetPopup;
    public Camera MainCamera;
    public OfferTimer OfferTimer;
    public GameObject Black, MagnetoTimer;
    public GameObject NewCatPopupRegionButton, Hole, OfferPopup, SaleButton,
        LocationPopup, MultiCoinsPopup, StartCollectedPopup;
    public DissaperingText MessageText;
    public Text InfoText;
    public Purchaser PurchaserObject;
    public PopupController Popup, MagnetoPopup;
    public StartPopupController StartPopup;
    public Transform ParentToObjects;
    public int cpsValue;
    public Text cps;
    public GameObject full;
    public int CurrLayer;
    public GameObject closeCatShopButton, closeUpgradeShopButton, cat1crysButton;
    public ScrollRect catShopScrollRect;
    public Text UniverseLevelLabel;
    public GameObject Tutor;
    /// <summary>
    /// World-space rectangle that cats may occupy. It is static so other classes can read it, and
    /// CalculateGameArea replaces the 2x2 default in Start before any cat is spawned.
    /// </summary>
    public static Rect GameArea = new Rect(0, 0, 2, 2);
    public BonusCrystallController BonusCrystall;
    public Sequence seq3;
    public Sequence seq;
    public Sequence seq2;
    public GameObject fingertap, droppedCat;
    /// <summary>
    /// Set only by CalculateOffMoney. Until it is true, the focus handler neither pays offline
    /// income nor stores a timestamp, and the pause handler does not pay on resume. On a first
    /// launch Start skips CalculateOffMoney, so it stays false for that session.
    /// </summary>
    private bool _isRewardCollected;
    private List<Crate> _crates = new List<Crate>();
    public GameObject[] SkeletonOpenButtons;
    /// <summary>
    /// Interstitial pacing: _currentInterstitialCounter counts qualifying actions, and
    /// CheckForIntertitial shows an ad when it equals the randomly drawn _interStitialCounter.
    /// </summary>
    private int _interStitialCounter, _currentInterstitialCounter;
    public GameObject crateUI;
    public Canvas TutorCanvas;
    public TutorialController Tutorial;
    public bool isTutor;
    public AudioSource boxBreaking;
    public AudioSource buttonClick;
    public AudioSource catPickUp;
    public AudioSource newCat;
    public AudioSource shopBuy;
    public AudioSource catBreeding;
    public AudioSource magnetoSound;
    public MultiplierTimer MultiTimer;
    public GameObject poof;
    public GameObject Attention, AttentionUpgrade;
    public Button RespawnButton;
    public GameObject BackGround, BackGroundNew;
    public Sprite[] Backgrounds;
    public GameObject defaultCanvas;
    public GameObject leftCloud, rightCloud;
    public GameObject SpineCrate;
    
    private Sequence _newCatSequence;
    public GameObject NewCatPopup;
    private static GameObject _topFish, _topCrystall;
    public Image FilledCrate;
    public GameObject Fish;
    public Sprite[] CatSprites;
    public GameObject CratePrefab, CatPrefab;
    /// <summary>
    /// _crateAppearTime is the countdown in seconds to the next crate and _crateTimeFull is its
    /// full period. The two spawn points are world coordinates for newly created crates.
    /// </summary>
    private float _crateAppearTime, _crateTimeFull, _yCrateSpawnPoint,_xCrateSpawnPoint;
    private int _offerCatLevel;
    /// <summary>
    /// Two cats of the same level that CombineAll has picked to merge with each other.
    /// </summary>
    private class CatPair
    {
        public Cat cat1;
        public Cat cat2;
    }
    void Awake()
    {
        Debug.Log("Session: " + BaseProfile.instance.sessionsCount);
        // sessionsCount is incremented in Start, which runs after this, so the app start version
        // is recorded only while the count is still at most 1.
        if (BaseProfile.instance.sessionsCount <= 1)
        {
            float version = 0;
            // TryParse leaves version at 0 when the trimmed string is not a single float, for
            // example a three-part version such as 1.2.3.
            float.TryParse(Application.version.Trim(), out version);
            BaseProfile.instance.playerAppStartVersion = version;
            Debug.Log("Player version: " + BaseProfile.instance.playerAppStartVersion);
        }
        
        // The waves field initializer runs before Awake, so the GOStack already exists here and is
        // given the wave prefab, this transform and a size of 20.
        waves.Init(wavePrefab.gameObject, transform, 20);
    }

    /// <summary>
    /// Cap on cats plus crates per layer, checked by CanCreateCatForLayer. When a layer holds 16 of
    /// them, no more crates fall there.
    /// </summary>
    public const int maxObjNum = 16;

    /// <summary>
    /// The static texts are found by name in Start. SetScore and IncreaseScoreAmount therefore need
    /// Start to have run first.
    /// </summary>
    private static Text _crystallText, _scoreText;
    private static long _score;
    private static int _crystall;
    private int countLevels;
    public bool isMultiplierScore;
    /// <summary>
    /// True while an animated layer switch runs. It stops Update, further layer switches, Magneto
    /// and drop merges until the tween completes.
    /// </summary>
    private bool _isTransitionInProcess;
    private GOStack<Fish> _fishStack;
    private GOStack<Transform> _coinsStack;
    private GOStack<BubbleCatController> _bubbleCatStack;
    private static Vector3 _topFishStartScale;
    public BubbleCatController BubbleCat;
    public RectTransform GameAreaBounds;
    private Coroutine _colorCoroutine;
    private Coroutine _catButtonAnim;
    private int _catsToNewLocation;
    private bool _unlocklevel;
    private int _unlockLayer;
    public MagnetoWaveController wavePrefab;
    [SerializeField] private UpgradeInfo magnetoUpgrade;
    private bool isTutor2;
    /// <summary>
    /// Magneto merges still pending. CombineAll sets it to the pair count, and each MergeCats that
    /// produces a cat lowers it, never below zero. MoveToLevel refuses to switch layers while it is
    /// above zero.
    /// </summary>
    private int magnetoCount;
    /// <summary>
    /// True while MergeCats is running. CheckDroppedCatPosition ignores drops while it is set.
    /// </summary>
    private bool isCatsMerging;
    private readonly GOStack<MagnetoWaveController> waves = new GOStack<MagnetoWaveController>();
    void Start()
    {
        // The order below matters. GameArea, the crate spawn height, the fish stack and the crate
        // period must all exist before RecoverCatsAndCrates or the tutorial spawns anything, and
        // the score texts must be looked up before SetScore.
        _unlocklevel = false;
        _catsToNewLocation = 0;
        canvasController.Wiki.ButtonsInit = false;
        canvasController.Wiki.Init();
        // The session count is logged before it is incremented, so the first session reports the
        // stored starting value.
        Amplitude.Instance.logEvent("SessionCount", new Dictionary<string, object> {{"Value", BaseProfile.instance.sessionsCount}});
        
        BaseProfile.instance.sessionsCount++;
        BaseProfile.instance.CheckProgress();
        
        CalculateGameArea();
        cps.text = cpsValue + "C/S";
        GenerateInterStitialCounter();
        // Crates start at 1.5 times the camera's orthographic half-height; for example, a size of
        // 5 puts them at y = 7.5 and they then drop into view.
        _yCrateSpawnPoint = Camera.main.orthographicSize;
        _yCrateSpawnPoint *= 1.5f;
        _catsToNewLocation = canvasController.ShowLevelsButtons();
        PurchaserObject.Init();

        _fishStack = new GOStack<Fish>();
        _fishStack.Init(Fish, ParentToObjects, 20);
        _bubbleCatStack = new GOStack<BubbleCatController>();
        _bubbleCatStack.Init(BubbleCat.gameObject, transform, 5);
        _bubbleCatStack.Reset();
        ShowUniverseLevel();
        
        
        SetCrateAppearTime();
        // A firstLaunch value of 1 starts the tutorial and is cleared at once. Any other value
        // restores offline coins and then the saved cats and crates.
        if (BaseProfile.instance.firstLaunch != 1)
        {
            CalculateOffMoney();
            RecoverCatsAndCrates();
        }
        else
        {
            isTutor = true;
            StartCoroutine(StartTutorStep1());
            BaseProfile.instance.firstLaunch = 0;
        }

        Black.SetActive(false);
        _scoreText = GameObject.Find("fishAmount").GetComponent<Text>();
        _crystallText = GameObject.Find("crystallAmount").GetComponent<Text>();
        SetScore();
        _topFish = GameObject.Find("coinIcon");
        _topFishStartScale = _topFish.transform.localScale;
        _topCrystall = GameObject.Find("crystallicon");
        // -1 marks "no previous layer", so MoveToLevel(0, false) sees a change and places the
        // level glow directly on button 0 instead of sliding it from an old button.
        CurrLayer = -1;
        MoveToLevel(0, false);
        canvasController.MultiplierIcon.gameObject.SetActive(false);
        canvasController.UpgradeShopPopup.CheckTimer();
        canvasController.SetButtonVisible(UIButtons.Magneto, true);
        // The saved offer is restored only once maxLevelCat has reached 500. The sale button shows
        // if the offer is active; otherwise the magneto timer shows if it was bought.
        if (BaseProfile.instance.maxLevelCat >= 500)
        {
            _offerCatLevel = BaseProfile.instance.offerLevelCat;
            OfferPopup.GetComponent<OfferScript>().SetOffer(CatSprites[_offerCatLevel],
                Localizator.s(CatSprites[_offerCatLevel].name.ToLower()));
            if (BaseProfile.instance.OfferActive == 1)
                SaleButton.SetActive(true);
            else if (BaseProfile.instance.OfferBuy == 1)
            {
                MagnetoTimer.SetActive(true);
            }
        }
                
        // Test-suite buttons. The spawn buttons find this controller and call SpawnCat at the
        // world origin with isRessurect false, so they count as real spawns. A level past the last
        // sprite is clamped by SpawnCat.
        DordevelTestSuite.Instance.AddButton("Add 100B Coins",() =>
        {
            BaseProfile.instance.coins += 100000000000L;
        });    
        DordevelTestSuite.Instance.AddButton("Add 1000 Crystals",() =>
        {
            BaseProfile.instance.crystalls += 1000;
        });    
        DordevelTestSuite.Instance.AddButton("Spawn cat 6",() =>
        {
            var gc = GameObject.FindObjectOfType<GameController>();
            gc.SpawnCat(Vector3.zero,6,false);
        });    
        DordevelTestSuite.Instance.AddButton("Spawn cat 12",() =>
        {
            var gc = GameObject.FindObjectOfType<GameController>();
            gc.SpawnCat(Vector3.zero,12,false);
        });    
        DordevelTestSuite.Instance.AddButton("Spawn cat 18",() =>
        {
            var gc = GameObject.FindObjectOfType<GameController>();
            gc.SpawnCat(Vector3.zero,18, false);
        });
        DordevelTestSuite.Instance.AddButton("Spawn MAX cat",() =>
        {
            var gc = GameObject.FindObjectOfType<GameController>();
            gc.SpawnCat(Vector3.zero,25, false);
        });
        // The handle is kept, although the loop in CatButton runs for the life of this object.
        _catButtonAnim = StartCoroutine(CatButton());
        // Upgrades appear only after more than two cat levels have been opened. SpawnCat turns
        // them on when a level above 2 is first reached.
        canvasController.SetButtonVisible(UIButtons.Upgrades,BaseProfile.instance.catsOpened > 2);
        canvasController.SetButtonEnabled(UIButtons.Upgrades, BaseProfile.instance.catsOpened > 2);
        AttentionUpgrade.SetActive(false);
        Attention.SetActive(false);
    }
    private void CalculateGameArea()
    {
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so indices 0
        // and 2 are opposite corners. They are converted through the main camera, and the
        // rectangle starts at the bottom-left with size top-right minus bottom-left.
        var corners = new Vector3[4];
        GameAreaBounds.GetWorldCorners(corners);
        var bl = MainCamera.ScreenToWorldPoint(corners[0]);
        var tr = MainCamera.ScreenToWorldPoint(corners[2]);
        GameArea = new Rect(bl, tr - bl);
    }

    private void ShowUniverseLevel()
    {
        int universeLevel = BaseProfile.instance.UniverseLevel;
        // A universe level of 0 means no respawn yet, and the whole label parent is hidden.
        if (universeLevel > 0)
        {
            UniverseLevelLabel.transform.parent.gameObject.SetActive(true);
            UniverseLevelLabel.text = string.Format(Localizator.s("universe_level"), universeLevel);
        }
        else
        {
            UniverseLevelLabel.transform.parent.gameObject.SetActive(false);
        }
    }

    public void MultiTimerClick()
    {
        Blur.enabled = true;
        MultiCoinsPopup.SetActive(true);
        // The remaining multiplier time is written into the popup's first grandchild text.
        MultiCoinsPopup.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = Localizator.s("multitimer") + " " + MultiTimer.CurrentTime;
    }
    private void GenerateInterStitialCounter()
    {
        _currentInterstitialCounter = 0;
        // Integer Random.Range excludes its upper bound, so an ad comes after 5 to 10 counted
        // actions.
        _interStitialCounter = UnityEngine.Random.Range(5, 11);
    }

    IEnumerator StartTutorStep1()
    {
        // The tutorial's first cat, at level 0, goes a quarter of the width right of centre and
        // 25% of the height below the top of GameArea.
        SpawnCat(new Vector3(GameArea.center.x + GameArea.width / 4f, GameArea.yMax - GameArea.height * 0.25f), 0,
            false);
        // Waits one frame after the spawn before hiding the UI and dropping the tutorial crate.
        yield return null;
        
        crateUI.SetActive(false);
        canvasController.SetButtonVisible(UIButtons.Wiki, false);
        canvasController.SetButtonVisible(UIButtons.Upgrades, false);
        canvasController.SetButtonVisible(UIButtons.CatShop, false);
        canvasController.SetButtonVisible(UIButtons.CrystalShop, false);
        canvasController.SetButtonVisible(UIButtons.Settings, false);
        canvasController.SetButtonVisible(UIButtons.Magneto, false);
        canvasController.SetButtonVisible(UIButtons.Progress, false);
        
        // The tutorial crate falls somewhere in the left half of GameArea, starting from the crate
        // spawn height at z -100.
        _xCrateSpawnPoint = UnityEngine.Random.Range(GameArea.xMin, GameArea.xMin + GameArea.width / 2f);
        GameObject crate1Object = 
            Instantiate(SpineCrate, new Vector3(_xCrateSpawnPoint, _yCrateSpawnPoint, -100), Quaternion.identity);
        crate1Object.transform.SetParent(ParentToObjects);
        Crate cr = crate1Object.GetComponent<Crate>();
        // Drop height is between 10% and 40% of the area height above its bottom edge.
        float yDrop = UnityEngine.Random.Range(GameArea.yMin + GameArea.height * 0.1f, GameArea.yMin + GameArea.height * 0.4f);
        cr.SetStartState(BaseProfile.instance.upd4lvl, GetLayerByLevel(BaseProfile.instance.upd4lvl),true, false, yDrop);
        // The collider stays off until the pointer reaches the crate's drop point. The Move
        // callback then switches the tutorial canvas to camera space, blinks and enables tapping.
        cr.GetCollider().enabled = false;
        Tutorial.StopCycleMove();
        Tutorial.SetPosition(crate1Object.transform.position, true);
        Tutorial.Move(new Vector3(crate1Object.transform.position.x, cr.DropPoint, 0), () =>
        {
            Tutorial.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            Tutorial.Blink();
            cr.GetCollider().enabled = true;
        }, true);
    }

    public void TutorStep2()
    {
        Tutorial.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        
        // Requires at least two objects tagged "cat": the first tutorial cat and the one from the
        // opened crate. The pointer loops from the second to the first to show a drag.
        var objCat = GameObject.FindGameObjectsWithTag("cat");
        Tutorial.CycleMove(objCat[1].transform.position, objCat[0].transform.position, true);
    }

    public void FinishTutor()
    {
        // Runs when the first merge finishes during the tutorial. It restores every button hidden
        // in StartTutorStep1 except Upgrades, which follows SpawnCat's level rule.
        Tutorial.Hide();
        Tutorial.StopMove();
        canvasController.SetButtonEnabled(UIButtons.CatShop, true);
        canvasController.SetButtonVisible(UIButtons.CatShop, true);
        canvasController.SetButtonVisible(UIButtons.CrystalShop, true);
        canvasController.SetButtonVisible(UIButtons.Wiki, true);
        canvasController.SetButtonVisible(UIButtons.Settings, true);
        canvasController.SetButtonVisible(UIButtons.Magneto, true);
        canvasController.SetButtonVisible(UIButtons.Progress, true);
        
        crateUI.SetActive(true);
        isTutor = false;
        Amplitude.Instance.logEvent("ShortTutorialComplete");
    }

    public void TutorNewWorld(bool fromSpawn = false)
    {
        // There are three cases. On layer 1 with fromSpawn, every button is locked and the pointer
        // slides to level button 0. On layer 1 without fromSpawn while isTutor2 is set, everything
        // is unlocked and the guide ends. On layer 0 while isTutor2 is set, the pointer moves to
        // level button 1.
        if (CurrLayer == 1)
        {
            Tutorial.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            if (fromSpawn)
            {
                _catsToNewLocation = canvasController.ShowLevelsButtons();
                isTutor2 = true;
                canvasController.SetButtonEnabled(UIButtons.Progress, false);
                canvasController.SetButtonEnabled(UIButtons.Upgrades, false);
                canvasController.SetButtonEnabled(UIButtons.CatShop,false);
                canvasController.SetButtonEnabled(UIButtons.CrystalShop, false);
                canvasController.SetButtonEnabled(UIButtons.Wiki, false);
                canvasController.SetButtonEnabled(UIButtons.Settings, false);
                canvasController.SetButtonEnabled(UIButtons.Magneto, false);

                // The pointer starts 400 units left and 100 below the button, then blinks on
                // arrival.
                Tutorial.SetPosition(canvasController.LevelsButtons[0].transform.position + new Vector3(-400, -100, 0), false);
                Tutorial.Move(canvasController.LevelsButtons[0].transform.position, () =>
                {
                    Tutorial.Blink();
                },false);
            }
            else if (isTutor2)
            {
                canvasController.SetButtonEnabled(UIButtons.Progress, true);
                canvasController.SetButtonEnabled(UIButtons.Upgrades, true);
                canvasController.SetButtonEnabled(UIButtons.CatShop,true);
                canvasController.SetButtonEnabled(UIButtons.CrystalShop, true);
                canvasController.SetButtonEnabled(UIButtons.Wiki, true);
                canvasController.SetButtonEnabled(UIButtons.Settings, true);
                canvasController.SetButtonEnabled(UIButtons.Magneto, true);
                Tutorial.Hide();
                isTutor2 = false;
            }
        }
        else if (isTutor2 && CurrLayer == 0)
        {
            _catsToNewLocation = canvasController.ShowLevelsButtons();
            canvasController.SetButtonEnabled(UIButtons.Progress, false);
            canvasController.SetButtonEnabled(UIButtons.Upgrades, false);
            canvasController.SetButtonEnabled(UIButtons.CatShop,false);
            canvasController.SetButtonEnabled(UIButtons.CrystalShop, false);
            canvasController.SetButtonEnabled(UIButtons.Wiki, false);
            canvasController.SetButtonEnabled(UIButtons.Settings, false);
            canvasController.SetButtonEnabled(UIButtons.Magneto, false);
            
            Tutorial.Move(canvasController.LevelsButtons[1].transform.position, () =>
            {
                Tutorial.Blink();
            },false);
        }
    }
    
    private void RecoverCatsAndCrates()
    {
        // Profile slots are 1-based: cats and crates of level i are stored under i + 1, and each
        // is recreated at that level.
        for (int i = 0;i < CatSprites.Length;i++)
        {
            RessurectCatAtLevel(i, BaseProfile.instance.GetCatAtGame(i + 1));
        }
        for (var i = 0; i < CatSprites.Length; i++)
        {
            RessurectCrateAtLevel(i, BaseProfile.instance.GetCrateAtGame(i + 1));
        }
        //By timePassed
        long timestamp = BaseProfile.instance.lastCrateGeneratedTimestamp;
        long currTime = GetCurrentTime();
        
        if (timestamp > 0)
        {
            Debug.Log("Generate crates: " + (currTime - timestamp) + ", " + _crateTimeFull);
            // Crates earned while away are elapsed seconds divided by the crate period. For
            // example, 30 s at an 8 s period gives 3 crates, and the loop stops early once the
            // crate layer reaches the object cap.
            int crates = Mathf.FloorToInt((currTime - timestamp) / _crateTimeFull);
            int layer = GetLayerByLevel(BaseProfile.instance.upd4lvl);
            for (var i = 0; i < crates; i++)
            {
                    if (CanCreateCatForLayer(layer))
                        SpawnCrate(BaseProfile.instance.upd4lvl);
                    else
                        break;
            }
            // The next crate timer continues from the unused remainder. With 30 s elapsed and an 8
            // s period, 30 % 8 = 6, so the next crate comes in 8 - 6 = 2 s.
            _crateAppearTime = _crateTimeFull - (currTime - timestamp) % (int)_crateTimeFull;
        }
    }

    public int Magneto()
    {
        // Returns -1 while a layer switch is animating; otherwise it returns the number of pairs
        // sent to merge.
        if (_isTransitionInProcess) return -1;
        return CombineAll();
    }

    public void SaveProgress()
    {
        float result = 0;
        // Progress is each cat's share plus 4 per opened level, capped at 100. For example, with
        // catsOpened = 3 and cats of levels 3 and 2, the result is 2 + 0.5 + 16 = 18.5%, which
        // gives a fill of 0.185.
        foreach (var cat in _cats)
        {
            result += CatProgressShare(BaseProfile.instance.catsOpened, cat.CatLevel);
        }
        result += (BaseProfile.instance.catsOpened + 1) * 4;
        if (result > 100) 
            result = 100;
        BaseProfile.instance.OpenCatsProgress = result;
        
        ProgressImage.fillAmount = result*0.01f;
        ProgressAnim.fillAmount = ProgressImage.fillAmount;
        PlanetPopup.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<Image>().fillAmount = result*0.01f;
        ProgressText.text = Math.Round(result,2) + "%";
        
    }
    
    private float CatProgressShare(int n, int i)
    {
        if (i == 0)
        {
            // Gives 2 / 4^(n - i): a cat at the highest opened level adds 2, one level below adds
            // 0.5, and two below adds 0.125.
            return 2 / Mathf.Pow(2, 2 * (n - i));
        }

        return 2 / Mathf.Pow(2, 2 * (n - i));
    }
    
    public void ProgressTap()
    {
        PlanetPopup.SetActive(true);
        Tutorial.Hide();
    }

    public void ProgressClose()
    {
        PlanetPopup.SetActive(false);
    }
    
    private int CombineAll()
    {
        int result = 0;
        Blur.enabled = false;
        canvasController.SetButtonEnabled(UIButtons.Magneto, false);
        // Only layer-0 cats below the magneto upgrade's current level are grouped by level.
        Dictionary<int, List<Cat>> byType = new Dictionary<int, List<Cat>>();
        for (int i = 0; i < _cats.Count; i++)
        {
            if (_cats[i].Layer == 0)
                if (_cats[i].CatLevel < magnetoUpgrade.GetCurrentLevel())
                {
                    if (!byType.ContainsKey(_cats[i].CatLevel))
                    {
                        byType.Add(_cats[i].CatLevel, new List<Cat>());
                    }

                    byType[_cats[i].CatLevel].Add(_cats[i]);
                }
        }

        List<CatPair> pairs = new List<CatPair>();
        foreach (var cat in byType)
        {
            for (int i = 0; i < cat.Value.Count; i++)
            {
                // (i - 1) % 2 is 0 only for odd i (-1 at i = 0 in C#), so indices 1 and 0, 3 and
                // 2, and so on are paired, and an odd last cat is left out. For example, three
                // level-2 cats give one pair.
                if ((i-1)%2==0){pairs.Add(new CatPair(){cat1= cat.Value[i], cat2 = cat.Value[i-1]});}
            }
        }
        

        result = pairs.Count;
        // Every pair counts as pending, so MoveToLevel stays blocked until MergeCats has handled
        // each of them.
        magnetoCount = 0;
        foreach (var pair in pairs)
        {
            magnetoCount++;
            Vector3 pos = (pair.cat1.transform.position + pair.cat2.transform.position) / 2;
            pair.cat1.ForceMove(pos);
            // Both cats head for their midpoint, and the merge starts when the second one arrives.
            pair.cat2.ForceMove(pos, () =>
            {
                StartCoroutine(MergeCats(pair.cat1, pair.cat2));
            });
            if (CurrLayer == 0)
            {
                // A wave is drawn between each pair only while layer 0 is on screen, since only
                // layer-0 cats are paired.
                waves.Get().Show(pair.cat1.transform.position, pair.cat2.transform.position);
            }
        }

        // The button comes back at once because the merges finish later, through the ForceMove
        // callbacks and MergeCats coroutines.
        canvasController.SetButtonEnabled(UIButtons.Magneto, true);
        return result;
    }

    private void RemoveCatAtLevel(int level)
    {
        // Removes only the first cat of that level. Untagging it keeps
        // FindGameObjectsWithTag("cat") from returning it before Death takes effect.
        for (int i = 0; i < _cats.Count; i++)
        {
            if (_cats[i].CatLevel == level)
            {
                _cats[i].tag = "Untagged";
                _cats[i].Death();
                _cats.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Runs one round of merging on level counts. Levels in the range with more than one cat keep
    /// count % 2 and pass count / 2 to the next level. For example, {2:5, 3:1} becomes {2:1, 3:3}.
    /// result stays true only if nothing in range could merge.
    /// </summary>
    private Dictionary<int, int> CombineLine(Dictionary<int, int> cats, int minLevel, int maxLevel, ref bool result)
    {
        result = true;
        
        Dictionary<int, int> newOne = new Dictionary<int, int>();
        foreach (var cat in cats)
        {
            if (!newOne.ContainsKey(cat.Key))
            {
                newOne.Add(cat.Key, 0);
            }
            if (cat.Value > 1 && cat.Key >= minLevel && cat.Key <= maxLevel)
            {
                int after = Mathf.FloorToInt((float)(cat.Value) / 2);
                newOne[cat.Key] += cat.Value % 2;
                if (!newOne.ContainsKey(cat.Key + 1))
                {
                    newOne.Add(cat.Key + 1, 0);
                }

                newOne[cat.Key + 1] += after;
                result = false;
            }
            else
            {
                newOne[cat.Key] += cat.Value;
            }
        }

        return newOne;
    }

    private void RessurectCatAtLevel(int lvl, int num)
    {
        for (var i = 0; i < num; i++)
        {
            // Restored cats get random positions inside GameArea at z -100. isRessurect true skips
            // the spawn effect and the max-level upgrade increment.
            float x = UnityEngine.Random.Range(GameArea.xMin, GameArea.xMax);
            float y = UnityEngine.Random.Range(GameArea.yMin, GameArea.yMax);
            SpawnCat(new Vector3(x, y, -100), lvl, true);
        }
    }

    private void RessurectCrateAtLevel(int lvl, int num)
    {
        for (var i = 0; i < num; i++)
        {
            SpawnCrate(lvl, true);
        }
    }

    private void CalculateOffMoney(bool withDialog = true)
    {
        var timestamp = BaseProfile.instance.lastTimestamp;
        if (timestamp > 0)
        {
            long currTime = GetCurrentTime();
            // The stored timestamp is moved to now and saved before paying, so a second call does
            // not pay the same time twice.
            BaseProfile.instance.lastTimestamp = currTime;
            BaseProfile.instance.forceSave();
            long timePassed = currTime - timestamp;
            long effectiveTimePassed = timePassed;
            Debug.Log("Restore time: " + timePassed);
            if (withDialog)
            {
                // With a dialog, offline time is capped at (120 + 30 per upd3lvl) minutes. For
                // example, upd3lvl 2 gives 10800 s; after 5 h away (18000 s) at 50 coins per
                // second, that pays 540000.
                long maxSeconds = (120 + BaseProfile.instance.upd3lvl * 30)*60;
                effectiveTimePassed = timePassed <= maxSeconds ? timePassed : maxSeconds;
            }
            long sum = effectiveTimePassed * BaseProfile.instance.cps;
            // Nothing is added when the elapsed time or the stored cps is zero or negative.
            if (sum > 0)
            {
                BaseProfile.instance.coins += sum;
            }

            
        }

        _isRewardCollected = true;
    }

    public void SetCrateAppearTime()
    {
        // The crate period is 10 seconds minus the upd1lvl upgrade level; upgrade 3 gives 7 s.
        _crateTimeFull = 10 - BaseProfile.instance.upd1lvl;
        _crateAppearTime = 10 - BaseProfile.instance.upd1lvl;
    }

    /// <summary>
    /// Picks the largest suffix the value reaches and keeps two decimals in the current culture:
    /// 1234567 gives "1.23M", and values under 1000 print as plain integers.
    /// </summary>
    public static string FormatPrice(long value)
    {
        string retStr = string.Empty;
        if (value >= 1000000000000)
        {
            retStr = string.Format("{0:0.00}T", value / 1000000000000f);
        }
        else if (value >= 1000000000)
        {
            retStr = string.Format("{0:0.00}B", value / 1000000000f);
        }
        else if (value >= 1000000)
        {
            retStr = string.Format("{0:0.00}M", value / 1000000f);
        }
        else if (value >= 1000)
        {
            retStr = string.Format("{0:0.00}K", value / 1000f);
        }
        else
        {
            retStr = string.Format("{0}", value);
        }

        return retStr;
    }
    
    /// <summary>
    /// Float version with the same thresholds, for example 1500 gives "1.50K". Values under 1000
    /// use the default float text, so 12.5 prints "12.5".
    /// </summary>
    public static string FormatPrice(float value)
    {
        string retStr = string.Empty;
        if (value >= 1e+12f)
        {
            retStr = string.Format("{0:0.00}T", value / 1e+12f);
        }
        else if (value >= 1e+9f)
        {
            retStr = string.Format("{0:0.00}B", value / 1e+9f);
        }
        else if (value >= 1e+6f)
        {
            retStr = string.Format("{0:0.00}M", value / 1e+6f);
        }
        else if (value >= 1e+3f)
        {
            retStr = string.Format("{0}K", (value / 1000f).ToString("0.00"));
        }
        else
        {
            retStr = string.Format("{0}", value);
        }

        return retStr;
    }
    //==========================================================
    //User part
    //==========================================================
    public void SetScore()
    {
        // Crystals are an int, and C# picks the long overload of FormatPrice for them.
        _score = BaseProfile.instance.coins;
        _crystall = BaseProfile.instance.crystalls;
        _scoreText.text = FormatPrice(_score);
        _crystallText.text = FormatPrice(_crystall);
    }
    

    /// <summary>
    /// Besides adding coins, it pulses the coin icon to 1.2 times its start scale over 0.3 s and
    /// back. The start scale is captured in Start, so repeated calls do not grow the icon.
    /// </summary>
    public void IncreaseScoreAmount(int n)
    {
        BaseProfile.instance.coins += n;
        SetScore();
        Sequence seq = DOTween.Sequence();
        seq.Append(_topFish.transform.DOScale(
            new Vector3(_topFishStartScale.x * 1.2f, _topFishStartScale.y * 1.2f, _topFishStartScale.z * 1.2f), 0.3f));
        seq.Append(_topFish.transform.DOScale(_topFishStartScale, 0.3f));
    }

    public void DeactivateElemsColliders()
    {
        // Popups call this so that taps behind them cannot reach cats or crates. The matching
        // Close methods call ActivateElemsColliders.
        for (var i = 0; i < _cats.Count; i++)
        {
            _cats[i].GetCollider().enabled = false;
        }

        for (var i = 0; i < _crates.Count; i++)
        {
            _crates[i].GetCollider().enabled = false;
        }
    }

    public void ActivateElemsColliders()
    {
        for (var i = 0; i < _cats.Count; i++)
        {
            _cats[i].GetCollider().enabled = true;
        }

        for (var i = 0; i < _crates.Count; i++)
        {
            _crates[i].GetCollider().enabled = true;
        }
    }
    
    public void FinishSucessPurchasing()
    {
        // Both shops are closed after a successful purchase, whichever one was open.
        CloseCrystalShop();
        CloseUpgradeShop();
    }

    public void SetCrystallAmount(int amount)
    {
        BaseProfile.instance.crystalls += amount;
        SetScore();
    }


    //Shops
    #region Shops
    public void OpenCatShop()
    {
        Attention.SetActive(false);
        Blur.enabled = true;
        canvasController.CrystalShopButton.enabled = false;
        DeactivateElemsColliders();
        buttonClick.Play();
        canvasController.CatShopPopup.gameObject.SetActive(true);
        // In the tutorial, the pointer goes to the first shop element's price, and scrolling, the
        // crystal buy button, close and the shop button are all locked. Only outside the tutorial
        // does opening count toward an interstitial.
        if (isTutor)
        {
            Tutorial.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            Vector2 pos = canvasController.CatShopPopup.GetShopElements()[0].GetPrice().transform.position;
            Tutorial.Move(pos, () => { Tutorial.Blink(); }, false);
            catShopScrollRect.vertical = false;
            cat1crysButton.GetComponent<Button>().enabled = false;
            closeCatShopButton.GetComponent<Button>().enabled = false;
            canvasController.CatShopButton.enabled = false;
        }
        else
        {
            _currentInterstitialCounter++;
            CheckForIntertitial();
        }
    }
    
    public void OnSpecialOfferClick()
    {
        OfferPopup.SetActive(true);
    }

    public void OnBuyOfferClick()
    {
        // This only starts the store purchase. BuyOffer just logs the event and hides the offer
        // and grants nothing itself.
        PurchaserObject.BuyConsumable(Purchaser.SuperOfferId);
    }

    public void BuyOffer()
    {
        Amplitude.Instance.logEvent("SpecialOfferBuy");
        OfferTimer.ActiveOffer = false;
        OfferPopup.SetActive(false);
    }
    
    public void OpenUpgradeShop()
    {
        Amplitude.Instance.logEvent("UpgradeButtonClick");
        Blur.enabled = true;
        canvasController.SetButtonEnabled(UIButtons.CrystalShop, false);
        DeactivateElemsColliders();
        // In the tutorial, the pointer goes to the first price and close is locked. Unlike the cat
        // shop, opening still counts toward an interstitial.
        if (isTutor)
        {
            
            Tutorial.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            Vector2 pos = canvasController.UpgradeShopPopup.Price1Text.transform.position;
            Tutorial.Move(pos, () => { Tutorial.Blink(); }, false);
            closeUpgradeShopButton.GetComponent<Button>().enabled = false;
            canvasController.SetButtonEnabled(UIButtons.Upgrades, false);
        }
        
        buttonClick.Play();
        canvasController.UpgradeShopPopup.gameObject.SetActive(true);
        _currentInterstitialCounter++;
        CheckForIntertitial();
        AttentionUpgrade.SetActive(false);
    }

    public void OpenCrystalShop()
    {
        // The rooted-device check comes first, so such devices never see the shop, even when the
        // store is available.
        if (RootChecker.IsRootedDevice())
        {
            Popup.Show(Localizator.s("rooted_device"));
        }
        else
        if (Purchaser.IsShopAvailable)
        {
            DeactivateElemsColliders();
            buttonClick.Play();
            canvasController.CrystalShopPopup.SetActive(true);
        }
        else
            Popup.Show(Localizator.s("unable_show_shop"));
    }
    
    public void CloseUpgradeShop()
    {
        // Blur stays on if the multiplier popup is still open underneath.
        if (!MultiCoinsPopup.activeSelf)
            Blur.enabled = false;
        canvasController.SetButtonEnabled(UIButtons.CrystalShop, true);
        ActivateElemsColliders();
        buttonClick.Play();
        canvasController.UpgradeShopPopup.gameObject.SetActive(false);
    }
    
    public void CloseCrystalShop()
    {
        if (!MultiCoinsPopup.activeSelf)
            Blur.enabled = false;
        ActivateElemsColliders();
        buttonClick.Play();
        canvasController.CrystalShopPopup.SetActive(false);
    }
    
    public void CloseStartPopup()
    {
        Blur.enabled = false;
        buttonClick.Play();
        StartPopup.gameObject.SetActive(false);
    }
    public void CloseCatShop()
    {
        // Undoes every tutorial lock from OpenCatShop, whether or not the tutorial is running.
        Blur.enabled = false;
        canvasController.SetButtonEnabled(UIButtons.CrystalShop, true);
        catShopScrollRect.vertical = true;
        cat1crysButton.GetComponent<Button>().enabled = true;
        closeCatShopButton.GetComponent<Button>().enabled = true;
        ActivateElemsColliders();
        buttonClick.Play();
        canvasController.CatShopPopup.gameObject.SetActive(false);
    }
    #endregion Shops
    public void SpawnCat(Vector3 pos, int level, bool isRessurect, bool fromMixing = false, bool fromMagneto = false)
    {
        int maxCatUpgrade = 0;
        // isTransitionOpen records the highest layer that has ever held a cat.
        int layer = GetLayerByLevel(level);
        if (BaseProfile.instance.isTransitionOpen < layer)
            BaseProfile.instance.isTransitionOpen = layer;
        // At or past the last sprite index, the level is clamped. A new max cat raises the global
        // upgrade counter, and if a max cat already exists it is upgraded in place and nothing new
        // is spawned.
        if (level >= CatSprites.Length - 1)
        {
            level = CatSprites.Length - 1;
            if (!isRessurect)
                BaseProfile.instance.MaxLevelCatUpgrade++;
            Cat catMaxLevel = _cats.Find((c) =>
            {
                return c.CatLevel == level;
            });
            if (catMaxLevel != null)
            {
                
                catMaxLevel.SetUpgradeLevel(BaseProfile.instance.MaxLevelCatUpgrade);
                int l = GetLayerByLevel(level);
                if (CurrLayer != l && l < canvasController.LevelsButtons.Length)
                    StartCoroutine(AnimateButtonLevel(l));
                ShowRespawnButton();
                return;
            }
            // A first max cat is created with the current upgrade count.
            maxCatUpgrade = BaseProfile.instance.MaxLevelCatUpgrade;
            if (BaseProfile.instance.isTransitionOpen < layer)
                BaseProfile.instance.isTransitionOpen = layer;
            _catsToNewLocation = canvasController.ShowLevelsButtons();
            ShowRespawnButton();
        }
        _catsToNewLocation = canvasController.ShowLevelsButtons();
        
        // Cats are parented under ParentToObjects, so layer transitions scale and hide them with
        // the rest of the field.
        GameObject catObj = Instantiate(CatPrefab, pos, Quaternion.identity);
        Cat cat = catObj.GetComponent<Cat>();
        _cats.Add(cat);
        catObj.transform.SetParent(ParentToObjects);
        cat.GameController = this;
        cat.MagnetoPopup = MagnetoPopup.gameObject;
        cat.SetStartState(level, CatSprites[level], isRessurect, maxCatUpgrade, _fishStack);
        // Fresh spawns play a Spine effect at four times the cat's scale, and it destroys itself
        // when its animation completes. A spawn on another layer makes that layer's button flash.
        if (!isRessurect)
        {
            var expl = Instantiate(poof, pos, Quaternion.identity);
            expl.transform.localScale = catObj.transform.localScale * 4;
            var skeletonAnim = expl.GetComponent<SkeletonAnimation>();
            skeletonAnim.AnimationState.Complete += (TrackEntry) =>
            {
                Destroy(expl);
            };
            skeletonAnim.state.SetAnimation(0, "expl", false);
            if (CurrLayer != layer && layer < canvasController.LevelsButtons.Length)
                StartCoroutine(AnimateButtonLevel(layer));
            // A merge that produces a cat on another layer sends a bubble image of it to that
            // layer's button.
            if (fromMixing && layer != CurrLayer)
            {
                var bubbleCat = _bubbleCatStack.Get();
                bubbleCat.ShowAt(catObj.transform.position, catObj.transform.localScale, CatSprites[level], canvasController.LevelsButtons[layer].transform);
            }
        }
        // Reapplies visibility so the new cat gets the right sorting layer and collider state for
        // the current layer.
        ShowLayer(CurrLayer);
        // A level above catsOpened is a new unlock. It shows the unlock popup and, on the current
        // layer, plays the new-cat sound.
        if (level > BaseProfile.instance.catsOpened)
        {
            BaseProfile.instance.catsOpened = level;
            Amplitude.Instance.logEvent("UnlockedCat", new Dictionary<string, object> {{"Level", level}});
            
            if (CurrLayer != layer)
            {
                // Levels 6, 12, 18 and 24 open a new layer. CloseUnlockedPopup reads these flags
                // afterwards.
                _unlocklevel = level == 6 || level == 12 || level == 18 || level == 24;
                _unlockLayer = layer;
                Amplitude.Instance.logEvent("UnlockedWorld", new Dictionary<string, object> {{"World", layer}});
            }
            else
                newCat.Play();

            ShowUnlockedPopup(level);
            
            // Upgrades open above level 2, and level 3 also marks them for attention. Level 1
            // marks the cat shop instead.
            if (level > 2)
            {
                canvasController.SetButtonVisible(UIButtons.Upgrades,true);
                canvasController.SetButtonEnabled(UIButtons.Upgrades, true);
                if (level==3)
                {
                    AttentionUpgrade.SetActive(true);

                }
            }

            if (level== 1)
            {
                Attention.SetActive(true);
            }
                
        }
    }

    public bool CheckIsLastCatBuyed()
    {
        // Returns true while catsOpened is at most 4. Otherwise it checks the purchase count three
        // levels below, for example level 4 when catsOpened is 7.
        int idx = BaseProfile.instance.catsOpened - 3;
        return idx <= 1 || BaseProfile.instance.GetCatPurchased(idx) > 0;
    }

    IEnumerator AnimateButtonLevel(int level)
    {
        // The 0.7 s delay lets the spawn effect play before the button highlight starts.
        yield return new WaitForSeconds(0.7f);
        canvasController.LevelsButtons[level].GetComponent<Animator>().Play("levelHigh");
    }

    IEnumerator ShowUnlockedPopupDelayed(int level, float delay)
    {
        yield return new WaitForSeconds(delay);
        newCat.Play();
        ShowUnlockedPopup(level);
    }

    private int GetLayerByLevel(int level)
    {
        // Six levels per layer: levels 0 to 5 are layer 0, and level 13 is layer 2.
        return Mathf.FloorToInt((float)(level) / 6);
    }

    private void CheckForIntertitial()
    {
        // The counter rises by one per action, so it always meets the target. A new target is
        // drawn only after an ad.
        if (_currentInterstitialCounter == _interStitialCounter)
        {
            DordevelLocator.getPlugin().ShowInterstitial();
            GenerateInterStitialCounter();
        }
    }

    #region LocationMove

    public void OnCloseMultiCoinsPopup()
    {
        Blur.enabled = false;
        MultiCoinsPopup.SetActive(false);
    }

    public void MoveToLevelButton(int to)
    {
        if (to != CurrLayer)
        {
            // An unlocked target is switched to. A locked one flashes faded, and the location
            // popup may open.
            if (!canvasController.LevelsButtons[to].GetComponent<ButtonsController>().LockState)
            {
                canvasController.LevelsButtons[to].GetComponent<Animator>().SetBool("Disable", false);
                // Hides the first child and shows the fourth on an unlocked non-zero button that
                // still shows its first child.
                if (canvasController.LevelsButtons[to].transform.GetChild(0).gameObject.activeSelf && to != 0)
                {
                    canvasController.LevelsButtons[to].transform.GetChild(0).gameObject.SetActive(false);
                    canvasController.LevelsButtons[to].transform.GetChild(3).gameObject.SetActive(true);
                }

                MoveToLevel(to);
            }
            else
            {
                canvasController.LevelsButtons[to].GetComponent<Animator>().SetBool("Disable", true);
                // Indexes to - 1, so a locked target must be at least 1.
                canvasController.LevelsButtonsImages[to - 1].color = canvasController.AlphaColor;
                canvasController.LevelsButtons[to].GetComponent<Image>().color = canvasController.AlphaColor;
                canvasController.LevelsButtons[to].GetComponentInChildren<SkeletonGraphic>().Initialize(true);

                // Stopping the previous Colors coroutine restarts the 0.5 s restore on repeated
                // taps.
                if (_colorCoroutine != null) StopCoroutine(_colorCoroutine);
                _colorCoroutine = StartCoroutine(Colors(to));
                // The popup is shown only for layers up to roughly one past what catsOpened
                // reaches. For example, catsOpened 5 gives 6/6 + 1 = 2, so only targets below 2
                // qualify.
                if (((float)(BaseProfile.instance.catsOpened + 1) / 6 + 1) > to)
                {
                    LocationPopup.SetActive(true);
                    LocationPopup.GetComponent<PopupLocationController>().Show(_catsToNewLocation, to);
                }
            }

        }
    }

    public void CLoseLocationPopup()
    {
        Blur.enabled = false;
        LocationPopup.SetActive(false);
    }

    IEnumerator Colors(int number)
    {
        // After half a second, the faded button and its image go back to their normal colour.
        yield return new WaitForSeconds(0.5f);
        canvasController.LevelsButtonsImages[number - 1].color = canvasController.NormalColor;
        canvasController.LevelsButtons[number].GetComponent<Image>().color = canvasController.NormalColor;
    }
    
    public void MoveToLevel(int to)
    {
        MoveToLevel(to, true);
    }

    public void RespawnUniverse()
    {
        // A respawn needs at least four max-level upgrades. Otherwise only an information popup is
        // shown.
        if (BaseProfile.instance.MaxLevelCatUpgrade >= 4)
        {
            Popup.Show(Localizator.s("respawn_message"), () =>
            {
                // On confirm, progress is reset, 30 crystals are granted and coins go to zero. The
                // universe level then goes up by one.
                BaseProfile.instance.MaxLevelCatUpgrade = 0;
                BaseProfile.instance.catsOpened = 0;
                BaseProfile.instance.isTransitionOpen = 0;
                BaseProfile.instance.crystalls += 30;
                BaseProfile.instance.coins = 0;
                for (int i = 0; i < CatSprites.Length; i++)
                {
                    BaseProfile.instance.SetCatAtGame(i + 1, 0);
                    BaseProfile.instance.SetCrateAtGame(i + 1, 0);
                    BaseProfile.instance.SetCatPurchased(i + 1, 0);
                }

                // Objects are destroyed and the lists cleared before MoveToLevel(0), so ShowLayer
                // then has nothing left to process.
                for (int i = 0; i < _cats.Count; i++)
                {
                    Destroy(_cats[i].gameObject);
                }

                _cats.Clear();
                for (int i = 0; i < _crates.Count; i++)
                {
                    Destroy(_crates[i].gameObject);
                }

                _crates.Clear();
                BaseProfile.instance.UniverseLevel++;
                MoveToLevel(0);
                ShowUniverseLevel();
                _catsToNewLocation = canvasController.ShowLevelsButtons();
                SetScore();
                canvasController.Wiki.ReSpawn(500);
                ProgressAnim.fillAmount = 0;
                ProgressImage.fillAmount = 0;
                PlanetPopup.transform.GetChild(0).GetChild(1).GetChild(1).GetComponent<Image>().fillAmount = 0;
                ProgressText.text = 0 + "%";

            });
        }
        else
        {
            Popup.Show(Localizator.s("respawn_message_info"));
        }
    }

    private void ShowRespawnButton()
    {
        // Respawn is offered only from layer 4 and above.
        RespawnButton.gameObject.SetActive(CurrLayer >= 4);
    }

    
    #endregion LocationMove
    
    public void ShowWiki()
    {
        Blur.enabled = true;
        canvasController.Wiki.gameObject.SetActive(true);
    }

    public void MoveToLevel(int to, bool animated)
    {
        // The switch is refused while magneto merges are pending or a transition runs. Because
        // CurrLayer is set only after these checks, a refused call changes nothing.
        if (magnetoCount > 0) return;
        // Re-entering the current layer skips the animation, but still resets images and counts
        // toward an interstitial.
        if (to == CurrLayer)
        {
            animated = false;
        }
        if (_isTransitionInProcess) return;
        int oldLevel = CurrLayer;
        CurrLayer = to;
        buttonClick.Play();
        if (BaseProfile.instance.isTransitionOpen < CurrLayer)
            BaseProfile.instance.isTransitionOpen = CurrLayer;
        ShowRespawnButton();
        // The glow pops from 0.1 to 1.2 scale on the new button. It slides from the old button
        // when one exists, and a previous layer of -1 places it directly.
        if (oldLevel != CurrLayer)
        {
            canvasController.LevelButtonGlow.position = canvasController.LevelsButtons[CurrLayer].transform.position;
            canvasController.LevelButtonGlow.localScale = Vector3.one * 0.1f;
            canvasController.LevelButtonGlow.DOScale(Vector3.one * 1.2f, 0.5f).SetEase(Ease.OutBack).Play();
            if (oldLevel >= 0)
            {
                canvasController.LevelButtonGlow.position = canvasController.LevelsButtons[oldLevel].transform.position;
                canvasController.LevelButtonGlow.DOMove(canvasController.LevelsButtons[CurrLayer].transform.position, 0.5f).SetEase(Ease.OutExpo).Play();
            }
            else
            {
                canvasController.LevelButtonGlow.position = canvasController.LevelsButtons[CurrLayer].transform.position;
            }
        }
        if (animated)
        {
            Color colorToReveal = new Color(1, 1, 1, 0);
            Vector3 transitionScale = Vector3.one * 0.1f;
            Vector3 newScale = Vector3.one * 5;
            // Moving up shrinks the old background to 0.1 while the new one shrinks from 5 to 1
            // and fades in. Moving down reverses the scales.
            if (oldLevel > CurrLayer)
            {
                transitionScale = Vector3.one * 5;
                newScale = Vector3.one * 0.1f;
            }

            Sequence sequence = DOTween.Sequence();
            BackGround.transform.localScale = Vector3.one;
            sequence.Append(BackGround.transform.DOScale(transitionScale, 1));
            BackGround.GetComponent<Image>().color = Color.white;
            sequence.Join(BackGround.GetComponent<Image>().DOColor(colorToReveal, 1));
            BackGroundNew.transform.localScale = newScale;
            BackGroundNew.SetActive(true);
            // Layers without a background sprite get none.
            if(Backgrounds.Length > CurrLayer) 
                BackGroundNew.GetComponent<Image>().sprite = Backgrounds[CurrLayer];
            else
                BackGroundNew.GetComponent<Image>().sprite = null;
            BackGroundNew.GetComponent<Image>().color = colorToReveal;
            sequence.Join(BackGroundNew.transform.DOScale(Vector3.one, 1));
            sequence.Join(BackGroundNew.GetComponent<Image>().DOColor(Color.white, 1));
            ParentToObjects.localScale = Vector3.one;
            sequence.Join(ParentToObjects.DOScale(transitionScale, 1));
            // Every field object is hidden, and then only the cats are reactivated and faded out
            // over 0.3 s.
            foreach (Transform element in ParentToObjects)
            {
                element.gameObject.SetActive(false);
            }

            foreach (var cat in _cats)
            {
                var mainRenderer = (SpriteRenderer) cat.GetRenderer(0);
                var addRenderer = (SpriteRenderer) cat.GetRenderer(1);
                mainRenderer.color = Color.white;
                sequence.Join(mainRenderer.DOColor(colorToReveal, 0.3f));
                addRenderer.color = Color.white;
                sequence.Join(addRenderer.DOColor(colorToReveal, 0.3f));
                cat.gameObject.SetActive(true);
            }

            _fishStack.Reset();
            // Set before Play so that input, crates and further switches stop until OnComplete.
            // OnComplete clears it and applies the final images.
            _isTransitionInProcess = true;
            sequence.Play().OnComplete(() =>
            {
                _isTransitionInProcess = false;
                SetLayerImages(to);
                _fishStack.Reset();
            });
        }
        else
        {
            SetLayerImages(to);
        }

        _currentInterstitialCounter++;
        CheckForIntertitial();
    }

    private void SetLayerImages(int layer)
    {
        // Promotes the incoming background into BackGround and resets scale and colour. It also
        // re-enables everything under ParentToObjects and undoes the cat fades.
        BackGround.GetComponent<Image>().sprite = BackGroundNew.GetComponent<Image>().sprite;
        BackGround.transform.localScale = Vector3.one;
        BackGround.GetComponent<Image>().color = Color.white;

        BackGroundNew.SetActive(false);
        ParentToObjects.localScale = Vector3.one;
        ShowLayer(layer);
        foreach (Transform element in ParentToObjects)
        {
            element.gameObject.SetActive(true);
        }
        foreach (var cat in _cats)
        {
            ((SpriteRenderer) cat.GetRenderer(0)).color = Color.white;
            ((SpriteRenderer) cat.GetRenderer(1)).color = Color.white;
        }
    }

    private void ShowLayer(int to)
    {
        // Cats with levels from to*6 to to*6+5 are shown and tappable; for example, layer 2 shows
        // 12 to 17. Crates are shown only when the current layer is the upd4lvl crate layer.
        CurrLayer = to;
        int min = to * 6;
        int max = (to + 1) * 6;
        for (var i = 0; i < _cats.Count; i++)
        {
            var cat = _cats[i];
            if (cat.CatLevel >= min && cat.CatLevel < max)
            {
                cat.IsHided = false;
                cat.SetSortingOrderLayer("game");
                cat.GetCollider().enabled = true;
            }
            else
            {
                cat.IsHided = true;
                cat.SetSortingOrderLayer("default");
                cat.GetCollider().enabled = false;
            }
        }

        for (var i = 0; i < _crates.Count; i++)
        {
            var cr = _crates[i];
            if (CurrLayer != GetLayerByLevel(BaseProfile.instance.upd4lvl))
            {
                cr.SetSortingOrderLayer("default");
                cr.GetCollider().enabled = false;
            }
            else
            {
                cr.SetSortingOrderLayer("game");
                cr.GetCollider().enabled = true;
            }
        }
    }

    private void ShowUnlockedPopup(int level)
    {
        if (isTutor)
        {
            Tutor.SetActive(false);
        }
        DeactivateElemsColliders();
        // d is the position of level + 1 within its layer and countLevels is the layer's button
        // index. For example, level 8 gives d = 3 and countLevels = 2, with a fill of 43% and 4
        // more cats needed.
        int d = level + 1;
        countLevels = 1;
        while (d > 7)
        {
            d -= 6;
            countLevels++;
        }

        // d equal to 7 means the level is a multiple of 6, such as 6 or 12, which starts a new
        // layer. The popup then shows the new region.
        if (d == 7)
        {
            InfoText.transform.localPosition = new Vector3(InfoText.transform.localPosition.x, -234.4f,
                InfoText.transform.position.z);
            InfoText.text = String.Empty;
            canvasController.LevelsButtons[countLevels].GetComponent<ButtonsController>().HideFill();
            // The next button, up to index 4, starts at a 1/7 fill (14%).
            if (countLevels + 1 < 5)
            {
                canvasController.LevelsButtons[countLevels + 1].SetActive(true);
                canvasController.LevelsButtons[countLevels + 1].GetComponent<ButtonsController>().ShowFill();
                canvasController.LevelsButtons[countLevels + 1].GetComponent<ButtonsController>().Fill(Mathf.Round(1f / 7 * 100));
            }
            _catsToNewLocation = 6;
            NewCatPopupRegionButton.SetActive(true);
            NewCatPopupRegionButton.transform.GetChild(0).GetComponent<Image>().sprite =
                LocationPopup.GetComponent<PopupLocationController>().LocationSprites[countLevels];
        }
        else
        {
            NewCatPopupRegionButton.SetActive(false);
            // Fills the layer button to d/7 and shows how many cats are still needed: 6/7 is 86%
            // with 1 left.
            canvasController.LevelsButtons[countLevels].GetComponent<ButtonsController>().Fill(Mathf.Round((float)d/7 * 100));
            InfoText.text = string.Format(Localizator.s("needcat"),(7 - d).ToString());
            InfoText.transform.localPosition = new Vector3(InfoText.transform.localPosition.x, -318.5f,
                InfoText.transform.position.z);
            _catsToNewLocation = 7 - d;
        }

        NewCatPopup.gameObject.SetActive(true);
        var catImage = NewCatPopup.transform.GetChild(0).GetChild(1);
        var initScale = catImage.transform.localScale;
        var catText = NewCatPopup.transform.GetChild(0).GetChild(3);
        catImage.GetComponent<Image>().sprite = CatSprites[level];
        catText.GetComponent<Text>().text = Localizator.s(CatSprites[level].name);
        _newCatSequence = DOTween.Sequence();
        // Loops are set before the scale steps, so the pulse runs 4 times back and forth.
        _newCatSequence.SetLoops(4, LoopType.Yoyo);
        _newCatSequence.Append(catImage.transform.DOScale(
            new Vector3(catImage.transform.localScale.x * 1.1f, catImage.transform.localScale.y * 1.1f,
                catImage.transform.localScale.z * 1.1f), 0.4f));
        _newCatSequence.Append(catImage.transform.DOScale(initScale, 0.4f));
        var bgcolor = NewCatPopup.GetComponent<Image>();
        bgcolor.color = new Color(0, 0, 0, 0);
        // The backdrop fades in to 0.85 alpha while the panel slides from y 700 to y 116.
        bgcolor.DOFade(0.85f, 0.85f);
        RectTransform rt = ((RectTransform) NewCatPopup.transform.GetChild(0));
        rt.anchoredPosition = new Vector2(0, 700);
        rt.DOAnchorPos(new Vector2(0f, 116), 0.5f).SetEase(Ease.OutBack).Play();
        canvasController.Wiki.ReSpawn(level);
        // Only unlocks above level 3 count toward an interstitial.
        if (level > 3)
        {
            _currentInterstitialCounter++;
            CheckForIntertitial();
        }

        // Level 500 sets maxLevelCat to 5 and draws a random offer cat from levels 0 to 4. The
        // offer is saved at once.
        if (level == 500)
        {
            if (BaseProfile.instance.OfferActive == 1)
                SaleButton.SetActive(true);
            else if (BaseProfile.instance.OfferBuy == 1)
            {
                MagnetoTimer.SetActive(true);
            }

            BaseProfile.instance.maxLevelCat = 5;
            _offerCatLevel = UnityEngine.Random.Range(0, 5);
            Debug.Log(_offerCatLevel);
            BaseProfile.instance.offerLevelCat = _offerCatLevel;
            BaseProfile.instance.forceSave();
            OfferPopup.GetComponent<OfferScript>().SetOffer(CatSprites[_offerCatLevel],
                Localizator.s(CatSprites[_offerCatLevel].name.ToLower()));
            canvasController.CatShopPopup.FillTextFields(_offerCatLevel);
        }
    }

    public void OnButtonComicsClick()
    {
        Black.SetActive(true);
        // Sets the flag to 0 and loads the comics scene.
        PlayerPrefs.SetInt("isComicsShown", 0);
        SceneManager.LoadScene("Comics");
    }

    public void CloseUnlockedPopup()
    {
        Blur.enabled = false;
        ActivateElemsColliders();
        buttonClick.Play();
        // Rewinding returns the cat image to its start scale before the sequence is killed.
        _newCatSequence.Rewind(true);
        _newCatSequence.Kill();
        NewCatPopup.gameObject.SetActive(false);
        NewCatPopupRegionButton.SetActive(false);
        // Layer 1 unlocks send a bubble of the level-6 cat to button 1 once the popup closes.
        if (_unlocklevel)
        {
            if (_unlockLayer == 1)
            {
                var bubbleCat = _bubbleCatStack.Get();
                bubbleCat.ShowAt(GameArea.center, Vector3.one*0.7f, CatSprites[6], canvasController.LevelsButtons[_unlockLayer].transform);
                StartCoroutine(AnimateButtonLevel(1));
            }
            _unlocklevel = false;
        }

        canvasController.ShowLevelsButtons();
    }

    //==========================================================
    //Cat part
    //==========================================================


    private void SpawnCrate(int level = -1, bool isGeneratedAtStart = false)
    {
        // Unlike the tutorial crate, crates fall at a random x between -2.15 and 1.84 world units,
        // from the shared spawn height.
        _xCrateSpawnPoint = UnityEngine.Random.Range(-2.15f, 1.84f);
        GameObject crateObject =
            Instantiate(SpineCrate, new Vector3(_xCrateSpawnPoint, _yCrateSpawnPoint, -100), Quaternion.identity);
        crateObject.transform.SetParent(ParentToObjects);
        Crate cr = crateObject.GetComponent<Crate>();
        // A level of -1 means the current upd4lvl crate level.
        if (level == -1)
        {
            cr.SetStartState(BaseProfile.instance.upd4lvl, GetLayerByLevel(BaseProfile.instance.upd4lvl), false, isGeneratedAtStart);
        }
        else
        {
            cr.SetStartState(level, GetLayerByLevel(level), false, isGeneratedAtStart);
        }

        _crates.Add(cr);
        // Sorting is always chosen by the upd4lvl layer, even for crates restored at another
        // level.
        if (CurrLayer != GetLayerByLevel(BaseProfile.instance.upd4lvl))
        {
            cr.SetSortingOrderLayer("default");
        }
        else
        {
            cr.SetSortingOrderLayer("game");
        }
    }

    public void CheckDroppedCatPosition(Cat cat, int catLevel)
    {
        // Drops are ignored during a transition or while a merge runs.
        if (_isTransitionInProcess) return;
        if (!isCatsMerging)
            CatMove(cat, catLevel);
    }

    private void CatMove(Cat cat, int CatLevel)
    {
        for (var i = 0; i < _cats.Count; i++)
        {
            // Skips the dropped cat itself so it cannot merge with its own entry, and cats already
            // bound for a merge.
            if (ReferenceEquals(_cats[i], cat) || _cats[i].IsStartMerging) continue;
            if (_cats[i].CatLevel == cat.CatLevel)
            {
                // A squared distance below 1 means the cats are within one world unit. Only the
                // first match merges.
                if ((cat.transform.position - _cats[i].transform.position).sqrMagnitude < 1f)
                {
                    StartCoroutine(MergeCats(cat, _cats[i]));
                    break;
                }
            }
        }
    }

    IEnumerator MergeCats(Cat cat1, Cat cat2)
    {
        // Both cats are marked and their colliders turned off, so neither can be picked again or
        // dragged.
        isCatsMerging = true;
        var pos = (cat1.transform.position + cat2.transform.position) / 2;
        cat1.IsStartMerging = true;
        cat2.IsStartMerging = true;
        cat1.SetReady(false);
        cat2.SetReady(false);
        cat1.GetComponent<CircleCollider2D>().enabled = false;
        cat2.GetComponent<CircleCollider2D>().enabled = false;
        // Each step moves both cats halfway to the midpoint every 0.04 s. A distance of 1 falls
        // below about 0.03 after 5 steps, roughly 0.2 s. The loop stops early if either cat is
        // destroyed.
        while (true)
        {
            if (cat1 == null || cat2 == null) break;
            cat1.transform.position = Vector3.Lerp(cat1.transform.position, pos, 0.5f);
            cat2.transform.position = Vector3.Lerp(cat2.transform.position, pos, 0.5f);
            if ((cat1.transform.position - cat2.transform.position).sqrMagnitude < 0.001f) break;
            yield return new WaitForSeconds(0.04f);
        }

        if (cat1 != null)
        {
            cat1.Death();
            _cats.Remove(cat1);
        }

        if (cat2 != null)
        {
            cat2.Death();
            _cats.Remove(cat2);
        }

        // The next level is spawned only if both cats still exist, with a pitch that depends on
        // the new level.
        if (cat1 != null && cat2 != null)
        {
            catBreeding.pitch = GetPitch(cat1.CatLevel + 1);
            catBreeding.Play();
            
            SpawnCat(pos, cat1.CatLevel + 1, false,true);
            
            // The crystal chance is round((level/spriteCount + 1) * 10) percent: 10% at level 0,
            // rising toward 20% at the last level.
            int rand = UnityEngine.Random.Range(0, 100);
            var percent = (float) cat1.CatLevel / CatSprites.Length;
            if (rand < Mathf.RoundToInt((percent + 1f) * 10f))
            {
                BonusCrystall.ShowAt(pos);
                BaseProfile.instance.crystalls += 1;
                BaseProfile.instance.forceSave();
            }
            magnetoCount = Mathf.Clamp(magnetoCount - 1, 0, magnetoCount);
        }

        // In the tutorial, the first merge ends it.
        if (isTutor)
        {
            FinishTutor();
        }

        isCatsMerging = false;
    }

    public static float GetPitch(int level)
    {
        // Pitch falls within each layer: level 6 gives 1.0 and level 11 gives about 0.958.
        return 1f - ((level % 6) * 0.05f / 6f);    
    }

    public static long GetCurrentTime()
    {
        // Uses local time, so changing the device clock changes the elapsed time.
        return (long) (DateTime.Now - BaseDateTime).TotalSeconds;
    }

    public void OnApplicationFocus(bool focus)
    {
        Debug.Log("OnApplicationFocus " + focus);
        // Regaining focus pays uncapped offline income. While the reward state is set, cps and the
        // timestamp are also saved on every focus change.
        if (focus && _isRewardCollected)
        {
            CalculateOffMoney(false);
        }

        if (_isRewardCollected)
        {
            BaseProfile.instance.cps = cpsValue;
            BaseProfile.instance.lastTimestamp = GetCurrentTime();
            BaseProfile.instance.forceSave();
        }

        if (focus)
        {
            LocalNotification.CancelAllNotifications();
            LocalNotification.CancelNotification(0);
        }
    }

    public void ShowSettings()
    {
        Blur.enabled = true;
        canvasController.SettingsPopup.gameObject.SetActive(true);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnApplicationPause " + pauseStatus);
        if (pauseStatus)
        {
            Debug.Log("Setup notifications");
            //уничтожить кешированную нотификацию(Когда пришли в игру)
            LocalNotification.CancelNotification(0);
            //Запомнить текущий тайм стемп
            BaseProfile.instance.lastTimestamp = GetCurrentTime();
            BaseProfile.instance.forceSave();
        }
        else
        {
            //приложение снова запущено - нужно уничтожить все нотификации
            LocalNotification.CancelAllNotifications();
            LocalNotification.CancelNotification(0);
            // On resume, offline income is paid without the cap.
            if (_isRewardCollected)
            {
                CalculateOffMoney(false);
            }
        }
    }

    public bool CanCreateCatForLayer(int layer)
    {
        // Both counts include every object on the layer, whether shown or hidden.
        int catsCount = _cats.Count(cat => cat.Layer == layer);
        int crateCount = _crates.Count(crate => crate.Layer == layer);
        return catsCount + crateCount < maxObjNum;
    }
    void Update()
    {
        // Nothing updates while a layer switch animates, including taps and the cps total.
        if (_isTransitionInProcess) return;
        var layer = GetLayerByLevel(BaseProfile.instance.upd4lvl);
        // The countdown runs only while the crate layer is below the cap and the tutorial is off.
        // The fill shows the fraction left: 2 of 8 s is 0.25.
        if (_crateAppearTime > 0 && CanCreateCatForLayer(layer) && isTutor == false)
        {
            _crateAppearTime -= Time.deltaTime;
            FilledCrate.fillAmount = (1f / _crateTimeFull) * _crateAppearTime;
        }
        else
        {
            // When the timer is spent, a crate spawns, the "full" marker is hidden and the timer
            // resets. At the cap, the marker is shown and the timer waits at zero.
            if (CanCreateCatForLayer(layer) && isTutor == false && _isTransitionInProcess == false)
            {
                if (full.activeSelf)
                {
                    full.SetActive(false);
                }

                SpawnCrate();
                _crateAppearTime = _crateTimeFull;
            }

            if (!CanCreateCatForLayer(layer))
            {
                if (!full.activeSelf)
                {
                    full.SetActive(true);
                }
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            // A zero-direction raycast tests the tap point. The first crate hit opens, and the
            // return skips the rest of the frame.
            RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            for (var i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider != null)
                {
                    if (hits[i].collider.gameObject.CompareTag("crate"))
                    {
                        OpenCrate(hits[i].collider.gameObject.GetComponent<Crate>());
                        if (isTutor)
                        {
                            TutorStep2();
                        }
                        return;
                    }
                }
            }
        }
        cpsValue = 0;
        for (var i = 0; i < _cats.Count; i++)
        {
            // cps is half the sum of each cat's coins, using integer division per cat, taken from
            // all layers.
            cpsValue += _cats[i].GetCoinsGenerating()/2;
            if (_cats[i].Layer != CurrLayer)
            {
                _cats[i].GetCollider().enabled = false;
            }
            else
            {
                _cats[i].GetCollider().enabled = true;
            }

            // Lower objects get higher order and draw in front: y = 1.5 gives 18500.
            _cats[i].SetSortingOrderId(20000 - Mathf.RoundToInt(_cats[i].transform.position.y * 1000));
        }

        BaseProfile.instance.cps = cpsValue;
        cps.text = String.Format(Localizator.s("c_s"), FormatPrice(cpsValue));
        // Falls back to the bare number when the localized text is longer than 15 characters.
        if (cps.text.Length > 15)
        {
            cps.text = FormatPrice(cpsValue);
        }
        for (var i = 0; i < _crates.Count; i++)
        {
            if (_crates[i].Layer != CurrLayer)
            {
                _crates[i].GetCollider().enabled = false;
            }
            else
            {
                _crates[i].GetCollider().enabled = true;
            }
            _crates[i].SetSortingOrderId(20000 - Mathf.RoundToInt(_crates[i].transform.position.y * 1000));
        }
    }

    void OpenCrate(Crate crate)
    {
        boxBreaking.Play();
        // The cat takes the crate's level and position before the crate is removed.
        SpawnCat(crate.transform.position, crate.Level, false);
        crate.Death();
        _crates.Remove(crate);
    }
    
    private IEnumerator CatButton()
    {
        // Restarts the shop button's Spine animation every 12 seconds for the life of this object.
        while (true)
        {
            canvasController.CatShopButton.GetComponentInChildren<SkeletonGraphic>().Initialize(true);
            yield return new WaitForSeconds(12);
        }
    }
}
