/*
 * Drives one in-game session from a GameManager component on the "GameRoot" object, reached
 * through a lazily cached static lookup. Awake hooks the escape key to the pause button and
 * creates the serial job manager. Start loads master data and, on success, runs BeforeStart, which
 * queues asset preloading, UI, level and manager setup on SerialJobManager and waits for the queue
 * to drain. It then shows the mission popup and tutorials, applies boosters and enters the ready
 * state, and AfterStart moves the game to play. The preloadDone and firstDone flags link the
 * preload jobs to the wait jobs that follow them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using DG.Tweening;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Cached component, filled on first access to instance and cleared again by cleanup.
    /// </summary>
    static GameManager _instance;

    public static GameManager instance
    { 
        get
        {
            // When the GameRoot object exists but has no GameManager, GetComponent gives null, the
            // cache stays empty and the Find is repeated on the next access.
            if (_instance == null)
            {
                GameObject game_root = GameObject.Find("GameRoot");
                // Returns null while no object named "GameRoot" is in the scene, so callers must
                // handle a null manager.
                if (game_root == null)
                    return null;

                _instance = game_root.GetComponent<GameManager>();
            }

            return _instance;
        }
    }
    
    public IngameStatistics statistics = new IngameStatistics();

    const int characterSortingOrder = 2;
    public Level levelData;

    public Board board;
    public ShapeManager shapeManager;
    public LampMission lampMission;
    public TimeMission timeMission;
    int comboCount = 0;

    public float feverTime = 0;
    public EN_CND goal;
    public EN_SUPPLY supplyType;

    int hurdle;
    int hurdleIdx;

    public int routeLayer;

    // draw damage
    Hashtable mDrawDamage = new Hashtable();
    private float moveDownTime = -1;

    /// <summary>
    /// The game-state and scratch fields below are shared across the partial class; only their
    /// setup is visible here.
    /// </summary>
    bool DELAY_FLUSH = true;
    bool flagFirstDraw = false;

    public GameState gameState;
    public GameState prevState;
    public bool pause;
    
    private float flushTime;

    public EndReason endReason;

    int producingCnt;

    /// <summary>
    /// Per-row flags sized by the board height, while arrStuck below is sized by the board width.
    /// </summary>
    bool[] arrNaRow = new bool[IngameDefines.ySize];
    ArrayList mTestBurstLine = new ArrayList();
    Hashtable mBombHash = new Hashtable();
    ArrayList mBombCurrPos = new ArrayList();
    ArrayList mBombNextPos = new ArrayList();
    ArrayList mThunderBlocks = new ArrayList();
    bool[] arrStuck = new bool[IngameDefines.xSize];
    ArrayList mBurstLine = new ArrayList();
    ArrayList mBurstPos = new ArrayList();
    public List<Vector2> mBurstSplashPos = new List<Vector2>();
    ArrayList mBurstMeteorSplash = new ArrayList();
    Hashtable mBurstHash = new Hashtable();
    Hashtable mBurstNeutronHash = new Hashtable();
    Hashtable mNeutronMoveHash = new Hashtable();

    /// Always trigger array
    public Hashtable mTriggerBursts = new Hashtable();
    public Hashtable mTriggerAlways = new Hashtable();

    /// 기본 점수 
    int baseScore = 50;

    // allocated bombs
    int idxDrop, idxSupply;
    int sizeSupply, sizeSupplyBuff;
    GenInfo[,] mapSupply; // idx, genType

    bool flagGenDynam;
    bool lastBonusCoinTime = false; // 코인 보상 조건 체크 
    bool b_LastBonusProcessing = false; // 보스 스킬 -> 마지막 보너스 연출 

    public bool b_EnableProcessBooster;
    public bool b_TutoIngameItemHighLight;

    public bool flagNuclearBurst;
    public Vector2 nuclearPos = Vector2.zero;
    string obj_LineClearName = "Lineclear";
    /// <summary>
    /// Column flag arrays have a fixed length of 8, not IngameDefines.xSize.
    /// </summary>
    public bool[] validSupplyCols = new bool[8];
    bool[] extensionCols = new bool[8];
    bool flagSupplyFirm;

    bool b_Splashing = false;
    public bool b_ItemUsing = false;
    private bool b_usingHammer = false;
    private bool b_usingColorBomb = false;

	public Transform gameRoot;
	public Transform uiRoot;
	public Transform leftAnchor;
	public Transform rightAnchor;
    public BlockUI blockUI;
	public ScoreUI scoreUI;
	public MissionUI missionUI;
    public TimeUI timeUI;
	public PauseUI pauseUI;
	public FailUI failUI;
	public ClearUI clearUI;
	public RankUpUI rankUpUI;

	public tk2dSprite bg;
	public UISprite topUI;
	public BottomUI  bottomUI;
	public HammerUI  hammerUI;
	public PocketUI  pocketUI;
    public BottomItemTipUI  bottomItemTipUI;

	public ClearFailScreen CFScreen;
	public MissionPopup missionPopup;
	public DrawHelper drawHelper;
    public PrologueUI prologueUI;
	public ChallengeTryAgain challengeTryAgain;

    public GameObject starPointUI;
    public GameObject pauseBtn;
    
    public bool b_ForceFinale = false;

    bool enableDrawHelper = true;

    Camera dimmedTk2dCam;
    Camera dimmedUICam;
    GameObject dimmedLayer;
    public Transform forDimmedUIPanel;

    Animator blockAnimator;

    private float timeSpan = 0;
    float deltaTime = 0f;
    float timeCheck = 1f;
    Vector3 flyPos = Vector3.zero;

    float actionTime = 0.8f;
   
    private SkeletonAnimation character;
    private CharInfoData characterData;
    private SetEffectData setEffectData;

    public int sparkBlockCount = 0;
    public EN_DOL colorBombType = EN_DOL.NORMAL;

    public int lineBurstCnt = 0;

    List<Tile> supplyTiles = new List<Tile>();
    BTLabel comboTxt;
    BTLabel[] lineClearCount;
    BTLabel[] bonusTurnCount;

    GameObject objBombGen;
    [HideInInspector]
    public GameObject skillDescBalloon;
    GameObject characterSkillPopup;
    GameObject characterSkillPopupAnima;
    BTLabel skill_item_Label;
    UISprite cha_pos;
    string skillPopupSound;
    UnityStandardAssets.ImageEffects.BlurOptimized blurUICam;

    bool preloadDone = false;
    bool firstDone = false;
    /// <summary>
    /// The three bomb-end flags start differently: normal and cracker start false, while
    /// threeBombEnd starts true.
    /// </summary>
    List<Vector2> list_SkillChangeBombPos = new List<Vector2>();

    const float baseRandomBoxRatio = 0.1f;
    float currentRandomBoxRatio = baseRandomBoxRatio;
    bool normalBombEnd = false;
    bool crackerBombEnd = false;
    bool threeBombEnd = true;
    bool b_ExistBomb = false;
    const float bombWaitTime = 0.1f;
    const float bombWaitEndTime = 0.428f;
    bool turnConsume = false;
    public int preUseTurnCount = 0;

    Dictionary<GameObject, Transform> originalParents = new Dictionary<GameObject, Transform>();
    Dictionary<GameObject, Transform> parents = new Dictionary<GameObject, Transform>();

    #region LOAD_OBJECTS

    public List<Vector2> list_PreLoadBurstBlock = new List<Vector2>();

	void Awake()
	{
        // Escape does nothing during any type-1 tutorial step other than noNeed, or outside the
        // READY, PLAY and BURST states; otherwise it acts like pressing the pause button.
        Singleton<PopupManager>.instance.onEscapeAction = (() =>
        {
            if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
                return;

            if (gameState != GameState.GS_READY && gameState != GameState.GS_PLAY && gameState != GameState.GS_BURST)
                return;

            bottomUI.onPauseBtn();
        });

        // Must exist before Start and BeforeStart queue their jobs.
        SerialJobManager.CreateJobManager();
    }

	public static void cleanup()
	{
		// Only does work once an instance has been cached; the getter then returns that cached
		// object directly rather than searching again.
		if (_instance != null)
		{
			instance.board.destroyBoard();
			// Clearing the cache makes the next instance access look up GameRoot again.
			_instance = null;

			Debug.Log("destroyed");
		}
	}

    IEnumerator Start()
    {
        Logger.initLogger();

        Logger.Log("FileName = " + GlobalDataManager.episodeFilename);
        Logger.Log("StageIndex = " + GlobalDataManager.UserData.userCurStage);
        Logger.Log("MapIndex = " + GlobalDataManager.mapIndex);

        // Overrides the stage type before setup, so SetUIStyle later lays out the screen as a
        // finale stage.
        if (b_ForceFinale)
        {
            Singleton<UIManager>.instance.stageType = "finale";
        }

        yield return MasterData.instance.loadMasterdata(
            (bool isSuccess) =>
            {
                // If master data fails to load, BeforeStart is never started and the session stops
                // here.
                if (isSuccess)
                {
                    StartCoroutine(BeforeStart());
                }
            }
        );        
    }

    IEnumerator waitLoading()
    {
        // Continues 0.2 seconds after the scene loader reports full progress.
        yield return new WaitUntil(() => Singleton<SceneManager>.instance.progress >= 1f);
        yield return new WaitForSeconds(0.2f);
    }

    IEnumerator waitPreloading()
    {
        yield return new WaitUntil(() => preloadDone);
    }

    IEnumerator waitFirstPreloading()
    {
        yield return new WaitUntil(() => firstDone);
    }

    IEnumerator waitLoadAsync()
    {
        yield return new WaitUntil(() => Singleton<ResourceManager>.instance.loadAsyncComplete);
    }


    /// <summary>
    /// Run before game start.
    /// </summary>
    IEnumerator BeforeStart()
    {
        // Jobs are queued in dependency order. The synchronous calls here (setupSound,
        // setupUIElements, setupCharacter) run at once, not in queue order.
        Singleton<PopupManager>.instance.initPopupManager();

        GlobalDataManager.clearFromFinale = false;
        
        // Both flags are reset before the preload jobs are queued, so the wait jobs cannot pass on
        // values left from an earlier session.
        preloadDone = false;
        firstDone = false;

        PreLoadingFirst();

        // Queued right after the first preload job, so later jobs wait until the first effect has
        // been instantiated.
        SerialJobManager.AddJob(() =>
        {
            return waitFirstPreloading();
        });

        // Game Object Load & Effect Presets 
        PreLoadGameObjectPost();

        // Waits for preloadDone, which the preload jobs raise when they finish.
        SerialJobManager.AddJob(() =>
        {
            return waitPreloading();
        });

        // Effect preload
        SerialJobManager.AddJob(() =>
        {
            EffectHelper.setupEffectPresets();
        });

        this.setupSound();

        SerialJobManager.AddJob(() =>
        {
            return waitLoadAsync();
        });

        this.setupUIElements();
        
        SerialJobManager.AddJob(() =>
        {
            this.setupDimmedRealtes();
        });

        SerialJobManager.AddJob(() =>
        {
            blurUICam = uiRoot.Find("UICam").GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();

            Singleton<PopupManager>.instance.addBlur(dimmedTk2dCam);
            Singleton<PopupManager>.instance.addBlur(dimmedUICam);
            Singleton<PopupManager>.instance.addBlur(GameObject.Find("Camera").GetComponent<Camera>());
            Singleton<PopupManager>.instance.addBlur(GameObject.Find("UI Root/UICam"));
        });

        // setup style for fitting screen ratio
        SerialJobManager.AddJob(() =>
        {
            SetUIStyle(Singleton<UIManager>.instance.stageType);
        });

        SerialJobManager.AddJob(() =>
        {
            return setupLevel();
        });

        this.setupCharacter();

        SerialJobManager.AddJob(() =>
        {
            SetMaxKeyCount();
        });

        // Yields one frame at a time until levelData is set; the Board below is built from it
        // immediately, outside the job queue.
        while(levelData == null)
        {
            yield return null;
        }

        board = new Board();
        board.initializeBoard(levelData);

        // The manager jobs below assign shapeManager, lampMission and timeMission; the constraint
        // and initial-shape jobs further down read shapeManager, so they must stay queued after
        // this one.
        SerialJobManager.AddJob(() =>
        {
            // create shape manager
            shapeManager = new ShapeManager();
            shapeManager.initializeShapeManager(levelData);
        });

        SerialJobManager.AddJob(() =>
        {
            // create mission manager
            lampMission = new LampMission();
            lampMission.initLampMission(levelData);
        });
        
        SerialJobManager.AddJob(() =>
        {
            // init time mission
            timeMission = new TimeMission();
            timeMission.initTimeMission(levelData);
        });

        // When a type-1 tutorial is running, no DrawHelper is created and drawHelper stays null;
        // the null check before setting LastTouchTime relies on this.
        TutorialManager.forceDimmed = false;

        // 인게임 튜토 예외사항(스폰블록부) 
        if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
            enableDrawHelper = false;

        if(enableDrawHelper)
        {
            SerialJobManager.AddJob(() =>
            {
                // init draw guide manager
                drawHelper = new DrawHelper();
                drawHelper.initDrawHelper();
            });
        }

		SerialJobManager.AddJob(() =>
        {
	        // check if valid supply location
	        this.CheckSupplyBound();
        });

		SerialJobManager.AddJob(() =>
        {
	        this.CheckSupplyColumn();
        });

        // Dynamic bomb generation is on only when the level's disablebomb value is 0.
        flagGenDynam = levelData.disablebomb == 0;

        SerialJobManager.AddJob(() =>
        {
            // set new const shapes
            shapeManager.SetNewCnst();
        });

        SerialJobManager.AddJob(() =>
        {
            // delete constraint hold queue
            shapeManager.DeleteCnstHold();
            shapeManager.ClearOptCnst();
        });		

        SerialJobManager.AddJob(() =>
        {
            SetInitialShapes();
        });

        SerialJobManager.AddJob(() =>
        {
            // Set to true if the board has conveyors, moving or eating objects, or if the goal is
            // NEUTRON.
            board.hasMovingObj = board.flagConvey || board.flagMoving || board.flagEating || goal == EN_CND.NEUTRON;
        });

        SerialJobManager.AddJob(() =>
        {
            return waitLoading();
        });

        // Polls each frame until every queued job, including the final waitLoading, has completed.
        while(SerialJobManager.IsJobClear() == false)
        {
            yield return null;
        }

        // wait for fade in 
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        Singleton<SceneManager>.instance.closeLoadingPopup();

        // show mission popup
        yield return this.showMissionPopup();
        
        PlayStartBombSound();
        TutorType2 tt2 = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.BEFORE_START, highlightObj);

        if(tt2 != null)
            yield return tt2.waitForTutorEnd(); 

        // During a type-1 tutorial the screen is dimmed and the prologue UI is built on the dimmed
        // panel and raised to the front layer.
        if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
            setDimmedMode(true, true);

        if (TutorialManager.type1Step != TutorialManager.Type1Step.noNeed)
        {
            GameObject obj_PrologueUI = Resources.Load("Prefabs/Popup/PrologueUI") as GameObject;
            PrologueUI pui = Singleton<ResourceManager>.instance.Instantiate(obj_PrologueUI, forDimmedUIPanel).GetComponent<PrologueUI>();
            pui.initialize();
            prologueUI = pui;
            setFrontUILayer(pui.gameObject, true);
            pui.setTarget((int)TutorialManager.type1Step);
            pui.onTutorialStep(this);

            // A main step advances the global tutorial step and retargets the prologue; both
            // callbacks hide all highlights and the dim before replaying the current step.
            pui.onMainStepChange(() => {
                TutorialManager.advancedType1Step();
                pui.setTarget((int)TutorialManager.type1Step);
                pui.showBlockHighlight(false);
                pui.showDrawI2(false);
                pui.showDrawV3(false);
                pui.showDrawO4(false);
                pui.showHighlightEffect(false);

                pui.dimmed.gameObject.SetActive(false);
                pui.onTutorialStep(this);
            });

            // A sub step keeps the same tutorial step and only resets the highlights before
            // replaying it.
            pui.onSubStepChange(() =>
            {
                pui.showBlockHighlight(false);
                pui.showDrawI2(false);
                pui.showDrawV3(false);
                pui.showDrawO4(false);
                pui.showHighlightEffect(false);

                pui.dimmed.gameObject.SetActive(false);
                pui.onTutorialStep(this);
            });
        }

        tt2 = TutorialManager.showTutorialPopup(TutorialManager.Type2AppearType.AFTER_START, highlightObj);

        if (tt2 != null)
        {
            // When the tutorial ends, each equipped item slot listed as a highlight target is
            // dimmed, moved to the front layer and re-activated. Block input is set and the state
            // returns to READY. Only when no slot matches is the booster step released here.
            tt2.setTutorialEndAction(() =>
            {
                bool b_ExistItem = false;

                for(int i = 0; i < bottomUI.settedItemCode.Length; i++)
                {
                    string itemKind = bottomUI.settedItemCode[i];

                    if (TutorialManager.existHighlightObject(TutorialManager.Type2AppearType.AFTER_START, itemKind) == true)
                    {
                        b_ExistItem = true;

                        setDimmedMode(true, true);
                        setFrontUILayer(bottomUI.btns[i], true);

                        // Turning the button off and back on re-activates it after its layer has
                        // changed.
                        bottomUI.btns[i].SetActive(false);
                        bottomUI.btns[i].SetActive(true);

                        this.shapeManager.inputStatus = IN_STAT.BLOCK;
                        b_TutoIngameItemHighLight = true;

                        ChangeGameStatus(GameState.GS_READY);
                    }
                }

                if(b_ExistItem == false)
                    b_EnableProcessBooster = true;
            });
            
            yield return tt2.waitForTutorEnd();
        }
        else
        {
            b_EnableProcessBooster = true;
        }

        // Blocks until b_EnableProcessBooster is true; if an item was highlighted above, this
        // waits for that flag to be set elsewhere.
        yield return new WaitUntil(() => { bool setCond = true; return b_EnableProcessBooster == setCond;  });
        yield return processBooster();

        if (drawHelper != null)
        {
            // Sets the draw helper's last-touch time to the moment play becomes ready.
            drawHelper.LastTouchTime = Time.time;
        }

        ChangeGameStatus(GameState.GS_READY);

        Logger.Log("game state ready.");

        StartCoroutine(AfterStart());
    }

    /// <summary>
    /// Run After game start.
    /// </summary>
    IEnumerator AfterStart()
    {
        // 슈퍼 블록 핵폭탄 연출 
        if (GlobalDataManager.superBomb == true)
        {
            // With the super bomb option, a nuclear burst and bomb processing run before play,
            // then the nuclear position is reset to zero and mission counts are refreshed.
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(NuclearBurstRoutine());
            yield return processBomb(0, 0);

            if (mThunderBlocks.Count > 0)
            {
                StartCoroutine(BreakAwayInBurst());
            }

            this.nuclearPos = Vector2.zero;
            this.refreshMissionCount();

            // The sweep display runs only when the opening burst scored points and left the board
            // swept.
            if (statistics.lastScore > 0 && board.isSweeped())
            {
                StartCoroutine(DisplaySweepRoutine());
            }

        }

        // Skill values are reset before the GAMESTART check so that skills trigger from a clean
        // state at the start of each session.
        SkillManager.ResetSkillValue();
        SkillManager.CheckSkill(SKILL_OPERATION_TYPE.GAMESTART);
        ChangeGameStatus(GameState.GS_PLAY);

        // 스피드전 (폭탄) 라운드 최적화 
        CheckClearResult ccr = checkGameClear();
        
        if (ccr == CheckClearResult.Clear)
            normalClear();        

        Logger.Log("game state play.");
    }

    private void PlayStartBombSound()
    {
        // Scans every cell and plays the spark sound once if any block's dolKind is strictly
        // between BOMB_128 and NORMAL3_000; empty cells are skipped.
        bool b_PlayBombSound = false;

        for (int y = 0; y < IngameDefines.ySize; y++)
        {
            for (int x = 0; x < IngameDefines.xSize; x++)
            {
                if (board.cells[x, y].block == null)
                    continue;

                int en_dol = (int)board.cells[x, y].block.dolKind;

                if (en_dol <= (int)EN_DOL.BOMB_128)
                    continue;

                if (en_dol >= (int)EN_DOL.NORMAL3_000)
                    continue;

                b_PlayBombSound = true;
            }
        }

        if(b_PlayBombSound == true)
            Singleton<SoundManager>.instance.PlaySound("game_bomb_spark", true, 0f, true);
    }

	/************************************************************
	 * Set Preloading Objects
	 ************************************************************/ 	
	void PreLoadingFirst()
	{
		// effectRoot must be set before any preload job runs, since every preloaded effect is
		// instantiated under it.
		EffectHelper.effectRoot = GameObject.Find("EffectPresets").transform;

        SetPreloadFirst("Destroy_block_line_1"); // 시작 직후 블록 컨트롤 연출 
    }

	void PreLoadGameObjectPost()
	{  
        // Fisrt Step : Block - Effect - UI 
        SetPreLoadObject("Destroy_block_basic");              
        SetPreLoadObject("Particle_linedestroy_light");		
		
		// For Item Effect 
		SetPreLoadObject("Item_bluelinebomb");		
        SetPreLoadObject("Item_redlinebomb");		
        SetPreLoadObject("Item_minihammer_UI");		
        SetPreLoadObject("Item_castanetsbomb");		
        SetPreLoadObject("Item_Superbomb");		
        SetPreLoadObject("Item_Nuclearbomb");		
        SetPreLoadObject("Item_Cubebomb");
		
		SetPreLoadObject("Item_hamer_UI_sellect");	
		SetPreLoadObject("Item_turn_UI");				
        SetPreLoadObject("Item_Ssb_UI");	
        SetPreLoadObject("Item_dbblock_UI");
        SetPreLoadObject("Item_Lightning_UI");
        SetPreLoadObject("Item_colorbomb_block_end");
		SetPreLoadObject("Item_colorbomb_display_loop");		
        SetPreLoadObject("Item_colorbomb_display_end");		
        SetPreLoadObject("Item_threevertbomb");		
        SetPreLoadObject("Item_mysterybox");		
		
        // Combineable Item Passive
        SetPreLoadObject("Create_block_effect");

        SetPreLoadObject("BombGen");
		
		// BREAK OBJECTS		
		SetPreLoadObject("Brick_destroy_step");		
		SetPreLoadObject("Iron_destroy_step");		
		SetPreLoadObject("Destroy_block_castanets");		
		SetPreLoadObject("Particle_noteitem_bubble");		
		
		// For Turn 
		SetPreLoadObject("Particle_block_dim");		
		SetPreLoadObject("Block_coinbox_pop");		
		SetPreLoadObject("Character_coinbox_pop");		
		SetPreLoadObject("Character_heartbox_pop");		
		SetPreLoadObject("Characterbox_create_effect");		
		SetPreLoadObject("Particle_castanets_idle");		
		SetPreLoadObject("Character_scorebox_pop");		
		SetPreLoadObject("Character_turnbox_pop");		
		SetPreLoadObject("SbsBomb_spark");		
		SetPreLoadObject("Superbomb_spark");		
		SetPreLoadObject("Cubebomb_spark");		
		SetPreLoadObject("Sbs_bomb_Explosion");		
		SetPreLoadObject("Star360_create");		
		SetPreLoadObject("Particle_pluspoint01");		
		SetPreLoadObject("Particle_CrackerY_Block");		
		SetPreLoadObject("Input_down_UI");		
		SetPreLoadObject("Input_up_UI");		
        SetPreLoadObject("Input_Yellowup_UI");		
		SetPreLoadObject("Particle_BlockNote2_crush");		
		SetPreLoadObject("Particle_BlockNote3_crush");		
		SetPreLoadObject("Particle_randombox");		
		SetPreLoadObject("Particle_CrackerY02_Block");		
		SetPreLoadObject("Particle_CrackerY03_Block");		
		SetPreLoadObject("Gimic_light_left");		
		SetPreLoadObject("Gimic_light_right");		
		SetPreLoadObject("Combo");			
        SetPreLoadObject("Lineclear");		
        SetPreLoadObject("Lineclear_tw");		
        SetPreLoadObject("Lineclear_jp");		
		SetPreLoadObject("LineClear_flyparticle");		
		SetPreLoadObject("LastBonus_txt_pivot");		
		SetPreLoadObject("CharacterBonus_txt_pivot");		
		SetPreLoadObject("LastBonus_lastbomb_bullet");		
		SetPreLoadObject("Goodjob_lighting");		
		SetPreLoadObject("Particle_goodjob_bullet_char_to_score");		
		SetPreLoadObject("Particle_last_cha_explosion");		
		SetPreLoadObject("Particle_last_bullet_coin_to_cha");		
		SetPreLoadObject("Particle_last_bullet_turn_to_score");		
		SetPreLoadObject("ColorBomb_Block_effect");		
		SetPreLoadObject("ColorBomb_Block_destroy");		
		SetPreLoadObject("Particle_charskill_create");		
		SetPreLoadObject("TurnCha_Notenough");		
		SetPreLoadObject("Block_impossible_drawing");		
		SetPreLoadObject("Characterskill_popup");		
		SetPreLoadObject("MotionSpeech");
		SetPreLoadObject("Character_head");
    }
	
	/// <summary>
	/// Queues a job that loads one effect from the "ingameeffect" bundle, instantiates it under
	/// effectRoot and raises firstDone. Local-asset builds load it synchronously; otherwise the
	/// flag is raised in the async load callback.
	/// </summary>
	void SetPreloadFirst(string objName)
	{
		SerialJobManager.AddJob(() =>
		{
			if(BTBuildHelper.b_UsingLocalAsset == true)
			{
				GameObject obj_Obj = Singleton<ResourceManager>.instance.Load<GameObject>("ingameeffect", objName);
				obj_Obj = Singleton<ResourceManager>.instance.Instantiate(obj_Obj, EffectHelper.effectRoot);
				// Renamed to exactly objName, whatever name the instantiation gave it.
				obj_Obj.name = objName;
				firstDone = true;
			}
			else
			{		
				Singleton<ResourceManager>.instance.LoadAsyncAB("ingameeffect", objName, false, (result) =>
				{
					GameObject obj_Obj = result as GameObject;
					obj_Obj = Singleton<ResourceManager>.instance.Instantiate(obj_Obj, EffectHelper.effectRoot);
					obj_Obj.name = objName;
					firstDone = true;
				});        
			}
		});
	}
	
	/// <summary>
	/// Same as SetPreloadFirst but for preloadDone. In the async path the flag is raised only when
	/// the object named "Character_head" arrives, which PreLoadGameObjectPost queues as its final
	/// object.
	/// </summary>
	void SetPreLoadObject(string objName)
    {        
        SerialJobManager.AddJob(() =>
		{
			if(BTBuildHelper.b_UsingLocalAsset == true)
			{
                GameObject obj_Obj = Singleton<ResourceManager>.instance.Load<GameObject>("ingameeffect", objName);
				obj_Obj = Singleton<ResourceManager>.instance.Instantiate(obj_Obj, EffectHelper.effectRoot);
				obj_Obj.name = objName;
				preloadDone = true;
			}
			else
			{		
				Singleton<ResourceManager>.instance.LoadAsyncAB("ingameeffect", objName, false, (result) =>
				{
                    GameObject obj_Obj = result as GameObject;
					obj_Obj = Singleton<ResourceManager>.instance.Instantiate(obj_Obj, EffectHelper.effectRoot);
					obj_Obj.name = objName;

                    if(obj_Obj.name == "Character_head") // load last
                    {
                        preloadDone = true;                        
                    }
				});
			}
		});
    }

    #endregion

    /// <summary>
    /// Starts the coroutine and returns at once; the callback, if any, runs later.
    /// </summary>
    public void SetChaSkillEffect(bool b_Effect = false, Vector3 _effectPos = default(Vector3), float _effectDelayTime = 0, Action callBack = null)
    {
        StartCoroutine(Cor_SetChaSkillEffect(b_Effect, _effectPos, _effectDelayTime, callBack));
    }

    IEnumerator Cor_SetChaSkillEffect(bool b_Effect = false, Vector3 _effectPos = default(Vector3), float _effectDelayTime = 0, Action callBack = null)
    {
        // Does nothing at all during a level-up state, so the callback is not invoked either.
        if (gameState == GameState.GS_LVLUP)
            yield break;

        // The skill popup animation, optional sound and JOY animation play only when the character
        // has a skill code other than "NONE_SKILL".
        if(statistics.characterData.skillcode.Equals("NONE_SKILL") == false)
        {
            characterSkillPopupAnima.SetActive(true);
            if (skillPopupSound != null)
                Singleton<SoundManager>.instance.PlaySound(skillPopupSound);

            GOHelper.setCharacterAnimation(character, "JOY");
        }

        // The delay applies in both cases, even when no effect follows.
        yield return new WaitForSeconds(_effectDelayTime);

        // Character Skll Effect 
        if (b_Effect)
        {
            Singleton<SoundManager>.instance.PlaySound("game_charskill");
            GameObject obj_Effect = EffectHelper.instantiateEffect("Particle_charskill_create");
            obj_Effect.transform.localPosition = _effectPos;

            if(callBack != null)
                callBack();
        }
    }
}
