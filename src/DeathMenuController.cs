/*
 * Drives the death screen and the Avalon card sequence that follows a king's death. TurnOn locks
 * card input, shows the menu, moves the country under it and starts a coroutine that pulses every
 * registered red state between white and red. RuleAsNewKing undoes each of these steps and unlocks
 * input. Between the two, KingComesToAvalon resets the Avalon counters, and each NextCard call
 * walks parallel card text and number arrays: first a fixed tutorial run, then alternating
 * question and answer cards until a matching answer reaches the last card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DeathMenuController : MonoBehaviour
{
    /// <summary>
    /// Index where tutorial cards stop and question cards start; NextCard also jumps back to it
    /// when the question cards run out.
    /// </summary>
    [SerializeField] private byte _numberOfAvalonTutorialCards = 7;
    [SerializeField] private List<GameObject> _ourWhiteState;

    /// <summary>
    /// Filled through AddRedState and replaced with a fresh list in RuleAsNewKing, so each death
    /// starts with no red states.
    /// </summary>
    private List<Image> _redState = new List<Image>();
    private List<Mask> redStateParentMask = new List<Mask>();
    private List<StateButton> _aEnemyStates = new List<StateButton>();
    [SerializeField] private Transform _deathMenu;
    [SerializeField] private Transform _country;
    [SerializeField] private Transform _map;

    [SerializeField] private RTLTMPro.RTLTextMeshPro _yearsInPower;
    [SerializeField] private RTLTMPro.RTLTextMeshPro _conqueredStates;

    /// <summary>
    /// Parallel to _cardTexts and indexed together. NextCard reads the last number entry using
    /// _cardTexts.Length - 1, so both arrays must have the same length.
    /// </summary>
    private CardNumberData[] _cardNums = new CardNumberData[11];
    private CardTextData[] _cardTexts = new CardTextData[11];

    [SerializeField] private float _blinkingPace;

    private Vector3 _defaultPosition;
    private Vector3 _lastPosition;

    private bool _redStatesBlinking;

    private Coroutine _redStatesBlinkingCoroutine;

    /// <summary>
    /// Starts at 1 because entry 0 is the card that DeadInTutorial inserts, not an Avalon step.
    /// </summary>
    private byte _avalonCardIndex = 1;
    private bool _isPrepareToReturn;
    private int _yearsInAvalon = 0;

    private bool _isQuizTime;
    /// <summary>
    /// Holds the left plus right event value of the current question card. 0 means no party slider
    /// is shown; a nonzero value v maps to slider index v - 1.
    /// </summary>
    private byte _affectedParty;

    public static DeathMenuController instance;

    private void Awake()
    {
        // A second controller destroys itself at once, so the first one stays the only instance.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;
    }

    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        _cardNums = cardNums;
        _cardTexts = cardTexts;
    }

    public void SetCardText(CardTextData[] cardTexts)
    {
        _cardTexts = cardTexts;
    }

    public void TurnOn()
    {
        // Card input stays off while the death screen is up, locked against the year's tax step
        // that may end under it; RuleAsNewKing turns it back on.
        CardController.instance.SetInputLocked(true);
        _deathMenu.gameObject.SetActive(true);
        KingIsDead();
    }

    public void AddRedState(Image newState)
    {
        _redState.Add(newState);
    }

    private void KingIsDead()
    {
        WarsManager.instance.LookCenter(true);
        // Reparenting the country under the menu keeps it visible above the death screen;
        // RuleAsNewKing moves it back to _map.
        _country.SetParent(_deathMenu);
        _conqueredStates.text = WarsManager.instance.GetConqueredStates().ToString();
        // Reads the count into the label before resetting it to zero, so the screen shows the
        // total from the reign that just ended.
        WarsManager.instance.SetConqueredStatesToZero();
        _redStatesBlinking = true;

        // Stops a still-running pulse first, so two coroutines never apply colour steps to the
        // same images.
        if (_redStatesBlinkingCoroutine != null)
        {
            StopCoroutine(_redStatesBlinkingCoroutine);
        }
        _redStatesBlinkingCoroutine = StartCoroutine(RedStatesBlinking());
        UIManager.instance.ShowHideLeftBar(false);
    }

    public void RuleAsNewKing()
    {
        _redStatesBlinking = false;
        if (_redStatesBlinkingCoroutine != null)
        {
            StopCoroutine(_redStatesBlinkingCoroutine);
            _redStatesBlinkingCoroutine = null;
        }

        // Stopping the coroutine can leave images part-way through a fade, so scale and colour are
        // reset here explicitly.
        foreach (Image stateImage in _redState)
        {
            stateImage.transform.localScale = new Vector3(1f, 1f, 1f);
            stateImage.color = Color.white;
        }

        _country.SetParent(_map);
        _country.SetSiblingIndex(2);
        _deathMenu.gameObject.SetActive(false);
        _redState = new List<Image>();
        Debug.Log($"[ASSIST-DEBUG] DeathMenuController.RuleAsNewKing: enabling CardController at frame {Time.frameCount}");
        CardController.instance.SetInputLocked(false);
        CardController.instance.enabled = true;
        WarsManager.instance.RedStatesBelongToOthers();
        StartCoroutine(CardManager.instance.OpenEyes());
        UIManager.instance.ShowHideLeftBar(true);
    }

    private IEnumerator RedStatesBlinking()
    {
        // Each step removes 0.05 from green and blue, so 20 steps turn white (1,1,1) into pure red
        // (1,0,0). One full cycle lasts 0.3 + 1.0 + 0.3 + 1.0 + 0.3 = 2.9 seconds.
        Color colorStep = new Color(0, 0.05f, 0.05f, 0);

        foreach (Image stateImage in _redState)
        {
            stateImage.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            stateImage.color = Color.white;
        }

        // The flag is only checked between cycles; RuleAsNewKing ends the pulse mid-cycle by
        // stopping the coroutine.
        while (_redStatesBlinking)
        {
            yield return new WaitForSeconds(0.3f);

            for (int i = 0; i < 20; i++)
            {
                foreach (Image stateImage in _redState)
                {
                    stateImage.color -= colorStep;
                }
                yield return new WaitForSeconds(0.05f);
            }

            yield return new WaitForSeconds(0.3f);

            for (int i = 0; i < 20; i++)
            {
                foreach (Image stateImage in _redState)
                {
                    stateImage.color += colorStep;
                }
                yield return new WaitForSeconds(0.05f);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void KingComesToAvalon()
    {
        // Read before entering Avalon resets the years in power to 0.
        _yearsInPower.text = CardManager.instance.GetYearInPower().ToString();
        _avalonCardIndex = 1;
        _isPrepareToReturn = false;
        _yearsInAvalon = 0;
        _isQuizTime = true;
        _affectedParty = 0;
    }

    public bool NextCard(bool isRight)
    {
        Debug.Log("NEXTCARDAVALON");
        // Reaching the array length is the end signal. Only a matching answer gets here: it sets
        // the index to Length - 1, which the increment below turns into Length.
        if (_avalonCardIndex == _cardNums.Length)
        {
            return true;
        }

        if (_avalonCardIndex > _cardNums.Length)
        {
            return false;
        }

        // Tutorial cards are shown in order, one per call, with no answer checking.
        if (_avalonCardIndex < _numberOfAvalonTutorialCards)
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
        }
        else
        {
            // Question step. It shows the card, adds a year and highlights the party slider that
            // the answer will be checked against.
            if (_isQuizTime)
            {
                // A retry of the same party keeps its bar: a fade-out would end after the fade-in and hide it.
                if (_affectedParty != 0 && _affectedParty != _cardNums[_avalonCardIndex].rightEventCard + _cardNums[_avalonCardIndex].leftEventCard)
                {
                    CardManager.instance.ShowPartiesSlider((byte)(_affectedParty - 1), false);
                }

                CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
                _isQuizTime = false;
                CardManager.instance.AddToYear(1);
                _yearsInAvalon++;

                _affectedParty = (byte)(_cardNums[_avalonCardIndex].rightEventCard + _cardNums[_avalonCardIndex].leftEventCard);
                CardManager.instance.ShowPartiesSlider((byte)(_affectedParty - 1), true);
            }
            else
            {
                // Answer step. If the chosen side's event value on the card before the index
                // equals the stored party, the final card is shown. Otherwise the next card is
                // shown and the following call asks a new question.
                if (isRight)
                {
                    if (_cardNums[_avalonCardIndex - 1].rightEventCard == _affectedParty)
                    {
                        CardManager.instance.SetupForBlackjack(_cardTexts[_cardTexts.Length - 1], _cardNums[_cardTexts.Length - 1]);
                        _avalonCardIndex = (byte)(_cardNums.Length - 1);
                    }
                    else
                    {
                        CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
                        _isQuizTime = true;
                    }
                }
                else
                {
                    if (_cardNums[_avalonCardIndex - 1].leftEventCard == _affectedParty)
                    {
                        CardManager.instance.SetupForBlackjack(_cardTexts[_cardTexts.Length - 1], _cardNums[_cardTexts.Length - 1]);
                        _avalonCardIndex = (byte)(_cardNums.Length - 1);
                    }
                    else
                    {
                        CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
                        _isQuizTime = true;
                    }
                }
            }
        }

        // Wraps the question cards so the final card is reached only through a matching answer.
        // For example, with 11 cards and 7 tutorial cards, the index goes back to 7 instead of
        // moving on to 10.
        if(_avalonCardIndex + 2 == _cardNums.Length)
        {
            _avalonCardIndex = _numberOfAvalonTutorialCards;
        }
        else
        {
            _avalonCardIndex++;
        }

        return false;
    }

    public void DeadInTutorial()
    {
        // Skips the insert when entry 0 is already waiting in the deck, so repeated deaths do not
        // add duplicates.
        if(AssetBundleManager.instance.IsCardWaitingInDeck(_cardNums[0]))
        {
            return;
        }

        AssetBundleManager.instance.InsertToCardsList(_cardTexts[0], _cardNums[0], false);
    }

    public void DangerInNextCards()
    {

    }
}
