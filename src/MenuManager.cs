/*
 * Keeps the menu's running statistics and writes each one into a fixed slot of
 * _textMeshProsNumbers: minigame plays, wins and losses, cards and characters seen, trained
 * soldiers, the current year and the longest reign. Some of these totals are also reported to
 * Achievements. SetupStatistics loads saved totals through the same adding methods, so calling it
 * twice on one instance doubles them. The class also switches fonts and alignment across four
 * groups of text components. CorrectTheFontAndAlignment picks the language font and text side,
 * SetMedievalFont overrides it with the last font asset, and ApplyFont writes a single font to
 * every group. SetMenuTexts fills text slots three per card and raises a version number that
 * readers of GetMenuText can compare.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// _dropDownBackground and _arrow are indexed by the same dropdown index passed to
    /// DropDownClicked.
    /// </summary>
    [Header("Custom Language DropDown")] [SerializeField]
    private Image[] _dropDownBackground = new Image[2];

    [SerializeField] private Transform[] _arrow = new Transform[2];
    [SerializeField] private GameObject[] _MedivalFontButton = new GameObject[2];

    [Header("Const Numbers")] [SerializeField]
    private int _totalStates;

    [SerializeField] private int _totalCards;
    [SerializeField] private int _totalCharacters;
    [SerializeField] private int _totalDeaths;

    /// <summary>
    /// Index 0 is the right-hand border and index 1 the left-hand border, as MenuRightHand switches
    /// them.
    /// </summary>
    [SerializeField]
    private GameObject[] handButtonBorders;

    /// <summary>
    /// Four text groups get fonts. _textMeshPros also get left or right alignment.
    /// _textMeshProsHaveText also receive card text slots. _textMeshProsDontChangeAlignment get the
    /// font only. _textMeshProsNumbers hold the statistic values and also get ForceFix.
    /// </summary>
    [Header("Texts")] [SerializeField] private RTLTMPro.RTLTextMeshPro[] _textMeshPros = new RTLTMPro.RTLTextMeshPro[7];

    [SerializeField]
    private RTLTMPro.RTLTextMeshPro[] _textMeshProsHaveText = new RTLTMPro.RTLTextMeshPro[7];

    [SerializeField]
    private RTLTMPro.RTLTextMeshPro[] _textMeshProsDontChangeAlignment = new RTLTMPro.RTLTextMeshPro[7];

    [SerializeField]
    private RTLTMPro.RTLTextMeshPro[] _textMeshProsNumbers = new RTLTMPro.RTLTextMeshPro[7];

    /// <summary>
    /// Only sliders 1 (cards) and 2 (characters) are written here.
    /// </summary>
    [SerializeField] private Slider[] _menuSliders = new Slider[4];
    /// <summary>
    /// Indexed by the language index; the last element is the medieval font.
    /// </summary>
    [SerializeField] private TMP_FontAsset[] _fontAssets = new TMP_FontAsset[3];
    [SerializeField] private Toggle[] _medievalFontToggles;
    private int _longestYearInPower;
    /// <summary>
    /// One open flag covers every dropdown index.
    /// </summary>
    private bool _isDropDownOpen = false;
    private bool _isRightAlignment = false;
    private bool _isMedievalFont = false;
    /// <summary>
    /// Remembers the language font so that turning the medieval font off can restore it.
    /// </summary>
    private byte _languageFontIndex;

    /// <summary>
    /// Set by the first Awake; later instances leave it unchanged.
    /// </summary>
    public static MenuManager instance;
    /// <summary>
    /// Byte and ushort counters wrap around past 255 and 65535.
    /// </summary>
    byte _charactersSeen;
    ushort _cardsSeen;
    int _blackJackPlayedCount;
    int _blackJackWins;
    int _blackJackLosts;
    int _joustingPlayedCount;
    int _joustingWins;
    int _joustingLosts;
    int _chaosCloudPlayedCount;
    int _chaosCloudWins;
    int _chaosCloudLosts;
    int _numberOfTrainedSoldiers;

    /// <summary>
    /// Holds the array passed to SetMenuTexts, not a copy of it, for GetMenuText.
    /// </summary>
    private CardTextData[] _menuTexts;
    private int _menuTextsVersion;

    /// <summary>
    /// Later instances are not destroyed; they simply do not replace the stored instance.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Win methods run before loss methods. On a fresh instance with saved wins 6 and losses 4, Win
    /// first shows 6.0 (6/(0+1)), then Lost rewrites the value as 1.5.
    /// </summary>
    public void SetupStatistics(PlayerData.DataMenuManager dmm)
    {
        BlackJackStarted(dmm.blackJackPlayedCount);
        BlackJackWin(dmm.blackJackWins);
        BlackJackLost(dmm.blackJackLosts);

        JoustingStarted(dmm.joustingPlayedCount);
        JoustingWin(dmm.joustingWins);
        JoustingLost(dmm.jousitngLosts);

        ChaosCloudStarted(dmm.choasCloudPlayedCount);
        ChaosCloudWin(dmm.chaosClousWin);
        ChaosCloudLost(dmm.chaosCloudLost);

        NewSoldiersTrained(dmm.numberOfTrainedSoldier);
        UpdateLongestYearInPower(dmm.longestYearInPower);
    }

    public void DropDownClicked(int index)
    {
        // The arrow turns 180 degrees on every click, so it flips between open and closed.
        _arrow[index].eulerAngles += new Vector3(0, 0, +180);
        if (_isDropDownOpen)
        {
            _dropDownBackground[index].gameObject.SetActive(false);
            _isDropDownOpen = false;
        }
        else
        {
            _dropDownBackground[index].gameObject.SetActive(true);
            // Only opening fades in; closing hides the background at once.
            StartCoroutine(DropDownShowAnimation(index));
            _isDropDownOpen = true;
        }
    }

    /// <summary>
    /// Fades the background alpha from 0 to elapsed/0.2. For example, 0.05 s in gives 0.25, and the
    /// loop stops once 0.2 s have passed.
    /// </summary>
    IEnumerator DropDownShowAnimation(int index)
    {
        Color tempColor = _dropDownBackground[index].color;
        tempColor.a = 0;
        (_dropDownBackground[index]).color = tempColor;
        float time = 0;
        while (time < 0.2f)
        {
            time += Time.deltaTime;
            tempColor.a = time / 0.2f;
            (_dropDownBackground[index]).color = tempColor;
            yield return null;
        }
    }

    public void CorrectTheFontAndAlignment(bool isRightAlignment, byte languageIndex)
    {
        // Stored before SetMedievalFont(false) so that call restores the new language's font.
        _languageFontIndex = languageIndex;
        // The medieval font is only kept while the language is English.
        if (languageIndex != (int)_language.English && _isMedievalFont)
        {
            SetMedievalFont(false);
        }
        // When the alignment is unchanged, this returns before any loop assigns a font. A language
        // change with the same alignment therefore changes fonts only through the medieval branch
        // above.
        if (_isRightAlignment == isRightAlignment) return;
        _isRightAlignment = isRightAlignment;
        foreach (var textMeshPro in _textMeshProsDontChangeAlignment)
        {
            if(textMeshPro == null) continue;
            textMeshPro.font = _fontAssets[languageIndex];
        }
        foreach (var textMeshPro in _textMeshProsHaveText)
        {
            if(textMeshPro == null) continue;
            textMeshPro.font = _fontAssets[languageIndex];
        }
        if (isRightAlignment)
        {
            foreach (var textMeshPro in _textMeshPros)
            {
                if(textMeshPro == null) continue;
                textMeshPro.font = _fontAssets[languageIndex];
                textMeshPro.alignment = TextAlignmentOptions.Right;
            }
            foreach (var textMeshPro in _textMeshProsNumbers)
            {
                if(textMeshPro == null) continue;
                textMeshPro.font = _fontAssets[languageIndex];
                // Number texts get ForceFix true with right alignment and false with left
                // alignment.
                textMeshPro.ForceFix = true;
            }
        }
        else
        {
            foreach (var textMeshPro in _textMeshPros)
            {
                if(textMeshPro == null) continue;
                textMeshPro.font = _fontAssets[languageIndex];
                textMeshPro.alignment = TextAlignmentOptions.Left;
            }
            foreach (var textMeshPro in _textMeshProsNumbers)
            {
                if(textMeshPro == null) continue;
                textMeshPro.font = _fontAssets[languageIndex];
                textMeshPro.ForceFix = false;
            }
        }
        // The loops above overwrote every font, so an active medieval font is applied again on
        // top.
        if (_isMedievalFont)
        {
            ApplyFont(_fontAssets[_fontAssets.Length - 1]);
        }
    }

    /// <summary>
    /// SetIsOnWithoutNotify syncs every toggle without firing its change listeners, so a toggle
    /// calling this method does not trigger it again.
    /// </summary>
    public void SetMedievalFont(bool isOn)
    {
        _isMedievalFont = isOn;
        foreach (var toggle in _medievalFontToggles)
        {
            if (toggle != null && toggle.isOn != isOn)
            {
                toggle.SetIsOnWithoutNotify(isOn);
            }
        }
        ApplyFont(isOn
            ? _fontAssets[_fontAssets.Length - 1]
            : _fontAssets[_languageFontIndex]);
    }


    /// <summary>
    /// A version of SetMedievalFont(true) that takes no argument.
    /// </summary>
    public void MedievalFontActive()
    {
        SetMedievalFont(true);
    }

    /// <summary>
    /// Sets only the font on all four groups and skips null entries; alignment and ForceFix stay as
    /// they were.
    /// </summary>
    private void ApplyFont(TMP_FontAsset font)
    {
        foreach (var textMeshPro in _textMeshProsDontChangeAlignment)
        {
            if (textMeshPro != null)
                textMeshPro.font = font;
        }

        foreach (var textMeshPro in _textMeshProsHaveText)
        {
            if (textMeshPro != null)
                textMeshPro.font = font;
        }

        foreach (var textMeshPro in _textMeshPros)
        {
            if (textMeshPro != null)
                textMeshPro.font = font;
        }

        foreach (var textMeshPro in _textMeshProsNumbers)
        {
            if (textMeshPro != null)
                textMeshPro.font = font;
        }
    }

    /// <summary>
    /// Card i fills slot 3i with its question, 3i+1 with its right answer and 3i+2 with its left
    /// answer. Card 2 therefore fills slots 6, 7 and 8. The version number rises only after every
    /// slot is written.
    /// </summary>
    public void SetMenuTexts(CardTextData[] cardTexts)
    {
        _menuTexts = cardTexts;
        for (int i = 0; i < cardTexts.Length; i++)
        {
            SetMenuSlot(3 * i, cardTexts[i].question);
            SetMenuSlot(3 * i + 1, cardTexts[i].rightAnswer);
            SetMenuSlot(3 * i + 2, cardTexts[i].leftAnswer);
        }
        _menuTextsVersion++;
    }

    private void SetMenuSlot(int slot, string text)
    {
        // Slots beyond the array or without a component are dropped quietly.
        if (slot < _textMeshProsHaveText.Length && _textMeshProsHaveText[slot] != null)
        {
            _textMeshProsHaveText[slot].text = text;
        }
    }

    /// <summary>
    /// Reverses the slot layout. Slot 7 gives card 7/3 = 2 and remainder 1, which returns that
    /// card's right answer. Without texts or with an out-of-range slot it returns "". It reads
    /// _menuTexts, so it works even for slots with no text component.
    /// </summary>
    public string GetMenuText(int slot)
    {
        if (_menuTexts == null || slot < 0 || slot / 3 >= _menuTexts.Length)
        {
            return "";
        }
        CardTextData cardText = _menuTexts[slot / 3];
        switch (slot % 3)
        {
            case 0: return cardText.question;
            case 1: return cardText.rightAnswer;
            default: return cardText.leftAnswer;
        }
    }

    /// <summary>
    /// Rises by one on each SetMenuTexts call, so a reader can compare it with a stored value to
    /// spot new texts.
    /// </summary>
    public int MenuTextsVersion
    {
        get { return _menuTextsVersion; }
    }

    /// <summary>
    /// Only a larger value replaces the stored maximum and its display in slot 5. The achievement
    /// check runs on every call with the stored maximum.
    /// </summary>
    public void UpdateLongestYearInPower(int newYearInPower)
    {
        if (newYearInPower > _longestYearInPower)
        {
            _longestYearInPower = newYearInPower;
            _textMeshProsNumbers[5].text = _longestYearInPower.ToString();
        }
        Achievements.UnlockWhenReached(Achievements.LongReign, _longestYearInPower, Achievements.LongReignYearsTarget);
    }

    /// <summary>
    /// Shows the year in slot 4 without storing it.
    /// </summary>
    public void UpdateYear(int year)
    {
        _textMeshProsNumbers[4].text = year.ToString();
    }

    /// <summary>
    /// Adds to the Blackjack play count shown in slot 9.
    /// </summary>
    public void BlackJackStarted(int count = 1)
    {
        _blackJackPlayedCount += count;
        _textMeshProsNumbers[9].text = _blackJackPlayedCount.ToString();
    }

    /// <summary>
    /// Slot 10 shows wins per loss with one decimal. With no losses the divisor becomes 1, so 3
    /// wins shows "3.0".
    /// </summary>
    public void BlackJackWin(int count = 1)
    {
        _blackJackWins += count;
        Achievements.UnlockWhenReached(Achievements.BlackjackWins, _blackJackWins, Achievements.BlackjackWinsTarget);
        if (_blackJackLosts != 0)
            _textMeshProsNumbers[10].text = ((float)_blackJackWins / _blackJackLosts).ToString("F1");
        else
            _textMeshProsNumbers[10].text = ((float)_blackJackWins / ( _blackJackLosts + 1)).ToString("F1");


    }

    public void BlackJackLost(int count = 1)
    {
        // A zero count returns early. Otherwise a saved loss total of 0 would compute wins/0 and
        // overwrite the ratio already set by BlackJackWin.
        if (count == 0)
            return;
        _blackJackLosts += count;
        _textMeshProsNumbers[10].text = ((float)_blackJackWins / _blackJackLosts).ToString("F1");
    }

    /// <summary>
    /// Jousting uses slot 11 for plays and slot 12 for the win/loss ratio, following the same rules
    /// as Blackjack.
    /// </summary>
    public void JoustingStarted(int count = 1)
    {
        _joustingPlayedCount += count;
        _textMeshProsNumbers[11].text = _joustingPlayedCount.ToString();
    }

    public void JoustingWin(int count = 1)
    {
        _joustingWins += count;
        Achievements.UnlockWhenReached(Achievements.JoustingWins, _joustingWins, Achievements.JoustingWinsTarget);
        if (_joustingLosts != 0)
            _textMeshProsNumbers[12].text = ((float)_joustingWins / _joustingLosts).ToString("F1");
        else
            _textMeshProsNumbers[12].text = ((float)_joustingWins / ( _joustingLosts + 1) ).ToString("F1");
    }

    public void JoustingLost(int count = 1)
    {
        if (count == 0)
            return;
        _joustingLosts += count;
        _textMeshProsNumbers[12].text = ((float)_joustingWins / _joustingLosts).ToString("F1");
    }

    /// <summary>
    /// Chaos Cloud uses slot 13 for plays and slot 14 for the win/loss ratio, following the same
    /// rules as Blackjack.
    /// </summary>
    public void ChaosCloudStarted(int count = 1)
    {
        _chaosCloudPlayedCount += count;
        _textMeshProsNumbers[13].text = _chaosCloudPlayedCount.ToString();
    }

    public void ChaosCloudWin(int count = 1)
    {
        _chaosCloudWins += count;
        Achievements.UnlockWhenReached(Achievements.ChaosCloudWins, _chaosCloudWins, Achievements.ChaosCloudWinsTarget);
        if (_chaosCloudLosts != 0)
            _textMeshProsNumbers[14].text = ((float)_chaosCloudWins / _chaosCloudLosts).ToString("F1");
        else
            _textMeshProsNumbers[14].text = ((float)_chaosCloudWins / (_chaosCloudLosts + 1)).ToString("F1");

    }

    public void ChaosCloudLost(int count = 1)
    {
        if (count == 0)
            return;
        _chaosCloudLosts += count;
        _textMeshProsNumbers[14].text = ((float)_chaosCloudWins / _chaosCloudLosts).ToString("F1");
    }

    /// <summary>
    /// Slider 1 shows cards seen out of 500; for example, 125 cards sets it to 0.25.
    /// </summary>
    public void NewCardSeen(ushort count = 1)
    {
        _cardsSeen += count;
        Achievements.UnlockWhenReached(Achievements.CardsSeen, _cardsSeen, Achievements.CardsSeenTarget);
        _textMeshProsNumbers[1].text = _cardsSeen.ToString();
        _menuSliders[1].value = _cardsSeen / 500f;
    }

    /// <summary>
    /// Characters seen go to slot 2 and slider 2, out of 500, with no achievement check.
    /// </summary>
    public void NewCharacterSeen(byte count = 1)
    {
        _charactersSeen += count;
        _textMeshProsNumbers[2].text = _charactersSeen.ToString();
        _menuSliders[2].value = _charactersSeen / 500f;
    }

    /// <summary>
    /// Trained soldiers are shown in slot 6 after the achievement check.
    /// </summary>
    public void NewSoldiersTrained(int count = 1)
    {
        _numberOfTrainedSoldiers += count;
        Achievements.UnlockWhenReached(Achievements.SoldiersTrained, _numberOfTrainedSoldiers, Achievements.SoldiersTrainedTarget);
        _textMeshProsNumbers[6].text = _numberOfTrainedSoldiers.ToString();
    }

    /// <summary>
    /// Exactly one of the two hand borders is left active.
    /// </summary>
    public void MenuRightHand(bool isRightHand)
    {
        if (isRightHand)
        {
            handButtonBorders[0].SetActive(true);
            handButtonBorders[1].SetActive(false);
        }
        else
        {
            handButtonBorders[0].SetActive(false);
            handButtonBorders[1].SetActive(true);
        }
    }

    /// <summary>
    /// Read-only access to the counters above.
    /// </summary>
    public ushort CardsSeen => _cardsSeen;

    public byte CharactersSeen => _charactersSeen;

    public int BlackJackPlayedCount => _blackJackPlayedCount;

    public int BlackJackWins => _blackJackWins;

    public int BlackJackLosts => _blackJackLosts;

    public int JoustingPlayedCount => _joustingPlayedCount;

    public int JoustingWins => _joustingWins;

    public int JoustingLosts => _joustingLosts;

    public int ChaosCloudWins => _chaosCloudWins;

    public int ChaosCloudLosts => _chaosCloudLosts;

    public int ChaosCloudPlayedCount => _chaosCloudPlayedCount;

    public int LongestYearInPower => _longestYearInPower;

    public int NumberOfTrainedSoldiers => _numberOfTrainedSoldiers;
}
