using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Each group has five strength levels, placed in blocks of ten so that value / 10 selects the
/// group.
/// </summary>
public enum BlockCap
{
    None = 0,
    IceCap1 = 1,
    IceCap2 = 2,
    IceCap3 = 3,
    IceCap4 = 4,
    IceCap5 = 5,

    PaperBox1 = 11,
    PaperBox2 = 12,
    PaperBox3 = 13,
    PaperBox4 = 14,
    PaperBox5 = 15,

    Chain1 = 21,
    Chain2 = 22,
    Chain3 = 23,
    Chain4 = 24,
    Chain5 = 25,

    MetalBox1 = 31,
    MetalBox2 = 32,
    MetalBox3 = 33,
    MetalBox4 = 34,
    MetalBox5 = 35,

}

public enum ACTION_TYPE
{
    IDLE = 0,
    JOY = 1,
    SAD = 2,
    CLEAR = 3,
    FAIL = 4,
    SUCCESS = 5,

}

public enum IN_STAT
{
    BLOCK = 0,
    READY,
    TOUCH,
    IDLE,
}

public enum EN_CNST
{
    NA = 0,
    D1,
    I2,
    V3,
    I3,
    O4,
    S4,
    Z4,
    J4,
    L4,
    O6,
    U5,
    J5,
    L5,
    S5,
    Z5,
    SG,
    DB,

    /// <summary>
    /// A marker separating the shape entries from the bomb entries. Range checks depend on this
    /// order, so insert new entries only inside their group.
    /// </summary>
    NORMAL_MAX, // NORMAL_SHAPE

    BOMB_CUBE,
    BOMB_VERT,
    BOMB_HORZ,
    BOMB_SUPER,
    BOMB_THREEVERT,


    /// <summary>
    /// Marks the end of the bomb range; entries between NORMAL_MAX and BOMB_MAX are bombs.
    /// </summary>
    BOMB_MAX,

    JELLY,
    BONUS,                  // 보너스 드랍
    THUNDER,
    JUNK,                   // 정크 장애물
    MUSICNOTE,              // 음표 장애물
    TITANIUM,               // 티타늄
    DRYICE,                 // 드라이아이스
    NEUTRON,                // 납 중성자
    URANIUM,                // 우라늄
    PRODUCING,              // 드랍 생산
    METEOR,                 // 메테오
    NUCLEAR,                // 핵폭탄 블록
    COIN_BOX,               // 동전 상자
    CHARACTER_BOX,          // 캐릭터 상자
    RANDOMBOX,              // 랜덤 박스
    ROTATION_LEFT,          // 좌우로 회전 화살표 블록
    ROTATION_RIGHT,         // 좌우로 회전 오른쪽 화살표 블록
    CRACKER_RED,            // 크래커 블록 red   
    CRACKER_BLUE,           // 크래커 블록 blue
    CRACKER_TURN,           // 1 회전 뒤로 가는 크래커 블록
    CRACKER_THUNDER,           // 3m 내의 2개의 동일영역에 번개로 연결해 주는 크래커 블록
    ELECMON_W,              // 전기몬 white
    ELECMON_B,              // blue
    ELECMON_Y,              // yellow
    ELECMON_R,              // red
    ELECMON_G,              // gray
    ELECMON_C,              // cyan
    ELECMON_V,              // varia

    BOSS1,                  // 보스 하모로 1
    BOSS2,                  // 보스 하모로 2
    BOSS3,                  // 보스 하모로 3
    BOSS4,                  // 보스 하모로 4
    BOSS5,                  // 보스 하모로 5
    BOSS6,                  // 보스 하모로 6
    BOSS,

    BAC1,
    BAC2,
    BAC3,
    BAC4,
    BAC5,
    BAC_MV,                 // 이동형
    BAC_PD,                 // 포식자

    BAC1_ARM,
    BAC2_ARM,
    BAC3_ARM,
    BAC4_ARM,
    BAC5_ARM,
    BAC_MV_ARM,             // 이동형
    BAC_PD_ARM,             // 포식자
    /// <summary>
    /// Ends the bacteria range, which includes the armored variants.
    /// </summary>
    BAC_MAX,

    FEVER_F,                // 피버 F
    FEVER_E,                // 피버 E
    FEVER_V,                // 피버 V
    FEVER_R,                // 피버 R

    ELECTRON,               // 최상위 전극(음극)

    ALT_SZ4,
    ALT_SZ5,
    ALT_JL4,
    ALT_JL5,
    ALT_SZI2,
    ALT_JLI2,
    ALT_I23,
    ALT_VI2,
    ALT_VI3,
    ALT_VO4,
    ALT_OI2,
    ALT_OI3,
    ALT_ANY4,

    FAIL,                   // 낙하 위치가 비정상적
    DELETE,                 // 지워짐

    SOLO,                   // 단독
    NORMAL_RAND,            // 노말

    GROUP,                  // 그룹블록
    GROUP2,// 그룹블록 2
    GROUP3,// 그룹블록 3
    GROUP4,// 그룹블록 4

    VERT_GROUP2,//세로 그룹 2
    VERT_GROUP3, // 세로 그룹 3
    VERT_GROUP4, // 세로 그룹 4

    DELETE_GROUP2, // 삭제 그룹 2
    DELETE_GROUP3, // 삭제 그룹 3
    DELETE_GROUP4, //삭제 그룹4


    COOLDOWN_01, // 쿨타임 1턴
    COOLDOWN_02, // 쿨타임 2턴
    COOLDOWN_03,//쿨타임 3턴
    COOLDOWN_04,//쿨타임 4턴
    COOLDOWN_05,//쿨타임 5턴
    COOLDOWN_06,//쿨타임 6턴
    COOLDOWN_07,//쿨타임 7턴

    HAMMER,//해머
    COLOR_BOMB,//컬러 폭탄
    CNST_MAX,
}
/// <summary>
/// NA is -1, so default(EN_DSTAT) is NONE, not NA.
/// </summary>
public enum EN_DSTAT
{
    NA = -1,
    NONE = 0,
    FALL,
    FIRM,
    NORMAL = FALL,          // 확정되지 않은 블록
}

public enum EN_SUB
{
    NA = 0,
    CRYSTAL,
    TRIGGER,
    BLACKHOLE,
    CNVY_FWD,
    CNVY_LFT,
    CNVY_RGT,
    CNVY_STOP,
    PASSING_DOWN,
    BLOCK_INPUT,
    GAS,
    ICE_FIRM,
    ICE_BRK,
    COVER_EXIST,
    COVER_NONE,
    COVER_BLIND,
}

public enum EN_OPT
{
    NA = -1,
    LTNG = 0,
    HOLD,
    THUNDER,
    SINGLE,
    HAMMER,
    COLOR_BOMB,
    BOMB_CUBE,
    BOMB_VERT,
    BOMB_HORZ,
    BOMB_SUPER,
    BOMB_THREEVERT,
    NUCLEAR,
    BLOCK_CHANGE //블록 바꾸기
}

public enum EN_TILE
{
    NA = -1,
    NORMAL_LAYER1,
    NORMAL_LAYER2,
    NORMAL_LAYER3,
    NORMAL_FEVER,
    PASSING_DOWN,
    CONVEYLEFT,
    CONVEYUP,
    CONVEYRIGHT,
    CONVEYDOWN,
    CONVEYSTOP,
    TRIGGER_BURST,
    TRIGGER_ALWAYS,
    FORGE,

    EXTRA = 100,            // 기타 타입 표기용
    WALL,
    TPARENT
}

public enum EN_LEGACY
{
    NA = 0,
    SINGLE,
    LEFT,
    UP,
    RIGHT,
    DOWN
}

public enum EN_CND
{
    DOLS = 0,
    MINERAL,
    TITANIUM,
    BOSS,
    BACT,
    URANIUM,
    NEUTRON,
    LIGHT,
    ELECMON,
    TIME,
    BOMB,
    LEGACY,
    NEBULIUM,
    CHALLENGE,
    NORMAL = DOLS,
}

public enum EN_ROUTE
{
    CONT = 0,
    FAIL,
    TRUE
}

public enum FirmType
{
    none = 0,   // 블록 확정을 생성하지 않음
    fall,       // 낙하 확정
    firm        // 일반 확정
}

public enum EN_BSTSQ
{
    NONE = 0,
    SINGLE,
    DELAY,
    BOMB,                   // 큐브폭탄
    SPLASH,
    WAVE,
    BOSS,                   // 보스가 터지는 시퀀스
    TARGTING,
    TARGTLOST,
    EXTRA,                  // 특수한 이펙트
    COLORBOMB,
}

/// <summary>
/// Shares names with EN_CNST, but the values differ after NUCLEAR because KEYBOX is added and BOSS
/// is absent. Convert between the two by name, never by casting.
/// </summary>
public enum EN_DOL
{
    NONE = 0,
    D1,
    I2,
    V3,
    I3,
    O4,
    S4,
    Z4,
    J4,
    L4,
    O6,
    U5,
    J5,
    L5,
    S5,
    Z5,
    SG,
    DB,

    NORMAL_MAX, // NORMAL_SHAPE

    BOMB_CUBE,
    BOMB_VERT,
    BOMB_HORZ,
    BOMB_SUPER,
    BOMB_THREEVERT,

    BOMB_MAX,

    JELLY,
    BONUS,                  // 보너스 드랍
    THUNDER,
    JUNK,                   // 정크 장애물
    MUSICNOTE,              // 음표 장애물
    TITANIUM,               // 티타늄
    DRYICE,                 // 드라이아이스
    NEUTRON,                // 납 중성자
    URANIUM,                // 우라늄
    PRODUCING,              // 드랍 생산
    METEOR,                 // 메테오
    NUCLEAR,                // 핵폭탄 블록
    COIN_BOX,               // 코인이 나오는 박스
    CHARACTER_BOX,          // 캐릭터가 나오는 박스
    KEYBOX,                 // Keybox
    RANDOMBOX,              // Randombox
    ROTATION_LEFT,          // 좌우로 회전 왼쪽 화살표 블록
    ROTATION_RIGHT,         // 좌우로 회전 오른쪽 화살표 블록
    CRACKER_RED,            // 크래커 블록 red   
    CRACKER_BLUE,           // 크래커 블록 blue
    CRACKER_TURN,           // 1 회전 뒤로 가는 크래커 블록
    CRACKER_THUNDER,        // 3m 내의 2개의 동일영역에 번개로 연결해 주는 크래커 블록
    ELECMON_W,              // 전기몬 white
    ELECMON_B,              // blue
    ELECMON_Y,              // yellow
    ELECMON_R,              // red
    ELECMON_G,              // gray
    ELECMON_C,              // cyan
    ELECMON_V,              // varia

    BOSS1,                  // 보스 하모로 1
    BOSS2,                  // 보스 하모로 2
    BOSS3,                  // 보스 하모로 3
    BOSS4,                  // 보스 하모로 4
    BOSS5,                  // 보스 하모로 5
    BOSS6,                  // 보스 하모로 6

    BAC1,
    BAC2,
    BAC3,
    BAC4,
    BAC5,
    BAC_MV,                 // 이동형
    BAC_PD,                 // 포식자

    BAC1_ARM,
    BAC2_ARM,
    BAC3_ARM,
    BAC4_ARM,
    BAC5_ARM,
    BAC_MV_ARM,             // 이동형
    BAC_PD_ARM,             // 포식자
    BAC_MAX,

    FEVER_F,                // 피버 F
    FEVER_E,                // 피버 E
    FEVER_V,                // 피버 V
    FEVER_R,                // 피버 R

    ELECTRON,               // 최상위 전극(음극)

    FAIL,                   // 낙하 위치가 비정상적
    LINK,                   // 연결중
    /// <summary>
    /// Fixed at 64, so it does not follow FAIL and LINK.
    /// </summary>
    EXTRA = 64,             // 임시방편

    EFFECT_MAX = FAIL,      // 실제 블록 종류의 끝
    NORMAL = -1,            // 색 없음
    DOLSTART = NORMAL_MAX,  // 이 아래는 일반 블록
    BOMB_128 = NORMAL_MAX,  // BOMB_128 < 폭탄 < NORMAL3_000
    NORMAL3_000 = BOMB_MAX,
    ROW_V = BOMB_MAX,
}
/// <summary>
/// Five entries per row, so the value / 5 selects the group and the value % 5 the position, with
/// *_MAX at 4.
/// </summary>
public enum EN_SUPPLY
{
    FILL_TOP = 0, FILL_FALL, FILL_BTM, FILL_ANY, FILL_MAX,      // 채움
    ITEM_TOP, ITEM_FALL, ITEM_BTM, ITEM_ANY, ITEM_MAX,          // 아이템
    TIME_TOP, TIME_FALL, TIME_BTM, TIME_ANY, TIME_MAX,          // 타임 아이템
    LINE = FILL_MAX, NONE = FILL_MAX,                           // 채움 종류의 끝
}

/// <summary>
/// Has no max entries, unlike EN_SUPPLY, so the two do not share numbering past FillAnywhere.
/// </summary>
public enum ExtensionType
{
    FillTop = 0,
    FillFall,
    FillBottom,
    FillAnywhere,
    ItemTop,
    ItemFall,
    ItemBottom,
    ItemAnywhere,
    TimeTop,
    TimeFall,
    TimeBottom,
    TimeAnywhere,
    ExtensionTypeMax,
}
public enum EndReason
{
    NA = 0,         // 미정
    TurnEnd,        // 턴 소진으로 인한 종료
    NoRoom,         // 위치 부족으로 인한 종료
    NoTime          // 시간 소지로 인한 종료
}

public enum GachaAnimationType
{
    IDLE,   // 2초
    START,  // 1초
    WAIT,   // 무한, 3초
    GETGOLD,// 보상 종류 : 노말
    GETGRAY,// 보상 종류: 레어
    RESULT, // 획득
    EXP,    // exp 획득 애니메이션, 뛰다가 1초
    BREAK,  // 깨지는 1.2초
    COIN,   // 코인 줍는 1.5초
    END,    // 끝, 무한, 3초
    BREAKCOIN,// 코인 획득 애니메이션이 break 이후에 나옴
    GAT_S_U3 = GETGOLD, UNIQUE = GETGOLD,    // 높은 등급
    GAT_GIFTBOX = GETGRAY, FRIEND = GETGRAY,
}

public enum GoodsTableType
{
    RUBY = 0,
    COIN = 1,
    HEART = 2
}

public enum GoodsBadgeType
{
    NONE = 0,   // 비활성화
    HOT = 1,    // HOT
    NEW = 2,    // NEW
    EVENT = 3,  // EVENT
    DOUBLE = 4,  // DOUBLE
    FIRSTTIME = 5,  // FIRSTTIME
    ONETIME = 6,    // ONETIME
    LIMIT = 7,    // LIMIT
    INUSE = 8,    // 사용중
    MAX = 9,    // HIT
    PERSENT = 10,    // 보너스율
    CHANCE = 11,    // 획득 확률 (잠금 상태)
    CHANCEDISABLE = 12,    // 획득 확률 (일반 상태)
}

public enum MissionType
{
    CollectingNormalBlock = 1,
    CollectingMusicNoteBlock = 2,
    CollectingIronBlock = 3,
    EliminateNormalHarmoro = 4,
    EliminateBossHarmoro = 5,
    EliminateJelly = 6,
    EliminateGas = 7,
    MakeCubeBomb = 8,
    MakeVerticalBomb = 9,
    MakeHorizontalBomb = 10,
    MakeNapalm = 11,
    MakeHoming = 12,
    CollectingCDBlock = 13,
    CollectingTransparentBlock = 14,
    CollectingNebuliumBlock = 15,
    TimeLimited = 16,
    SwitchingLightOn = 17,
    EliminateElecmon = 18,
    MissionTypeMax = 19
}

/// <summary>
/// Flags: HasSymbolAndMatch is the bitwise OR of the other two.
/// </summary>
internal enum MatchState
{
    HasSymbol = 1,  // 0b01
    HasMatch = 2,   // 0b10
    HasSymbolAndMatch = 3   // HasSymbol | HasMatch
}

public enum Characters
{
    NA = -1,

    RJ,
    CH,
    MA,
    SK,
    CK,
    CY,
    TT,

    CharMax
}

public enum FriendTableType
{
    STAGE = 0,
    STAR = 1
}

/// <summary>
/// LOCK is the count of item codes. TestGetGiftBtn stores a code as an int cast from this enum.
/// </summary>
public enum ITEM_CODE
{
    BS_ADDTURN = 0,
    BS_CTBOMB,
    BS_DBLBLOCK,
    BS_KINGHAM,
    BS_SWAP,
    IT_CTPWR,
    IT_MGCBRUSH,
    IT_MINIMAM,
    IT_SGLBLOCK,
    LOCK,               // 최대값
}

public enum MailBoxType
{
    GIFT = 0,
    MESSAGE = 1,
}

public enum MAIL_TYPE
{
    MT_SYSTEM = 1,
    MT_MAX_ITEM_STACK,
    MT_INV_FRIEND_RWD,
    MT_TOT_INV_RWD,
    MT_GIFT_HEART,
    MT_REQ_HEART,
    MT_EVENT,
    MT_BT_BOX_RWD,
    MT_EP_QUEST_RWD,
    MT_STAGE_RWD,
    MT_FREIND_REQUEST_HEART = MT_REQ_HEART,
    MT_BEST_MESSAGE = MT_GIFT_HEART,
}

public enum MAILSTRINGKEY_TYPE
{
    SCE_GIFTBOX_TL_01 = 0,      // 일반 운영 공지사항
    SCE_GIFTBOX_TL_02,          // 득시글 최대 카운트 알림
    SCE_GIFTBOX_TL_03,          // 친구 초대 보상
    SCE_GIFTBOX_TL_04,          // 초대 하임 보상
    SCE_GIFTBOX_TL_05,          // 하트 보내기
    SCE_GIFTBOX_TL_06,          // 하트 요청
    SCE_GIFTBOX_TL_11,          // 마일스톤 보상
    SCE_GIFTBOX_TL_12,          // 이벤트 보상
    SCE_GIFTBOX_TL_13,          // 뽑기 보상
}

public enum LoadingStatus
{
    notStart = 0,
    startDownloadFileList,
    completeDownloadFileList,
    failDownloadFileList,
    uncompletedDownload,//다운로드가 필요한 파일이 있음
    completeDownload,//다운로드 완료
    noNeedDownload,//다운로드가 필요한 파일이 없음
    startDownloadFile,
    failDownloadFile,
    failWriteFile,
    readyForRead,
    timeOut,
    done,
    readyForLoad = notStart,
}

public enum LOGINTYPE
{
    UNKNOWN = 0,
    FACEBOOK = 1,
    LINE = 2,
    TWITTER = 3,
    GUEST = 4
}

/// <summary>
/// The low bits hold flags, and bits 0x10 to 0x30 hold a random mode; mask 0x30 to read the mode.
/// </summary>
public enum BlockOpt
{
    None                        = 0,
    RandomPosition              = 1,
    GenToggle                   = 2,

    RandomNone                  = 0x10,
    RandomNormal                = 0x20,
    RandomMission               = 0x30,
}

/// <summary>
/// nOrmalBlock and normAlHarmoro are spelled as they stand; renaming them changes the names used in
/// serialized text.
/// </summary>
public enum BlockType
{
    EmptyBlock                  =  0,
    DeleteBlock,
    nOrmalBlock,
    Normal1,
    Normal2,
    Normal3,
    Normal4,
    Normal5,
    Normal6,
    Normal7,
    BonusBlock,
    ThunderBlock,
    JunkBlock,
    MusicNoteBlock,
    IronBlock,
    HookBlock,
    DryIceBlock,
    CDBlock,
    TransparentBlock,
    SummonsBlock,
    JellyBlock,
    WarpBlock,
    ElectricBall,
    SuperDynamiteBooster,
    SingleBlock,
    DoubleBlock,
    CubeBomb,
    CubeSuperBomb,
    ThreeVerticalBomb,
    VerticalBomb,
    HorizontalBomb,
    bossHarmoro,
    normAlHarmoro,
    movingHarmoro,
    predatorHarmoro,
    freezingHarmoro,
    normAlHarmoroArmor,
    movingHarmoroArmor,
    predatorHarmoroArmor,
    freezingHarmoroArmor,
    GroupBlock2,
    GroupBlock3,
    GroupBlock4,
    FeverF,
    FeverE,
    FeverV,
    FeverR,
    CoinBox,
    CharacterBox,
    RotationLeftBlock,
    RotationRightBlock,
    CrackerRed,
    CrackerBlue,
    CrackerTurn,
    CrackerThunder,
    DeleteGroup2,
    DeleteGroup3,
    DeleteGroup4,
    VerticalGroup2,
    VerticalGroup3,
    VerticalGroup4,
    ElecMonWhite,
    ElecMonBlue,
    ElecMonYellow,
    ElecMonRed,
    ElecMonGray,
    ElecMonCyan,
    ElecMonVaria,
    BlockTypeMax,

    None = nOrmalBlock,
    Block9 = Normal7,
    MusicNote = MusicNoteBlock,
    IronPlate = IronBlock,
    GrowHarmoroCDE = normAlHarmoro,
    GrowHarmoroABCDE = freezingHarmoroArmor,
    BossHarmoro = bossHarmoro,
    Transparent = TransparentBlock,
    Nebulium = BonusBlock,
    Elecmon_A = ElecMonWhite,
    Elecmon_F_BOMB = ElecMonVaria,
}

public enum LevelShapeType
{
    I2 = 0,
    I3,
    V3,
    O4,
    S4,
    Z4,
    J4,
    L4,
    D1,
    S5,
    Z5,
    J5,
    L5,
    U5,
    O6,
    CubeBomb,
    CubeSuperBomb,
    ThreeVerticalBomb,
    VerticalBomb,
    HorizontalBomb,
    CoolTimeDec01,
    CoolTimeDec02,
    CoolTimeDec03,
    CoolTimeDec04,
    CoolTimeDec05,
    CoolTimeDec06,
    CoolTimeDec07,
    SZ4,
    SZ5,
    JL4,
    JL5,
    SZI2,
    JLI2,
    I23,
    VI2,
    VI3,
    VO4,
    OI2,
    OI3,
    ANY4,
    LevelShapeTypeMax
}

public enum ATTACH_TYPE {
    AT_NONE = 0,
    AT_RUBY,
    AT_HEART,
    AT_COIN,
    AT_TICKET_RG,
    AT_ITEM,
    AT_CHARACTER,
    AT_HEART_FREE,
    AT_TICKET_CG,
}

//캐릭터 코드
public enum CHARACTER_CODE
{
    C_RJ01_001 = 0,
    C_CH01_001 = 1,
    C_MA01_001 = 2,
    C_CK01_001 = 3,
    C_SK01_001 = 4,
    C_KY01_001 = 5,
    C_TT01_001 = 6,


}

public enum CheckClearResult
{
    NotClear = 0,
    GameEnd = 1,
    Clear = 2,
    CHECK_AGAIN = NotClear,
    NOT_YET = NotClear,
}

public enum BlockAnimationState
{
    BORN = 0,
    MOVE,
    FIRM,
    POP,
    COLOR,
}

public enum GameState
{
    GS_BEGIN = 0,
    GS_READY,
    GS_PLAY,
    GS_BURST,
    GS_MENU,
    GS_INTERACT,
    GS_HELP,
    GS_TUTOR,
    GS_LVLUP,
    GS_END,
    GS_ENDUI,
    GS_SCENARIO,
    GS_BIGKINGHAMMER,
    GS_TURN,
    GS_POCKET_USE,
    GS_CHANGE_BLOCK,
    GS_COLORBOMB,
    GS_THUNDER,
    GS_INIT = GS_READY,     // 블록을 읽은 뒤
}

public enum SYSTEMPOPUP_TYPE
{
    SYSTEM_OK = 0,
    SYSTEM_OK_CLOSE,
    SYSTEM_CONFIRM_CANCEL,
    SERVER_MAINTAINANCE,
    WARNING,
    EQUIP_CHARACTER,
    CHARACTERBREAK,
    GACHA_REWARD_COIN,
    SYSTEM_GACHA_OK,
    SYSTEM_GACHA_A_OK,
    INGAME_BUY_ITEM,
    INGAME_BUY_CASH,
}

/// <summary>
/// Tile codes as stored in the level file; 0 is a plain tile, which the code never names.
/// </summary>
public enum TileType
{
    EmptyTile = 1,
    PassingDown,
    Layer2Tile,
    Layer3Tile,
    CrystalTile,
    BreakableJellyTile,
    BlackHole,
    GasTile,
    ConveyUpTile,
    ConveyDownTile,
    ConveyLeftTile,
    ConveyRightTile,
    StopTile,
    TriggerBurst,
    TriggerAlways,
    IceBlock0,
    IceBlock1,
    IceBlock2,
}

/// <summary>
/// Option codes of the level file: lamps (A hit once, B twice; the digit is the mission count)
/// and time-limit intervals (F fast, S slow; the number is the interval).
/// </summary>
public enum OptionType
{
    A1 = 0, A2, A3, A4,
    B1, B2, B3, B4,
    F5, F7, F10, F15, F20, F30, F45, F60, F80,
    S5, S7, S10, S15, S20, S30, S45, S60, S80,
}

/// <summary>
/// Names equal the skillcode text of the character master data (parsed by name).
/// </summary>
public enum SKILL_TYPE
{
    NONE_SKILL = 0,
    START_ADD_TURN,
    START_ADD_BLOCK_VERTICAL,
    START_ADD_BLOCK_HORIZON,
    PLAY_LINECLEAR_PER_CTPWR,
    PLAY_LINECLEAR_PER_CTPWR_BLOCK,
    PLAY_LINECLEAR_PER_COINBOX,
    PLAY_LINECLEAR_PER_RANDOMBOX,
    PLAY_LINECLEAR_COUNT_CTPWR,
    PLAY_LINECLEAR_COUNT_CTPWR_BLOCK,
    PLAY_LINECLEAR_COUNT_COINBOX,
    PLAY_LINECLEAR_COUNT_RANDOMBOX,
    PLAY_LINECLEAR_PTBONUS,
    PLAY_2LINECLEAR_PTBONUS,
    PLAY_3LINECLEAR_PTBONUS,
    PLAY_TURN_COUNT_CASCADE,
    PLAY_TURN_BLOCK_VERTICAL,
    PLAY_TURN_BLOCK_HORIZON,
    PLAY_3COMBO_PER_CTPWR,
    PLAY_3COMBO_PER_CTPWR_BLOCK,
    PLAY_3COMBO_PER_RANDOMBOX,
    PLAY_3COMBO_PER_COINBOX,
    CLEAR_GET_COIN,
}

public enum SKILL_OPERATION_TYPE
{
    GAMESTART = 0,      // 게임 시작
    CONSUMETURN,        // 턴 소모
    LINECLEAR,          // 줄 삭제
    GAMECLEAR,          // 게임 클리어
}

public enum PanelTopType
{
    NORMAL = 0,
    GACHA,
}

/// <summary>
/// Spine track of the character's own animations.
/// </summary>
public enum CharEmoTrack
{
    AnimationTrack = 0,
}

/// <summary>
/// Character tiers; tiers above TT_U2 play the gold ball.
/// </summary>
public enum TIER_TYPE
{
    TT_U2 = 4,
}
