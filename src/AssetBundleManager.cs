/*
 * Streams the main card deck from numbered asset bundles in StreamingAssets and keeps the past and
 * the current bundle loaded. It also loads the per-language text bundles for menus, tooltips,
 * names and side events and hands them to the other managers. Each numbered bundle is split in
 * two: a text bundle named by language plus number, and a number bundle named by number alone.
 * That is why a language change reloads only texts while the number data stays. SetUpGame or
 * SaveFound start TripleLoad, which loads the side bundles and then two numbered bundles. During
 * play, GetNextRootCard calls LoadNextBundle seven cards before the deck ends, and that load drops
 * and unloads the past bundle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.InputSystem;

public class AssetBundleManager : MonoBehaviour
{
    [SerializeField]
    private GameObject _loadingScreen;
    [SerializeField]
    private Slider progressBar;
    [SerializeField]
    private TMP_FontAsset[] _fontAssets = new TMP_FontAsset[2];
    [SerializeField]
    private TMP_Dropdown _languageDropdown;
    [SerializeField]
    private GameObject _languageSelectionBeginning;

    /// <summary>
    /// Count of numbered deck bundles; bundle code c is read from the files
    /// "&lt;language&gt;&lt;c+1&gt;" and "&lt;c+1&gt;" under StreamingAssets/AssetBundles.
    /// </summary>
    [SerializeField]
    private int _bundleCount = 13;


    /// <summary>
    /// Main deck, kept parallel to _numberCardList by index. It holds the past bundle's cards, then
    /// the current bundle's, with inserted cards placed at the draw position. A language change
    /// rebuilds only this text side.
    /// </summary>
    private List<CardTextData> _textCardList = new List<CardTextData>();
    private List<CardNumberData> _numberCardList = new List<CardNumberData>();
    // Cards inserted into the main deck that don't count toward the year
    private readonly HashSet<CardNumberData> _notYearCards = new HashSet<CardNumberData>();
    // Cards inserted into the main deck with their texts, which a language change's reload doesn't hold
    private readonly Dictionary<CardNumberData, CardTextData> _insertedCards = new Dictionary<CardNumberData, CardTextData>();

    // this is for when time cards are added
    private List<CardTextData> _textTimeCardList = new List<CardTextData>();
    /// <summary>
    /// Number data of the time cards, index-aligned with _textTimeCardList; GetNextTimeCard and
    /// FindTheCard read the same index from both lists.
    /// </summary>
    private List<CardNumberData> _numberTimeCardList = new List<CardNumberData>();

    // this Q is for making sure all the number cards are removed successfuly
    private Queue<int> _timeCardsCount = new Queue<int>();

    private string _joustingFirstQuestion;
    private string _joustingFirstRightAnswer;
    private string _joustingFirstLeftAnswer;

    /// <summary>
    /// Gates loading of the tutorial text and number bundles in DeathAndBlackjackCardsList.
    /// </summary>
    private bool _isTutorialWantsCards = true;

    /// <summary>
    /// Order of bundle codes to load. It starts as 0.._bundleCount-1 in order, ShuffleBundles
    /// appends later passes, and SaveFound can replace it with a saved order.
    /// </summary>
    private List<int> _shuffledBundleIndices = new List<int>();
    private int _currentLanguageIndex;
    private int _currentCardInABundleIndex;
    /// <summary>
    /// Position in _shuffledBundleIndices of the newest loaded bundle; it is -1 until the first
    /// TripleLoad raises it.
    /// </summary>
    private int _currentBundleIndex;
    /// <summary>
    /// Number of main cards the past bundle has at the front of the main lists. It is 0 only until
    /// the first bundle loads, and LoadCardsFromBundle uses that 0 to recognise the first load.
    /// </summary>
    private int _cardCountInPastBundle;
    /// <summary>
    /// Main-card count of the newest text bundle. It is set while the texts are split and then
    /// reused to split that bundle's numbers.
    /// </summary>
    private int _CardCountInCurrentBundle;
    // the next bundle is loaded when
    //  _cardCountInPastBundle + _CardCountInCurrentBundle == _currentCardInABundleIndex + 7
    private int _inThisIndexNextBundleWillLoad = 2;
    private bool _isLoading;
    private string _languageName = "en";
    /// <summary>
    /// The side-event, menu, name and tooltip bundles are held only so UnloadBundles can free them;
    /// the text ones are per language, the number ones are shared.
    /// </summary>
    private AssetBundle _textDeathBundle;

    private AssetBundle _textAvalonBundle;
    private AssetBundle _numAvalonBundle;

    private AssetBundle _textBlackjackBundle;
    private AssetBundle _numBlackjackBundle;

    private AssetBundle
        _textJoustingBundle, _numJoustingBundle;


    /// <summary>
    /// Pre holds the past numbered bundle and Current the newest. LoadAssetBundle shifts Current
    /// into Pre before storing a new one, and unloads Pre when the past cards are dropped.
    /// </summary>
    private AssetBundle _numPreBundle;
    private AssetBundle _numCurrentBundle;
    private AssetBundle _textPreBundle;
    private AssetBundle _textCurrentBundle;
    private AssetBundle _textTutorialBundle;
    private AssetBundle _numTutorialBundle;
    private AssetBundle _textMenuBundle;
    private AssetBundle _textNameBundle;
    private AssetBundle _textTooltipBundle;

    private AssetBundle _numChaosCloudBundle;
    private AssetBundle
        _textCloudBundle,
        _numMapBundle,
        _textMapBundle;

    /// <summary>
    /// True until a game is set up or a save is restored; while it is true, a language change only
    /// reloads the menu texts.
    /// </summary>
    private bool _isBeginning = true;
    /// <summary>
    /// Set by the first Awake; later instances leave it unchanged.
    /// </summary>
    public static AssetBundleManager instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            
        }

        _isLoading = true;
        // The first pass is in plain order, so a new game starts with codes 0 and 1 unless a save
        // supplies its own order.
        _shuffledBundleIndices = Enumerable.Range(0, _bundleCount).ToList();
        // -1 so that TripleLoad's first increment reaches entry 0.
        _currentBundleIndex = -1;
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Restores the deck position from a save and reloads everything. The bundle index goes back
    /// two because TripleLoad adds one before each of its two loads: a saved 5 reloads entries 4
    /// and 5 and ends at 5. The card index goes back one, so the next GetNextRootCard returns the
    /// card at the saved index minus one.
    /// </summary>
    public void SaveFound(PlayerData.DataAssetBundleManager dabm)
    {
        _languageSelectionBeginning.SetActive(false);
        _isBeginning = false;
        _currentCardInABundleIndex = dabm.currentCardInABundleIndex;
        _currentBundleIndex = dabm.currentBundleIndex;
        if (dabm.shuffledBundleIndices != null) _shuffledBundleIndices = dabm.shuffledBundleIndices;
        Debug.Log("_currentBundleIndex: "+_currentBundleIndex);
        _currentBundleIndex -= 2;
        _currentCardInABundleIndex--;
        // Sets the language prefix before TripleLoad so the bundles load in the saved language;
        // _isBeginning is already false, so SetNewLanguage does not reload the menu by itself.
        SetNewLanguage(dabm.currentLanguageIndex);
        StartCoroutine(TripleLoad(true));

    }

    /// <summary>
    /// Starts a new game from the current bundle order; TripleLoad also sets up CardManager through
    /// GameManager.
    /// </summary>
    public void SetUpGame()
    {
        _isBeginning = false;
        StartCoroutine(TripleLoad(true));
    }


    /// <summary>
    /// Once the list is long enough, old entries are trimmed to the last few (the bundle still loaded,
    /// which a language change reads again, the last of them) and the index is moved to the first
    /// new entry, so the list does not grow without bound during long play.
    /// </summary>
    private void ShuffleBundles()
    {
        // The last entry is the bundle loaded most recently, which is still in memory when a new
        // pass is needed.
        int loaded = _shuffledBundleIndices[_shuffledBundleIndices.Count - 1];
        // With _bundleCount 13, trimming starts above 16 entries, keeps the last 12 and sets the
        // index to 12, which equals the new count. A list of 26 drops 14 entries, and the pass
        // appended below brings it to 25, so the list stays between 12 and 26 entries.
        if (_shuffledBundleIndices.Count > _bundleCount + 3)
        {
            _shuffledBundleIndices.RemoveRange(0, (_shuffledBundleIndices.Count - (_bundleCount - 1)));
            _currentBundleIndex = _bundleCount - 1;
        }

        // A new pass holds codes 1 through _bundleCount in random order; OrderBy computes one
        // Random.value key per element.
        List<int> order = Enumerable.Range(1, _bundleCount).OrderBy(x => Random.value).ToList();
        // The pass may not begin with the bundle still loaded, which cannot be loaded twice.
        int first = _currentBundleIndex - _shuffledBundleIndices.Count, other = first == 0 ? 1 : 0;
        if (order[first] == loaded) (order[first], order[other]) = (order[other], order[first]);
        _shuffledBundleIndices.AddRange(order);
    }

    /// <summary>
    /// is called when new card is needed
    /// </summary>
    private void LoadNextBundle()
    {
        // Advances to the next entry, appends a new pass when the list is used up, and starts the
        // load without waiting for it; the seven remaining cards are drawn while it loads.
        _currentBundleIndex++;
        Debug.Log("LoadNextBundle: " + _currentBundleIndex);

        if (_currentBundleIndex == _shuffledBundleIndices.Count)
        {
            ShuffleBundles();
        }

        int nextBundleCode = _shuffledBundleIndices[_currentBundleIndex];

        // StartCoroutine runs LoadAssetBundle at once up to its first yield. The past bundle's
        // cards are therefore dropped and the card index shifted before this call returns.
        StartCoroutine(LoadAssetBundle(nextBundleCode, true));
    }

    /// <summary>
    /// loads text bundle and, if requested, numbers bundle and unloads the past bundle
    /// </summary>
    /// <param name="bundleID">id of bundle</param>
    private IEnumerator LoadAssetBundle(int bundleID, bool isNumber, bool isChangingLanguage = false)
    {
        // Drops the past bundle only when the main list holds more than its cards, that is, when a
        // second bundle is already there. The two loads of a new-game TripleLoad skip this, and a
        // language change never trims. Example: past 20, current 25, index 38 → the first 20 cards
        // go, the index becomes 18, and the 25 cards become the past ones.
        if (_numberCardList.Count > _cardCountInPastBundle && !isChangingLanguage)
        {
            // first of all if we have cards form past bundle we remove them in these cases
            _numberCardList.RemoveRange(0, _cardCountInPastBundle);
            _textCardList.RemoveRange(0, _cardCountInPastBundle);
            // Time cards are queued per number bundle, so the oldest queue entry is the past
            // bundle's count. The text time list is then cut from the front to the same length so
            // both lists stay aligned.
            _numberTimeCardList.RemoveRange(0, _timeCardsCount.Dequeue());
            _textTimeCardList.RemoveRange(0, _textTimeCardList.Count - _numberTimeCardList.Count);
            // second of all main deck's _currentCardInABundleIndex == 0 for new bundle 
            _currentCardInABundleIndex -= _cardCountInPastBundle;
            _cardCountInPastBundle = _CardCountInCurrentBundle;
            // Unload(true) also destroys the assets loaded from these bundles, which is why their
            // cards are removed from the lists first.
            _numPreBundle.Unload(true);
            _textPreBundle.Unload(true);
            // and we unload past number cards 
        }

        // Text bundle file is the language name plus code+1; for example, code 4 in English reads
        // "en5".
        string path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + (bundleID+1).ToString();
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        AssetBundle loadedAssetBundle = request.assetBundle;

        // If the text load fails, the number bundle is not loaded either, and the pre/current
        // fields keep their old bundles.
        if (loadedAssetBundle == null)
        {
            Debug.LogError($"ٔFailed to load Asset Bundle {path}");
            yield break;
        }

        _textPreBundle = _textCurrentBundle;
        _textCurrentBundle = loadedAssetBundle;
        // Texts must be split before numbers, because this call sets _CardCountInCurrentBundle and
        // the number split below uses it.
        LoadCardsFromBundle(loadedAssetBundle, false);
        // loading number cards bundle also 
        if (isNumber)
        {
            // Number bundles are named by code+1 only and are shared by all languages, so a
            // language change, which passes isNumber false, keeps the number data already in the
            // lists.
            path = Application.streamingAssetsPath + $"/AssetBundles/{bundleID+1}";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            loadedAssetBundle = request.assetBundle;
            if (loadedAssetBundle == null)
            {
                Debug.LogError($"Number Failed to load Asset Bundle {path}");
                yield break;
            }
            _numPreBundle = _numCurrentBundle;
            _numCurrentBundle = loadedAssetBundle;
            LoadCardsFromBundle(loadedAssetBundle, true);
        }
    }
    /// <summary>
    /// Appends a bundle's assets sorted by name parsed as an integer; every asset name must be an
    /// integer string, or int.Parse throws. The bundle's main cards then move from the time list to
    /// the main list. Texts find the main run by name length, while numbers reuse that count and
    /// take the first _CardCountInCurrentBundle new number assets as main cards.
    /// </summary>
    private void LoadCardsFromBundle(AssetBundle bundle, bool isNumber)
    {
        // we take the start index to distinct cards that we getting at the end 
        int startPointT = _numberTimeCardList.Count;
        if (isNumber)
        {
            _numberTimeCardList.AddRange(
                bundle.LoadAllAssets<CardNumberData>()
                .OrderBy(asset => int.Parse(asset.name)).ToList()
                );

            // timeCardsCount determinesto exit cards that belong to Time list 
            _timeCardsCount.Enqueue(_numberTimeCardList.Count - startPointT - _CardCountInCurrentBundle);
            _numberCardList.AddRange(_numberTimeCardList.GetRange(startPointT, _CardCountInCurrentBundle));
            _numberTimeCardList.RemoveRange(startPointT, _CardCountInCurrentBundle);
        }
        else
        {
            // we load all the cards from the assetbundle 
            _textTimeCardList.AddRange(
                bundle.LoadAllAssets<CardTextData>()
                .OrderBy(asset => int.Parse(asset.name)).ToList()
                );

            _CardCountInCurrentBundle = 0;

            // remove all time cards
            int timeCardCount = 0;
            // Scans the whole text time list from its start, older bundles' time cards included. A
            // leading run of names with three or more characters stays as time cards, then names
            // with at most three characters become main cards until the first longer name.
            // Example: "5","17","1200" gives timeCardCount 0 and a count of 2, and "1200" stays a
            // time card. A three-character name passes both tests.
            for (int i = 0; i < _textTimeCardList.Count; i++)
            {
                if (_textTimeCardList[i].name.Length < 3)
                {
                    break;
                }
                timeCardCount++;
            }

            // get the actual cards that counts toward year 
            for (int i = timeCardCount; i < _textTimeCardList.Count; i++)
            {
                if (_textTimeCardList[i].name.Length > 3)
                {
                    break;
                }
                _CardCountInCurrentBundle++;
            }

            // then put them in their own category
            _textCardList.AddRange(_textTimeCardList.GetRange(timeCardCount, _CardCountInCurrentBundle));
            _textTimeCardList.RemoveRange(timeCardCount, _CardCountInCurrentBundle);
        }

        // On the first load only, the first bundle's count also serves as the past count and its
        // bundles as the pre ones. The next LoadAssetBundle therefore finds the main list no
        // longer than this count and does not trim.
        if (_cardCountInPastBundle == 0)
        {
            _cardCountInPastBundle = _CardCountInCurrentBundle;
            _numPreBundle = _numCurrentBundle;
            _textPreBundle = _textCurrentBundle;
        }
    }

    /// <summary>
    /// Draws main cards in order. The next load starts when exactly seven bundle cards remain from
    /// the index on; with past 20 and current 25, that is at index 38. The test counts only bundle
    /// cards, so inserted cards are drawn on top of those seven. LoadNextBundle shifts the index
    /// synchronously before the pair below is read.
    /// </summary>
    public (CardTextData, CardNumberData) GetNextRootCard()
    {
        Debug.Log("I Need Card: " + _currentCardInABundleIndex);
        if (_cardCountInPastBundle + _CardCountInCurrentBundle == _currentCardInABundleIndex + 7)
        {
            Debug.Log("We Need Next Bundle");
            LoadNextBundle();
        }
        (CardTextData, CardNumberData) pair = (_textCardList[_currentCardInABundleIndex], _numberCardList[_currentCardInABundleIndex]);
        _currentCardInABundleIndex++;
        return pair;
    }

    /// <summary>
    /// return a time card which is going through the yaers pass between current time card and desiered time card
    /// </summary>
    /// <returns>
    /// (text data, number data)
    /// </returns>
    public (CardTextData, CardNumberData) GetNextTimeCard(CardNumberData desiredCardNumberData)
    {
        // The card must be a time card: otherwise IndexOf gives -1 and the indexer throws. The
        // same index is read from the text time list, which relies on the two lists being aligned.
        int index = _numberTimeCardList.IndexOf(desiredCardNumberData);
        return (_textTimeCardList[index], _numberTimeCardList[index]);
    }
    /// <summary>
    /// Looks in the time cards first, then in the main deck, and returns the first match, which may
    /// be a card already drawn. A card in neither list gives index -1, and the indexer throws.
    /// </summary>
    public (CardTextData, CardNumberData) FindTheCard(CardNumberData desiredCardNumberData)
    {
        if (_numberTimeCardList.Contains(desiredCardNumberData))
        {
            int i = _numberTimeCardList.IndexOf(desiredCardNumberData);
            return (_textTimeCardList[i], _numberTimeCardList[i]);
        }
        else
        {
            int i = _numberCardList.IndexOf(desiredCardNumberData);
            return (_textCardList[i], _numberCardList[i]);
        }

    }

    /// <summary>
    /// Only the text lists are replaced. The number lists, the card index and the inserted-card
    /// records stay, and TripleLoad(false) refills the texts for the same two bundles.
    /// </summary>
    public void ChangeLanguage(int newLanguageIndex)
    {
        Debug.Log("_currentLanguageIndex: "+_currentLanguageIndex);
        Debug.Log("new language: "+newLanguageIndex);
        if (newLanguageIndex == _currentLanguageIndex)
            return;

        SetNewLanguage(newLanguageIndex);
        // Before a game is set up there are no card texts to reload, and SetNewLanguage has
        // already reloaded the menu.
        if (_isBeginning)
            return;

        _textCardList = new List<CardTextData>();
        _textTimeCardList = new List<CardTextData>();
        _isLoading = true;
        StartCoroutine(TripleLoad(false));
    }

    /// <summary>
    /// Shows the loading screen, then loads the side bundles and menu texts, then two numbered
    /// bundles at consecutive entries, and finally hands off to CardManager. With numberToo it
    /// first advances the index for a new game or a restored save. Without it, it unloads all text
    /// bundles and steps back one, so the same past and current bundles are reloaded in the new
    /// language and the index ends where it started.
    /// </summary>
    private IEnumerator TripleLoad(bool numberToo)
    {
        _loadingScreen.SetActive(true);

        if (numberToo)
        {
            _currentBundleIndex++;
            Debug.Log("LoadNextBundle: " + _currentBundleIndex);

            if (_currentBundleIndex == _shuffledBundleIndices.Count)
            {
                ShuffleBundles();
            }
        }
        else
        {
            // Destroys every old text; ChangeLanguage has already replaced the text lists, so no
            // list still points at them.
            UnloadBundles(false);
            _currentBundleIndex--;
        }
        
        yield return StartCoroutine(DeathAndBlackjackCardsList(numberToo));
        yield return StartCoroutine(LoadMenuTexts());

        // The third argument is true on a language change, so LoadAssetBundle does not trim the
        // past bundle while the lists are rebuilt.
        yield return StartCoroutine(LoadAssetBundle(_shuffledBundleIndices[_currentBundleIndex], numberToo,!numberToo));
        _currentBundleIndex++;
        yield return StartCoroutine(LoadAssetBundle(_shuffledBundleIndices[_currentBundleIndex], numberToo, !numberToo));
        // On a language change the reloaded texts lack the inserted cards, so theirs go back at their
        // numbers' indices.
        for (int i = 0; !numberToo && i < _numberCardList.Count; i++)
        {
            // Going up in i keeps earlier positions fixed, so each inserted text lands at its
            // number card's index: number cards at 3 and 8 get their texts at 3, then at 8.
            if (_insertedCards.TryGetValue(_numberCardList[i], out CardTextData insertedText))
                _textCardList.Insert(i, insertedText);
        }

        // here we make the cardmanager to do corrections for the language 
        if (CardManager.instance.IsSetupped)
        {
            // one is for changing language once the game is started
            // the other one for the first time it is being setup 
            CardManager.instance.CorrectLanguage();
        }
        else if (numberToo)
        {
            // Reached when numbers are loaded and CardManager is not set up yet, which is the case
            // for a new game or a restored save.
            GameManager.instance.SetUpCardManager();
        }

        // A failed numbered bundle load ends only that inner coroutine, so this point is still
        // reached and the loading screen hides.
        _loadingScreen.SetActive(false);
        _isLoading = false;
    }

    /// <summary>
    /// Stores the index and, for the two handled cases, the prefix used in every text bundle path;
    /// other indices keep the previous prefix. Only index 1 passes true to
    /// CorrectTheFontAndAlignment. Card texts are not reloaded here: ChangeLanguage and SaveFound
    /// follow with TripleLoad for that.
    /// </summary>
    public void SetNewLanguage(int newLanguageIndex)
    {
        _currentLanguageIndex = newLanguageIndex;
        switch (_currentLanguageIndex)
        {
            case (int)_language.English:
                _languageName = "en";
                MenuManager.instance.CorrectTheFontAndAlignment(false, (byte)_currentLanguageIndex);
                break;
            case 1:
                _languageName = "fa";
                MenuManager.instance.CorrectTheFontAndAlignment(true, (byte)_currentLanguageIndex);
                break;
        }
        if (_isBeginning)
        {
            StartCoroutine(LoadMenuTexts());
        }

    }
    public void MorganEvent()
    {
    }
    /// <summary>
    /// Loads the per-language side text bundles one after another, each sorted by integer asset
    /// name. Death and name texts go to CardManager and tooltips to UIManager. The text arrays stay
    /// in locals across the yields so that the number branch can pair them with the shared number
    /// bundles. Without numberToo the handlers get texts only.
    /// </summary>
    private IEnumerator DeathAndBlackjackCardsList(bool numberToo)
    {
        Debug.Log("DeathAndBlackjackCardsList");
        CardTextData[] deathCardsArray = new CardTextData[16];
        // Text bundles here are the language name plus a fixed suffix; the number bundles below
        // use the suffix alone.
        string path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "death";

        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        var loadedAssetBundle = request.assetBundle;

        deathCardsArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        CardManager.instance.SetDeathList(deathCardsArray);
        _textDeathBundle = loadedAssetBundle;

        #region avalon
        // avalon
        CardTextData[] avalonCardsArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "avalon";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        loadedAssetBundle = request.assetBundle;
        avalonCardsArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        _textAvalonBundle = loadedAssetBundle;
        #endregion

        #region blackjack
        //blackjack
        CardTextData[] blackjackCardsTexArray = new CardTextData[12];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "blackjack";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        loadedAssetBundle = request.assetBundle;
        blackjackCardsTexArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        _textBlackjackBundle = loadedAssetBundle;
        #endregion

        #region jousting
        CardTextData[] joustingCardsTexArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "jousting";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        loadedAssetBundle = request.assetBundle;

        joustingCardsTexArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
           .OrderBy(asset => int.Parse(asset.name))
           .ToArray();
        _textJoustingBundle = loadedAssetBundle;
        #endregion

        #region chaosCloud
        CardTextData[] cloudTextArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "cloud";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        loadedAssetBundle = request.assetBundle;
        cloudTextArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        _textCloudBundle = loadedAssetBundle;
        #endregion

        #region map
        CardTextData[] mapTextArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "map";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        loadedAssetBundle = request.assetBundle;
        mapTextArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        _textMapBundle = loadedAssetBundle;
        #endregion

        CardTextData[] nameTextArray = new CardTextData[9];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "names";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        loadedAssetBundle = request.assetBundle;
        nameTextArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        _textNameBundle = loadedAssetBundle;
        CardManager.instance.SetCardTextName(nameTextArray);


        CardTextData[] tooltipTextArray = new CardTextData[9];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "tooltip";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        loadedAssetBundle = request.assetBundle;
        tooltipTextArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        _textTooltipBundle = loadedAssetBundle;
        UIManager.instance.SetCardTextName(tooltipTextArray);

        #region number and text and init card manager
        if (numberToo)
        {
            CardNumberData[] avalonNumsArray = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/avalon";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            loadedAssetBundle = request.assetBundle;

            avalonNumsArray = loadedAssetBundle.LoadAllAssets<CardNumberData>()
                .OrderBy(asset => int.Parse(asset.name))
                .ToArray();
            _numAvalonBundle = loadedAssetBundle;
            // The avalon texts and numbers go to DeathMenuController as a pair.
            DeathMenuController.instance.SetCardTextAndNum(avalonCardsArray, avalonNumsArray);

            //blackjack
            CardNumberData[] blackjackNumsArray = new CardNumberData[12];
            path = Application.streamingAssetsPath + "/AssetBundles/blackjack";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            loadedAssetBundle = request.assetBundle;
            blackjackNumsArray = loadedAssetBundle.LoadAllAssets<CardNumberData>()
                .OrderBy(asset => int.Parse(asset.name))
                .ToArray();
            _numBlackjackBundle = loadedAssetBundle;
            BlackjackManager.instance.SetCardTextAndNum(blackjackCardsTexArray, blackjackNumsArray);

            CardNumberData[] cloudNumArray = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/cloud";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            loadedAssetBundle = request.assetBundle;
            cloudNumArray = loadedAssetBundle.LoadAllAssets<CardNumberData>()
                .OrderBy(asset => int.Parse(asset.name))
                .ToArray();
            CloudSpawner.instance.SetCardTextAndNum(cloudTextArray, cloudNumArray);
            _numChaosCloudBundle = loadedAssetBundle;

            CardNumberData[] mapNumArray = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/map";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            loadedAssetBundle = request.assetBundle;
            mapNumArray = loadedAssetBundle.LoadAllAssets<CardNumberData>()
                .OrderBy(asset => int.Parse(asset.name))
                .ToArray();
            MapEventsHandler.instance.SetCardTextAndNum(mapTextArray, mapNumArray);
            _numMapBundle = loadedAssetBundle;

            //jousting
            CardNumberData[] joustingNumArray = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/jousting";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            loadedAssetBundle = request.assetBundle;
            joustingNumArray = loadedAssetBundle.LoadAllAssets<CardNumberData>()
                .OrderBy(asset => int.Parse(asset.name))
                .ToArray();
            Jousting.instance.SetCardTextAndNum(joustingCardsTexArray, joustingNumArray);
            _numJoustingBundle = loadedAssetBundle;

            if (_isTutorialWantsCards)
            {
                CardTextData[] tutorialCardsTexArray = new CardTextData[14];
                path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "tutorial";
                request = AssetBundle.LoadFromFileAsync(path);
                yield return request;
                loadedAssetBundle = request.assetBundle;
                tutorialCardsTexArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
                    .OrderBy(asset => int.Parse(asset.name))
                    .ToArray();
                _textTutorialBundle = loadedAssetBundle;

                CardNumberData[] tutorialNumArray = new CardNumberData[14];
                path = Application.streamingAssetsPath + "/AssetBundles/tutorial";
                request = AssetBundle.LoadFromFileAsync(path);
                yield return request;
                loadedAssetBundle = request.assetBundle;
                tutorialNumArray = loadedAssetBundle.LoadAllAssets<CardNumberData>()
                    .OrderBy(asset => int.Parse(asset.name))
                    .ToArray();
                _numTutorialBundle = loadedAssetBundle;
                TutorialManager.instance.SetCardTextAndNum(tutorialCardsTexArray, tutorialNumArray);
            }
        }
        else
        {

            // A language change loads no number bundles here, so each side handler receives its
            // new texts only and keeps its number data.
            DeathMenuController.instance.SetCardText(avalonCardsArray);

            BlackjackManager.instance.SetCardText(blackjackCardsTexArray);

            Jousting.instance.SetCardText(joustingCardsTexArray);

            CloudSpawner.instance.SetCardText(cloudTextArray);

            MapEventsHandler.instance.SetCardText(mapTextArray);

            if (_isTutorialWantsCards)
            {
                CardTextData[] tutorialCardsTexArray = new CardTextData[14];
                path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "tutorial";
                request = AssetBundle.LoadFromFileAsync(path);
                yield return request;
                loadedAssetBundle = request.assetBundle;
                tutorialCardsTexArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
                    .OrderBy(asset => int.Parse(asset.name))
                    .ToArray();
                _textTutorialBundle = loadedAssetBundle;
                TutorialManager.instance.SetCardText(tutorialCardsTexArray);
            }
        }

        #endregion

    }
    
    
    /// <summary>
    /// Frees the previous menu bundle first, so that a reload of the same file can succeed and the
    /// old texts are released. The sorted menu texts then go to MenuManager. It is called from
    /// SetNewLanguage before setup and from each TripleLoad.
    /// </summary>
    private IEnumerator LoadMenuTexts()
    {
       
        if (_textMenuBundle != null)
        {
            _textMenuBundle.Unload(true);
        }
        
        CardTextData[] menuCardsTexArray = new CardTextData[6];
        string path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "menu";
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        var loadedAssetBundle = request.assetBundle;
        menuCardsTexArray = loadedAssetBundle.LoadAllAssets<CardTextData>()
            .OrderBy(asset => int.Parse(asset.name))
            .ToArray();
        MenuManager.instance.SetMenuTexts(menuCardsTexArray);
        _textMenuBundle = loadedAssetBundle;

        Debug.Log("LoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTexts");
        Debug.Log("LoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTexts");
        Debug.Log("LoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTexts");
    }


    /// <summary>
    /// Removes the card from the cards that don't count toward the year, returns whether it was one of them
    /// </summary>
    public bool ConsumeNotYearCard(CardNumberData cardNumberData)
    {
        // The card leaves the set, so a second call for the same card returns false unless it was
        // inserted again with countsTowardYear false.
        return cardNumberData != null && _notYearCards.Remove(cardNumberData);
    }

/// <summary>
/// Returns whether the card is still waiting in the deck, e.g. we need to know if jousting card is already in deck
/// </summary>
public bool IsCardWaitingInDeck(CardNumberData cardNumberData)
{
    // Searches only from the draw position on, so drawn cards do not count; the guard also keeps
    // the start index inside the list.
    if (cardNumberData == null || _currentCardInABundleIndex >= _numberCardList.Count)
        return false;
    return _numberCardList.IndexOf(cardNumberData, _currentCardInABundleIndex) >= 0;
}

/// <summary>
/// Puts the card at the draw position, so the next GetNextRootCard returns it, and records its text
/// so a language change can put it back. Both lists get it at the same index to stay aligned. The
/// bundle counts are unchanged, so the card is drawn on top of the bundle's own cards. Inserting
/// the same number card again overwrites its recorded text.
/// </summary>
public void InsertToCardsList(CardTextData cardTextData, CardNumberData cardNumberData, bool countsTowardYear = true)
    {
        if (!countsTowardYear)
            _notYearCards.Add(cardNumberData);
        // The coroutine starts before the insert, so its part up to the first yield still sees the
        // lists without the new card.
        StartCoroutine(CardManager.instance.AddNewCards(1));

        _textCardList.Insert(_currentCardInABundleIndex, cardTextData);
        _insertedCards[cardNumberData] = cardTextData;
        _numberCardList.Insert(_currentCardInABundleIndex, cardNumberData);
    }

    /// <summary>
    /// Returns the first time card with each id, in the order of ids; ids with no match are
    /// skipped, and repeated ids give repeated cards.
    /// </summary>
    public List<CardNumberData> FindNumberTimeCardList(List<int> ids)
    {
        List<CardNumberData> result = new List<CardNumberData>();
        foreach (int id in ids)
        {
            foreach(CardNumberData cardNumberData in _numberTimeCardList)
            {
                if (cardNumberData.id == id)
                {
                    result.Add(cardNumberData);
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Unload(true) destroys the assets loaded from each bundle, so card data taken from them is
    /// gone afterwards. Every listed field must hold a bundle, since none is checked for null. With
    /// numsToo false, the number bundles and the number data in the lists stay.
    /// </summary>
    public void UnloadBundles(bool numsToo)
    {
        if (numsToo)
        {
            _numAvalonBundle.Unload(true);
            _numPreBundle.Unload(true);
            _numCurrentBundle.Unload(true);
            _numBlackjackBundle.Unload(true);
            _numJoustingBundle.Unload(true);
            _numChaosCloudBundle.Unload(true);
            _numTutorialBundle.Unload(true);
            _numMapBundle.Unload(true);

        }
        _textDeathBundle.Unload(true);
        _textAvalonBundle.Unload(true);
        _textBlackjackBundle.Unload(true);
        _textPreBundle.Unload(true);
        _textCurrentBundle.Unload(true);
        _textTutorialBundle.Unload(true);
        _textMenuBundle.Unload(true);
        _textJoustingBundle.Unload(true);
        _textNameBundle.Unload(true);
        _textTooltipBundle.Unload(true);
        _textCloudBundle.Unload(true);
        _textMapBundle.Unload(true);
    }

    public int CurrentBundleIndex
    {
        get
        {
            Debug.Log("CurrentBundleIndex: " + _currentBundleIndex);
            // SaveFound treats a restored value like this as the newest entry: it steps back two,
            // and TripleLoad's two increments return to it.
            return _currentBundleIndex;
        }
    }
    public List<int> ShuffledBundleIndices { get { return _shuffledBundleIndices; } }
    public int CurrentLanguageIndex { get { return _currentLanguageIndex; } }
    // Cards inserted into the main lists (death, mini-games) stay there after the past bundle is
    // trimmed; a save counts only the bundles' own cards, which is all a load has.
    public int CurrentCardInABundleIndex { get { return _currentCardInABundleIndex - (_numberCardList.Count - _cardCountInPastBundle - _CardCountInCurrentBundle); } }
}
