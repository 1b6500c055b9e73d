/*
 * Runs the player's side of the war map. It tracks soldier packs on the player's states, turns two
 * clicks into an attacker and a target, buys or dispatches soldiers, and plays transfers and
 * battles as coroutines. Each state belongs to the country whose root it sits under: _countries[0]
 * is the player, and any other country n is handled by _warCommandersList[n - 1], which receives
 * the forwarded soldier, base and loss calls. SendSoldiers decides a battle at once and stores the
 * numbers in fields that WarAnimation copies before animating. Year ticks refresh soldier moves,
 * promote new bases and clear battle lines, and the king's death carves off border states. Setup
 * must go through SaveFound or SaveNotFound after Awake, and the save helpers turn states into
 * indices of the list Awake builds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using System.Collections;
using TMPro;
using System;
using System.Linq;
using RTLTMPro;

public class WarsManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake. A second instance destroys its own GameObject instead of
    /// replacing this one.
    /// </summary>
    public static WarsManager instance;

    #region State & Soldier Tracking Data

    /// <summary>
    /// Our states that KingIsDead draws from when dividing land. It is rebuilt from save indices,
    /// shrinks in LostThisState and grows with our own neighbors of each divided state.
    /// </summary>
    [SerializeField] private List<StateButton> _borderStates = new List<StateButton>();
    /// <summary>
    /// Extreme conquered states used to frame the camera: [0] largest local x, [1] smallest x, [2]
    /// largest y, [3] smallest y. UpdateFarthestStates keeps them and LookCenter reads them.
    /// </summary>
    [SerializeField] private RectTransform[] _farthestStates = new RectTransform[4];
    /// <summary>
    /// Count of states we own. ConqueredState raises it, LostThisState lowers it, and KingIsDead
    /// uses it to size the split.
    /// </summary>
    [SerializeField] private short _numberOfOurStates = 1;
    [SerializeField] private short _totalNumberOFStates = 317;
    /// <summary>
    /// When true, WakeUpSoldiers gives each soldier a second move (twoMoveAvailable) and
    /// MagicSaddleActivate shows the two-energy UI.
    /// </summary>
    [SerializeField] private bool _magicalSaddle;
    /// <summary>
    /// Conquering a state in this array plays event id index + 200, so element 0 plays event 200.
    /// </summary>
    [SerializeField] private StateButton[] _specialStates = new StateButton[1];
    /// <summary>
    /// Holds packs for our own states only, because enemy packs live in their EnemyWarCommander. An
    /// entry is removed as soon as its count reaches zero.
    /// </summary>
    private Dictionary<StateButton, SoldierPackWM> _stateSoldierDictionary = new Dictionary<StateButton, SoldierPackWM>();

    /// <summary>
    /// Images of hidden pack roots. DequeueSoldierFromPool reuses these before it instantiates new
    /// prefabs.
    /// </summary>
    private Queue<Image> _soldiersPool = new Queue<Image>();
    private Queue<TextMeshProUGUI> _soldiersNumberTextQueue = new Queue<TextMeshProUGUI>();
    /// <summary>
    /// Bases we gained that are still counting down. HandleYearEvents moves each into _militaryBase
    /// when its timer reaches 1.
    /// </summary>
    private List<StateButton> _newMilitaryBases = new List<StateButton>();
    private List<RTLTextMeshPro> _newMilitaryBasesTimers = new List<RTLTextMeshPro>(); // InDEX IS SAME WITH _newMilitaryBases && _newMilitaryBasesTimersNumber
    /// <summary>
    /// Years left for each pending base; AddMilitaryBase starts every timer at 2.
    /// </summary>
    private List<byte> _newMilitaryBasesTimersNumber = new List<byte>();
    public bool MagicalSaddle => _magicalSaddle;
    public short NumberOfOurStates => _numberOfOurStates;
    #endregion

    #region Prefabs

    [Header("Prefabs")]
    [SerializeField] private GameObject _soldierPrefab;
    #endregion

    #region Scene Components

    [Header("Geography")]
    [SerializeField] private Transform _map;
    [SerializeField] private List<Transform> _countries;
    [SerializeField] private List<EnemyWarCommander> _warCommandersList;

    // Military Bases  
    [SerializeField] private List<StateButton> _militaryBase;
    [SerializeField] private StateButton _camelot;

    [Header("Objects Parents")]
    [SerializeField] private Transform _soldierBox;
    [SerializeField] private Transform _soldierNumTextBox;
    [SerializeField] private Transform _borderRoot;

    #endregion

    #region Map Tool References

    [Header("Map Tool")]
    [SerializeField] private RectTransform _mapTool;
    [SerializeField] private GameObject _mapToolPlus;
    [SerializeField] private GameObject _mapToolConfirm;
    [SerializeField] private GameObject _mapToolTape;
    [SerializeField] private RectTransform _buttonsParent;
    [SerializeField] private Image _prefabLineHelper;
    [SerializeField] private Transform _enemyLineHelperBox;
    [SerializeField] private Transform _ourLineHelperBox;

    [SerializeField] private Image _arrow;

    #endregion

    #region UI Panels

    [Header("UI")]
    [SerializeField] private RectTransform _soldierStatus;
    [SerializeField] private RTLTextMeshPro _twoEnergyText;
    [SerializeField] private RTLTextMeshPro _oneEnergyText;
    [SerializeField] private RTLTextMeshPro _zzzText;
    [SerializeField] private GameObject _wrongStateSelectedText;
    [SerializeField] private RectTransform _armyPartyMoverEffect;
    [SerializeField] private GameObject _twoEnergyDoublePoint;
    #endregion

    #region Pre-Made Soldiers

    [Header("Pre-Made Soldiers")]
    [SerializeField] private List<StateButton> _preMadeSoldierStates;
    [SerializeField] private List<byte> _preMadeSoldierNum;

    #endregion

    #region Visual Assets & Rendering

    [Header("Shaders")]
    [SerializeField] private Material _whiteOutlineMaterial;
    [SerializeField] private AudioClip _stoneCollapsingSFX;
    [Header("Art")]
    [SerializeField] private Color[] _warImageColors = new Color[7];
    [SerializeField] private Sprite[] _deadSoldierSprites = new Sprite[5];
    [SerializeField] private List<Image> _warProgressImage = new List<Image>();
    [SerializeField] private Color[] _arrowColors = new Color[2];
    #endregion

    #region Soldiers
    [SerializeField] private Sprite[] _soldierSprites = new Sprite[2];
    [SerializeField] private Sprite[] _soldierBreakingSprites = new Sprite[8];

    #endregion

    #region UI Effects

    [SerializeField] private Image[] _armyPartyScalerEffect = new Image[2];
    [SerializeField] private Image[] _twoEnergyIcon = new Image[2];

    #endregion

    #region State Tracking

    private const float SCALE = 1000f;
    private int _draggingStoneIndex;
    private bool _permissionToSelectOneTime = true;
    private bool _isStateSelectedBefore = false;
    private StateButton _attackerStateButton = null;
    private StateButton _targetStateButton = null;
    private StateButton _tempAttackerStateButton = null;
    private StateButton _tempTargetStateButton = null;
    private int _targetCountryIndex = 0;
    /// <summary>
    /// Year-keyed callbacks that HandleYearEvents runs. Setup creates this dictionary empty.
    /// </summary>
    private Dictionary<int, Action> _yearActions;
    /// <summary>
    /// Maps each country root to its position in _countries. 0 is the player and n is
    /// _warCommandersList[n - 1].
    /// </summary>
    private Dictionary<Transform, byte> _countryTransformToByteDictionary;
    /// <summary>
    /// Every StateButton under _countries, in country order and then hierarchy order. Its indices
    /// are the state ids used in save data, so reordering the scene changes what saved ids point
    /// to.
    /// </summary>
    private List<StateButton> _stateButtonsList;
    /// <summary>
    /// Owner byte per state, parallel to _stateButtonsList; GetStatesParentNumber fills it for
    /// saving.
    /// </summary>
    private List<byte> _statesParentByte;
    private byte _numberAttackerSoldiers;
    private byte _twoMoveSoldiersBeforeDispatch;
    /// <summary>
    /// Battle lines drawn this year, in the order the battles happened. The "our" list holds
    /// attacks whose target was ours; the "enemy" list holds attacks on enemy states.
    /// </summary>
    private List<WarsManager.BattleHistoryRecord> _ourActiveLineHelpers = new List<WarsManager.BattleHistoryRecord>();
    private List<WarsManager.BattleHistoryRecord> _enemyActiveLineHelpers = new List<WarsManager.BattleHistoryRecord>();
    /// <summary>
    /// Hidden line images kept for reuse by GetOrCreateLineHelperImage.
    /// </summary>
    private List<Image> _deactiveLineHelpers = new List<Image>();
    private List<StateInnerOutline> _ourHighlightedBattleStates = new List<StateInnerOutline>();
    private List<StateInnerOutline> _enemyHighlightedBattleStates = new List<StateInnerOutline>();
    private List<StateInnerOutline> _highlightedNeighborOutlines = new List<StateInnerOutline>();
    /// <summary>
    /// Packs that WakeUpSoldiers refreshes. The same pack can be added more than once, which only
    /// repeats the same reset.
    /// </summary>
    private List<SoldierPackWM> _inactiveSoldierPacks = new List<SoldierPackWM>();
    /// <summary>
    /// Battle figures that SendSoldiers computes and WarAnimation copies into locals at its start.
    /// </summary>
    private byte _soldiersInTargetState;
    private byte _enemyWinDeadLostRetreatedSoldiers;
    private byte _ourWinDeadLostRetreatedSoldiers;
    private bool _attackWon;
    /// <summary>
    /// Long-lived selection switch, separate from the one-shot _permissionToSelectOneTime;
    /// StateSelected needs both to be true.
    /// </summary>
    private bool _permissionToSelectLifeTime = true;
    private bool _tutorial = true;
    private int textureWidth = 2048; // Texture resolution
    private int textureHeight = 2048;
    private Texture2D maskTexture;
    [Header("Audios")]
    [SerializeField] private AudioClip[] _draggingStoneSFX = new AudioClip[3];
    /// <summary>
    /// Parallel lists filled by KingIsDead: divided state i goes to the country of enemy neighbor i
    /// in RedStatesBelongToOthers.
    /// </summary>
    private List<StateButton> _aEnemyStatesList = new List<StateButton>();
    private List<StateButton> _dividedStatesList = new List<StateButton>();
    /// <summary>
    /// Set once the right-hand layouts are captured, so later calls mirror from that snapshot
    /// instead of from a transform that is already mirrored.
    /// </summary>
    private bool _handLayoutCaptured;
    private HandLayout _arcsRightLayout;
    private HandLayout _buttonsRightLayout;

    /// <summary>
    /// Snapshot of a RectTransform's anchors, pivot, position, Z rotation and scale. It can be
    /// applied back as it was or mirrored across the parent's vertical center line.
    /// </summary>
    [Serializable]
    private struct HandLayout
    {
        [SerializeField] private Vector2 _anchorMin;
        [SerializeField] private Vector2 _anchorMax;
        [SerializeField] private Vector2 _pivot;
        [SerializeField] private Vector2 _anchoredPosition;
        [SerializeField] private float _angle;
        [SerializeField] private Vector3 _scale;

        /// <summary>
        /// Only the Z Euler angle is kept; Apply always rebuilds the rotation with X and Y set to
        /// 0.
        /// </summary>
        public HandLayout(RectTransform rt)
        {
            _anchorMin = rt.anchorMin;
            _anchorMax = rt.anchorMax;
            _pivot = rt.pivot;
            _anchoredPosition = rt.anchoredPosition;
            _angle = rt.localEulerAngles.z;
            _scale = rt.localScale;
        }

        /// <summary>
        /// The unmirrored path restores every captured value. The mirrored path always reflects
        /// placement, and reflects rotation and scale only when mirrorContent is set.
        /// </summary>
        public void Apply(RectTransform rt, bool mirrored, bool mirrorContent)
        {
            if (!mirrored)
            {
                rt.anchorMin = _anchorMin;
                rt.anchorMax = _anchorMax;
                rt.pivot = _pivot;
                rt.anchoredPosition = _anchoredPosition;
                rt.localEulerAngles = new Vector3(0f, 0f, _angle);
                rt.localScale = _scale;
                return;
            }

            // Mirroring swaps and reflects the horizontal anchors, so anchors (0.7, 0) to (1, 0.3)
            // become (0, 0) to (0.3, 0.3). The pivot x and the x offset are reflected the same
            // way.
            rt.anchorMin = new Vector2(1f - _anchorMax.x, _anchorMin.y);
            rt.anchorMax = new Vector2(1f - _anchorMin.x, _anchorMax.y);
            rt.pivot = new Vector2(1f - _pivot.x, _pivot.y);
            rt.anchoredPosition = new Vector2(-_anchoredPosition.x, _anchoredPosition.y);

            // Content-mirrored rects get a negated angle and a negative x scale. Otherwise the
            // rect keeps whatever rotation and scale it has now.
            if (mirrorContent)
            {
                rt.localEulerAngles = new Vector3(0f, 0f, -_angle);
                rt.localScale = new Vector3(-Mathf.Abs(_scale.x), _scale.y, _scale.z);
            }
        }
    }

    /// <summary>
    /// Our soldier pack. It adds the second-move count and the sleep icon that shows while no
    /// soldier in it can move.
    /// </summary>
    public class SoldierPackWM : SoldierPackWC
    {
        public byte twoMoveAvailable;
        public GameObject zzz;
    }

    /// <summary>
    /// One drawn battle line, plus what ShowLineHelpers and saving need. Failed attacks keep clear
    /// colors and country index 0.
    /// </summary>
    private class BattleHistoryRecord
    {
        public Image line;
        public bool wasSuccessful;
        public StateButton attackerState;
        public StateButton targetState;
        public Color previousOwnerColor;
        public Color previousOwnerLineColor;
        public byte previousOwnerCountryIndex;
    }


    [Tooltip("Battle cry played once, at the start of the march, alongside the dragging-stone SFX - only when the player attacks a state that actually has defenders (2+ soldiers dispatched - see _loneSoldierBattleCrySFX for exactly 1). Banded by CardManager.GetArmyValue() via AudioManager.PlaySFXFromBand: element 0 = highest army band, last element = lowest. Any number of bands works, they split the 0-1 range evenly to match. Each band is itself a pool - put as many clips in it as you want, one is picked at random (never the same one twice in a row) so it doesn't get repetitive.")]
    [SerializeField] private AudioClipPool[] _battleCrySFX;
    [Tooltip("Same banding as _battleCrySFX above (independent band count - doesn't have to match), used instead of it when exactly 1 soldier is dispatched into a defended state.")]
    [SerializeField] private AudioClipPool[] _loneSoldierBattleCrySFX;
    /// <summary>
    /// Index into _transferingSoldierPack of the preview pack shown while buying a soldier for an
    /// empty state, or -1 when there is none.
    /// </summary>
    private int _indexOfBoughtTransferingSoldierPack = -1;
    private int _indexOfResetToolTransferingSoldierPack = -1;

    #endregion

    #region Animation Data

    /// <summary>
    /// True while a bought soldier is only previewed (green count and slider preview) and not yet
    /// confirmed. ResetTool reverts the preview and ConfirmSoldier applies it.
    /// </summary>
    private bool _isTempNewSoldier = false;
    private float _warAnimationImageAngle;
    private float _armyValue;
    /// <summary>
    /// Subtracted from a destination state's color during a transfer and added back afterwards, so
    /// only the alpha dips, by 0.3.
    /// </summary>
    private Color _transferDimColor;
    private TextMeshProUGUI _tempSoldiersNumText;
    /// <summary>
    /// Where enemy soldiers retreat after our win, or our own attacker state after a loss.
    /// </summary>
    private StateButton _retreatedToState;
    private float _soldierBuyingPrice;

    #endregion
    public bool PermissionToSelectOneTime => _permissionToSelectOneTime;

    #region Game Progress

    /// <summary>
    /// Set by ActiveCommanders. Until then HandleYearEvents keeps _inactiveSoldierPacks and does
    /// not call the commanders' YearChanged.
    /// </summary>
    private bool _isWarBegins = false;
    private int _conqueredStatesInThisKing = 0;
    private List<SoldierPackWM> _transferingSoldierPack = new List<SoldierPackWM>();
    /// <summary>
    /// Set to 90% of the canvas size, which leaves a margin around the area LookCenter frames.
    /// </summary>
    private Vector2 _screenSize;

    public void TutorialStatus(bool isTutorial)
    {
        _tutorial = isTutorial;
    }
    public bool Tutorial => _tutorial;
    public int ConqueredStatesInThisKing => _conqueredStatesInThisKing;
    #endregion
    #region Hand Mode (Right/Left)

    [SerializeField] private RectTransform[] _keepUnmirrored = new RectTransform[0];
    private bool _isRightHand = true;
    public bool IsRightHand => _isRightHand;
    #endregion

    #region Shader Properties

    // Both values are shared by every highlighted state through global shader properties.
    [Header("Neighbor Highlight")]
    [Tooltip("Seconds for ONE crossfade between the two colors (A->B or B->A), shared by EVERY highlighted state - one shader-global value (see LowLightNeighbors/ShowLineHelpers), not a per-state setting, so there's exactly one place to tune and nothing can drift out of sync.")]
    [SerializeField] private float _neighborHighlightTransitionDuration = 1f;
    [Tooltip("Seconds to sit fully at each color, once the crossfade above reaches it, before starting the next crossfade. Same shared shader-global convention as the duration above.")]
    [SerializeField] private float _neighborHighlightHoldDuration = 0.5f;
    
    /// <summary>
    /// Shader property ids of the shared highlight timings, computed once instead of on every Shader.SetGlobalFloat call.
    /// </summary>
    private static readonly int HighlightTransitionDurationShaderId = Shader.PropertyToID("_HighlightTransitionDuration");
    private static readonly int HighlightHoldDurationShaderId = Shader.PropertyToID("_HighlightHoldDuration");
    #endregion

    #region Initialization

    /// <summary>
    /// Builds the state id list and a parent-byte list of the same length, then pushes the
    /// highlight timings to the shaders before any state can be selected.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
            DestroyImmediate(gameObject);
        else
            instance = this;

        _stateButtonsList = new List<StateButton>();
        foreach (Transform country in _countries)
        {
            if (country.GetComponentsInChildren<StateButton>() != null)
                _stateButtonsList.AddRange(country.GetComponentsInChildren<StateButton>());
        }
        // Sized to the state count so GetStatesParentNumber can write by index instead of
        // appending.
        _statesParentByte = new List<byte>(new byte[_stateButtonsList.Count]);
        _transferDimColor = new Color(0f, 0f, 0f, 0.3f);
        Shader.SetGlobalFloat(HighlightTransitionDurationShaderId, _neighborHighlightTransitionDuration);
        Shader.SetGlobalFloat(HighlightHoldDurationShaderId, _neighborHighlightHoldDuration);
    }

    /// <summary>
    /// Restores a saved session, and the order of steps matters. The country dictionary must exist
    /// before anything routes by country. InitMap must reparent the states before soldiers are
    /// restored, because AddSoldierToState chooses between our dictionary and a commander by the
    /// state's current parent.
    /// </summary>
    public void SaveFound(PlayerData.DataWarsManager dwm)
    {
        InitializeYearActions();
        InitializeCountryTransformToNum();
        InitializeTransferingSoldierPacket(3);
        _magicalSaddle = dwm.magicalSaddle;
        MagicSaddleActivate();
        _numberOfOurStates = dwm.numberOfOurStates;
        _isRightHand = dwm.isRightHand;
        _conqueredStatesInThisKing = dwm.conqueredStatesInThisKing;
        // Keeps the save's own list object; GetStatesParentNumber later rewrites it in place.
        _statesParentByte = dwm.statesParentNumberList;
        _tutorial = dwm.tutorial;
        InitMap(dwm.statesParentNumberList);
        // Soldiers are saved grouped by count. Key 5 with ids [12, 40] puts five soldiers on each
        // of those states, whether the state is ours or an enemy's.
        foreach (byte soldiersNum in dwm.soldierNumTOStateIDListDictionary.Keys)
        {
            foreach (short stateId in dwm.soldierNumTOStateIDListDictionary[soldiersNum])
                AddSoldierToState(_stateButtonsList[stateId], soldiersNum, 0);
        }
        // Exactly four saved ids, in the same max x / min x / max y / min y order that
        // _farthestStates uses.
        for (int i = 0; i < 4; i++)
            _farthestStates[i] = _stateButtonsList[dwm.farthestStates[i]].GetComponent<RectTransform>();
        _borderStates = new List<StateButton>();
        for (int i = 0; i < dwm.ourBorderStates.Count; i++)
            _borderStates.Add(_stateButtonsList[dwm.ourBorderStates[i]]);
        // Enemy data runs parallel to _warCommandersList. For commander k, each inner id list
        // becomes one in-border list (a null list stays empty), and each war side is a pair of ids
        // read as (our state, enemy state).
        for (int k = 0; k < _warCommandersList.Count; k++)
        {
            List<List<StateButton>> inBorders = new List<List<StateButton>>();
            int nationIndex = 0;
            foreach (List<short> stateIds in dwm.enemyBorderStates[k])
            {
                inBorders.Add(new List<StateButton>());
                if (stateIds != null)
                    foreach (short stateId in stateIds)
                        inBorders[nationIndex].Add(_stateButtonsList[stateId]);
                nationIndex++;
            }
            _warCommandersList[k].SetInBorders(inBorders);

            List<List<StateButton>> warSides = new List<List<StateButton>>();
            for (int i = 0; i < dwm.enemyWarSides[k].Count; i++)
            {
                warSides.Add(new List<StateButton>());
                warSides[i].Add(_stateButtonsList[dwm.enemyWarSides[k][i][0]]);
                warSides[i].Add(_stateButtonsList[dwm.enemyWarSides[k][i][1]]);
            }
            _warCommandersList[k].SetWarSides(warSides);
        }
        // The restored packs were added to _inactiveSoldierPacks, so this call gives them their
        // moves for the current year.
        WakeUpSoldiers();
        _screenSize = WorldMap.instance.GetCanvasSize();
        _screenSize *= 0.9f;
        _mapToolTape.SetActive(false);
        _mapToolPlus.transform.parent.gameObject.SetActive(false);
        _mapTool.gameObject.SetActive(false);
        _soldierStatus.gameObject.SetActive(false);
        _map.parent.gameObject.SetActive(false);
        ApplyHandLayout();
        // Must run after the country dictionary is built, because bases under enemy countries are
        // handed to their commanders by country byte.
        InitializeMilitaryBases();
        // Rebuilt last, after InitMap, so each line takes the attacker's restored color.
        LoadBattleHistory(dwm.ourBattleHistory, true);
        LoadBattleHistory(dwm.enemyBattleHistory, false);
    }

    /// <summary>
    /// New game. Uses the same setup as SaveFound, but keeps the scene's parents and places the
    /// pre-made soldiers from the inspector lists.
    /// </summary>
    public void SaveNotFound()
    {
        InitializeYearActions();
        InitializeCountryTransformToNum();
        InitializeTransferingSoldierPacket(3);
        InitializeSoldiers();
        WakeUpSoldiers();
        MagicSaddleActivate();
        _screenSize = WorldMap.instance.GetCanvasSize();
        _screenSize *= 0.9f;
        _mapToolTape.SetActive(false);
        _mapToolPlus.transform.parent.gameObject.SetActive(false);
        _mapTool.gameObject.SetActive(false);
        _soldierStatus.gameObject.SetActive(false);
        Debug.Log("        _map.parent.gameObject.SetActive(false);\n");
        _map.parent.gameObject.SetActive(false);
        ApplyHandLayout();
        InitializeMilitaryBases();
    }

    private void InitializeYearActions()
    {
        Debug.Log("Initialize Year Actions");
        _yearActions = new Dictionary<int, Action>();
    }

    private void InitializeCountryTransformToNum()
    {
        _countryTransformToByteDictionary = new Dictionary<Transform, byte>();
        for (byte i = 0; i < _countries.Count; i++)
            _countryTransformToByteDictionary.Add(_countries[i], i);
    }

    /// <summary>
    /// Adds count hidden transfer packs, each owning a pooled soldier image. PrepareTransferingPack
    /// reuses hidden ones before it asks for more.
    /// </summary>
    private void InitializeTransferingSoldierPacket(int count)
    {
        for (int i = 0; i < count; i++)
        {
            _transferingSoldierPack.Add(new SoldierPackWM());
            int last = _transferingSoldierPack.Count - 1;
            _transferingSoldierPack[last].image = DequeueSoldierFromPool();
            _transferingSoldierPack[last].numText = _transferingSoldierPack[last].image.transform.parent.GetComponentInChildren<TextMeshProUGUI>();
            _transferingSoldierPack[last].image.transform.parent.gameObject.SetActive(false);
        }
    }

    private void InitializeSoldiers()
    {
        // Parallel lists: state i gets _preMadeSoldierNum[i] soldiers, with no extra moves.
        for (int i = 0; i < _preMadeSoldierStates.Count; i++)
            AddSoldierToState(_preMadeSoldierStates[i], _preMadeSoldierNum[i], 0);
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip entries. Bases under our country stay; any other
    /// base goes to commander (country byte - 1) and leaves our list.
    /// </summary>
    private void InitializeMilitaryBases()
    {
        for (int i = _militaryBase.Count - 1; i >= 0; i--)
        {
            if (_militaryBase[i].transform.parent == _countries[0]) continue;
            _warCommandersList[_countryTransformToByteDictionary[_militaryBase[i].transform.parent] - 1].AddMilitaryBase(_militaryBase[i], true);
            _militaryBase.RemoveAt(i);
        }
    }

    /// <summary>
    /// Refreshes every state's owner byte from its current parent and returns the same list that
    /// the save stores.
    /// </summary>
    public List<byte> GetStatesParentNumber()
    {
        for (int i = 0; i < _stateButtonsList.Count; i++)
            _statesParentByte[i] = _countryTransformToByteDictionary[_stateButtonsList[i].transform.parent];
        return _statesParentByte;
    }

    /// <summary>
    /// Refreshes each pack in _inactiveSoldierPacks: every soldier gets one move, and with the
    /// magical saddle a second one as well. The sleep icon is hidden either way.
    /// </summary>
    private void WakeUpSoldiers()
    {
        if (_magicalSaddle)
        {
            foreach (SoldierPackWM pack in _inactiveSoldierPacks)
            {
                pack.oneMoveAvailable = pack.count;
                pack.twoMoveAvailable = pack.count;
                pack.zzz.SetActive(false);
            }
        }
        else
        {
            foreach (SoldierPackWM pack in _inactiveSoldierPacks)
            {
                pack.oneMoveAvailable = pack.count;
                pack.twoMoveAvailable = 0;
                pack.zzz.SetActive(false);
            }
        }
    }
    #endregion

    #region Selection

    /// <summary>
    /// The first click picks one of our states as the attacker. A second click on one of its
    /// neighbors, while the attacker holds soldiers, picks the target and opens the dispatch tape.
    /// Other clicks move the camera and may reset the selection.
    /// </summary>
    public void StateSelected(StateButton state)
    {
        Debug.Log("_permissionToSelect: " + _permissionToSelectOneTime);
        // If either block is set, this click does nothing and only the one-time block is cleared.
        // A map drag (WorldMapChanged) therefore swallows exactly one click, while the lifetime
        // block stays until PermissionToSelectLifeTime(true).
        if (!(_permissionToSelectOneTime && _permissionToSelectLifeTime))
        {
            _permissionToSelectOneTime = true;
            return;
        }
        // Once a target is chosen, further clicks are ignored until ResetTool clears it.
        if (_targetStateButton != null)
            return;

        if (_attackerStateButton != null && _attackerStateButton.neighborStates.Contains(state) && _stateSoldierDictionary.ContainsKey(_attackerStateButton))
        {
            Debug.Log("War || Transition");
            Debug.Log("Attacker: " + _attackerStateButton);
            _targetStateButton = state;
            Vector3 attackerPosition = _attackerStateButton.transform.position;
            Vector3 targetPosition = _targetStateButton.transform.position;
            _arrow.gameObject.SetActive(true);
            _arrow.transform.position = (attackerPosition + targetPosition) / 2f;
            // Scale grows with the gap measured against the arrow's height and is clamped to
            // 0.45-0.75. A distance of 50 with a height of 400 gives 4.4 * 0.125 - 0.1 = 0.45.
            _arrow.transform.localScale = Vector3.one * Mathf.Clamp(4.4f * Vector3.Distance(attackerPosition, targetPosition) / _arrow.rectTransform.rect.height - 0.1f, 0.45f, 0.75f);
            // Angle of the attacker-minus-target vector, plus 90 degrees.
            _arrow.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(attackerPosition.y - targetPosition.y, attackerPosition.x - targetPosition.x) * Mathf.Rad2Deg + 90f);
            // The first color marks a move inside one country (a transfer); the second marks an
            // attack.
            _arrow.color = _targetStateButton.transform.parent == _attackerStateButton.transform.parent ? _arrowColors[0] : _arrowColors[1];
            _mapTool.gameObject.SetActive(true);
            _mapToolPlus.transform.parent.gameObject.SetActive(true);
            _mapToolTape.SetActive(true);
            _mapToolPlus.SetActive(false);
            _mapToolConfirm.SetActive(true);
            TapeController.instance.enabled = true;
            // The tape is capped at the soldiers that still have a move.
            TapeController.instance.SetSoldierNum(_stateSoldierDictionary[_attackerStateButton].oneMoveAvailable);
            return;
        }

        // The camera moves to any state that reaches this point, before the ownership checks
        // below.
        WorldMap.instance.WatchPosition(state.transform.position, 2.2f);
        // A first click on an enemy state clears any selection and stops.
        if (state.transform.parent != _countries[0])
        {
            ResetTool(true);
            return;
        }
        // Clicking the already selected attacker again changes nothing.
        if (_attackerStateButton == state)
            return;

        Debug.Log("First: " + state);
        ResetTool(true);
        _attackerStateButton = state;
        LowLightNeighbors();
        _soldierStatus.gameObject.SetActive(true);
        _mapTool.gameObject.SetActive(true);
        SoldierStatusUIUpdater();
        // On our military bases the plus button offers buying. It is hidden once the state holds
        // 10 soldiers; a state without a pack keeps the plus state that ResetTool left.
        if (_militaryBase.Contains(state))
        {
            Debug.Log("_militaryBase");
            _mapTool.gameObject.SetActive(true);
            _mapToolPlus.transform.parent.gameObject.SetActive(true);
            if (_stateSoldierDictionary.ContainsKey(state))
                _mapToolPlus.SetActive(_stateSoldierDictionary[state].count < 10);
        }
    }

    /// <summary>
    /// Fills the three counters from the attacker's pack. With count 5, one-move 3 and two-move 1,
    /// the UI shows 1 two-move, 3 - 1 = 2 one-move and 5 - 3 = 2 sleeping. A state with no pack
    /// shows zeros.
    /// </summary>
    private void SoldierStatusUIUpdater()
    {
        if (_stateSoldierDictionary.ContainsKey(_attackerStateButton))
        {
            SoldierPackWM pack = _stateSoldierDictionary[_attackerStateButton];
            Debug.Log("SoldierStatusUIUpdater Yessssssssss");
            Debug.Log("_stateSoldierDictionary[_attackerStateButton].count: " + pack.count);
            Debug.Log("_stateSoldierDictionary[_attackerStateButton].oneMoveAvailable: " + pack.oneMoveAvailable);
            // The two-move count is written only with the saddle, since MagicSaddleActivate hides
            // that text otherwise.
            if (_magicalSaddle)
                _twoEnergyText.text = pack.twoMoveAvailable.ToString();
            _oneEnergyText.text = (pack.oneMoveAvailable - pack.twoMoveAvailable).ToString();
            _zzzText.text = (pack.count - pack.oneMoveAvailable).ToString();
            return;
        }
        Debug.Log("SoldierStatusUIUpdater Noooooooo");
        _twoEnergyText.text = "0";
        _oneEnergyText.text = "0";
        _zzzText.text = "0";
    }

    /// <summary>
    /// Starts a color pulse on each neighbor of the attacker, from white to the neighbor country's
    /// highlight color. The outlines are remembered so HighLightNeighbors can stop them, and
    /// neighbors missing either outline component are skipped.
    /// </summary>
    private void LowLightNeighbors()
    {
        // Pushed again on every selection so tuned durations take effect without restarting.
        Shader.SetGlobalFloat(HighlightTransitionDurationShaderId, _neighborHighlightTransitionDuration);
        Shader.SetGlobalFloat(HighlightHoldDurationShaderId, _neighborHighlightHoldDuration);
        _attackerStateButton.transform.SetSiblingIndex(-1);
        for (int i = 0; i < _attackerStateButton.neighborStates.Count; i++)
        {
            StateButton neighbor = _attackerStateButton.neighborStates[i];
            StateInnerOutline outline = neighbor.GetComponent<StateInnerOutline>();
            PuzzleShapeOutline countryOutline = neighbor.transform.parent.GetComponent<PuzzleShapeOutline>();
            if (outline == null || countryOutline == null) continue;
            outline.SetColorPulse(Color.white, countryOutline.neighborHighlightColor, null, countryOutline.neighborHighlightColor, false);
            _highlightedNeighborOutlines.Add(outline);
        }
    }

    /// <summary>
    /// Stops every pulse that LowLightNeighbors started. Null entries are skipped, in case an
    /// outline was destroyed in the meantime.
    /// </summary>
    public void HighLightNeighbors()
    {
        for (int i = 0; i < _highlightedNeighborOutlines.Count; i++)
        {
            if (_highlightedNeighborOutlines[i] != null)
                _highlightedNeighborOutlines[i].ClearColorPulse();
        }
        _highlightedNeighborOutlines.Clear();
    }

    /// <summary>
    /// Closes the map tool, undoing an unconfirmed soldier purchase, and always clears the attacker
    /// and target. With highlight set, it also hides the status panel and stops the neighbor
    /// pulses.
    /// </summary>
    public void ResetTool(bool highlight = true)
    {
        if (_mapTool.gameObject.activeSelf)
        {
            Debug.Log("Reset");
            // Undoes a preview: either restores the real count text and color, or hides the
            // preview pack that stood in for an empty state.
            if (_isTempNewSoldier)
            {
                if (_stateSoldierDictionary.ContainsKey(_attackerStateButton))
                {
                    _stateSoldierDictionary[_attackerStateButton].numText.text = _stateSoldierDictionary[_attackerStateButton].count.ToString();
                    _stateSoldierDictionary[_attackerStateButton].numText.color = Color.white;
                }
                else if (_indexOfBoughtTransferingSoldierPack != -1)
                {
                    _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    Debug.Log("                        _transferingSoldierPack[_indexOfResetToolTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);");
                    _transferingSoldierPack[_indexOfResetToolTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);
                }
                CardManager.instance.TurnOffAuxiliarySliders();
                CardController.instance.PartiesGoDown();
                _isTempNewSoldier = false;
            }
            _mapToolPlus.SetActive(true);
            _mapToolConfirm.SetActive(false);
            _mapToolPlus.transform.parent.gameObject.SetActive(false);
            _mapToolTape.SetActive(false);
            _mapTool.gameObject.SetActive(false);
            _arrow.rectTransform.localScale = Vector3.one;
            _arrow.gameObject.SetActive(false);
        }
        if (highlight)
        {
            _soldierStatus.gameObject.SetActive(false);
            _mapTool.gameObject.SetActive(false);
            Debug.Log("highlight");
            HighLightNeighbors();
        }
        // The selection is cleared even when the tool was already closed.
        _attackerStateButton = null;
        _targetStateButton = null;
        TutorialManager.instance.SelectedStateCanceled();
    }

    /// <summary>
    /// A drag with the hand blocks the next state click; StateSelected consumes that block.
    /// </summary>
    public void WorldMapChanged(bool isHand)
    {
        if (isHand)
            _permissionToSelectOneTime = false;
    }

    public void PermissionTrue()
    {
        _permissionToSelectOneTime = true;
    }
    #endregion

    #region Soldiers Management

    /// <summary>
    /// Takes dispatchSoldiers off the attacker. It then either moves them to our own target, or
    /// decides the battle at once and starts WarAnimation to play it out.
    /// </summary>
    public void SendSoldiers(byte dispatchSoldiers)
    {
        if (_attackerStateButton == null || _attackerStateButton.transform.parent != _countries[0])
            return;

        _armyValue = CardManager.instance.GetArmyValue();
        // Read before RemoveSoldierFromState, which returns the pack's image to the pool when the
        // state empties.
        Sprite soldierSprite = GetSoldierPack(_attackerStateButton).image.sprite;
        // Read before the removal, which may drop the state's pack: the sent pack keeps a move per two-move soldier.
        _twoMoveSoldiersBeforeDispatch = _stateSoldierDictionary[_attackerStateButton].twoMoveAvailable;
        RemoveSoldierFromState(_attackerStateButton, dispatchSoldiers);
        _numberAttackerSoldiers = dispatchSoldiers;
        // A target in our own country is a plain transfer with no battle.
        if (_targetStateButton.transform.parent == _countries[0])
        {
            StartCoroutine(TransferAnimation(_targetStateButton, _attackerStateButton, false, dispatchSoldiers, -1, soldierSprite));
            return;
        }

        Debug.Log("WAR!!");
        _soldiersInTargetState = GetSoldiersNumberInState(_targetStateButton);
        Debug.Log("_soldiersInTargetState" + _soldiersInTargetState);
        // We win if the attackers outnumber the defenders times (2 - army value). With army value
        // 0.5 and 4 defenders the bar is 6, so 7 attackers win and 6 lose.
        if (_soldiersInTargetState * (2f - 1f * _armyValue) < _numberAttackerSoldiers)
        {
            _attackWon = true;
            _conqueredStatesInThisKing++;
            Debug.Log("We Win");
            // Our losses on a win: 4 defenders at army value 0.5 cost (byte)(4 * 1.25) = 5
            // attackers, with any fraction dropped by the cast.
            _ourWinDeadLostRetreatedSoldiers = (byte)(_soldiersInTargetState * (2f - 1.5f * _armyValue));
            Debug.Log("_ourWinDeadLostRetreatedSoldiers: " + _ourWinDeadLostRetreatedSoldiers);
            _enemyWinDeadLostRetreatedSoldiers = 0;
            // Defenders who try to flee: (byte)(4 * 0.5) = 2 in the same example.
            byte retreatingSoldiers = (byte)(_soldiersInTargetState * (1f - _armyValue));
            Debug.Log("float of Number of Soldiers who retreated: " + (_soldiersInTargetState * (1f - _armyValue)));
            if (retreatingSoldiers > 0)
            {
                Debug.Log("Some Enemy Soldiers Want to Retreat");
                // The first neighbor in the target's country holding fewer than 30 soldiers takes
                // min(30 - its soldiers, retreating), so a neighbor with 28 takes at most 2. If
                // none qualifies, nobody retreats and _retreatedToState keeps its earlier value.
                foreach (StateButton neighbor in _targetStateButton.neighborStates)
                {
                    if (neighbor.transform.parent != _targetStateButton.transform.parent) continue;
                    int soldiersInNeighbor = GetSoldiersNumberInState(neighbor);
                    if (soldiersInNeighbor < 30)
                    {
                        Debug.Log("They Retreated to " + neighbor);
                        _enemyWinDeadLostRetreatedSoldiers = (byte)Math.Min(30 - soldiersInNeighbor, retreatingSoldiers);
                        _retreatedToState = neighbor;
                        break;
                    }
                }
            }
            _armyValue -= 0.05f;
        }
        else
        {
            Debug.Log("We Lost");
            _attackWon = false;
            // On a loss, 6 attackers at army value 0.5 kill (byte)3 defenders, and (byte)1.5 = 1
            // attacker survives to go home.
            _enemyWinDeadLostRetreatedSoldiers = (byte)(_numberAttackerSoldiers * _armyValue);
            _ourWinDeadLostRetreatedSoldiers = (byte)(_numberAttackerSoldiers * _armyValue / 2f);
            Debug.Log("byte of Number of Our Soldiers who retreated: " + _ourWinDeadLostRetreatedSoldiers);
            Debug.Log("byte of Number of Enemy Soldiers who died: " + _enemyWinDeadLostRetreatedSoldiers);
            _retreatedToState = _attackerStateButton;
        }
        StartCoroutine(WarAnimation(_stateSoldierDictionary.ContainsKey(_attackerStateButton), dispatchSoldiers, soldierSprite));
    }

    /// <summary>
    /// Finds a hidden transfer pack (or adds one), shows it at the origin with the given count, and
    /// returns its index. Only our own packs with the saddle carry moves, min(two-move soldiers
    /// before dispatch, dispatched), so 2 two-move soldiers among 5 sent arrive with 2 able to move
    /// again.
    /// </summary>
    private int PrepareTransferingPack(byte dispatchSoldiers, StateButton originState, bool isOurTransferPack)
    {
        Debug.Log("PrepareTransferingPack: " + dispatchSoldiers);
        int availableIndex = -1;
        for (int i = 0; i < _transferingSoldierPack.Count; i++)
        {
            if (!_transferingSoldierPack[i].image.transform.parent.gameObject.activeSelf)
            {
                availableIndex = i;
                Debug.Log("                availableIndex = i;: " + availableIndex);
                break;
            }
        }
        if (availableIndex == -1)
        {
            InitializeTransferingSoldierPacket(1);
            availableIndex = _transferingSoldierPack.Count - 1;
        }
        SoldierPackWM pack = _transferingSoldierPack[availableIndex];
        // Child 0 is shown again and the color reset to white, because a collapse may have hidden
        // the child and faded the image.
        pack.image.transform.parent.GetChild(0).gameObject.SetActive(true);
        pack.numText.gameObject.SetActive(true);
        pack.image.color = Color.white;
        pack.count = dispatchSoldiers;
        pack.numText.text = pack.count.ToString();
        // A non-short-circuit &, but both operands are plain bools, so the result is the same as
        // &&.
        if (_magicalSaddle & isOurTransferPack)
            pack.oneMoveAvailable = (byte)Mathf.Min(_twoMoveSoldiersBeforeDispatch, dispatchSoldiers);
        else
            pack.oneMoveAvailable = 0;
        Debug.Log("before error: " + originState);
        pack.image.transform.parent.position = originState.transform.position;
        Debug.Log("availableIndex: " + availableIndex);
        return availableIndex;
    }

    /// <summary>
    /// Adds one soldier with no move, so the new soldier sleeps until the next wake-up. A freshly
    /// created pack starts with its sleep icon on. The zzz counter is updated as well, since this
    /// class only buys for the selected state.
    /// </summary>
    public void AddBoughtSoldierToState(StateButton state)
    {
        if (!_stateSoldierDictionary.ContainsKey(state))
        {
            MakeASoldierPacket(state);
            _stateSoldierDictionary[state].zzz.SetActive(true);
        }
        _stateSoldierDictionary[state].count++;
        _inactiveSoldierPacks.Add(_stateSoldierDictionary[state]);
        _stateSoldierDictionary[state].numText.text = _stateSoldierDictionary[state].count.ToString();
        _zzzText.text = (_stateSoldierDictionary[state].count - _stateSoldierDictionary[state].oneMoveAvailable).ToString();
    }

    /// <summary>
    /// Forwards enemy states to their commander. For ours it adds the soldiers, adds
    /// haveSecondMoveAvailability to oneMoveAvailable, queues the pack for the next wake-up, and
    /// shows the sleep icon when no soldier can move.
    /// </summary>
    public void AddSoldierToState(StateButton state, byte soldiersNum, byte haveSecondMoveAvailability = 0)
    {
        if (state.transform.parent != _countries[0])
        {
            _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].AddSoldierToState(state, soldiersNum);
            return;
        }
        if (!_stateSoldierDictionary.ContainsKey(state))
            MakeASoldierPacket(state);
        SoldierPackWM pack = _stateSoldierDictionary[state];
        pack.count += soldiersNum;
        pack.oneMoveAvailable += haveSecondMoveAvailability;
        _inactiveSoldierPacks.Add(pack);
        pack.numText.text = pack.count.ToString();
        pack.zzz.SetActive(pack.oneMoveAvailable == 0);
    }

    /// <summary>
    /// Creates an empty pack for one of our states from a pooled image. The dictionary entry is
    /// stored first because SetSoldierSpriteAngle returns early for states without one. The soldier
    /// faces the last foreign neighbor in neighborStates, or uses the default sprite when every
    /// neighbor is ours.
    /// </summary>
    private void MakeASoldierPacket(StateButton state)
    {
        _stateSoldierDictionary[state] = new SoldierPackWM();
        SoldierPackWM pack = _stateSoldierDictionary[state];
        pack.image = DequeueSoldierFromPool();
        // Pack prefab children: 0 is hidden on collapse, 1 is the soldier image, 2 is the count
        // text and 3 is the sleep icon.
        pack.numText = pack.image.transform.parent.GetChild(2).GetComponent<TextMeshProUGUI>();
        pack.image.transform.parent.position = new Vector3(state.transform.position.x, state.transform.position.y);
        pack.zzz = pack.image.transform.parent.GetChild(3).gameObject;
        pack.zzz.SetActive(false);
        pack.numText.gameObject.SetActive(true);
        pack.count = 0;
        bool angleSet = false;
        foreach (StateButton neighbor in state.neighborStates)
        {
            if (neighbor.transform.parent != _countries[0])
            {
                SetSoldierSpriteAngle(state, neighbor);
                angleSet = true;
            }
        }
        if (!angleSet)
        {
            pack.image.sprite = _soldierSprites[0];
            pack.image.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        }
        pack.oneMoveAvailable = 0;
        pack.twoMoveAvailable = 0;
        UpdateSoldierSiblingIndex(pack.image.transform.parent);
        pack.image.color = Color.white;
    }

    /// <summary>
    /// Previews buying one soldier without changing any count. It shows a green count + 1, or a
    /// green preview pack on an empty state, plus a 0.1 slider preview that lowers parties 1 and 3
    /// and raises party 2.
    /// </summary>
    public void ShowTempNewSoldier()
    {
        if (_stateSoldierDictionary.ContainsKey(_attackerStateButton))
        {
            SoldierPackWM pack = _stateSoldierDictionary[_attackerStateButton];
            pack.numText.text = (pack.count + 1).ToString();
            Debug.Log(pack.count + 1);
            Debug.Log((pack.count + 1).ToString());
            pack.numText.color = Color.green;
        }
        else
        {
            _indexOfBoughtTransferingSoldierPack = PrepareTransferingPack(1, _attackerStateButton, false);
            _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(true);
            _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].numText.color = Color.green;
        }
        _soldierBuyingPrice = 0.1f;
        _isTempNewSoldier = true;
        CardManager.instance.AuxiliarySlider(1, -_soldierBuyingPrice);
        CardManager.instance.AuxiliarySlider(3, -_soldierBuyingPrice);
        CardManager.instance.AuxiliarySlider(2, _soldierBuyingPrice);
        CardController.instance.PartyGoUp(1);
        CardController.instance.PartyGoUp(3);
        CardController.instance.PartyGoUp(2);
        TutorialManager.instance.NextState(7);
    }

    /// <summary>
    /// Handler for the confirm button: it finalises a previewed purchase or dispatches the tape's
    /// soldier count. In tutorial mode a purchase skips the currency check and the plus button
    /// hides above 5 soldiers, and a dispatch only happens if TutorialManager accepts the number.
    /// Outside the tutorial, buying needs at least the price in parties 1 and 3, and the plus
    /// button hides above 9.
    /// </summary>
    public void ConfirmSoldier()
    {
        if (_tutorial)
        {
            if (_isTempNewSoldier)
            {
                _mapToolPlus.SetActive(true);
                _mapToolConfirm.SetActive(false);
                AddBoughtSoldierToState(_attackerStateButton);
                _stateSoldierDictionary[_attackerStateButton].numText.color = Color.white;
                // A count of 1 means the state was empty before, so the preview pack is hidden now
                // that a real pack exists.
                if (_stateSoldierDictionary[_attackerStateButton].count == 1)
                {
                    _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);
                    _indexOfBoughtTransferingSoldierPack = -1;
                }
                if (_stateSoldierDictionary[_attackerStateButton].count > 5)
                    _mapToolPlus.SetActive(false);
                CardManager.instance.TurnOffAuxiliarySliders();
                CardController.instance.PartiesGoDown();
                CardManager.instance.AddToParty(1, -_soldierBuyingPrice);
                CardManager.instance.AddToParty(3, -_soldierBuyingPrice);
                CardManager.instance.AddToParty(2, _soldierBuyingPrice);
                _isTempNewSoldier = false;
                MenuManager.instance.NewSoldiersTrained(1);
                TutorialManager.instance.NextState(11);
                TutorialManager.instance.NextState(10);
                return;
            }
            if (TutorialManager.instance.DispatchedSoldier(TapeController.instance.DispatchedSoldierNum()))
            {
                SendSoldiers(TapeController.instance.DispatchedSoldierNum());
                _mapToolPlus.transform.parent.gameObject.SetActive(false);
                _mapTool.gameObject.SetActive(false);
                _arrow.rectTransform.localScale = Vector3.one;
                _arrow.gameObject.SetActive(false);
            }
            return;
        }

        _mapToolPlus.SetActive(true);
        _mapToolConfirm.SetActive(false);
        if (_isTempNewSoldier)
        {
            float[] partiesValue = CardManager.instance.GetPartysValue();
            // These returns leave the preview and the sliders in place, for ResetTool to undo.
            if (partiesValue[1] < _soldierBuyingPrice)
            {
                TutorialManager.instance.NotEnoughCurrenciesToTrainSoldier(1);
                return;
            }
            if (partiesValue[3] < _soldierBuyingPrice)
            {
                TutorialManager.instance.NotEnoughCurrenciesToTrainSoldier(2);
                return;
            }
            _mapToolPlus.SetActive(true);
            _mapToolConfirm.SetActive(false);
            AddBoughtSoldierToState(_attackerStateButton);
            _stateSoldierDictionary[_attackerStateButton].numText.color = Color.white;
            if (_stateSoldierDictionary[_attackerStateButton].count == 1)
                _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);
            if (_stateSoldierDictionary[_attackerStateButton].count > 9)
                _mapToolPlus.SetActive(false);
            CardManager.instance.TurnOffAuxiliarySliders();
            CardController.instance.PartiesGoDown();
            CardManager.instance.AddToParty(1, -_soldierBuyingPrice);
            CardManager.instance.AddToParty(3, -_soldierBuyingPrice);
            CardManager.instance.AddToParty(2, _soldierBuyingPrice);
            _isTempNewSoldier = false;
            MenuManager.instance.NewSoldiersTrained(1);
            return;
        }
        _mapToolPlus.SetActive(true);
        _mapToolConfirm.SetActive(false);
        SendSoldiers(TapeController.instance.DispatchedSoldierNum());
        _mapToolPlus.transform.parent.gameObject.SetActive(false);
        _mapTool.gameObject.SetActive(false);
        _arrow.rectTransform.localScale = Vector3.one;
        _arrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes up to soldierNum from one of our states, clamping the counts at 0 through int
    /// arithmetic. Removing 5 from 3 leaves 0, which returns the image to the pool and drops the
    /// state's entry.
    /// </summary>
    public void RemoveSoldierFromState(StateButton state, byte soldierNum)
    {
        if (state.transform.parent != _countries[0])
        {
            _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].RemoveSoldierFromState(state, soldierNum);
            return;
        }
        if (!_stateSoldierDictionary.ContainsKey(state))
            return;
        SoldierPackWM pack = _stateSoldierDictionary[state];
        // All three counts drop by the full number, so soldiers with moves are the ones taken
        // first.
        pack.count = (byte)Mathf.Max(0, pack.count - soldierNum);
        pack.oneMoveAvailable = (byte)Mathf.Max(0, pack.oneMoveAvailable - soldierNum);
        if (_magicalSaddle)
            pack.twoMoveAvailable = (byte)Mathf.Max(0, pack.twoMoveAvailable - soldierNum);
        pack.numText.text = pack.count.ToString();
        if (pack.count == 0)
        {
            pack.image.transform.parent.gameObject.SetActive(false);
            EnqueueSoldierInPool(pack.image);
            _stateSoldierDictionary.Remove(state);
            return;
        }
        // The pack stays, but shows the sleep icon once none of its soldiers can move.
        if (pack.oneMoveAvailable == 0)
            pack.zzz.SetActive(true);
    }

    /// <summary>
    /// Returns null for one of our states that holds no pack; enemy states are answered by their
    /// commander.
    /// </summary>
    public SoldierPackWC GetSoldierPack(StateButton state)
    {
        if (state.transform.parent == _countries[0])
            return _stateSoldierDictionary.ContainsKey(state) ? _stateSoldierDictionary[state] : null;

        EnemyWarCommander commander = _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1];
        Debug.Log(state);
        Debug.Log(commander);
        Debug.Log(commander.GetSoldierPack(state));
        return commander.GetSoldierPack(state);
    }

    /// <summary>
    /// Our states without a pack report 0.
    /// </summary>
    public byte GetSoldiersNumberInState(StateButton state)
    {
        if (state.transform.parent == _countries[0])
            return _stateSoldierDictionary.ContainsKey(state) ? _stateSoldierDictionary[state].count : (byte)0;
        return _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].GetSoldiersNumberInState(state);
    }

    public void EnqueueSoldierInPool(Image soldierImage)
    {
        _soldiersPool.Enqueue(soldierImage);
    }

    /// <summary>
    /// Pooled roots were hidden, and child 0 may have been hidden by a collapse, so both are shown
    /// again before reuse. With an empty pool a new prefab is created under _soldierBox. Either
    /// way, the returned Image is the root's child 1.
    /// </summary>
    public Image DequeueSoldierFromPool()
    {
        if (_soldiersPool.Count > 0)
        {
            Transform soldierRoot = _soldiersPool.Peek().transform.parent;
            soldierRoot.GetChild(2).gameObject.SetActive(true);
            soldierRoot.GetChild(0).gameObject.SetActive(true);
            soldierRoot.gameObject.SetActive(true);
            return _soldiersPool.Dequeue();
        }
        return Instantiate(_soldierPrefab, _soldierBox).transform.GetChild(1).GetComponent<Image>();
    }

    public float GetPrefabHeight()
    {
        return _soldierPrefab.transform.GetChild(1).GetComponent<Image>().rectTransform.rect.height;
    }

    /// <summary>
    /// Chooses the sprite and Y flip from the direction toward the enemy. Left-down uses sprite 0
    /// as is, left-up uses sprite 1 flipped, right-down uses sprite 0 flipped, and right-up uses
    /// sprite 1 as is. A zero x counts as right and a zero y as up.
    /// </summary>
    public void SetSoldierSpriteAngle(StateButton baseStateButton, StateButton enemyStateButton)
    {
        if (baseStateButton.transform.parent != _countries[0])
        {
            _warCommandersList[_countryTransformToByteDictionary[baseStateButton.transform.parent] - 1].SetSoldierSpriteAngle(baseStateButton, enemyStateButton);
            return;
        }
        if (!_stateSoldierDictionary.ContainsKey(baseStateButton))
            return;

        Image soldierImage = _stateSoldierDictionary[baseStateButton].image;
        Vector2 direction = enemyStateButton.transform.position - baseStateButton.transform.position;
        if (direction.x < 0f)
        {
            if (direction.y < 0f)
            {
                soldierImage.sprite = _soldierSprites[0];
                soldierImage.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                return;
            }
            soldierImage.sprite = _soldierSprites[1];
            soldierImage.transform.eulerAngles = new Vector3(0f, 180f, 0f);
            return;
        }
        if (direction.y < 0f)
        {
            soldierImage.sprite = _soldierSprites[0];
            soldierImage.transform.eulerAngles = new Vector3(0f, 180f, 0f);
            return;
        }
        soldierImage.sprite = _soldierSprites[1];
        soldierImage.transform.eulerAngles = new Vector3(0f, 0f, 0f);
    }

    /// <summary>
    /// Moves a pack root within _soldierBox so its siblings stay sorted by descending world y,
    /// which makes lower packs draw on top. It first moves up while it is higher than the previous
    /// sibling, then down while it is lower than the next.
    /// </summary>
    public void UpdateSoldierSiblingIndex(Transform child)
    {
        int index = child.GetSiblingIndex();
        float y = child.position.y;
        for (; index > 0; index--)
        {
            Transform previous = _soldierBox.GetChild(index - 1);
            if (y <= previous.position.y) break;
            child.SetSiblingIndex(index - 1);
        }
        for (int last = _soldierBox.childCount - 1; index < last; index++)
        {
            Transform next = _soldierBox.GetChild(index + 1);
            if (y >= next.position.y) break;
            child.SetSiblingIndex(index + 1);
        }
    }
    #endregion

    #region Animations

    /// <summary>
    /// Moves a transfer pack from origin to destination, dimming the destination meanwhile, then
    /// adds the pack's count and carried moves there. Our own moves prepare the pack here and close
    /// the tool. An attack passes either a prepared index to reuse (our survivors) or -1 for an
    /// enemy retreat pack.
    /// </summary>
    private IEnumerator TransferAnimation(StateButton destinationState, StateButton originState, bool wasItAttack, byte dispatchSoldiers, int indexOfPreparedSoldier, Sprite transferingSoldierSprite)
    {
        Debug.Log("Transfering");
        int availableSoldierPackIndex;
        if (!wasItAttack)
        {
            availableSoldierPackIndex = PrepareTransferingPack(dispatchSoldiers, originState, true);
            ResetTool(true);
        }
        // An attack's unprepared pack is the beaten enemy's retreat, not ours.
        else if (indexOfPreparedSoldier == -1)
            availableSoldierPackIndex = PrepareTransferingPack(dispatchSoldiers, originState, false);
        else
            availableSoldierPackIndex = indexOfPreparedSoldier;

        SoldierPackWM pack = _transferingSoldierPack[availableSoldierPackIndex];
        pack.image.sprite = transferingSoldierSprite;
        yield return new WaitForSeconds(0.1f);

        float animationTimePassed = 0f;
        Transform packTransform = pack.image.transform.parent;
        packTransform.gameObject.SetActive(true);
        Vector3 soldierSize = pack.image.GetComponent<RectTransform>().rect.size;
        Image destinationImage = destinationState.GetComponent<Image>();
        destinationImage.color -= _transferDimColor;
        Vector3 warAnimationMovement = destinationState.transform.position - packTransform.position;
        // Speed is one eighth of the scaled soldier diagonal per second. A diagonal of 80 with map
        // and canvas scale 1 gives 10 units per second, so 50 units take 5 s.
        float animationTime = warAnimationMovement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8f);
        Debug.Log("TransformAnimationTime: " + animationTime);
        AudioManager.instance.PlaySFXWithDuration(_draggingStoneSFX[_draggingStoneIndex], animationTime);
        // The loop stops one frame short and then adds the exact remainder, so the total movement
        // equals warAnimationMovement however the frame times fall.
        while (animationTime > animationTimePassed + Time.deltaTime)
        {
            packTransform.position += warAnimationMovement * (Time.deltaTime / animationTime);
            UpdateSoldierSiblingIndex(packTransform);
            animationTimePassed += Time.deltaTime;
            yield return null;
        }
        packTransform.position += warAnimationMovement * (animationTime - animationTimePassed) / animationTime;
        UpdateSoldierSiblingIndex(packTransform);
        Debug.Log("_transferingSoldierPack[availableSoldierPackIndex].count: " + pack.count);
        Debug.Log("_transferingSoldierPack[availableSoldierPackIndex].oneMoveAvailable: " + pack.oneMoveAvailable);
        // The pack's carried moves are added as extra oneMoveAvailable at the destination.
        AddSoldierToState(destinationState, pack.count, pack.oneMoveAvailable);
        packTransform.gameObject.SetActive(false);
        destinationImage.color += _transferDimColor;
        yield return new WaitForSeconds(0.1f);
        // Only our own transfers re-enable WorldMap here; attack paths leave that to the end of
        // WarAnimation.
        if (!wasItAttack)
            WorldMap.instance.enabled = true;
    }

    /// <summary>
    /// Plays out a battle that SendSoldiers already decided, marching a pack toward the target
    /// while a progress image and the target's conquest wipe advance. On a win it kills, retreats
    /// or collapses the defenders, records the loss and conquers the state. On a loss it kills on
    /// both sides, sends survivors home and rolls the wipe back.
    /// </summary>
    private IEnumerator WarAnimation(bool attackerHaveMoreSoldiers, byte dispatchSoldiers, Sprite transferingSoldierSprite)
    {
        int availableSoldierPackIndex = PrepareTransferingPack(dispatchSoldiers, _attackerStateButton, true);
        _transferingSoldierPack[availableSoldierPackIndex].image.sprite = transferingSoldierSprite;
        SetSoldierSpriteAngle(_attackerStateButton, _targetStateButton);
        SetSoldierSpriteAngle(_targetStateButton, _attackerStateButton);

        // Copied into locals because ResetTool below clears the selection, and a new SendSoldiers
        // could overwrite the battle fields while this coroutine waits.
        StateButton attackerState = _attackerStateButton;
        StateButton targetState = _targetStateButton;
        StateButton retreatedToState = _retreatedToState;
        byte ourWinDeadLostRetreatedSoldiers = _ourWinDeadLostRetreatedSoldiers;
        byte numberAttackerSoldiers = _numberAttackerSoldiers;
        byte soldiersInTargetState = _soldiersInTargetState;
        byte enemyWinDeadLostRetreatedSoldiers = _enemyWinDeadLostRetreatedSoldiers;

        // Reuses the first inactive progress image, or clones the first one under _camelot when
        // all are busy.
        int warProgressIndex = -1;
        for (int i = 0; i < _warProgressImage.Count; i++)
        {
            if (!_warProgressImage[i].gameObject.activeSelf)
            {
                warProgressIndex = i;
                break;
            }
        }
        if (warProgressIndex == -1)
        {
            _warProgressImage.Add(Instantiate(_warProgressImage[0].gameObject, _camelot.transform).GetComponent<Image>());
            warProgressIndex = _warProgressImage.Count - 1;
        }
        ResetTool(true);

        float animationTimePassed = 0f;
        SoldierPackWM pack = _transferingSoldierPack[availableSoldierPackIndex];
        Transform packTransform = pack.image.transform.parent;
        Transform warProgressTransform = _warProgressImage[warProgressIndex].transform;
        packTransform.gameObject.SetActive(true);
        packTransform.position = attackerState.transform.position;
        pack.numText.text = numberAttackerSoldiers.ToString();
        Vector3 soldierSize = pack.image.rectTransform.rect.size;
        soldierSize = new Vector3(soldierSize.x, soldierSize.x);

        StateInnerOutline targetOutline = targetState.GetComponent<StateInnerOutline>();
        PuzzleShapeOutline targetCountryOutline = targetState.transform.parent.GetComponent<PuzzleShapeOutline>();
        Image targetImage = targetState.GetComponent<Image>();
        PuzzleShapeOutline attackerCountryOutline = attackerState.transform.parent.GetComponent<PuzzleShapeOutline>();
        Color attackerLineColor = attackerCountryOutline != null ? attackerCountryOutline.outlineColor : Color.white;
        Color wipeFillColor = Color.white;

        Vector3 warAnimationMovement = targetState.transform.position - attackerState.transform.position;
        Vector2 wipeDirection = warAnimationMovement;
        Vector2 conquestWipeDirNormalized = wipeDirection.sqrMagnitude > 1e-06f ? wipeDirection.normalized : Vector2.right;
        Transform worldMapTransform = WorldMap.instance.transform;
        // Projects the target's world corners, in WorldMap local space, onto the attack direction.
        // The spread is the distance that takes the wipe from 0 to 1, and it is kept above 0.0001
        // so it can be divided by.
        Vector3[] corners = new Vector3[4];
        (targetState.transform as RectTransform).GetWorldCorners(corners);
        float minAlongDir = float.MaxValue;
        float maxAlongDir = float.MinValue;
        for (int i = 0; i < 4; i++)
        {
            float alongDir = Vector2.Dot(worldMapTransform.InverseTransformPoint(corners[i]), conquestWipeDirNormalized);
            if (alongDir < minAlongDir) minAlongDir = alongDir;
            if (alongDir > maxAlongDir) maxAlongDir = alongDir;
        }
        float targetExtentAlongDir = Mathf.Max(0.0001f, maxAlongDir - minAlongDir);
        warProgressTransform.position = attackerState.transform.position;
        float currentWipeProgress = 0f;

        // Advances the conquest wipe by a world-space movement and returns its clamped progress.
        float AdvanceWipe(Vector3 worldDelta)
        {
            // Converted into the same local space as the extent, so a step of half the extent adds
            // 0.5 to the progress.
            Vector3 localDelta = worldMapTransform.InverseTransformVector(worldDelta);
            currentWipeProgress += Vector2.Dot(localDelta, conquestWipeDirNormalized) / targetExtentAlongDir;
            return Mathf.Clamp01(currentWipeProgress);
        }

        // Moves the transfering soldier the rest of the way into the target state.
        IEnumerator MoveSoldierIntoTarget()
        {
            // Covers the remaining gap at the same speed rule as the march and pans the map along
            // with it.
            Vector3 movement = targetState.transform.position - packTransform.position;
            float moveTime = movement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8f);
            float moveTimePassed = 0f;
            while (moveTime > moveTimePassed + Time.deltaTime)
            {
                Vector3 step = movement * (Time.deltaTime / moveTime);
                packTransform.position += step;
                UpdateSoldierSiblingIndex(packTransform);
                WorldMap.instance.MoveWithSoldier(step);
                moveTimePassed += Time.deltaTime;
                yield return null;
            }
            Vector3 lastStep = movement * (moveTime - moveTimePassed);
            packTransform.position += lastStep;
            UpdateSoldierSiblingIndex(packTransform);
            WorldMap.instance.MoveWithSoldier(lastStep);
        }

        // The wipe starts at 0 in the attacker's line color, and the target is cut out of its
        // country outline while it is contested.
        if (targetOutline != null)
            targetOutline.SetConquestWipe(0f, wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
        if (targetCountryOutline != null)
            targetCountryOutline.AddCutout(targetImage, this, true);
        yield return new WaitForSeconds(0.1f);

        // Runs alongside the march and only shows anything when party 2's filler is nearly full.
        StartCoroutine(ArmyPartyScaler());
        float animationTime;
        if (soldiersInTargetState > 0)
        {
            // Stops short of the defenders by half the soldier width times a factor that runs from
            // 0.5 for a vertical approach to 1 for a horizontal one.
            Vector3 direction = warAnimationMovement.normalized;
            float horizontalFactor = Mathf.Lerp(0.5f, 1f, Mathf.Abs(direction.x));
            warAnimationMovement -= direction * pack.image.rectTransform.lossyScale.x * (soldierSize.x / 2f) * horizontalFactor;
            animationTime = warAnimationMovement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8f);
            WorldMap.instance.StartMoveWithSoldier();
            AudioManager.instance.PlaySFXWithDuration(_draggingStoneSFX[_draggingStoneIndex], animationTime);
            // A single dispatched soldier uses the lone-soldier pools instead; both are banded by
            // the current army value.
            AudioManager.instance.PlaySFXFromBand(dispatchSoldiers == 1 ? _loneSoldierBattleCrySFX : _battleCrySFX, CardManager.instance.GetArmyValue());
            while (animationTime > animationTimePassed + Time.deltaTime)
            {
                Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                packTransform.position += step;
                warProgressTransform.position += step;
                UpdateSoldierSiblingIndex(packTransform);
                WorldMap.instance.MoveWithSoldier(step);
                animationTimePassed += Time.deltaTime;
                if (targetOutline != null)
                    targetOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
                yield return null;
            }
            Vector3 lastStep = warAnimationMovement * (animationTime - animationTimePassed) / animationTime;
            packTransform.position += lastStep;
            warProgressTransform.position += lastStep;
            UpdateSoldierSiblingIndex(packTransform);
            WorldMap.instance.MoveWithSoldier(lastStep);
            if (targetOutline != null)
                targetOutline.SetConquestWipe(AdvanceWipe(lastStep), wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
            yield return new WaitForSeconds(0.1f);

            // The defenders are counted again on arrival; the win and loss branches only run if
            // some are still there.
            if (GetSoldiersNumberInState(targetState) > 0)
            {
                if (_attackWon)
                {
                    Debug.Log("Win");
                    // Our losses play alongside. Only the defenders' countdown is awaited, and it
                    // shows all of them dying except those who retreat.
                    StartCoroutine(DeadSoldiersAnimation(pack, ourWinDeadLostRetreatedSoldiers));
                    yield return StartCoroutine(DeadSoldiersAnimation(GetSoldierPack(targetState), (byte)(soldiersInTargetState - enemyWinDeadLostRetreatedSoldiers)));
                    // A nearly full party 1 filler earns a small bonus after a won fight.
                    if (CardManager.instance.GetFillerAlpha(1) > 0.9f)
                    {
                        CardController.instance.PartyGoUp(1);
                        CardManager.instance.AddToParty(1, 0.03f);
                    }
                    if (enemyWinDeadLostRetreatedSoldiers > 0)
                    {
                        // Retreating defenders leave in a pack with the defenders' sprite and
                        // carry no moves. The state is then emptied and recorded as lost before
                        // ConqueredState reparents it, so the record still sees the old owner.
                        transferingSoldierSprite = GetSoldierPack(targetState).image.sprite;
                        StartCoroutine(TransferAnimation(retreatedToState, targetState, true, enemyWinDeadLostRetreatedSoldiers, -1, transferingSoldierSprite));
                        RemoveSoldierFromState(targetState, soldiersInTargetState);
                        LostThisState(targetState, attackerState);
                        yield return StartCoroutine(MoveSoldierIntoTarget());
                    }
                    else
                    {
                        // With no retreat, the defenders' pack plays its breaking animation before
                        // the state is emptied.
                        yield return StartCoroutine(CollapsingSoldierAnimation(GetSoldierPack(targetState)));
                        RemoveSoldierFromState(targetState, soldiersInTargetState);
                        LostThisState(targetState, attackerState);
                        yield return StartCoroutine(MoveSoldierIntoTarget());
                    }

                    // Once our soldier is inside, the progress image runs twice the march vector
                    // in half the time, four times the speed, to finish the wipe.
                    warAnimationMovement *= 2f;
                    animationTime /= 2f;
                    animationTimePassed = 0f;
                    while (animationTime > animationTimePassed + Time.deltaTime)
                    {
                        Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                        warProgressTransform.position += step;
                        animationTimePassed += Time.deltaTime;
                        if (targetOutline != null)
                            targetOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
                        yield return null;
                    }
                    warProgressTransform.position += warAnimationMovement * (animationTime - animationTimePassed) / animationTime;
                    if (targetOutline != null)
                        targetOutline.SetConquestWipe(1f, wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
                    packTransform.gameObject.SetActive(false);
                    // Survivors hold the state: with 7 attackers and 5 losses, 2 soldiers stay.
                    ConqueredState(targetState);
                    AddSoldierToState(targetState, (byte)(numberAttackerSoldiers - ourWinDeadLostRetreatedSoldiers), 0);
                    if (targetOutline != null)
                        targetOutline.ClearConquestWipe();
                    if (targetCountryOutline != null)
                        targetCountryOutline.RemoveCutout(targetImage, this);
                }
                else
                {
                    Debug.Log("Lost");
                    // A failed attack draws a black line that records no owner colors.
                    RecordFailedAttack(targetState, attackerState);
                    StartCoroutine(DeadSoldiersAnimation(pack, (byte)(numberAttackerSoldiers - ourWinDeadLostRetreatedSoldiers)));
                    StartCoroutine(DeadSoldiersAnimation(GetSoldierPack(targetState), enemyWinDeadLostRetreatedSoldiers));
                    // Three seconds covers the death countdowns, which take 2 s plus 0.25 s.
                    yield return new WaitForSeconds(3f);
                    Debug.Log(" RemoveSoldierFromState(_targetStateButton, soldiersInTargetState);: " + soldiersInTargetState);
                    Debug.Log(" AddSoldierToState(_targetStateButton, (byte)(numberAttackerSoldiers - ourWinDeadLostRetreatedSoldiers));: " + (numberAttackerSoldiers - ourWinDeadLostRetreatedSoldiers));
                    // Survivors reuse this pack by passing its index, with its count set so
                    // TransferAnimation adds them back to the attacker. The defenders lose only
                    // the number killed.
                    if (ourWinDeadLostRetreatedSoldiers > 0)
                    {
                        packTransform.gameObject.SetActive(false);
                        RemoveSoldierFromState(targetState, enemyWinDeadLostRetreatedSoldiers);
                        pack.count = ourWinDeadLostRetreatedSoldiers;
                        StartCoroutine(TransferAnimation(attackerState, targetState, true, ourWinDeadLostRetreatedSoldiers, availableSoldierPackIndex, transferingSoldierSprite));
                    }
                    else
                    {
                        // With no survivors, our pack collapses in place and the defenders still
                        // lose the number killed.
                        yield return StartCoroutine(CollapsingSoldierAnimation(pack));
                        packTransform.gameObject.SetActive(false);
                        RemoveSoldierFromState(targetState, enemyWinDeadLostRetreatedSoldiers);
                    }

                    // The vector is negated and doubled, so the wipe rolls back toward the
                    // attacker at four times the march speed, and clamping stops the progress at
                    // 0.
                    warAnimationMovement *= -2f;
                    animationTime /= 2f;
                    animationTimePassed = 0f;
                    while (animationTime > animationTimePassed + Time.deltaTime)
                    {
                        Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                        warProgressTransform.position += step;
                        animationTimePassed += Time.deltaTime;
                        if (targetOutline != null)
                            targetOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
                        yield return null;
                    }
                    warProgressTransform.position += warAnimationMovement * (animationTime - animationTimePassed) / animationTime;
                    if (targetOutline != null)
                        targetOutline.ClearConquestWipe();
                    if (targetCountryOutline != null)
                        targetCountryOutline.RemoveCutout(targetImage, this);
                    // A lost attack takes 0.1 from party 2.
                    CardController.instance.PartyGoUp(2);
                    CardManager.instance.AddToParty(2, -0.1f);
                }
            }
        }
        else
        {
            // No defenders: the pack marches without a battle cry, takes the state, and conquers
            // it with every dispatched soldier.
            animationTime = warAnimationMovement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8f);
            Debug.Log("sarbaz Nadare");
            WorldMap.instance.StartMoveWithSoldier();
            AudioManager.instance.PlaySFXWithDuration(_draggingStoneSFX[_draggingStoneIndex], animationTime);
            while (animationTime > animationTimePassed + Time.deltaTime)
            {
                Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                packTransform.position += step;
                warProgressTransform.position += step;
                UpdateSoldierSiblingIndex(packTransform);
                WorldMap.instance.MoveWithSoldier(step);
                animationTimePassed += Time.deltaTime;
                if (targetOutline != null)
                    targetOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
                yield return null;
            }
            Vector3 lastStep = warAnimationMovement * (animationTime - animationTimePassed) / animationTime;
            packTransform.position += lastStep;
            warProgressTransform.position += lastStep;
            UpdateSoldierSiblingIndex(packTransform);
            WorldMap.instance.MoveWithSoldier(lastStep);
            if (targetOutline != null)
                targetOutline.SetConquestWipe(AdvanceWipe(lastStep), wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
            LostThisState(targetState, attackerState);
            yield return StartCoroutine(MoveSoldierIntoTarget());

            // Bonus to party 1 when party 2's filler is nearly full.
            if (CardManager.instance.GetFillerAlpha(2) > 0.9f)
            {
                CardController.instance.PartyGoUp(1);
                CardManager.instance.AddToParty(1, 0.03f);
            }
            warAnimationMovement *= 2f;
            animationTime /= 2f;
            animationTimePassed = 0f;
            while (animationTime > animationTimePassed + Time.deltaTime)
            {
                Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                warProgressTransform.position += step;
                animationTimePassed += Time.deltaTime;
                if (targetOutline != null)
                    targetOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
                yield return null;
            }
            warProgressTransform.position += warAnimationMovement * (animationTime - animationTimePassed) / animationTime;
            if (targetOutline != null)
                targetOutline.SetConquestWipe(1f, wipeDirection, attackerLineColor, wipeFillColor, attackerCountryOutline);
            packTransform.gameObject.SetActive(false);
            ConqueredState(targetState);
            AddSoldierToState(targetState, numberAttackerSoldiers, 0);
            if (targetOutline != null)
                targetOutline.ClearConquestWipe();
            if (targetCountryOutline != null)
                targetCountryOutline.RemoveCutout(targetImage, this);
        }

        // Final cleanup on every path, including the defended path when nobody is left to fight on
        // arrival.
        if (targetOutline != null)
            targetOutline.ClearConquestWipe();
        if (targetCountryOutline != null)
            targetCountryOutline.RemoveCutout(targetImage, this);
        _warProgressImage[warProgressIndex].gameObject.SetActive(false);
        WorldMap.instance.enabled = true;
    }

    /// <summary>
    /// Counts the number down in red from count - 1 to count - deadSoldiersNum over about 2 s; with
    /// 4 dead the steps come every 0.5 s. The pack's count itself is not changed here, and with 0
    /// dead the loop runs no steps.
    /// </summary>
    private IEnumerator DeadSoldiersAnimation(SoldierPackWC soldierPack, byte deadSoldiersNum)
    {
        soldierPack.numText.color = Color.red;
        float delay = 2f / deadSoldiersNum;
        deadSoldiersNum++;
        for (int i = 1; i < deadSoldiersNum; i++)
        {
            soldierPack.numText.text = (soldierPack.count - i).ToString();
            yield return new WaitForSeconds(delay);
        }
        yield return new WaitForSeconds(0.25f);
        soldierPack.numText.color = Color.white;
    }

    /// <summary>
    /// Hides the count and child 0, plays the 8 breaking frames 0.05 s apart, waits 0.5 s, then
    /// fades the alpha to 0 over 1 s. The image stays transparent until a pack resets its color to
    /// white.
    /// </summary>
    private IEnumerator CollapsingSoldierAnimation(SoldierPackWC soldierPack)
    {
        soldierPack.numText.gameObject.SetActive(false);
        soldierPack.image.transform.parent.GetChild(0).gameObject.SetActive(false);
        AudioManager.instance.PlaySFX(_stoneCollapsingSFX);
        for (int i = 0; i < 8; i++)
        {
            soldierPack.image.sprite = _soldierBreakingSprites[i];
            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(0.5f);
        float fadeDuration = 1f;
        Color startColor = soldierPack.image.color;
        float fadeTimer = 0f;
        while (fadeTimer < fadeDuration)
        {
            fadeTimer += Time.deltaTime;
            float alpha = Mathf.Lerp(startColor.a, 0f, fadeTimer / fadeDuration);
            soldierPack.image.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
            yield return null;
        }
        soldierPack.image.color = new Color(startColor.r, startColor.g, startColor.b, 0f);
    }

    /// <summary>
    /// Slides the effect to the target over 0.6 s, then parks it back at party 2's position and
    /// hides it.
    /// </summary>
    private IEnumerator ArmyPartyMover(Transform target)
    {
        float time = 0f;
        _armyPartyMoverEffect.gameObject.SetActive(true);
        Vector3 startPos = _armyPartyMoverEffect.position;
        while (time < 0.6f)
        {
            time += Time.deltaTime;
            _armyPartyMoverEffect.position = Vector3.Lerp(startPos, target.position, time / 0.6f);
            yield return null;
        }
        _armyPartyMoverEffect.position = target.position;
        yield return null;
        _armyPartyMoverEffect.position = CardManager.instance.GetPartyPosition(2);
        _armyPartyMoverEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs only when party 2's filler alpha is above 0.9. Over 0.35 s both images fade out and the
    /// first grows by twice its start scale, ending at three times its size; then colors and scale
    /// are restored and the effect is hidden.
    /// </summary>
    private IEnumerator ArmyPartyScaler()
    {
        if (CardManager.instance.GetFillerAlpha(2) > 0.9f)
        {
            float duration = 0.35f;
            float time = 0f;
            _armyPartyScalerEffect[0].transform.parent.gameObject.SetActive(true);
            Color startColor = new Color(0f, 0f, 0f, 1f);
            Vector3 startScale = _armyPartyScalerEffect[0].rectTransform.localScale;
            Vector3 targetScale = startScale * 2f;
            while (time < duration)
            {
                Color fadeStep = startColor * (Time.deltaTime / duration);
                time += Time.deltaTime;
                _armyPartyScalerEffect[0].color -= fadeStep;
                _armyPartyScalerEffect[0].rectTransform.localScale += targetScale * (Time.deltaTime / duration);
                _armyPartyScalerEffect[1].color -= fadeStep;
                yield return null;
            }
            Color firstColor = _armyPartyScalerEffect[0].color;
            _armyPartyScalerEffect[0].color = new Color(firstColor.r, firstColor.g, firstColor.b, 1f);
            _armyPartyScalerEffect[0].rectTransform.localScale = startScale;
            Color secondColor = _armyPartyScalerEffect[1].color;
            _armyPartyScalerEffect[1].color = new Color(secondColor.r, secondColor.g, secondColor.b, 1f);
            _armyPartyScalerEffect[0].transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With the saddle, shows the two-move icons, colon and count. Without it, dims both icons to
    /// 20% of the first icon's current color at full alpha and hides the rest.
    /// </summary>
    public void MagicSaddleActivate()
    {
        if (_magicalSaddle)
        {
            _twoEnergyIcon[0].color = Color.white;
            _twoEnergyIcon[1].color = Color.white;
            _twoEnergyDoublePoint.SetActive(true);
            _twoEnergyText.gameObject.SetActive(true);
            return;
        }
        Color dimmed = _twoEnergyIcon[0].color;
        dimmed *= 0.2f;
        dimmed = new Color(dimmed.r, dimmed.g, dimmed.b, 1f);
        _twoEnergyIcon[0].color = dimmed;
        _twoEnergyIcon[1].color = dimmed;
        _twoEnergyDoublePoint.SetActive(false);
        _twoEnergyText.gameObject.SetActive(false);
    }
    #endregion

    #region Year & Death Events

    /// <summary>
    /// Called once per game year. It runs any year action, advances new bases, wakes soldiers and
    /// clears last year's battle highlights and lines. Once the war has begun, it also lets each
    /// commander act.
    /// </summary>
    public void HandleYearEvents(int year)
    {
        Debug.Log("HandleYearEvents");
        if (_yearActions != null && _yearActions.TryGetValue(year, out Action action))
            action.Invoke();

        // Walks backwards so RemoveAt keeps the three parallel lists aligned. A base added with 2
        // drops to 1 on the first year and is promoted on the second.
        for (int i = _newMilitaryBases.Count - 1; i >= 0; i--)
        {
            if (_newMilitaryBasesTimersNumber[i] == 1)
            {
                _newMilitaryBasesTimers[i].gameObject.SetActive(false);
                _militaryBase.Add(_newMilitaryBases[i]);
                _newMilitaryBasesTimers.RemoveAt(i);
                _newMilitaryBasesTimersNumber.RemoveAt(i);
                _newMilitaryBases.RemoveAt(i);
            }
            else
            {
                _newMilitaryBasesTimersNumber[i]--;
                _newMilitaryBasesTimers[i].text = _newMilitaryBasesTimersNumber[i].ToString();
            }
        }
        // Runs before the clear below, so packs added since the last year still get their moves.
        WakeUpSoldiers();

        for (int i = 0; i < _ourHighlightedBattleStates.Count; i++)
        {
            if (_ourHighlightedBattleStates[i] != null)
                _ourHighlightedBattleStates[i].ClearColorPulse();
        }
        _ourHighlightedBattleStates.Clear();
        // Lines go back to the pool, so only the current year's battles stay drawn.
        for (int i = 0; i < _ourActiveLineHelpers.Count; i++)
        {
            _ourActiveLineHelpers[i].line.gameObject.SetActive(false);
            _deactiveLineHelpers.Add(_ourActiveLineHelpers[i].line);
        }
        _ourActiveLineHelpers = new List<WarsManager.BattleHistoryRecord>();

        for (int i = 0; i < _enemyHighlightedBattleStates.Count; i++)
        {
            if (_enemyHighlightedBattleStates[i] != null)
                _enemyHighlightedBattleStates[i].ClearColorPulse();
        }
        _enemyHighlightedBattleStates.Clear();
        for (int i = 0; i < _enemyActiveLineHelpers.Count; i++)
        {
            _enemyActiveLineHelpers[i].line.gameObject.SetActive(false);
            _deactiveLineHelpers.Add(_enemyActiveLineHelpers[i].line);
        }
        _enemyActiveLineHelpers = new List<WarsManager.BattleHistoryRecord>();

        // Until the war begins the list is kept, so the same packs are woken every year.
        if (_isWarBegins)
        {
            _inactiveSoldierPacks.Clear();
            foreach (EnemyWarCommander commander in _warCommandersList)
                commander.YearChanged();
        }
    }

    /// <summary>
    /// Chooses border states to give away when the king dies and marks them red in the death menu;
    /// RedStatesBelongToOthers applies the choice. With no border states, the menu opens with
    /// nothing to divide.
    /// </summary>
    public void KingIsDead()
    {
        _dividedStatesList.Clear();
        _aEnemyStatesList.Clear();
        if (_borderStates.Count == 0)
        {
            DeathMenuController.instance.TurnOn();
            return;
        }
        // Number of states to divide: 25 states give 25 % (1 + 2) + 1 = 2, and 5 states give 5 % 1
        // + 1 = 1.
        int dividedCount = _numberOfOurStates % (1 + _numberOfOurStates / 10) + 1;
        int seed = dividedCount;
        bool firstEnemyNeighbor = true;
        for (int i = 0; i < dividedCount; i++)
        {
            StateButton enemyNeighbor = null;
            // Picks index seed % border count, where seed starts at the count to divide and
            // doubles each pass. With 2 to divide and 7 border states, the indices are 2 and then
            // 4.
            int index = seed % _borderStates.Count;
            StateButton dividedState = _borderStates[index];
            // Takes the next border state instead of our last military base, when another border
            // state exists.
            if (_militaryBase.Contains(dividedState) && _militaryBase.Count < 2 && _borderStates.Count > 1)
            {
                index = (seed + 1) % _borderStates.Count;
                dividedState = _borderStates[index];
            }
            // Steps past states already chosen. If a full lap finds only chosen states, no more
            // are divided.
            for (int j = 0; _dividedStatesList.Contains(dividedState) && j < _borderStates.Count; j++)
            {
                index = (index + 1) % _borderStates.Count;
                dividedState = _borderStates[index];
            }
            if (_dividedStatesList.Contains(dividedState))
                break;
            seed *= 2;
            Debug.Log("dividedState: " + dividedState);
            // Our own neighbors join _borderStates, so later passes and later deaths can reach
            // them. The first enemy neighbor becomes the receiver.
            foreach (StateButton neighbor in dividedState.neighborStates)
            {
                if (neighbor.transform.parent == _countries[0] && !_borderStates.Contains(neighbor))
                {
                    _borderStates.Add(neighbor);
                }
                else if (firstEnemyNeighbor && neighbor.transform.parent != _countries[0])
                {
                    enemyNeighbor = neighbor;
                    firstEnemyNeighbor = false;
                }
            }
            firstEnemyNeighbor = true;
            // A state with no enemy neighbor is not divided, though its pass is still used up.
            if (enemyNeighbor != null)
            {
                Debug.Log("Divided: " + dividedState);
                _dividedStatesList.Add(dividedState);
                _aEnemyStatesList.Add(enemyNeighbor);
                DeathMenuController.instance.AddRedState(dividedState.GetComponent<Image>());
            }
        }
        DeathMenuController.instance.TurnOn();
    }

    /// <summary>
    /// Hands each chosen state to the country of its paired enemy neighbor, moving its soldiers
    /// with it. Entries no longer ours, or whose neighbor is ours or unknown, are skipped, and both
    /// lists are emptied afterwards.
    /// </summary>
    public void RedStatesBelongToOthers()
    {
        byte soldiers = 0;
        for (int i = 0; i < _dividedStatesList.Count; i++)
        {
            StateButton state = _dividedStatesList[i];
            if (state.transform.parent != _countries[0]) continue;
            if (!_countryTransformToByteDictionary.TryGetValue(_aEnemyStatesList[i].transform.parent, out byte enemyCountry) || enemyCountry == 0) continue;
            if (_stateSoldierDictionary.ContainsKey(state))
            {
                // Our pack is removed first; the same number is added on the commander's side
                // after it takes the state.
                soldiers = _stateSoldierDictionary[state].count;
                RemoveSoldierFromState(state, soldiers);
            }
            _warCommandersList[enemyCountry - 1].ConquerThisState(state, _aEnemyStatesList[i]);
            if (soldiers > 0)
                _warCommandersList[enemyCountry - 1].AddSoldierToState(state, soldiers);
            soldiers = 0;
        }
        _dividedStatesList.Clear();
        _aEnemyStatesList.Clear();
    }

    /// <summary>
    /// Sets both commanders' war status toward each other. Country numbers are _countries indices,
    /// so the commander is n - 1.
    /// </summary>
    private void ChangeCountriesRelations(short country1, short otherCountry1, short country2, short otherCountry2, bool relationsStatus)
    {
        _warCommandersList[country1 - 1].InWarWithStatus(otherCountry1, relationsStatus);
        _warCommandersList[country2 - 1].InWarWithStatus(otherCountry2, relationsStatus);
        Debug.Log(_countries[country1].name + " & " + _countries[country2].name + " are at War!");
    }
    #endregion

    #region Map

    /// <summary>
    /// Reparents each state by its saved owner byte, where index i matches _stateButtonsList. Our
    /// states are colored white and others take their commander's color, while in tutorial mode
    /// _camelot keeps its scene parent.
    /// </summary>
    public void InitMap(List<byte> statesParentNumberList)
    {
        for (int i = 0; i < _stateButtonsList.Count; i++)
        {
            if (_tutorial && _stateButtonsList[i] == _camelot) continue;
            _stateButtonsList[i].transform.parent = _countries[statesParentNumberList[i]];
            if (statesParentNumberList[i] == 0)
                _stateButtonsList[i].stateImage.color = Color.white;
            else
                _stateButtonsList[i].stateImage.color = _warCommandersList[statesParentNumberList[i] - 1].GetCountryColor();
        }
    }

    /// <summary>
    /// Reuses the oldest pooled line or instantiates one under our box; callers then set its
    /// parent.
    /// </summary>
    private Image GetOrCreateLineHelperImage()
    {
        Image line;
        if (_deactiveLineHelpers.Count > 0)
        {
            line = _deactiveLineHelpers[0];
            _deactiveLineHelpers.RemoveAt(0);
            line.gameObject.SetActive(true);
        }
        else
        {
            line = Instantiate(_prefabLineHelper, _ourLineHelperBox);
        }
        return line;
    }

    /// <summary>
    /// The line sits midway between the two states and is rotated along them, using the same angle
    /// rule as the selection arrow.
    /// </summary>
    private void PositionLineHelper(Image line, StateButton attackerState, StateButton targetState)
    {
        line.transform.position = (attackerState.transform.position + targetState.transform.position) / 2f;
        Vector3 direction = attackerState.transform.position - targetState.transform.position;
        line.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90f);
    }

    /// <summary>
    /// Records a successful attack on lostState before it changes owner. It draws a line in the
    /// attacker's color and stores the old owner's state color, outline color and country byte for
    /// ShowLineHelpers. Our losses adjust our counters and hand bases to the attacker, and enemy
    /// losses are forwarded to that state's commander.
    /// </summary>
    public void LostThisState(StateButton lostState, StateButton attackerState)
    {
        Image line = GetOrCreateLineHelperImage();
        PositionLineHelper(line, attackerState, lostState);
        line.color = attackerState.stateImage.color;
        PuzzleShapeOutline previousCountryOutline = lostState.transform.parent.GetComponent<PuzzleShapeOutline>();
        Color previousOwnerColor = lostState.stateImage.color;
        Color previousOwnerLineColor = previousCountryOutline != null ? previousCountryOutline.outlineColor : previousOwnerColor;
        WarsManager.BattleHistoryRecord record = new WarsManager.BattleHistoryRecord
        {
            line = line,
            wasSuccessful = true,
            attackerState = attackerState,
            targetState = lostState,
            previousOwnerColor = previousOwnerColor,
            previousOwnerLineColor = previousOwnerLineColor,
            previousOwnerCountryIndex = _countryTransformToByteDictionary[lostState.transform.parent]
        };
        if (lostState.transform.parent == _countries[0])
        {
            line.transform.parent = _ourLineHelperBox;
            _ourActiveLineHelpers.Add(record);
            _numberOfOurStates--;
            _borderStates.Remove(lostState);
            // A base we lose becomes the attacker's. A pending base also drops its countdown, and
            // its index stays valid because _newMilitaryBases is changed last.
            if (_militaryBase.Contains(lostState))
            {
                AddMilitaryBase(lostState, _countryTransformToByteDictionary[attackerState.transform.parent]);
                _militaryBase.Remove(lostState);
                return;
            }
            if (_newMilitaryBases.Contains(lostState))
            {
                AddMilitaryBase(lostState, _countryTransformToByteDictionary[attackerState.transform.parent]);
                _newMilitaryBasesTimers.RemoveAt(_newMilitaryBases.IndexOf(lostState));
                _newMilitaryBasesTimersNumber.RemoveAt(_newMilitaryBases.IndexOf(lostState));
                _newMilitaryBases.Remove(lostState);
            }
            return;
        }
        line.transform.parent = _enemyLineHelperBox;
        _enemyActiveLineHelpers.Add(record);
        _warCommandersList[_countryTransformToByteDictionary[lostState.transform.parent] - 1].LostThisState(lostState, _countryTransformToByteDictionary[attackerState.transform.parent]);
    }

    /// <summary>
    /// Keeps a record of a failed attack so the line shows for the rest of the year and is saved.
    /// It stores no previous-owner data.
    /// </summary>
    public void RecordFailedAttack(StateButton targetState, StateButton attackerState)
    {
        Image line = GetOrCreateLineHelperImage();
        PositionLineHelper(line, attackerState, targetState);
        line.color = Color.black;
        WarsManager.BattleHistoryRecord record = new WarsManager.BattleHistoryRecord
        {
            line = line,
            wasSuccessful = false,
            attackerState = attackerState,
            targetState = targetState,
            previousOwnerColor = Color.clear,
            previousOwnerLineColor = Color.clear
        };
        if (targetState.transform.parent == _countries[0])
        {
            line.transform.parent = _ourLineHelperBox;
            _ourActiveLineHelpers.Add(record);
            return;
        }
        line.transform.parent = _enemyLineHelperBox;
        _enemyActiveLineHelpers.Add(record);
    }

    /// <summary>
    /// Makes a state ours: updates the count, parent and color, notifies map events and special
    /// events, and widens the camera bounds.
    /// </summary>
    private void ConqueredState(StateButton conqState)
    {
        _numberOfOurStates++;
        conqState.transform.parent = _countries[0].transform;
        conqState.stateImage.color = Color.white;
        if (MapEventsHandler.instance != null)
            MapEventsHandler.instance.OnStateConquered(conqState);
        // Only states listed in _specialStates trigger an event.
        int specialIndex = Array.IndexOf(_specialStates, conqState);
        if (specialIndex != -1)
            EventHandler.instance.PlayEvent((byte)(specialIndex + 200));
        UpdateFarthestStates(conqState);
    }

    /// <summary>
    /// Compares only the new state with the current extremes, so it can update one x extreme and
    /// one y extreme.
    /// </summary>
    private void UpdateFarthestStates(StateButton conqState)
    {
        Vector3 position = conqState.transform.localPosition;
        if (position.x > _farthestStates[0].localPosition.x)
            _farthestStates[0] = conqState.GetComponent<RectTransform>();
        else if (position.x < _farthestStates[1].localPosition.x)
            _farthestStates[1] = conqState.GetComponent<RectTransform>();

        if (position.y > _farthestStates[2].localPosition.y)
            _farthestStates[2] = conqState.GetComponent<RectTransform>();
        else if (position.y < _farthestStates[3].localPosition.y)
            _farthestStates[3] = conqState.GetComponent<RectTransform>();
    }

    public int GetConqueredStates() => _conqueredStatesInThisKing;

    public void SetConqueredStatesToZero() => _conqueredStatesInThisKing = 0;

    /// <summary>
    /// A base taken by country n goes to commander n - 1. A base we take waits two year ticks,
    /// shown on its child 0 text, before it counts.
    /// </summary>
    public void AddMilitaryBase(StateButton state, byte conquererIndex)
    {
        if (conquererIndex != 0)
        {
            _warCommandersList[conquererIndex - 1].AddMilitaryBase(state, false);
            return;
        }
        _newMilitaryBases.Add(state);
        _newMilitaryBasesTimers.Add(state.transform.GetChild(0).GetComponent<RTLTextMeshPro>());
        _newMilitaryBasesTimers[_newMilitaryBasesTimers.Count - 1].gameObject.SetActive(true);
        // Starts at 2; HandleYearEvents promotes the base when the timer reads 1.
        _newMilitaryBasesTimersNumber.Add(2);
        _newMilitaryBasesTimers[_newMilitaryBasesTimers.Count - 1].text = 2.ToString();
    }

    public byte GetByteOfCountry(Transform country) => _countryTransformToByteDictionary[country];

    /// <summary>
    /// Toggles one side's battle lines. Turning them on pulses each recently taken state, and
    /// turning them off only stops the pulses.
    /// </summary>
    public void ShowLineHelpers(bool isOur)
    {
        Transform lineBox = isOur ? _ourLineHelperBox : _enemyLineHelperBox;
        List<WarsManager.BattleHistoryRecord> records = isOur ? _ourActiveLineHelpers : _enemyActiveLineHelpers;
        List<StateInnerOutline> highlighted = isOur ? _ourHighlightedBattleStates : _enemyHighlightedBattleStates;
        bool show = !lineBox.gameObject.activeSelf;
        lineBox.gameObject.SetActive(show);
        for (int i = 0; i < highlighted.Count; i++)
        {
            if (highlighted[i] != null)
                highlighted[i].ClearColorPulse();
        }
        highlighted.Clear();
        if (!show) return;
        for (int i = 0; i < records.Count; i++)
        {
            // Only successful attacks pulse, between the previous owner's state color and line
            // color; failed ones keep just their black line.
            if (!records[i].wasSuccessful || records[i].targetState == null) continue;
            StateInnerOutline outline = records[i].targetState.GetComponent<StateInnerOutline>();
            if (outline == null) continue;
            // Guards against a stored country index outside _countries; such records pulse without
            // a country outline.
            PuzzleShapeOutline previousCountryOutline = records[i].previousOwnerCountryIndex < _countries.Count ? _countries[records[i].previousOwnerCountryIndex].GetComponent<PuzzleShapeOutline>() : null;
            outline.SetColorPulse(records[i].previousOwnerColor, records[i].previousOwnerLineColor, previousCountryOutline, null, true);
            highlighted.Add(outline);
        }
    }
    #endregion

    #region Condition Methods

    /// <summary>
    /// Switches to the other hand and applies it immediately.
    /// </summary>
    public void RLHand() => RLHand_isR(!_isRightHand);

    public void RLHand_isR(bool isRightHand)
    {
        _isRightHand = isRightHand;
        ApplyHandLayout();
    }

    /// <summary>
    /// Mirrors the map tool across X for left-hand mode; anything under _keepUnmirrored keeps its own orientation.
    /// The right-hand layout is captured on the first call, and MenuManager is told about the same hand.
    /// </summary>
    private void ApplyHandLayout()
    {
        if (MenuManager.instance != null)
            MenuManager.instance.MenuRightHand(_isRightHand);

        
        
        // The arcs are the map tool's parent. Without a RectTransform parent, nothing is mirrored.
        RectTransform arcsRT = _mapTool.parent as RectTransform;
        if (arcsRT == null) return;
           

        // Captures whatever layout the transforms have on the first call, and every later call
        // starts from this snapshot.
        if (!_handLayoutCaptured)
        {
            _arcsRightLayout = new HandLayout(arcsRT);
            _buttonsRightLayout = new HandLayout(_buttonsParent);
            _handLayoutCaptured = true;
          
        }

        _arcsRightLayout.Apply(arcsRT, mirrored: !_isRightHand, mirrorContent: true);
        _buttonsRightLayout.Apply(_buttonsParent, mirrored: !_isRightHand, mirrorContent: false);

        // In left-hand mode every flipped item gets sign -1, which undoes the parent's mirrored
        // scale so its content reads the right way; right-hand mode restores positive scales.
        float signX = _isRightHand ? 1f : -1f;
        SetScaleXSign(_mapToolConfirm.transform, signX);
        foreach (RectTransform keepGroup in _keepUnmirrored)
            

            if (keepGroup != null)
                foreach (Transform child in keepGroup)
                    SetScaleXSign(child, signX);

        // Texts nested under a _keepUnmirrored root are left alone.
        foreach (TMP_Text text in arcsRT.GetComponentsInChildren<TMP_Text>(true))
        {
            if (IsInsideKeptGroup(text.transform, arcsRT))
                continue;
            SetScaleXSign(text.transform, signX);
        }
    }

    /// <summary>
    /// Walks the ancestors strictly below root and reports whether any of them is listed in
    /// _keepUnmirrored.
    /// </summary>
    private bool IsInsideKeptGroup(Transform target, Transform root)
    {
        for (Transform ancestor = target.parent; ancestor != null && ancestor != root; ancestor = ancestor.parent)
            if (Array.IndexOf(_keepUnmirrored, ancestor) >= 0)
                return true;
        return false;
    }

    /// <summary>
    /// Flips only the sign of a transform's X scale, keeping its magnitude.
    /// </summary>
    private static void SetScaleXSign(Transform target, float sign)
    {
        Vector3 scale = target.localScale;
        scale.x = Mathf.Abs(scale.x) * sign;
        target.localScale = scale;
    }

    public void ActiveCommanders() => _isWarBegins = true;
    #endregion
    #region View Control

    /// <summary>
    /// Centers the camera on the box around the four farthest states and zooms so the box fits the
    /// reduced screen size, capped at 2.5. A screen size of 900x1440 with spans of 600 and 400
    /// gives min(1.5, 3.6, 2.5) = 1.5.
    /// </summary>
    public void LookCenter(bool instantWatch = false)
    {
        

        float zoom = Mathf.Min(new float[] {
            _screenSize.x /
            ((_farthestStates[0].localPosition.x   + _farthestStates[0].rect.width  / 2f)   - (_farthestStates[1].localPosition.x - _farthestStates[1].rect.width  / 2f)),
            _screenSize.y /
            ((_farthestStates[2].localPosition.y + _farthestStates[2].rect.height / 2f) - (_farthestStates[3].localPosition.y - _farthestStates[3].rect.height / 2f)),
            2.5f
        });
        if(instantWatch) WorldMap.instance.InstantWatchPosition(new Vector3((_farthestStates[0].position.x + _farthestStates[0].rect.width / 2f +  _farthestStates[1].position.x - _farthestStates[1].rect.width / 2f) / 2f,
                                 (_farthestStates[2].position.y + _farthestStates[2].rect.height / 2f + _farthestStates[3].position.y - _farthestStates[3].rect.height / 2f) / 2f),
                                 zoom);
                                 else WorldMap.instance.WatchPosition(new Vector2((_farthestStates[0].position.x   + _farthestStates[0].rect.width  / 2f
               +  _farthestStates[1].position.x - _farthestStates[1].rect.width / 2f) / 2f,
              (_farthestStates[2].position.y + _farthestStates[2].rect.height / 2f
               + _farthestStates[3].position.y - _farthestStates[3].rect.height / 2f) / 2f),
             zoom);
    }
    #endregion

    /// <summary>
    /// Sets the long-lived switch that StateSelected checks alongside the one-time permission.
    /// </summary>
    public void PermissionToSelectLifeTime(bool permission) => _permissionToSelectLifeTime = permission;

    #region Save Data

    /// <summary>
    /// Maps a single state to its save-file index: the save records indices into _stateButtonsList
    /// rather than the StateButton instances themselves.
    /// </summary>
    public short GetStateId(StateButton state) => (short)_stateButtonsList.IndexOf(state);
    /// <summary>
    /// Returns the save indices of the 4 corner-most conquered states ([0]=max x/[1]=min x/[2]=max y/[3]=min y),
    /// in the same _stateButtonsList index space the save itself uses.
    /// </summary>
    public short[] GetFarthestStatesID()
    {
        short[] ids = new short[4];
        for (int i = 0; i < 4; i++)
            ids[i] = (short)_stateButtonsList.IndexOf(_farthestStates[i].GetComponent<StateButton>());
        return ids;
    }
    /// <summary>
    /// Returns a dictionary of soldier counts and corresponding state indices, used to save the current army deployment.
    /// Aggregates every enemy Commander's soldier dictionary and the player's own (_stateSoldierDictionary).
    /// </summary>
    public Dictionary<byte, List<short>> GetSoldierNumTOStateIDListDictionary()
    {
        // Our ids and enemy ids share one map. On load, SaveFound's AddSoldierToState sends each
        // back to whichever side owns the state by then.
        Dictionary<byte, List<short>> soldierNumTOStateIDListDictionary = new Dictionary<byte, List<short>>();
        foreach (EnemyWarCommander commander in _warCommandersList)
        {
            foreach (KeyValuePair<StateButton, SoldierPackWC> kvp in commander.GetStateSoldierDictionary())
            {
                if (soldierNumTOStateIDListDictionary.ContainsKey(kvp.Value.count))
                    soldierNumTOStateIDListDictionary[kvp.Value.count].Add((short)_stateButtonsList.IndexOf(kvp.Key));
                else soldierNumTOStateIDListDictionary.Add(kvp.Value.count, new List<short>{(short)_stateButtonsList.IndexOf(kvp.Key)});
            }
        }
        foreach (KeyValuePair<StateButton, WarsManager.SoldierPackWM> kvp in _stateSoldierDictionary)
        {
            if (soldierNumTOStateIDListDictionary.ContainsKey(kvp.Value.count))
                soldierNumTOStateIDListDictionary[kvp.Value.count].Add((short)_stateButtonsList.IndexOf(kvp.Key));
            else soldierNumTOStateIDListDictionary.Add(kvp.Value.count, new List<short>{(short)_stateButtonsList.IndexOf(kvp.Key)});
        }
        return soldierNumTOStateIDListDictionary;
    }
    /// <summary>
    /// Indices (into _stateButtonsList) of every one of the player's own _borderStates entry.
    /// </summary>
    public List<int> GetOurBorderStates()
    {
        List<int> ids = new List<int>();
        foreach (StateButton state in _borderStates)
            ids.Add(_stateButtonsList.IndexOf(state));
        return ids;
    }
    /// <summary>
    /// One entry per enemy Commander (parallel to _warCommandersList), each a list of that faction's InBorders, each entry
    /// being a (possibly empty) list of _stateButtonsList indices.
    /// </summary>
    public List<List<List<short>>> GetEnemyBorderStates()
    {
        List<List<List<short>>> result = new List<List<List<short>>>();
        for (int i = 0; i < _warCommandersList.Count; i++)
        {
            result.Add(new List<List<short>>());
            int nationIndex = 0;
            foreach (List<StateButton> stateList in _warCommandersList[i].InBorders)
            {
                result[i].Add(new List<short>());
                if (stateList != null)
                    foreach (StateButton state in stateList)
                        result[i][nationIndex].Add((short)_stateButtonsList.IndexOf(state));
                nationIndex++;
            }
        }
        return result;
    }
    /// <summary>
    /// One entry per enemy Commander (parallel to _warCommandersList), each a list of that faction's planned wars,
    /// serialized as pairs of _stateButtonsList indices (our state, enemy state).
    /// </summary>
    public List<List<List<short>>> GetEnemyWarSides()
    {
        List<List<List<short>>> result = new List<List<List<short>>>();
        for (int i = 0; i < _warCommandersList.Count; i++)
        {
            result.Add(new List<List<short>>());
            int j = 0;
            foreach (EnemyWarCommander.WarSides side in _warCommandersList[i].PlannedWars)
            {
                result[i].Add(new List<short>());
                result[i][j].Add((short)_stateButtonsList.IndexOf(side.ourState));
                result[i][j].Add((short)_stateButtonsList.IndexOf(side.enemyState));
                j++;
            }
        }
        return result;
    }
    /// <summary>Serializes _ourActiveLineHelpers for saving - order is the SAME chronological order the battles happened in, which LoadBattleHistory relies on being preserved.</summary>
    public List<PlayerData.DataWarsManager.BattleHistoryEntry> GetOurBattleHistory() => BuildBattleHistorySaveData(_ourActiveLineHelpers);
    public List<PlayerData.DataWarsManager.BattleHistoryEntry> GetEnemyBattleHistory() => BuildBattleHistorySaveData(_enemyActiveLineHelpers);

    /// <summary>
    /// Flattens the records into save entries, storing states as _stateButtonsList indices (-1 if
    /// not found) and colors as separate float channels.
    /// </summary>
    private List<PlayerData.DataWarsManager.BattleHistoryEntry> BuildBattleHistorySaveData(List<WarsManager.BattleHistoryRecord> records)
    {
        List<PlayerData.DataWarsManager.BattleHistoryEntry> result = new List<PlayerData.DataWarsManager.BattleHistoryEntry>();
        for (int i = 0; i < records.Count; i++)
        {
            result.Add(new PlayerData.DataWarsManager.BattleHistoryEntry
            {
                wasSuccessful = records[i].wasSuccessful,
                attackerStateId = (short)_stateButtonsList.IndexOf(records[i].attackerState),
                targetStateId = (short)_stateButtonsList.IndexOf(records[i].targetState),
                previousOwnerColorR = records[i].previousOwnerColor.r, previousOwnerColorG = records[i].previousOwnerColor.g,
                previousOwnerColorB = records[i].previousOwnerColor.b, previousOwnerColorA = records[i].previousOwnerColor.a,
                previousOwnerLineColorR = records[i].previousOwnerLineColor.r, previousOwnerLineColorG = records[i].previousOwnerLineColor.g,
                previousOwnerLineColorB = records[i].previousOwnerLineColor.b, previousOwnerLineColorA = records[i].previousOwnerLineColor.a,
                previousOwnerCountryIndex = records[i].previousOwnerCountryIndex
            });
        }
        return result;
    }

    /// <summary>
    /// Reconstructs one faction's (our own/enemy) _ourActiveLineHelpers/_enemyActiveLineHelpers + the line images
    /// themselves, replaying battles in the exact order they were saved. Highlighted battle states are not re-applied.
    /// </summary>
    private void LoadBattleHistory(List<PlayerData.DataWarsManager.BattleHistoryEntry> savedRecords, bool isOur)
    {
        if (savedRecords == null) return;
        List<WarsManager.BattleHistoryRecord> activeList = isOur ? _ourActiveLineHelpers : _enemyActiveLineHelpers;
        Transform lineBox = isOur ? _ourLineHelperBox : _enemyLineHelperBox;

        for (int i = 0; i < savedRecords.Count; i++)
        {
            PlayerData.DataWarsManager.BattleHistoryEntry entry = savedRecords[i];
            // The ids must be valid _stateButtonsList indices. Successful lines take the
            // attacker's current color and failed ones are black, as when they were first drawn.
            StateButton attacker = _stateButtonsList[entry.attackerStateId];
            StateButton target = _stateButtonsList[entry.targetStateId];
            Image line = GetOrCreateLineHelperImage();
            PositionLineHelper(line, attacker, target);
            line.color = entry.wasSuccessful ? attacker.stateImage.color : Color.black;
            line.transform.parent = lineBox;
            activeList.Add(new WarsManager.BattleHistoryRecord
            {
                line = line,
                wasSuccessful = entry.wasSuccessful,
                attackerState = attacker,
                targetState = target,
                previousOwnerColor = new Color(entry.previousOwnerColorR, entry.previousOwnerColorG, entry.previousOwnerColorB, entry.previousOwnerColorA),
                previousOwnerLineColor = new Color(entry.previousOwnerLineColorR, entry.previousOwnerLineColorG, entry.previousOwnerLineColorB, entry.previousOwnerLineColorA),
                previousOwnerCountryIndex = entry.previousOwnerCountryIndex
            });
        }
    }
    #endregion
}
