/*
 * Runs the swipe-card loop of the game and the four party bars that each swipe changes. After
 * SaveFound or SaveNotFound has drawn the first card through SetupGame, each NextCard call applies
 * the chosen side's effects to the bars and asks IsDead whether a bar would reach full or empty.
 * It then picks the following card from a chained follow-up, the year queue, map events or the
 * root deck in SelectFromMainCards. Last, it plays a back, swipe or reveal animation that runs
 * SetupCard and gives input back to CardController unless a blocking flag is set. Three counted
 * main cards make a year, which advances the counters, charges a tax on the money bar and saves
 * the game. A death moves play into Avalon, whose entry and exit are staged by AvalonLight, and
 * the flags for tutorial, blackjack, map, new year and a dead king decide when input returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single instance reached through the static instance field; Awake destroys the GameObject of any
/// later copy.
/// </summary>
public class CardManager : MonoBehaviour
{
    //can be false for debug
    [SerializeField]private bool _stoneOfTruth = false;
    
    
    /// <summary>
    /// Three themes of the same UI pieces: the default set, the death set applied in NextCard when
    /// the king dies, and the Avalon set applied by AvalonLight on entry.
    /// </summary>
    [Header("Sprites")]
    [SerializeField] private Sprite _defaultBackground;
    [SerializeField] private Sprite _deathBackground;
    [SerializeField] private Sprite _avalonBackground;
    
    [SerializeField] private Sprite _defaultBarsSprite;
    [SerializeField] private Sprite _deathBarsSprite;
    [SerializeField] private Sprite _avalonBarsSprite;

    [SerializeField] private Sprite _defaultFooterBar;
    [SerializeField] private Sprite _deathFooterBar;
    [SerializeField] private Sprite _avalonFooterBar;
    
    
    /// <summary>
    /// Only _deathColors[0] (death theme tint) and _avalonColors[2] (question text in Avalon) are
    /// read here.
    /// </summary>
    [Header("Colors")]
    [SerializeField] private List<Color> _deathColors;
    [SerializeField] private List<Color> _avalonColors;
    
    
    /// <summary>
    /// The queue lists are parallel: entry i of _inQueueCardsYears is the absolute year from which
    /// card i of _inQueueCardsList may be drawn, so every add or remove must touch both lists at
    /// the same index.
    /// </summary>
    [Header("Cards")]
    [SerializeField] private List<CardNumberData> _inQueueCardsList;
    /// <summary>
    /// Filled by NextCard and SetBlackJackQueueCard as current year plus the card's queue delay,
    /// e.g. year 110 with a delay of 2 gives 112.
    /// </summary>
    [SerializeField] private List<int> _inQueueCardsYears;
    /// <summary>
    /// Index 0 is the back-of-card sprite (SetBackCardSprite), index 1 the fallback face, and a
    /// character card uses index id / 2000 - 4.
    /// </summary>
    [SerializeField] private List<Sprite> _charactersSpritesList;
    /// <summary>
    /// Indexed like the character sprites; SetCardTextName overwrites its entries with localized
    /// names.
    /// </summary>
    [SerializeField] private List<string> _characterNamesList;
    /// <summary>
    /// Parallel to _deathCardArray: both are read through the permuted _deathIndex, so both need 16
    /// entries.
    /// </summary>
    [SerializeField] private Sprite[] _deathCardSpriteArray = new Sprite[16];
    /// <summary>
    /// AddNewCards cycles through the first five of these with i % 5; NudgeNewCard accepts any
    /// index in range.
    /// </summary>
    [SerializeField] private List<RectTransform> _newCardsAddingToDeck = new List<RectTransform>();

    [Header("\"Already in the deck\" nudge (see NudgeNewCard)")]
    [Tooltip("How far the card slides out to the left, as a fraction of the card's own width.")]
    [SerializeField] private float _newCardNudgeOutWidthRatio = 0.12f;
    /// <summary>
    /// Peak only: the sway is also scaled by the slide curve, so it is reached just where the slide
    /// is widest.
    /// </summary>
    [Tooltip("Peak sway rotation in degrees.")]
    [SerializeField] private float _newCardNudgeRotation = 6f;
    /// <summary>
    /// Number of full sine periods of sway over the whole nudge; 2 means two left-right cycles in
    /// the duration.
    /// </summary>
    [Tooltip("How many left-right sways during the nudge.")]
    [SerializeField] private float _newCardNudgeSways = 2f;
    /// <summary>
    /// Seconds, counted in scaled Time.deltaTime; a value of zero or less ends the nudge on its
    /// first frame.
    /// </summary>
    [SerializeField] private float _newCardNudgeDuration = 0.7f;
    
    
    [Header("Card UIs' Refrences")]
    
    [SerializeField] private Image _playcardImage;
    /// <summary>
    /// Question text on the card face; WriteInQuestion and SetupCard both set it and then ask
    /// TextMeshProSizeController to refit the width.
    /// </summary>
    [SerializeField] private RTLTextMeshPro _question;
    [SerializeField] private RTLTextMeshPro _characterNameText;
    [SerializeField] private RTLTextMeshPro _rightAnswerText;
    [SerializeField] private RTLTextMeshPro _leftAnswerText;
    /// <summary>
    /// Text printed on the back of a card; shown only for cards whose id / 1000 is 0.
    /// </summary>
    [SerializeField] private RTLTextMeshPro _backcardText;
    /// <summary>
    /// Enabled only for the half second of the ShowQuestion trigger, then disabled again.
    /// </summary>
    [SerializeField] private Animator _questionAnimator;
    [SerializeField] private GameObject _backCard;
    /// <summary>
    /// SetupCard toggles this image's component each time a card is drawn; ActiveHourGlassByEvent
    /// forces the on case for one card.
    /// </summary>
    [SerializeField] private Image _hourglass;

    /// <summary>
    /// Two accessory objects always toggled together; index 0 is also the item that
    /// MagicItemsAnimation flies into an inventory slot.
    /// </summary>
    [SerializeField] private Transform[] _cardsAccessoryTransforms = new Transform[2];
    

    /// <summary>
    /// Every array here has one entry per party, indexed 0 to 3; index 2 is read as the army value
    /// and index 3 is the money bar that taxes fill.
    /// </summary>
    [Header("Parties")]
    [SerializeField] private Image[] _partyBackgrounds = new Image[4];
    /// <summary>
    /// Recoloured to the death, Avalon or default theme together with the other party images.
    /// </summary>
    [SerializeField] private Image[] _partyBorder = new Image[4];
    /// <summary>
    /// Overlay bar used by AuxiliarySlider to preview an effect before it is applied.
    /// </summary>
    [SerializeField] private Image[] _auxiliaryParty = new Image[4];
    /// <summary>
    /// The fill amounts of these images are the party values themselves, kept in 0..1; IsInDanger
    /// treats reaching 1 or 0 as death.
    /// </summary>
    [SerializeField] private Image[] _paritesFiller = new Image[4];
    [SerializeField] private Image[] _paritesIcon = new Image[4];
    /// <summary>
    /// Shown over the party whose bar caused the death, except during the tutorial; hidden again
    /// when Avalon is entered.
    /// </summary>
    [SerializeField] private GameObject[] _paritesSkeletonHead = new GameObject[4];
    /// <summary>
    /// Raised to sorting order 6 during MagicItemsAnimation and set back to 1 afterwards.
    /// </summary>
    [SerializeField] private Canvas _cardCanvas;
    //right and left circle effect 
    [SerializeField] private GameObject[] _partiesCircle;
    //right and left effert value num
    [SerializeField] private List<RTLTextMeshPro> _partiesNum;

    
    /// <summary>
    /// Swapped between the default, death and Avalon background sprites.
    /// </summary>
    [SerializeField] private Image _backgroundImage;
    /// <summary>
    /// Index 0 takes the footer-bar sprite, indices 1 and 2 the side-bar sprite, in every theme
    /// swap.
    /// </summary>
    [SerializeField] private Image[] _barsImages;
    /// <summary>
    /// Shows _yearInPower, which is one less than what GetYearInPower returns.
    /// </summary>
    [SerializeField] private RTLTextMeshPro _yearInPowerText;
    /// <summary>
    /// Shows _year, which is one less than what GetYear returns.
    /// </summary>
    [SerializeField] private RTLTextMeshPro _yearText;
    [Header("UI")]
    [SerializeField] private Image[] _inventoryHolder = new Image[4];
    /// <summary>
    /// Inventory slots; their active state is what ActiveInventories reports and what SaveFound
    /// restores.
    /// </summary>
    [SerializeField] private GameObject[] _inventories = new GameObject[4];
    [SerializeField] private GameObject _map;
    /// <summary>
    /// Sprite that eventStoneOfTruth puts on every effect circle.
    /// </summary>
    [SerializeField] private Sprite _arrow;
    [SerializeField] private Image[] _footerBarDesorations = new Image[3];
    [SerializeField] private Image _menuArrowCircle;
    /// <summary>
    /// Driven with the Close, Open and WakeUp triggers; also hidden and shown around Avalon entry
    /// and exit.
    /// </summary>
    [SerializeField] private Animator _eye;
    [SerializeField] private Animator _mapButton;
    [SerializeField] private Animator _warFlagAnimator;
    [SerializeField] private Image _avalonLight;
    /// <summary>
    /// The Tax trigger is sent twice per tax step, once before the money bar rises and once after.
    /// </summary>
    [SerializeField] private  Animator _taxesTextGameObject;
    
    [Header("Aduio")]
    [SerializeField] private List<AudioClip> _audioClips;

    /// <summary>
    /// Starting year when no save exists; SaveFound replaces it with the saved year minus one.
    /// </summary>
    private int _year = 106;
    private int _yearInPower;
    
    private List<CardTextData> _cardsList;
    /// <summary>
    /// Taken from _playcardImage in Awake; each animation enables it only for the length of its
    /// trigger, so card transforms are not held by the animator in between.
    /// </summary>
    private Animator _cardAnimator;
    private short _numberAchievementGained;
    /// <summary>
    /// Restored from the save; not changed anywhere else in this class.
    /// </summary>
    private short _numberShowedCards;
    /// <summary>
    /// Counted draws this year; the third one starts a new year in ReadyForNextYear and resets the
    /// count to 0.
    /// </summary>
    private short _numberMainCardsThisYear;
    private int _numberOfDeaths;

    /// <summary>
    /// Current card. The texts may come from the deck, a map event, a death card or a blackjack
    /// setup, and CorrectLanguage relies on telling these apart by reference.
    /// </summary>
    private CardTextData _showCardTexts;
    private CardNumberData _showCardNumbers;
    
    private Color _backgroundMainColor;
  
    /// <summary>
    /// Sixteen death cards: for each of the four parties, two for a full bar and two for an empty
    /// bar. SetDeathList replaces the array.
    /// </summary>
    private CardTextData[] _deathCardArray = new CardTextData[16];
    /// <summary>
    /// Permutation of 0..15 mapping a death slot to a death card; IsDead swaps adjacent pairs so
    /// the two variants alternate. Saved and restored as is.
    /// </summary>
    private int[] _deathIndex = new int[16];
    
    /// <summary>
    /// Set by NextCard when a death happens outside the tutorial; cleared by RevealAnimation once
    /// the card is shown inside Avalon.
    /// </summary>
    private bool _isKingDead = false;
    /// <summary>
    /// Set when leaving Avalon so that the next BackAnimation or RevealAnimation skips re-enabling
    /// CardController once; each of them clears it.
    /// </summary>
    private bool _isKingDeadDebug = false;
    /// <summary>
    /// Set by SetupCard when it draws the death card, cleared by AvalonLight on the way out; while
    /// set, NextCard skips bar effects, death checks and card selection.
    /// </summary>
    private bool _isInAvalon = false;
    private PlayerData _playerData;
    /// <summary>
    /// Last tuple handed out by AssetBundleManager; CorrectLanguage compares its Item1 by reference
    /// with _showCardTexts.
    /// </summary>
    private (CardTextData , CardNumberData) _nextCardResult;
    /// <summary>
    /// While true, NextCard does not choose the next card and the animations do not give input back
    /// to CardController.
    /// </summary>
    private bool _isBlackJackOrTutorialRunning;
    /// <summary>
    /// True until TutorialEnds; a death during the tutorial only resets the bars.
    /// </summary>
    private bool _isTutorialRunning = true;
    private bool _isMapOpen = false;
    /// <summary>
    /// Side of the last swipe, read later by the animations to pick left or right triggers.
    /// </summary>
    private bool _isRight = false;
    private bool _isSetupped = false;
    /// <summary>
    /// Marks bars that AuxiliarySlider raised, so TurnOffAuxiliarySliders can drop them back to the
    /// saved level.
    /// </summary>
    private bool[] _auxiliaryGreen = new bool[4];
    /// <summary>
    /// One flag per character sprite, indexed id / 2000 - 5, one below the sprite index used in
    /// SetupCard.
    /// </summary>
    private List<bool> _charactersSeen = new List<bool>();
    /// <summary>
    /// Deck slots whose entrance animation is running; NudgeNewCard ignores them.
    /// </summary>
    private readonly HashSet<int> _newCardAdding = new HashSet<int>();
    /// <summary>
    /// Running nudge per slot; finished nudges leave a null entry rather than removing the key.
    /// </summary>
    private readonly Dictionary<int, Coroutine> _newCardNudges = new Dictionary<int, Coroutine>();
    /// <summary>
    /// Ids of every card shown at least once; its Count is reported to MenuManager as the number of
    /// seen cards.
    /// </summary>
    private HashSet<ushort> _cardsSeenHashSet = new HashSet<ushort>();
    private Sprite _deathSprite;
    private bool _CancelReveal = false;
    /// <summary>
    /// One-shot: makes the next LeftAnimation or RightAnimation skip its swipe trigger while
    /// keeping the 0.2 second wait.
    /// </summary>
    private bool _cancelRightLeft = false;
    /// <summary>
    /// One-shot request consumed by the next SetupCard, which shows both card accessories.
    /// </summary>
    private bool _shouldTurnOnAccessories = false;
    private bool _isLightOn;
    /// <summary>
    /// Lets other code turn the death check in NextCard off.
    /// </summary>
    private bool _permissionToCheckDeath = true;
    /// <summary>
    /// Money bar (party 3) fill sampled before the swipe's effects apply, exposed by
    /// BlackJackWithdrawingMoney.
    /// </summary>
    private float _lastChangeToMoney ;
    /// <summary>
    /// Animator hash of the LSYearChanged trigger, computed in SetupGame, so SetupGame must run
    /// before ReadyForNextYear uses it.
    /// </summary>
    private int mapButtonAnimatorYearChangedHash;
    /// <summary>
    /// True from ReadyForNextYear until the tax step in AddToPartyWithDelay ends; blocks the
    /// animations from re-enabling CardController.
    /// </summary>
    private bool _isNewYear = false;
    /// <summary>
    /// Year stored at the last map visit; SelectFromMainCards compares it with _year to prompt the
    /// player.
    /// </summary>
    private int _lastYearMapVisited;
    /// <summary>
    /// Which parties the current card changes: entries 0 to 3 for the right answer, 4 to 7 for the
    /// left; filled by SetPartiesCircle.
    /// </summary>
    private bool[] _affectedParties = new bool[8];
    private bool[] _activeParties = new bool[4];
    /// <summary>
    /// Endless ShakeAnimation per party, null when that bar is not shaking; kept so it can be
    /// stopped.
    /// </summary>
    private Coroutine[] _partiesVibrations = new Coroutine[4];
    /// <summary>
    /// Both party colours are derived in Awake from the first filler's colour.
    /// </summary>
    private Color _partiesDeactiveColor;
    private Color _partiesActiveColor;
    /// <summary>
    /// One-shot request that forces the hourglass on for the next card SetupCard draws.
    /// </summary>
    private bool _activeHourGlassByEvent = false;
    public static CardManager instance;
    
    /// <summary>
    /// Sets up the singleton and derives the party colours. Any scene reference used below must
    /// already be assigned, since there is no null check.
    /// </summary>
    private void Awake()
    {
        if (instance != null)    
        {
            // The method keeps running after this call, so the setup lines below also execute for
            // the duplicate.
            DestroyImmediate(this.gameObject);    
        }    
        else    
        {    
            instance = this;    
        }
        _cardAnimator = _playcardImage.GetComponent<Animator>();
        InitializeDeathIndex();
        // One unseen flag per character sprite; SaveFound later replaces the whole list.
        for (int i = 0; i < _charactersSpritesList.Count; i++) _charactersSeen.Add(false);

        for (int i = 0; i < _activeParties.Length; i++)
        {
            _activeParties[i] = false;
        }
        // Active colour is the first filler's colour at full alpha; inactive is its RGB at 70%,
        // e.g. (1, 0.5, 0.2) becomes (0.7, 0.35, 0.14).
        _partiesActiveColor = new Color(_paritesFiller[0].color.r,_paritesFiller[0].color.g,_paritesFiller[0].color.b,1);
        _partiesDeactiveColor = new Color(_partiesActiveColor.r * 0.7f,_partiesActiveColor.g * 0.7f,_partiesActiveColor.b * 0.7f,_partiesActiveColor.a);
        for (int i = 0; i < _paritesFiller.Length; i++)
        {
            _paritesFiller[i].color = _partiesDeactiveColor;
        }
    }

    /// <summary>
    /// Identity mapping, so before any death or load, death slot i shows death card i.
    /// </summary>
    private void InitializeDeathIndex()
    {
        for (int i = 0; i < 16; i++)
        {
            _deathIndex[i] = i;
        }
    }
    

    /// <summary>
    /// Restores the saved state, then draws and shows the first card. The bar fills, queue, seen
    /// sets and death permutation are taken from the save object as they are.
    /// </summary>
    public void SaveFound(PlayerData.DataCardManager dcm)
    {
        _stoneOfTruth = dcm.stoneOfTruth;
        // The save keeps only card ids; AssetBundleManager turns them back into card data in the
        // same order as the saved years.
        _inQueueCardsList = AssetBundleManager.instance.FindNumberTimeCardList(dcm.queueCardsID);
        _inQueueCardsYears = dcm.queueCardsYears;
        
        // StartCoroutine runs this coroutine up to its first yield immediately, so it writes _year
        // and _yearInPower before the next lines; those lines must stay after it to overwrite
        // them, and SetupGame rewrites the texts.
        StartCoroutine(UpdateYearsAnimation(dcm.year - _year, dcm.yearInPower));

        // The save holds GetYear() and GetYearInPower(), one more than the stored values.
        _year = dcm.year - 1;
        _yearInPower = dcm.yearInPower - 1;
        
        
        _numberShowedCards = dcm.numberShowedCards;
        _numberOfDeaths = dcm.numberOfDeaths;
        // The saved array object itself becomes the permutation, so later swaps in IsDead change
        // it in place.
        _deathIndex = dcm.deathIndex;
        _cardsSeenHashSet = dcm.cardsSeenHashSet;
        _charactersSeen = dcm.charactersSeen;
        _lastYearMapVisited = dcm.lastYearMapVisited;
        // Sends the full totals rather than increments, so the menu's counters match the loaded
        // sets.
        MenuManager.instance.NewCardSeen((ushort)_cardsSeenHashSet.Count);
        MenuManager.instance.NewCharacterSeen((byte)_charactersSeen.FindAll(seen => seen).Count);

        for (int i = 0; i < _paritesFiller.Length; i++)
        {
            _paritesFiller[i].fillAmount = dcm.partysValue[i];
        }

        // Iterates by the saved array's length, which must not exceed the number of inventory
        // slots.
        for (int i = 0; i < dcm.activeInventories.Length; i++)
        {
            _inventories[i].SetActive(dcm.activeInventories[i]);
        }
        
        
        //setup first card from file
        SetupGame();
        _isSetupped = true;
        _eye.gameObject.SetActive(false);
        //if background
        if (_showCardNumbers.id / 1000 == 0)
            StartCoroutine(BackAnimation());
        else
            StartCoroutine(RevealAnimation());
        //Show warflag after a second after save found
        StartCoroutine(WarFlagAfterSaveFound());
    }

    /// <summary>
    /// First run: same setup as a load, plus ten cards dealt into the deck and the opening
    /// animations.
    /// </summary>
    public void SaveNotFound()
    {
        SetupGame();
        _isSetupped = true;
        // Counts the first year as a map visit so the player is not prompted at once.
        _lastYearMapVisited = _year;
        //adding 10 character cards to deck
        StartCoroutine(AddNewCards(10));
        //if background
        if (_showCardNumbers.id / 1000 == 0)
            StartCoroutine(BeginningBackAnimation());
        else 
            StartCoroutine(BeginningRevealAnimation());
    }

    /// <summary>
    /// Shared by both start paths; draws a root card as the current card and shows the year
    /// counters.
    /// </summary>
    private void SetupGame()
    {
        mapButtonAnimatorYearChangedHash = Animator.StringToHash("LSYearChanged");
        _nextCardResult = AssetBundleManager.instance.GetNextRootCard();
        _showCardTexts = _nextCardResult.Item1;
        _showCardNumbers = _nextCardResult.Item2;
        // The circles are moved once here; eventStoneOfTruth is not guarded against being called
        // again.
        if (_stoneOfTruth)
        {
            eventStoneOfTruth();
        }
        
        _yearText.text = _year.ToString();
        _yearInPowerText.text = _yearInPower.ToString();
        MenuManager.instance.UpdateYear(_year);

        _eye.gameObject.SetActive(true);
        UIManager.instance.ShowMinigamesButton(true);
        _mapButton.SetTrigger(mapButtonAnimatorYearChangedHash);
        // Assist buttons stay suppressed until the tax step in AddToPartyWithDelay finishes.
        CardController.instance.SetAssistButtonsSuppressed(true);
        // Tax step: after one second, if the money bar is visible, it rises by 0.1 (a tenth of the
        // bar).
        StartCoroutine(AddToPartyWithDelay(3, 0.1f,true));
    }


    /// <summary>
    /// Handles a swipe: applies effects, checks for death, chooses the next card and starts the
    /// matching animation, which later shows that card. isRight selects the right answer's effects,
    /// events and follow-up.
    /// </summary>
    public void NextCard( bool isRight)
    {
        _isRight = isRight;
        Debug.Log("NextCard");
        // Snapshot taken before this swipe's effects run; BlackJackWithdrawingMoney returns it.
        _lastChangeToMoney = _paritesFiller[3].fillAmount;
        // In Avalon the bars are not changed: with the king just dead the swipe starts the entry
        // stage, otherwise DeathMenuController decides whether the swipe leads out.
        if (_isInAvalon)
        {
            if (_isKingDead)
            {
                StartCoroutine(AvalonLight(true));
            }
            else
            {
                if (DeathMenuController.instance.NextCard(isRight))
                {
                    StartCoroutine(AvalonLight(false));
                }
            }
        }
        else
        {
            if (_isRight)
            {
                // Effects are stored in hundredths of a bar, e.g. 20 becomes +0.2. The slider
                // coroutine changes no fill before its first wait, so IsDead below still sees the
                // bars as they were before this swipe.
                for (byte i = 0; i < 4; i++)
                {
                    if (_showCardNumbers.rightEffects[i] != 0)
                        StartCoroutine(PartySlidersAnimation(i,_showCardNumbers.rightEffects[i] / 100f));
                }
                EventHandler.instance.PlayEvent(_showCardNumbers.rightEventCard);
            }
            else
            {
                for (byte i = 0; i < 4; i++)
                {
                    if (_showCardNumbers.leftEffects[i] != 0)
                        StartCoroutine(PartySlidersAnimation(i,_showCardNumbers.leftEffects[i] / 100f));
                }
                EventHandler.instance.PlayEvent(_showCardNumbers.leftEventCard);
            }
        }
        
        // IsDead also swaps the death card texts in when it returns true, so it must run before
        // the next card is chosen.
        if (!_isInAvalon && _permissionToCheckDeath && IsDead(isRight))
        {
            //is true if the card is one of the death cards. sets the current card's animation to death card's animation

            if (_isTutorialRunning)
            {
                // A tutorial death only animates every bar back to 0.5; the game continues without
                // Avalon.
                ResetParties();
                DeathMenuController.instance.DeadInTutorial();
            }
            else
            {
                _isKingDead = true;
                _numberOfDeaths++;
                    
                DeathMenuController.instance.KingComesToAvalon();
                
                _backgroundImage.sprite = _deathBackground;
                for (int j = 0; j < 4; j++)
                {
                    _inventoryHolder[j].color = _deathColors[0];
                    _partyBackgrounds[j].color = _deathColors[0];
                    _partyBorder[j].color = _deathColors[0];
                    _paritesIcon[j].color = _deathColors[0];
                    _paritesFiller[j].color = Color.black;
                }
                for (int j = 0; j < 3; j++)
                {
                    _footerBarDesorations[j].color = _deathColors[0];
                }

                _barsImages[0].sprite = _deathFooterBar;
                _barsImages[1].sprite = _deathBarsSprite;
                _barsImages[2].sprite = _deathBarsSprite;
                _menuArrowCircle.enabled = true;
                
                // Instantiate makes a copy of the card data so that zeroing its effects below
                // leaves the original asset unchanged for later draws.
                _showCardNumbers = Instantiate(_showCardNumbers);
                for (int j = 0; j < 4; j++)
                {
                    _showCardNumbers.rightEffects[j] = 0;
                    _showCardNumbers.leftEffects[j] = 0;
                }
            }

        }
        else if(!_isInAvalon && !_isKingDead && !_isBlackJackOrTutorialRunning)
        {
            // Map event cards go first: a map-owned card either leads to its next card or, when
            // none, hands over to the main deck.
            if (MapEventsHandler.instance != null &&
                MapEventsHandler.instance.OwnsCard(_showCardNumbers))
            {
                if (MapEventsHandler.instance.TryGetNextCard(_showCardNumbers, _isRight, out CardTextData nextTexts, out CardNumberData nextNumbers))
                {
                    _showCardTexts = nextTexts;
                    _showCardNumbers = nextNumbers;
                }
                else
                    SelectFromMainCards();
            }
            else if (_isRight)
            {
                if (_showCardNumbers.RightNextCard != null)
                {
                    // A positive queue delay defers the follow-up, e.g. delay 3 in year 110 queues
                    // it for 113, and a main card is drawn now instead.
                    if (_showCardNumbers.RightInQueueCardYear > 0)
                    {
                        _inQueueCardsList.Add(_showCardNumbers.RightNextCard);
                        _inQueueCardsYears.Add(_showCardNumbers.RightInQueueCardYear + _year);
                        SelectFromMainCards();
                    }
                    else
                    {
                        // A delay of 0 or less shows the follow-up at once; it is not counted
                        // toward the year.
                        _nextCardResult = AssetBundleManager.instance.GetNextTimeCard(_showCardNumbers.RightNextCard);
                        _showCardTexts = _nextCardResult.Item1;
                        _showCardNumbers = _nextCardResult.Item2;
                    }
                }
                else
                    SelectFromMainCards();
            }
            else if (_showCardNumbers.LeftNextCard != null)
            {
                if (_showCardNumbers.LeftInQueueCardYear > 0)
                {
                    _inQueueCardsList.Add(_showCardNumbers.LeftNextCard);
                    _inQueueCardsYears.Add(_showCardNumbers.LeftInQueueCardYear + _year);
                    SelectFromMainCards();
                }
                else
                {
                    _nextCardResult = AssetBundleManager.instance.GetNextTimeCard(_showCardNumbers.LeftNextCard);
                    _showCardTexts = _nextCardResult.Item1;
                    _showCardNumbers = _nextCardResult.Item2;
                }
            }
            else
                SelectFromMainCards();
        }
        
        Debug.Log($"[ASSIST-DEBUG] NextCard: universal per-card disable at frame {Time.frameCount}, next card id={_showCardNumbers.id}");
        // Input stays off until the chosen animation's end turns it back on.
        CardController.instance.enabled = false;
        
        // Ids below 100 get the flip-from-back animation; any other card slides out left or right
        // before the reveal.
        if (_showCardNumbers.id < 100)
            StartCoroutine(BackAnimation());
        else if (_isRight)
            StartCoroutine(RightAnimation());
        else
            StartCoroutine(LeftAnimation());

    }

    /// <summary>
    /// Chooses the next counted card in this order: the first queued card whose year has come, a
    /// map pending start card (not during the tutorial), then a root card. Each draw that counts
    /// moves the year forward through ReadyForNextYear.
    /// </summary>
    private void SelectFromMainCards()
    {
        // Scans in list order, so of several due cards the earliest queued one wins; removing at i
        // is safe because the method returns right after.
        for (short i = 0; i < _inQueueCardsList.Count; i++)
        {
            if (_inQueueCardsYears[i] <= _year)
            {
                _nextCardResult = AssetBundleManager.instance.GetNextTimeCard(_inQueueCardsList[i]);
                _showCardTexts = _nextCardResult.Item1;
                _showCardNumbers = _nextCardResult.Item2;
                _inQueueCardsList.RemoveAt(i);
                _inQueueCardsYears.RemoveAt(i);
                _numberMainCardsThisYear++;
                ReadyForNextYear();
                //check if miss to visit map for three turns
                if (_lastYearMapVisited + 2 < _year)
                {
                    TutorialManager.instance.PlayerForgotToCheckMap();
                }
                return;
            }
        }
        
        if (!_isTutorialRunning && MapEventsHandler.instance != null &&
            MapEventsHandler.instance.TryTakePendingStartCard(out _showCardTexts, out _showCardNumbers))
        {
            _numberMainCardsThisYear++;
            ReadyForNextYear();
            return;
        }
        
        _nextCardResult = AssetBundleManager.instance.GetNextRootCard();
        _showCardTexts = _nextCardResult.Item1;
        _showCardNumbers = _nextCardResult.Item2;
        Debug.Log("_showCardNumbers: " + _showCardNumbers.id);
        // A root card that AssetBundleManager consumes here does not count as one of the year's
        // three cards.
        if (AssetBundleManager.instance.ConsumeNotYearCard(_showCardNumbers))
        {
            return;
        }
        _numberMainCardsThisYear++;
        ReadyForNextYear();
        

    }
    
    /// <summary>
    /// Returns true, and puts the death card and its sprite in place, when the swipe would push a
    /// bar to full or empty and the chosen side has no follow-up card. With a follow-up, the bar
    /// only starts shaking and the player is warned.
    /// </summary>
    private bool IsDead(bool isRight)
    {
        //Stop parties vibration when the party isn`t critical any more
        for (int i = 0; i < 4; i++)
        {
            if (_partiesVibrations[i] != null)
            {
                float numToAdd = isRight
                    ? _showCardNumbers.rightEffects[i]
                    : _showCardNumbers.leftEffects[i];
                float tempFillAmount = _paritesFiller[i].fillAmount + (numToAdd/100f);
                if (tempFillAmount >= 1f || tempFillAmount <= 0f)
                    continue;
                StopCoroutine(_partiesVibrations[i]);
                _partiesVibrations[i] = null;
                _partyBackgrounds[i].rectTransform.parent.parent.localRotation = Quaternion.identity;
            }
        }
        // Only the first party found in danger counts: parties are checked 0 to 3, top before
        // bottom.
        int index = IsInDanger(isRight);
        if (index != 0)
        {
            // The code becomes a death slot: party p at full gives slot 4p, at empty 4p + 2, so
            // index / 4 recovers the party.
            index--;//because it is 1-based
            if (isRight)
            {
                if (_showCardNumbers.RightNextCard != null)
                {
                    if (_partiesVibrations[index / 4] != null)
                        StopCoroutine(_partiesVibrations[index / 4]);
                    _partiesVibrations[index / 4] = StartCoroutine(ShakeAnimation(_partyBackgrounds[index / 4].rectTransform.parent.parent));
                    DeathMenuController.instance.DangerInNextCards();
                    return false;
                }
                // Example: party 1 full gives code 5, slot 4, so death card _deathIndex[4] is
                // shown and entries 4 and 5 swap, making the other variant next time.
                _showCardTexts = _deathCardArray[_deathIndex[index]];
                _deathSprite = _deathCardSpriteArray[_deathIndex[index]];
                int tempIndex = _deathIndex[index];
                _deathIndex[index] = _deathIndex[index + 1];
                _deathIndex[index + 1] = tempIndex;
                if (!_isTutorialRunning)
                {
                    _paritesSkeletonHead[index / 4].SetActive(true);
                }
                return true;
            }
            if (_showCardNumbers.LeftNextCard != null)
            {
                if (_partiesVibrations[index / 4] != null)
                    StopCoroutine(_partiesVibrations[index / 4]);
                _partiesVibrations[index / 4] = StartCoroutine(ShakeAnimation(_partyBackgrounds[index / 4].rectTransform.parent.parent));
                DeathMenuController.instance.DangerInNextCards();
                return false;
            }
            _showCardTexts = _deathCardArray[_deathIndex[index]];
            _deathSprite = _deathCardSpriteArray[_deathIndex[index]];
            
            int tempIndex2 = _deathIndex[index];
            _deathIndex[index] = _deathIndex[index + 1];
            _deathIndex[index + 1] = tempIndex2;
            if (!_isTutorialRunning)
            {
                _paritesSkeletonHead[index / 4].SetActive(true);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 when no bar is at risk, else a 1-based code: party i × 4 + 1 when its bar would
    /// reach 1 or more, i × 4 + 3 when it would reach 0 or less. Effects are in hundredths of a
    /// bar.
    /// </summary>
    private int IsInDanger(bool isRight)
    {
        for (int i = 0; i < 4; i++)
        {
            if (isRight)
            {
                if (_paritesFiller[i].fillAmount + _showCardNumbers.rightEffects[i]/100f >= 1)
                    return i * 4 + 1;//+1 because 0 has to be no danger
                if (_paritesFiller[i].fillAmount + _showCardNumbers.rightEffects[i]/100f <= 0f)
                    return i * 4 + 3;
            }
            else
            {
                if (_paritesFiller[i].fillAmount + _showCardNumbers.leftEffects[i]/100f >= 1)
                    return i * 4 + 1;//+1 because 0 has to be no danger
                if (_paritesFiller[i].fillAmount + _showCardNumbers.leftEffects[i]/100f <= 0f)
                    return i * 4 + 3;
            }
        }
        return 0;
    }

    /// <summary>
    /// Rocks the target between -angle and +angle degrees forever, one swing per duration; it ends
    /// only when stopped from outside. Unscaled time keeps it moving when the time scale is 0.
    /// </summary>
    IEnumerator ShakeAnimation(Transform target, float angle = 1f, float duration = 0.3f)
    {
        float t = 0f;
        bool goingRight = true;
        while (true)
        {
            float minAngle = goingRight ? -angle : angle;
            float maxAngle = goingRight ? angle : -angle;

            t += Time.unscaledDeltaTime;

            float lerp = t / duration;
            // At the end of a swing the clock restarts and the direction flips, so each swing
            // starts where the last one ended.
            if (lerp >= 1f)
            {
                lerp = 1f;
                t = 0f;
                goingRight = !goingRight;
            }

            // Smoothstep easing: slow at both ends of each swing, e.g. 0.5 stays 0.5 and 0.25
            // becomes 0.156.
            lerp = lerp * lerp * (3f - 2f * lerp);
            float currentAngle = Mathf.LerpUnclamped(minAngle, maxAngle, lerp);

            target.localRotation = Quaternion.Euler(0f, 0f, currentAngle);

            yield return null;
        }
    }

    /// <summary>
    /// Brings every bar back to the middle: at once when forced, otherwise by animating each by its
    /// distance from 0.5, e.g. 0.8 moves by -0.3.
    /// </summary>
    private void ResetParties(bool isItForce = false)
    {
        if (isItForce)
        {
            foreach (var party in _paritesFiller)
            {
                party.fillAmount = 0.5f;
            }
            return;
        }
        for (byte i = 0; i < 4; i++)
        {
            StartCoroutine(PartySlidersAnimation(i, -(_paritesFiller[i].fillAmount - 0.5f)));
        }
    }


    /// <summary>
    /// Slides the card out to the left and then reveals the next one; when _cancelRightLeft is set
    /// it only waits and clears the flag.
    /// </summary>
    private IEnumerator LeftAnimation()
    {
        if(!_cancelRightLeft)
        {
            _cardAnimator.enabled = true;
            _cardAnimator.SetTrigger("IsLeft");
            yield return new WaitForSeconds(0.2f);
            _cardAnimator.enabled = false;
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
            _cancelRightLeft = false;
        }
        StartCoroutine(RevealAnimation());
    }

    /// <summary>
    /// Same as LeftAnimation with the right-side trigger.
    /// </summary>
    private IEnumerator RightAnimation()
    {
        if(!_cancelRightLeft)
        {
            _cardAnimator.enabled = true;
            _cardAnimator.SetTrigger("IsRight");
            yield return new WaitForSeconds(0.2f);
            _cardAnimator.enabled = false;
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
            _cancelRightLeft = false;
        }
        StartCoroutine(RevealAnimation());
    }
    
    /// <summary>
    /// Fills the card first, then flips it from its back on the side of the last swipe, and after
    /// half a second gives input back unless a blocking flag is set.
    /// </summary>
    private IEnumerator BackAnimation()
    {
        SetupCard();
        _cardAnimator.enabled = true;
        if (_isRight)
            _cardAnimator.SetTrigger("IsBackRight");
        else
            _cardAnimator.SetTrigger("IsBackLeft");
        yield return new WaitForSeconds(0.5f);
        _cardAnimator.enabled = false;
        // A pending _isKingDeadDebug is used up here and input stays off for this one animation.
        if (_isKingDeadDebug)
            _isKingDeadDebug = false;
        else if(!_isBlackJackOrTutorialRunning && !_isMapOpen && !_isNewYear)
        {
            Debug.Log($"[ASSIST-DEBUG] BackAnimation: enabling CardController at frame {Time.frameCount}");
            CardController.instance.enabled = true;
        }
        else
            Debug.Log($"[ASSIST-DEBUG] BackAnimation: SKIPPED enabling CardController at frame {Time.frameCount} (isBlackJackOrTutorial={_isBlackJackOrTutorialRunning}, isMapOpen={_isMapOpen}, isNewYear={_isNewYear})");
    }
    
    /// <summary>
    /// Opening deal for a back card: after a short wait the card objects appear, flip, and then the
    /// beginning animation runs.
    /// </summary>
    private IEnumerator BeginningBackAnimation()
    {
        yield return new WaitForSeconds(0.5f);
        _backCard.SetActive(true);
        _playcardImage.gameObject.SetActive(true);
        SetupCard();
        _cardAnimator.enabled = true;

        _cardAnimator.SetTrigger("IsBackRight");

        yield return new WaitForSeconds(0.8f);
        Beginning();
        CardController.instance.IsBeginning();
        // Input is given back half a second later by this coroutine, under the same flags as the
        // other animations.
        StartCoroutine(BeginningDebugForMysteryProblem());
    }

    
    /// <summary>
    /// Fills the card and plays the card and question reveal, then gives input back after half a
    /// second unless a flag blocks it.
    /// </summary>
    IEnumerator RevealAnimation()
    {
        //if Kingdead in Avalon there isn't any reveal so that the sound and weather don't play repeatitevly
        if (_isKingDead && _isInAvalon)
        {
            _cardAnimator.GetComponent<Image>().enabled = false;
            _isKingDead = false;
            yield break;
        }
        SetupCard();
        _cardAnimator.enabled = true;
        _questionAnimator.enabled = true;
        _questionAnimator.SetTrigger("ShowQuestion");
        _cardAnimator.SetTrigger("IsReveal");
        
        yield return new WaitForSeconds(0.5f);
        
        _cardAnimator.enabled = false;
        _questionAnimator.enabled = false;
        if(_isKingDeadDebug)
            _isKingDeadDebug = false;
        else if(!_isBlackJackOrTutorialRunning && !_isMapOpen && !_isNewYear)
        {
            Debug.Log($"[ASSIST-DEBUG] RevealAnimation: enabling CardController at frame {Time.frameCount}");
            CardController.instance.enabled = true; 
        }
        else
            Debug.Log($"[ASSIST-DEBUG] RevealAnimation: SKIPPED enabling CardController at frame {Time.frameCount} (isBlackJackOrTutorial={_isBlackJackOrTutorialRunning}, isMapOpen={_isMapOpen}, isNewYear={_isNewYear})");

    }
    /// <summary>
    /// Opening path for a character card; it shows the card and hands over to the beginning
    /// animation without waiting.
    /// </summary>
    private IEnumerator BeginningRevealAnimation()
    {
        _backCard.SetActive(true);
        _playcardImage.gameObject.SetActive(true);
        SetupCard();
        _cardAnimator.enabled = true;
        _questionAnimator.enabled = true;
        _questionAnimator.SetTrigger("ShowQuestion");
        _questionAnimator.enabled = false;
        Beginning();
        CardController.instance.IsBeginning();
        StartCoroutine(BeginningDebugForMysteryProblem());
        yield return null;

    }

    /// <summary>
    /// Starts the beginning animation; IsNotBeginningCardAnimator is what turns the animator off
    /// again.
    /// </summary>
    public void Beginning()
    {
        _cardAnimator.enabled = true;
        _cardAnimator.SetTrigger("IsBeginning");
    }

    /// <summary>
    /// Does nothing when the animator is already off, so CardController is told only once per
    /// beginning.
    /// </summary>
    public void IsNotBeginningCardAnimator()
    {
        if (_cardAnimator.enabled)
        {
            _cardAnimator.enabled = false;
            CardController.instance.NotBeginning();
        }
    }

    /// <summary>
    /// Draws _showCardTexts and _showCardNumbers onto the card and refreshes the effect circles.
    /// With the king dead it draws the death card and marks play as being in Avalon.
    /// </summary>
    private void SetupCard()
    {
        //check if it is duo card to actived the accessories
        if (_shouldTurnOnAccessories)
        {
            _shouldTurnOnAccessories = false;
            _cardsAccessoryTransforms[0].gameObject.SetActive(true);
            _cardsAccessoryTransforms[1].gameObject.SetActive(true);
        }
        _rightAnswerText.text = _showCardTexts.rightAnswer;
        _leftAnswerText.text = _showCardTexts.leftAnswer;
        
        if (_isKingDead)
        {
            _question.text = _showCardTexts.question;
            TextMeshProSizeController.instance.UpdateTMProWidth();
            _playcardImage.sprite = _deathSprite;
            _isInAvalon = true;
            _backcardText.gameObject.SetActive(false);
        }
        
        else
        {
            //seen card save
            if (!_cardsSeenHashSet.Contains(_showCardNumbers.id))
            {
                _cardsSeenHashSet.Add(_showCardNumbers.id);
                MenuManager.instance.NewCardSeen(1);
            }
            if (_showCardNumbers.id / 1000 == 0)
            {
                _backcardText.gameObject.SetActive(true);
                _backcardText.text = _showCardTexts.question;
            }
            else
            {
                // Character index is id / 2000 - 4, e.g. id 12005 gives 6 - 4 = sprite and name 2
                // and seen flag 1. Indices past the list use entry 1.
                if (_charactersSpritesList.Count > _showCardNumbers.id / 2000 - 4)
                {
                    _playcardImage.sprite = _charactersSpritesList[_showCardNumbers.id / 2000 - 4];
                    _characterNameText.text = _characterNamesList[_showCardNumbers.id / 2000 - 4];
                    if (!_charactersSeen[_showCardNumbers.id / 2000 - 5])
                    {
                        _charactersSeen[_showCardNumbers.id / 2000 - 5] = true;
                        MenuManager.instance.NewCharacterSeen(1);
                    }
                }
                else
                {
                    _playcardImage.sprite = _charactersSpritesList[1];
                    _characterNameText.text = _characterNamesList[1];
                }

                _question.text = _showCardTexts.question;
                TextMeshProSizeController.instance.UpdateTMProWidth();
                _backcardText.gameObject.SetActive(false);
            }
        }
        
        // The hourglass branch runs when an event asked for it, or on the year's second counted
        // card when neither side has a follow-up.
        if (_activeHourGlassByEvent || (_numberMainCardsThisYear == 2 && _showCardNumbers.LeftNextCard == null &&
                                        _showCardNumbers.RightNextCard == null))
        {
            _hourglass.enabled = true;
            _hourglass.gameObject.SetActive(false);
            _activeHourGlassByEvent = false;
        }
        else
        {
            _hourglass.enabled = false;
        }
        
        SetPartiesCircle();

    }

    public void SetBackCardSprite()
    {
        _playcardImage.sprite = _charactersSpritesList[0];
    }

    /// <summary>
    /// Shows, for each party and answer side, how strong the effect is: nothing for 0, a base
    /// circle under 15 in size, and base plus strong circle from 15 up, e.g. a right effect of -20
    /// on party 2 lights circles 2 and 6. Circles are laid out right base 0 to 3, right strong 4 to
    /// 7, left base 8 to 11, left strong 12 to 15.
    /// </summary>
    private void SetPartiesCircle()
    {
        bool[] partiesHaveValue = new bool[8];
        
        for (byte i = 0; i < 4; i++)//index is the partyindex
        {
            short value = _showCardNumbers.rightEffects[i];
            if (value < 0)
            {
                if (value <= -15)
                {
                    partiesHaveValue[i] = true;
                    _partiesCircle[i].SetActive(true);
                    //80 faze
                    _partiesCircle[i + 4].SetActive(true);
                    _affectedParties[i] = true;
                    // With stone of truth the exact number is shown too; numbers use slots 0 to 3
                    // for the right side and 8 to 11 for the left.
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i].gameObject.SetActive(true);
                        _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString();
                    }
                }
                else//must be three fase arrows
                {
                    partiesHaveValue[i] = true;
                    _partiesCircle[i].SetActive(true);
                    //80 faze
                    _partiesCircle[i + 4].SetActive(false);
                    _affectedParties[i] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i].gameObject.SetActive(true);
                        _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString(); 
                    }
                }
            }
            else
            {
                if (value < 15)
                {
                    if (value == 0)
                    {
                        partiesHaveValue[i] = false;
                        _partiesCircle[i].SetActive(false);
                        _partiesCircle[i + 4].SetActive(false);
                        _partiesNum[i].gameObject.SetActive(false);
                        _affectedParties[i] = false;
                    }
                    else//must be three fase arrows
                    {
                        partiesHaveValue[i] = true;
                        _partiesCircle[i].SetActive(true);
                        //80 faze
                        _partiesCircle[i + 4].SetActive(false);
                        _affectedParties[i] = true;
                        if (_stoneOfTruth)
                        {
                            _partiesNum[i].gameObject.SetActive(true);
                            _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString();
                        }
                    }
                }
                else
                {
                    partiesHaveValue[i] = true;
                    _partiesCircle[i].SetActive(true);
                    //80 faze
                    _partiesCircle[i + 4].SetActive(true);
                    _affectedParties[i] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i].gameObject.SetActive(true);
                        _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString(); 
                    }
                }

            }

            value = _showCardNumbers.leftEffects[i];
            if (value < 0)
            {
                if (value <= -15)
                {
                    partiesHaveValue[i + 4] = true;
                    _partiesCircle[i + 8].SetActive(true);//half
                    //80 faze
                    _partiesCircle[i + 12].SetActive(true);
                    _affectedParties[i + 4] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i + 8].gameObject.SetActive(true);
                        _partiesNum[i + 8].text = _showCardNumbers.leftEffects[i].ToString();
                    }
                }
                else//must be three fase arrows
                {
                    partiesHaveValue[i + 4] = true;
                    _partiesCircle[i + 8].SetActive(true);//half
                    //80 faze
                    _partiesCircle[i + 12].SetActive(false);
                    _affectedParties[i + 4] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i + 8].gameObject.SetActive(true);
                        _partiesNum[i + 8].text = _showCardNumbers.leftEffects[i].ToString();
                    }
                }
            }
            else
            {
                if (value < 15)
                {
                    if (value == 0)
                    {
                        partiesHaveValue[i + 4] = false;
                        _partiesCircle[i + 8].SetActive(false);
                        _partiesCircle[i + 12].SetActive(false);
                        _partiesNum[i + 8].gameObject.SetActive(false);
                        _affectedParties[i + 4] = false;
                    }
                    else//must be three fase arrows
                    {
                        partiesHaveValue[i + 4] = true;
                        _partiesCircle[i + 8].SetActive(true);//half
                        //80 faze
                        _partiesCircle[i + 12].SetActive(false);
                        _affectedParties[i + 4] = true;
                        if (_stoneOfTruth)
                        {
                            _partiesNum[i + 8].gameObject.SetActive(true);
                            _partiesNum[i + 8].text = _showCardNumbers.leftEffects[i].ToString();
                        }
                    }
                }
                else
                {
                    partiesHaveValue[i + 4] = true;
                    _partiesCircle[i + 8].SetActive(true);//half
                    //80 faze
                    _partiesCircle[i + 12].SetActive(true);
                    _affectedParties[i + 4] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i + 8].gameObject.SetActive(true);
                        _partiesNum[i + 8].text = _showCardNumbers.leftEffects[i].ToString();
                    }
                }
            }
        }
        // The same eight flags, right then left, go to CardController.
        CardController.instance.IsPartiesHaveValue = partiesHaveValue;
    }
    
    /// <summary>
    /// Fisher-Yates shuffle in place: each position from the end swaps with a random position at or
    /// before it. A new Random is created on each call.
    /// </summary>
    private void ShuffleCards(ref List<CardTextData> list)
    {
        System.Random rnd = new System.Random();
        int n = list.Count;

        while (n > 1)
        {
            n--;
            int k = rnd.Next(n + 1);
            (list[k], list[n]) = (list[n], list[k]);
        }
    }

    
    /// <summary>
    /// Starts a new year once three counted cards have been drawn this year.
    /// </summary>
    private void ReadyForNextYear()
    {
        if (_numberMainCardsThisYear >= 3)
        {
            _isNewYear = true;
            Debug.Log($"[ASSIST-DEBUG] ReadyForNextYear: _isNewYear=true, starting tax sequence at frame {Time.frameCount}");
            CardController.instance.SetAssistButtonsSuppressed(true);
            MenuManager.instance.UpdateLongestYearInPower(_yearInPower + 1);
            MenuManager.instance.UpdateYear(_year + 1);
            // StartCoroutine runs the year update up to its first yield right away, so _year is
            // already the new year when WarsManager receives it on the next line.
            StartCoroutine(UpdateYearsAnimation(_year + 1, _yearInPower + 1));
            WarsManager.instance.HandleYearEvents(_year);
            StartCoroutine(AddToPartyWithDelay(3, 0.1f, true));
            _numberMainCardsThisYear = 0;
            _mapButton.SetTrigger(mapButtonAnimatorYearChangedHash);
            _warFlagAnimator.gameObject.SetActive(true);
            
            //save the data
            GameManager.instance.SaveTheGame();
            
        }
    }

    public float GetArmyValue()
    {
        return _paritesFiller[2].fillAmount;
    }

    /// <summary>
    /// After a one-second wait, adds amount to a bar. As a tax it also runs the tax text, waits for
    /// the bar to fill, and ends the new-year block by giving input back.
    /// </summary>
    private IEnumerator AddToPartyWithDelay(byte partySliderIndex, float amount,bool isTaxes)
    {
        yield return new WaitForSeconds(1f);

        if (isTaxes)
        {
            // A money bar whose background alpha is under 0.9 (faded out, as in Avalon) is not
            // taxed; the new-year block ends at once.
            if (_partyBackgrounds[3].color.a < 0.9f)
            {
                //go up
                _isNewYear = false;
                CardController.instance.SetAssistButtonsSuppressed(false);
                // Input comes back only without a tutorial or before tutorial state 23.
                if (TutorialManager.instance == null || TutorialManager.instance.NextTutorialState <= 22)
                    CardController.instance.enabled = true;
                yield break;
            }
            _taxesTextGameObject.SetTrigger("Tax");
            yield return new WaitForSeconds(0.5f);
            CardController.instance.PartyGoUp(3);
            StartCoroutine(PartySlidersAnimation(partySliderIndex,amount));
            yield return new WaitForSeconds(1f);
            _taxesTextGameObject.SetTrigger("Tax");
            _isNewYear = false;
            CardController.instance.SetAssistButtonsSuppressed(false);
            if(!_isTutorialRunning)
            CardController.instance.enabled = true;
        }
        else
        {
            StartCoroutine(PartySlidersAnimation(partySliderIndex,amount));
        }
    }

    public void AddToParty(byte partySliderIndex, float amount)
    {
        
        StartCoroutine(PartySlidersAnimation(partySliderIndex, amount));
    }

    /// <summary>
    /// Animates a bar by value over about 0.7 seconds: tint, ten fill steps, tint back. The change
    /// is clamped so the fill stays in 0..1, e.g. fill 0.95 with +0.2 rises only 0.05.
    /// </summary>
    public IEnumerator PartySlidersAnimation(byte partySliderIndex,float value)
    {
        
        var backgroundColorStep = _partyBackgrounds[partySliderIndex].color;
        Color fillerColorStep;
        if (value > 0)
        {
            fillerColorStep = _partiesActiveColor - Color.green;
            backgroundColorStep -= Color.green;
            value = Mathf.Min(1 - _paritesFiller[partySliderIndex].fillAmount, value);
        }
        else
        {
            fillerColorStep = _partiesActiveColor - Color.red;
            backgroundColorStep -= Color.red;
            value = Mathf.Max(-_paritesFiller[partySliderIndex].fillAmount, value);
        }

        // The filler moves toward pure green or red in two halves, so a filler starting at the
        // active colour ends on it exactly; the background moves a sixth of the way, and alpha is
        // left alone.
        fillerColorStep /= 2f;
        backgroundColorStep /= 12;
        fillerColorStep = new Color(fillerColorStep.r, fillerColorStep.g, fillerColorStep.b, 0);
        backgroundColorStep = new Color(backgroundColorStep.r, backgroundColorStep.g, backgroundColorStep.b, 0);
        for (short i = 0; i < 2; i++)
        {
            _paritesFiller[partySliderIndex].color -= fillerColorStep;
            _partyBackgrounds[partySliderIndex].color -= backgroundColorStep;

            yield return new WaitForSeconds(0.05f);
        }

        // Ten equal steps 0.05 seconds apart, e.g. +0.2 adds 0.02 each step.
        value /= 10;
        for(short i = 0;i< 10;i++)
        {
            _paritesFiller[partySliderIndex].fillAmount += value;
            
            yield return new WaitForSeconds(0.05f);
        }
        CardController.instance.PartiesGoDown();
        // The filler returns halfway twice toward the inactive colour and is then snapped to it;
        // the background gets back exactly what it lost.
        fillerColorStep = _partiesDeactiveColor - _paritesFiller[partySliderIndex].color;
        fillerColorStep /= 2f;
        for (short i = 0; i < 2; i++)
        {
            _paritesFiller[partySliderIndex].color += fillerColorStep;
            _partyBackgrounds[partySliderIndex].color += backgroundColorStep;

            yield return new WaitForSeconds(0.05f);
        }
        _paritesFiller[partySliderIndex].color = _partiesDeactiveColor;
    }


    public void ShowAchievementBanner(string achievementString)
    {
       
    }
    
    IEnumerator WaitAndTurnOff(GameObject target, float delay)
    {
        yield return new WaitForSeconds(delay);
        target.SetActive(false);
    }
    
    
    /// <summary>
    /// Flips CardController on or off from whatever state it is in.
    /// </summary>
    public void TriggerCardController()
    {
        Debug.Log($"[ASSIST-DEBUG] TriggerCardController called at frame {Time.frameCount} (no confirmed caller found in code - if this ever logs, that assumption was wrong)");
        if (CardController.instance.enabled)
        {
            CardController.instance.enabled = false;
        }
        else
        {
            CardController.instance.enabled = true;
        }
    }

    /// <summary>
    /// New array in party order 0 to 3, as stored in the save and restored by SaveFound.
    /// </summary>
    public float[] GetPartysValue()
    {
        return new[]
        {
            _paritesFiller[0].fillAmount,
            _paritesFiller[1].fillAmount,
            _paritesFiller[2].fillAmount,
            _paritesFiller[3].fillAmount
        };
    }

    public void CorrectLanguage()
    {
        // Looks up the same card again, in the current language, and redraws it. Only a card drawn
        // from the deck is; a mini-game, map or death card keeps its texts until the next card.
        if (!ReferenceEquals(_showCardTexts, _nextCardResult.Item1))
            return;
        // The lookup also replaces _nextCardResult, so the reference check still matches on the
        // next language change.
        _nextCardResult = AssetBundleManager.instance.FindTheCard(_showCardNumbers);
        _showCardTexts = _nextCardResult.Item1;
        _showCardNumbers = _nextCardResult.Item2;
        SetupCard();
    }
    
    
    /// <summary>
    /// Replaces every effect circle's sprite with the arrow and moves its anchors 0.06 to the left;
    /// each call moves them again.
    /// </summary>
    public void eventStoneOfTruth()
    {
        foreach (GameObject circle in _partiesCircle)
        {
            circle.GetComponent<Image>().sprite = _arrow;
            RectTransform circleRect = circle.GetComponent<RectTransform>();
            circleRect.anchorMin -= new Vector2(0.06f, 0);
            circleRect.anchorMax -= new Vector2(0.06f, 0);
        }
    }

    /// <summary>
    /// Array must cover indices 0 to 15, as _deathIndex can point at any of them.
    /// </summary>
    public void SetDeathList(CardTextData[] deathCardArray)
    {
        _deathCardArray = deathCardArray;
    }


    public void ShowPartiesSlider(byte partySliderIndex, bool isShow)
    {
        StartCoroutine(ShowPartiesSliderAnimation(partySliderIndex, isShow));
    }

    /// <summary>
    /// Fades a party's four images in or out in ten steps of 0.1 alpha about 0.0125 seconds apart.
    /// Showing activates the group and starts from alpha 0; hiding starts from alpha 1 and
    /// deactivates the group at the end.
    /// </summary>
    private IEnumerator ShowPartiesSliderAnimation(byte partySliderIndex, bool isShow)
    {
        Color fadeStep;
        if (isShow)
        {
            _partyBackgrounds[partySliderIndex].transform.parent.gameObject.SetActive(true);
            fadeStep = new Color(0,0,0,0.1f);
            _paritesFiller[partySliderIndex].color -= new Color(0, 0, 0, _paritesFiller[partySliderIndex].color.a);
            _partyBackgrounds[partySliderIndex].color -= new Color(0, 0, 0, _partyBackgrounds[partySliderIndex].color.a);
            _paritesIcon[partySliderIndex].color -= new Color(0, 0, 0, _paritesIcon[partySliderIndex].color.a);
            _partyBorder[partySliderIndex].color -= new Color(0, 0, 0, _partyBorder[partySliderIndex].color.a);
        }
        else
        {
            fadeStep = new Color(0,0,0,-0.1f);
            // Subtracting alpha minus 1 sets alpha to exactly 1, whatever it was.
            _paritesFiller[partySliderIndex].color -= new Color(0, 0, 0, _paritesFiller[partySliderIndex].color.a - 1);
            _partyBackgrounds[partySliderIndex].color -= new Color(0, 0, 0, _partyBackgrounds[partySliderIndex].color.a - 1);
            _paritesIcon[partySliderIndex].color -= new Color(0, 0, 0, _paritesIcon[partySliderIndex].color.a - 1);
            _partyBorder[partySliderIndex].color -= new Color(0, 0, 0, _partyBorder[partySliderIndex].color.a - 1);
        }

        for (int i = 0; i < 10; i++)
        {
            _paritesFiller[partySliderIndex].color += fadeStep;
            _partyBackgrounds[partySliderIndex].color += fadeStep;
            _paritesIcon[partySliderIndex].color += fadeStep;
            _partyBorder[partySliderIndex].color += fadeStep;
            yield return new WaitForSeconds(0.0125f);
        }

        if(!isShow)
            _partyBackgrounds[partySliderIndex].transform.parent.gameObject.SetActive(false);
    }

    public Sprite GetCharacter(int characterIndex)
    {
        return _charactersSpritesList[characterIndex];
    }

    /// <summary>
    /// Sets up a blackjack card from loose strings; nothing is drawn until SetupCard runs, e.g.
    /// through CallSetupCardAndRevealAnimation. The new text object also stops CorrectLanguage from
    /// redrawing this card.
    /// </summary>
    public void SetupForBlackjack(string question, string right, string left, CardNumberData cardNumberBlackjack)
    {
        _showCardTexts = ScriptableObject.CreateInstance<CardTextData>();
        _showCardTexts.question = question;
        _showCardTexts.rightAnswer = right;
        _showCardTexts.leftAnswer = left;
        _showCardNumbers = cardNumberBlackjack;
    }
    public void SetupForBlackjack(CardTextData cardTextData, CardNumberData cardNumberBlackjack)
    {
        _showCardTexts = cardTextData;
        _showCardNumbers = cardNumberBlackjack;
    }

    /// <summary>
    /// Same as the string overload, and also animates the money bar by moneyWins.
    /// </summary>
    public void SetupForBlackjack(string question, string right, string left, CardNumberData cardNumberBlackjack, float moneyWins)
    {
        StartCoroutine(PartySlidersAnimation(3, moneyWins));
        _showCardTexts = ScriptableObject.CreateInstance<CardTextData>();
        _showCardTexts.question = question;
        _showCardTexts.rightAnswer = right;
        _showCardTexts.leftAnswer = left;
        _showCardNumbers = cardNumberBlackjack;
    }

    public void SetBlackJackOrTutorialStatus(bool isRunning)
    {
        _isBlackJackOrTutorialRunning = isRunning;
        CardController.instance.SetAssistButtonsSuppressed(isRunning);
    }

    /// <summary>
    /// Queues the current card for the year given by its right-side queue delay, like a deferred
    /// right follow-up.
    /// </summary>
    public void SetBlackJackQueueCard()//add blackjack card to queue
    {
        _inQueueCardsList.Add(_showCardNumbers);
        _inQueueCardsYears.Add(_showCardNumbers.RightInQueueCardYear + _year);
    }
    
    public void PlayBlackJack()
    {
    }

    /// <summary>
    /// An open map blocks the animations from giving input back; MagicItemsAnimation also uses it
    /// as that lock.
    /// </summary>
    public void MapStatus(bool isOpen)
    {
        _isMapOpen = isOpen;
    }

    public void WriteInQuestion(string text)
    {
        _question.text = text;
        TextMeshProSizeController.instance.UpdateTMProWidth();
    }

    /// <summary>
    /// Gives input back after the opening animations, unless blackjack or tutorial, map or new year
    /// blocks it.
    /// </summary>
    private IEnumerator BeginningDebugForMysteryProblem()
    {
        yield return new WaitForSeconds(0.5f);
        if(!_isBlackJackOrTutorialRunning && !_isMapOpen && !_isNewYear)
        {
            Debug.Log($"[ASSIST-DEBUG] BeginningDebugForMysteryProblem: enabling CardController at frame {Time.frameCount}");
            CardController.instance.enabled = true;
        }
        else
            Debug.Log($"[ASSIST-DEBUG] BeginningDebugForMysteryProblem: SKIPPED enabling CardController at frame {Time.frameCount} (isBlackJackOrTutorial={_isBlackJackOrTutorialRunning}, isMapOpen={_isMapOpen}, isNewYear={_isNewYear})");
    }

    private IEnumerator TurnMapOffWithDelay()
    {
        // Waits one frame before hiding the map.
        yield return 0f;
        _map.SetActive(false);
    }

    /// <summary>
    /// Clones every effect circle under the same parent and runs a chasing pattern over clones 0 to
    /// 7: each step shows one, enlarges the one before, shrinks the one before that and hides the
    /// oldest, every 0.2 seconds.
    /// </summary>
    public IEnumerator EffectGlitch()
    {
        List<GameObject> circleClones = new List<GameObject>();
        foreach (var circle in _partiesCircle)//save the previous values
        {
            circleClones.Add(Instantiate(circle,circle.transform.parent));
        }

        foreach (var circleClone in circleClones)
        {
            circleClone.SetActive(false);
        }
        // Starting at 4 keeps j - 3 at 1 or more, so the modulo never goes negative.
        for (int j = 4; j < 100000; j++)
        {
            
            circleClones[j % 4].SetActive(true);
            circleClones[j % 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            circleClones[(j - 1) % 4].transform.localScale = new Vector3(0.6f,0.6f,0.6f);
            circleClones[(j - 2) % 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            circleClones[(j - 3) % 4].SetActive(false);
            circleClones[(j) % 4 + 4].SetActive(true);
            circleClones[(j) % 4 + 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            circleClones[(j - 1) % 4 + 4].transform.localScale = new Vector3(0.6f,0.6f,0.6f);
            circleClones[(j - 2) % 4 + 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            circleClones[(j - 3) % 4 + 4].SetActive(false);
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Switches off only the background image of each party; the fillers, icons and borders stay as
    /// they were.
    /// </summary>
    public void HideParties(byte exceptPartyIndex = 4)
    {
        for (int i = 0; i < 4; i++)
        {
           _partyBackgrounds[i].enabled = false; 
        }

        // Passing 4 (the default) or more hides all backgrounds. A party index re-enables that one.
        if (exceptPartyIndex < 4)
        {
            _partyBackgrounds[exceptPartyIndex].enabled = true;
        }
    }

    

    /// <summary>
    /// Deals cards into the deck every 0.15 seconds, reusing the first five slots in turn. With ten
    /// cards a slot restarts 0.75 seconds after its last start, just after its 0.7-second move
    /// ends.
    /// </summary>
    public IEnumerator AddNewCards(int numberOfNewCards)
    {
        // The offset is measured from the first slot and applied to every card, whichever slot it
        // uses.
        Vector3 deltaMove = new Vector3(_newCardsAddingToDeck[0].rect.position.x * -2.2f, 
            _newCardsAddingToDeck[0].rect.height * -0.25f,0);
        Vector3 deltaAngle =  new Vector3(0,0,8);
        for (int i = 0; i < numberOfNewCards; i++)
        {
            StartCoroutine(AddANewCardAnimation(i%5, deltaMove, deltaAngle));
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Moves a slot's card back by the offset and rotation, shows it on top, and eases it into
    /// place over 0.7 seconds.
    /// </summary>
    private IEnumerator AddANewCardAnimation(int index, Vector3 deltaMove, Vector3 deltaAngle)
    {
        var card = _newCardsAddingToDeck[index].transform;
        _newCardAdding.Add(index);
        card.SetSiblingIndex(5);
        card.position -= deltaMove;
        card.eulerAngles -= deltaAngle;
        card.gameObject.SetActive(true);
        Vector3 startPos = card.position;
        Vector3 startRot = card.eulerAngles;
        Vector3 targetPos = startPos + deltaMove;
        Vector3 targetRot = startRot + deltaAngle;
        float duration = 0.7f;
        float t = 0;

        while (t < duration)
        {
            float progress = t / duration;
            // Quartic ease-out: half the time gives 1 - 0.5^4 = 0.9375 of the distance.
            float smoothProgress = 1f - Mathf.Pow(1f - progress, 4f);

            card.position = Vector3.Lerp(startPos, targetPos, smoothProgress);
            card.eulerAngles = Vector3.Lerp(startRot, targetRot, smoothProgress);

            t += Time.deltaTime;
            yield return null;
        }
        card.position = targetPos;
        card.eulerAngles = targetRot;
        // Clearing the slot lets NudgeNewCard act on it again.
        _newCardAdding.Remove(index);
    }

    // A card already in the deck makes its "already in the deck" move: a quick slide
    // to the left and a back-and-forth sway. Entirely visual.
    public void NudgeNewCard(int index = 0)
    {
        if (index < 0 || index >= _newCardsAddingToDeck.Count)
            return;
        // The card is still being added (its entrance animation has not finished),
        // so this call does nothing.
        if (_newCardAdding.Contains(index))
            return;
        // A nudge already running is not restarted.
        if (_newCardNudges.TryGetValue(index, out Coroutine running) && running != null)
            return;
        _newCardNudges[index] = StartCoroutine(NudgeNewCardRoutine(index));
    }

    private IEnumerator NudgeNewCardRoutine(int index)
    {
        // A missing or zero-width parent would make the anchor conversion meaningless, so the
        // nudge ends at once.
        RectTransform card = _newCardsAddingToDeck[index];
        RectTransform parent = card.parent as RectTransform;
        if (parent == null || parent.rect.width <= 0f)
        {
            _newCardNudges[index] = null;
            yield break;
        }

        // Anchor space is normalized (parent width = 1), so the slide distance is
        // converted from the card's width to anchor units and offset from the
        // card's current anchors.
        Vector2 baseMin = card.anchorMin;
        Vector2 baseMax = card.anchorMax;
        Vector3 baseEuler = card.localEulerAngles;
        // Example: card width 200, ratio 0.12, parent width 1000 gives 0.024 anchor units of
        // slide.
        float outAnchor = card.rect.width * _newCardNudgeOutWidthRatio / parent.rect.width;
        float t = 0f;

        while (t < _newCardNudgeDuration)
        {
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / _newCardNudgeDuration);
            // One swell out and back, started and ended at rest.
            float bulge = Mathf.Sin(Mathf.PI * progress);
            Vector2 shift = new Vector2(-outAnchor * bulge, 0f);
            card.anchorMin = baseMin + shift;
            card.anchorMax = baseMax + shift;
            // The sway decays as the slide comes back in.
            float sway = _newCardNudgeRotation * bulge * Mathf.Sin(2f * Mathf.PI * _newCardNudgeSways * progress);
            card.localEulerAngles = new Vector3(baseEuler.x, baseEuler.y, baseEuler.z + sway);
            yield return null;
        }

        // The exact starting anchors and rotation are put back so repeated nudges do not drift.
        card.anchorMin = baseMin;
        card.anchorMax = baseMax;
        card.localEulerAngles = baseEuler;
        _newCardNudges[index] = null;
    }
    
    public void ShowCardAccessoriesOnNextCard()
    {
        _shouldTurnOnAccessories = true;
    }
    public void SetCardAccessoriesVisible(bool visible)
    {
        _cardsAccessoryTransforms[0].gameObject.SetActive(visible);
        _cardsAccessoryTransforms[1].gameObject.SetActive(visible);
    }
    public void PlayMagicItemAnimation(string animatorTrigger, int inventoryIndex)
    {
        StartCoroutine(MagicItemsAnimation(animatorTrigger,inventoryIndex));
    }
    
    /// <summary>
    /// Plays a magic item animation on the card, then flies the item into an inventory slot and
    /// gives input back. Input is locked and the map flag set throughout, so no other animation
    /// ending in between turns input back on.
    /// </summary>
    private IEnumerator MagicItemsAnimation(string animatorTrigger, int inventoryIndex)
    {
        CardController.instance.SetInputLocked(true);
        MapStatus(true);
        _cardCanvas.sortingOrder = 6;

        yield return new WaitForSeconds(1f);
        _cardAnimator.enabled = true;
        AudioManager.instance.PlaySFX(_audioClips[0]);
        _cardAnimator.SetTrigger(animatorTrigger);
        yield return new WaitForSeconds(6.1f);
        _cardAnimator.enabled = false;
        // The item flies over to its inventory slot; the slot lights up when it arrives.
        float flightElapsed = 0f;
        Vector2 flightStartPosition = _cardsAccessoryTransforms[0].position;
        Vector2 flightStartScale = _cardsAccessoryTransforms[0].localScale;
        // End scale makes the item as wide as the slot, e.g. a 100-wide slot and a 400-wide item
        // give 0.25.
        Vector2 flightEndScale = Vector2.one *
                                 (_inventories[inventoryIndex].GetComponent<RectTransform>().rect.width /
                                  _cardsAccessoryTransforms[0].GetComponent<RectTransform>().rect.width);
        // The lerp factor reaches 1 after 0.2 seconds; Vector2.Lerp clamps it, so the item sits on
        // the slot for the remaining 0.3 seconds.
        while (flightElapsed < 0.5f)
        {
            flightElapsed += Time.deltaTime;
            _cardsAccessoryTransforms[0].position = Vector2.Lerp(flightStartPosition,
                _inventories[inventoryIndex].transform.position, flightElapsed / 0.2f);
            _cardsAccessoryTransforms[0].localScale = Vector2.Lerp(flightStartScale, flightEndScale,
                flightElapsed / 0.2f);
            yield return null;
        }
        _cardsAccessoryTransforms[0].position = _inventories[inventoryIndex].transform.position;
        _cardsAccessoryTransforms[0].localScale = flightEndScale;
        MapStatus(false);
        _inventories[inventoryIndex].SetActive(true);
        _cardsAccessoryTransforms[0].gameObject.SetActive(false);
        _cardsAccessoryTransforms[1].gameObject.SetActive(false);
        _isLightOn = true;
        _cardCanvas.sortingOrder = 1;
        CardController.instance.SetInputLocked(false);
        Debug.Log($"[ASSIST-DEBUG] Excalibur flow: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }

    /// <summary>
    /// SetupCard runs here and again in the reveal that follows the left slide.
    /// </summary>
    public void CallSetupCardAndRevealAnimation()
    {
        SetupCard();
        StartCoroutine(LeftAnimation());
    }

    public CardNumberData CurrentCardNumbers => _showCardNumbers;

    /// <summary>
    /// Ids in queue order, matching InQueueCardsYears entry by entry for saving.
    /// </summary>
    public List<int> GetInQueueCardsID()
    {
        List<int> inQueueCardsIds = new List<int>();
        for (int i = 0; i < _inQueueCardsList.Count; i++)
        {
            inQueueCardsIds.Add(_inQueueCardsList[i].id);
        }
        return inQueueCardsIds;
    }

    /// <summary>
    /// Previews an effect on a bar. Raising moves the bar up (fill 0.5 with +0.2 goes to 0.7) and
    /// keeps the old level on the overlay; lowering leaves the bar and puts the overlay at the
    /// lower level.
    /// </summary>
    public void AuxiliarySlider(byte index, float value)
    {
        _auxiliaryParty[index].gameObject.SetActive(true);
        if (value > 0)
        {
            _auxiliaryParty[index].fillAmount = _paritesFiller[index].fillAmount;
            _paritesFiller[index].fillAmount += value;
            _paritesFiller[index].color = Color.green;
            _auxiliaryGreen[index] = true;
        }
        else
        {
            _auxiliaryParty[index].fillAmount = _paritesFiller[index].fillAmount + value;
            _paritesFiller[index].color = Color.red;
        }
    }

    /// <summary>
    /// Ends every active preview: a raised bar drops back to the overlay's level, and every bar
    /// returns to the inactive colour.
    /// </summary>
    public void TurnOffAuxiliarySliders()
    {
        for (int i = 0; i < 4; i++)
        {
            if (_auxiliaryParty[i].gameObject.activeSelf)
            {
                
                if (_auxiliaryGreen[i])
                {
                    _paritesFiller[i].fillAmount = _auxiliaryParty[i].fillAmount;
                    _auxiliaryGreen[i] = false;
                }
                _auxiliaryParty[i].gameObject.SetActive(false);
                _paritesFiller[i].color = _partiesDeactiveColor;
            }
        }
    }

    /// <summary>
    /// Stages entry into Avalon (true) or the way out (false) behind a growing light. Entry resets
    /// the bars, runs NextCard and switches to the Avalon theme with the bars hidden. Exit restores
    /// the default theme, reports the king's death and runs NextCard again.
    /// </summary>
    private IEnumerator AvalonLight(bool isIntoAvalon)
    {
        Color tempColor;
        if (isIntoAvalon)
        {
            //Eye opens up, light go up and enters avalon when the light is big enough covering the screen
            _eye.gameObject.SetActive(true);
            _eye.SetTrigger("Close");
            yield return new WaitForSeconds(1f);
            _avalonLight.gameObject.SetActive(true);
            _avalonLight.transform.localScale = Vector3.one * 0.1f;
            // Set before NextCard so the slide animation it starts only waits and goes straight to
            // the reveal.
            _cancelRightLeft = true;
            ResetParties(true);
            NextCard(true);
            // Thirty growth steps of 1.2 in 1.5 seconds take the scale from 0.1 to about 23.7.
            for (int i = 0; i < 30; i++)
            {
                _avalonLight.transform.localScale *= 1.2f;
                yield return new WaitForSeconds(0.05f);
            }

            _eye.gameObject.SetActive(false);
            //Hide parties
            ShowPartiesSlider(0, false);
            ShowPartiesSlider(1, false);
            ShowPartiesSlider(2, false);
            ShowPartiesSlider(3, false);
            //Avalon sprites
            _backgroundImage.sprite = _avalonBackground;
            _barsImages[0].sprite = _avalonFooterBar;
            _barsImages[1].sprite = _avalonBarsSprite;
            _barsImages[2].sprite = _avalonBarsSprite;
            for (int j = 0; j < 4; j++)
            {
                _inventoryHolder[j].color = Color.white;
                _partyBackgrounds[j].color = Color.white;
                _partyBorder[j].color = Color.white;
                _paritesIcon[j].color = Color.white;
                _paritesFiller[j].color = Color.white;
            }
            for (int j = 0; j < 3; j++)
            {
                _footerBarDesorations[j].color = Color.white;
            }

            foreach (var skeletonhead in _paritesSkeletonHead)
            {
                skeletonhead.SetActive(false);
            }

            _question.color = _avalonColors[2];
            WeatherManager.instance.StopTheWeather();
            _cardAnimator.GetComponent<Image>().enabled = true;
            // The year moves on by one and the years in power start again from 0.
            StartCoroutine(UpdateYearsAnimation(_year + 1, 0));
            tempColor = _avalonLight.color;
            // The light fades in tenths, then is hidden and its alpha reset to 1 for the next use.
            for (int i = 0; i < 10; i++)
            {
                _avalonLight.color = tempColor;
                tempColor.a -= 0.1f;
                yield return new WaitForSeconds(0.05f);
            }
            _avalonLight.gameObject.SetActive(false);
            tempColor.a = 1f;
            _avalonLight.color = tempColor;
        }
        else
        {
            _avalonLight.gameObject.SetActive(true);
            _avalonLight.transform.localScale = Vector3.one * 0.1f;
            for(int i = 0;i < 30;i++)
            {
                _avalonLight.transform.localScale *= 1.2f;
                yield return new WaitForSeconds(0.05f);
            }//White goes up
            ShowPartiesSlider(0, true);
            ShowPartiesSlider(1, true);
            ShowPartiesSlider(2, true);
            ShowPartiesSlider(3, true);
            WeatherManager.instance.ContinueTheWeather();
            _backgroundImage.sprite = _defaultBackground;
            _barsImages[0].sprite = _defaultFooterBar;
            _barsImages[1].sprite = _defaultBarsSprite;
            _barsImages[2].sprite = _defaultBarsSprite;
            _question.color = Color.white;
            _cardAnimator.GetComponent<Image>().enabled = true;
            foreach (var party in _paritesFiller)
            {
                // The colour resets keep each filler's own alpha, which the fade-in above is still
                // raising.
                party.color = new Color(_partiesDeactiveColor.r, _partiesDeactiveColor.g, _partiesDeactiveColor.b,
                    party.color.a);
            }
            //The light goes down and wget kings death
            tempColor = _avalonLight.color;
            WarsManager.instance.KingIsDead();
            for (int i = 0; i < 10; i++)
            {
                _avalonLight.color = tempColor;
                tempColor.a -= 0.1f;
                yield return new WaitForSeconds(0.05f);
            }
            _avalonLight.gameObject.SetActive(false);
            _eye.gameObject.SetActive(true);
            _eye.SetTrigger("Open");
            tempColor.a = 1f;
            _avalonLight.color = tempColor;
            ResetParties(true);
            _isInAvalon = false;
            // Makes the animation started by the following NextCard skip giving input back once.
            _isKingDeadDebug = true;
            NextCard(true);//so it jumps to the death back card
        }
        
        yield return null;
    }

    public IEnumerator OpenEyes()
    {
        _eye.gameObject.SetActive(true);
        _eye.SetTrigger("Open");
        yield return new WaitForSeconds(1f);
        _eye.gameObject.SetActive(false);
        
    }

    /// <summary>
    /// Moves the year display up 15 units and scales it up 0.3 at once, sets both counters, then
    /// brings it back over half a second. The rates are per second (30 and 0.6), and the last lines
    /// remove exactly what the frame steps left over.
    /// </summary>
    IEnumerator UpdateYearsAnimation(int newYear,int newYearInPower)
    {
        float totalMoveUp = 15;
        float totalScaleUp = 0.3f;
        float totalTime = 1f;
        totalTime /= 2f;
        totalMoveUp /= totalTime;
        totalScaleUp /= totalTime;
        float totalDeltaTime = 0;
        _yearText.transform.parent.position += Vector3.up * totalMoveUp * (totalTime - totalDeltaTime);
        _yearText.transform.parent.localScale += Vector3.one * totalScaleUp * (totalTime - totalDeltaTime);
        
        // These lines run before the first yield, so the new values are set as soon as the
        // coroutine starts.
        _year = newYear;
        _yearText.text = _year.ToString();
        _yearInPower = newYearInPower;
        _yearInPowerText.text = _yearInPower.ToString();
        totalDeltaTime = 0;
        
        while(totalDeltaTime + Time.deltaTime < totalTime)
        {
            _yearText.transform.parent.position -= Vector3.up * totalMoveUp * Time.deltaTime;
            _yearText.transform.parent.localScale -= Vector3.one * totalScaleUp * Time.deltaTime;
            totalDeltaTime += Time.deltaTime;
            yield return null;
        }
        _yearText.transform.parent.position -= Vector3.up * totalMoveUp * (totalTime - totalDeltaTime);
        _yearText.transform.parent.localScale -= Vector3.one * totalScaleUp * (totalTime - totalDeltaTime);

    }

    /// <summary>
    /// Packs three names per text object (question, right, left) into the name list. The last
    /// object fills only what the list length leaves: 3 names for a remainder of 0, 1 for 1, 2 for
    /// 2. For 10 names the array needs 4 entries, the last giving only name 9.
    /// </summary>
    public void SetCardTextName(CardTextData[] nameTextArray)
    {
        int numberOfCards = nameTextArray.Length - 1;
        for (int i = 0; i < numberOfCards; i++)
        {
            _characterNamesList[3 * i] = nameTextArray[i].question;
            _characterNamesList[3 * i + 1] = nameTextArray[i].rightAnswer;
            _characterNamesList[3 * i + 2] = nameTextArray[i].leftAnswer;
        }

        if (_characterNamesList.Count % 3 == 0)
        {
            _characterNamesList[3 * numberOfCards] = nameTextArray[numberOfCards].question;
            _characterNamesList[3 * numberOfCards + 1] = nameTextArray[numberOfCards].rightAnswer;
            _characterNamesList[3 * numberOfCards + 2] = nameTextArray[numberOfCards].leftAnswer;
        }
        else if (_characterNamesList.Count % 3 == 1)
        {
            _characterNamesList[3 * numberOfCards] = nameTextArray[numberOfCards].question;
        }
        else
        {
            _characterNamesList[3 * numberOfCards] = nameTextArray[numberOfCards].question;
            _characterNamesList[3 * numberOfCards + 1] = nameTextArray[numberOfCards].rightAnswer;
        }
    }

    /// <summary>
    /// Highlights, in the active colour, the bars the given side of the current card changes, using
    /// the flags SetPartiesCircle wrote; off puts every bar in the inactive colour.
    /// </summary>
    public void PartiesFillerActivator(bool isActive, bool isRight)
    {
        if (isActive)
        {
            byte sideOffset;
            if (isRight)
            {
                sideOffset = 0;
            }
            else
            {
                sideOffset = 4;
            }

            for (int j = 0; j < 4; j++)
            {
                if(_affectedParties[j +sideOffset])
                    _paritesFiller[j].color = _partiesActiveColor;
                else
                    _paritesFiller[j].color = _partiesDeactiveColor;
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                _paritesFiller[i].color = _partiesDeactiveColor;
            }
        }
    }

    private IEnumerator WarFlagAfterSaveFound()
    {
        yield return new WaitForSeconds(1f);
        _warFlagAnimator.gameObject.SetActive(true);
    }

    public void SetPermissionToCheckDeath(bool permission)
    {
        _permissionToCheckDeath = permission;
    }

    public void EyeCloseOpenAnimation()
    {
        _eye.SetTrigger("WakeUp");
    }

    /// <summary>
    /// Stores GetYear(), which is _year + 1, so a visit during year 110 stops the prompt until
    /// _year passes 113.
    /// </summary>
    public void MapVisited()
    {
        _lastYearMapVisited = instance.GetYear();
    }

    public void ActiveHourGlassByEvent()
    {
        _activeHourGlassByEvent = true;
    }

    public float BlackJackWithdrawingMoney()
    {
        return _lastChangeToMoney;
    }

    public void TutorialEnds()
    {
        _isTutorialRunning = false;
    }

    public void AddToYear(int addedNumber)
    {
        // Moves the year by addedNumber and leaves the years in power as they are.
        StartCoroutine(UpdateYearsAnimation(_year + addedNumber,_yearInPower));
    }

    /// <summary>
    /// Reports one more than the stored value; SaveFound subtracts one on load to match.
    /// </summary>
    public int GetYearInPower()
    {
        return _yearInPower + 1;
    }

    public int GetYear()
    {
        return _year + 1;
    }

    public Vector2 GetPartyPosition(int partyIndex)
    {
        return _partyBackgrounds[partyIndex].transform.position;
    }

    public float GetFillerAlpha(int index)
    {
        return _paritesFiller[index].color.a;
    }

    public bool StoneOfTruth => _stoneOfTruth;

    public int NumberOfDeaths => _numberOfDeaths;

    /// <summary>
    /// This and the other collection properties below hand out the live objects, so changes made
    /// through them change this class's state.
    /// </summary>
    public List<int> InQueueCardsYears => _inQueueCardsYears;

    public int[] DeathIndex => _deathIndex;

    public bool IsSetupped => _isSetupped;

    public HashSet<ushort> CardsSeenHashSet => _cardsSeenHashSet;

    public List<bool> CharactersSeen => _charactersSeen;

    /// <summary>
    /// New four-entry array with each slot's active state, as stored in the save.
    /// </summary>
    public bool[] ActiveInventories
    {
        get
        {
            var result = new bool[4];
            for (int i = 0; i < _inventories.Length; i++)
            {
                if (_inventories[i].activeSelf)
                    result[i] = true;
                else
                    result[i] = false;
            }
            return result;
        }
    }

    public int LastYearMapVisited => _lastYearMapVisited;
}
