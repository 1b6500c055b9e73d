using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a map's story cards: queues the start card of each conquered state, plays them one sequence
/// at a time, and handles the Excalibur questions that send the player forward or back.
/// </summary>
public class MapEventsHandler : MonoBehaviour
{
    private const byte ExcaliburWorthyAnswerEvent = 60;
    private const byte ExcaliburUnworthyAnswerEvent = 61;
    private const byte ExcaliburRetryEvent = 62;

    [HeaderAttribute("Excalibur")]
    [SerializeField]
    private byte _excaliburInventoryIndex = 3;
    [SerializeField]
    private string _excaliburAnimatorTrigger = "Excalibur";

    private CardTextData[] _cardTexts = new CardTextData[0];
    private CardNumberData[] _cardNums = new CardNumberData[0];

    /// <summary>
    /// Card lookup both by object and by id; both are built together in SetCardTextAndNum.
    /// </summary>
    private readonly Dictionary<CardNumberData, int> _indexByNum = new();
    private readonly Dictionary<int, int> _indexById = new();
    // main cards (first two digits even)
    private readonly List<int> _mainCardIndices = new();

    /// <summary>
    /// Saved with the progress, so a state queues its start card only once across sessions.
    /// </summary>
    private readonly HashSet<short> _triggeredStateIds = new();
    private readonly List<int> _pendingStartCardIds = new();

    public static MapEventsHandler instance;
    private int _excaliburQuestionCount;

    // id of the start card whose sequence is playing, 0 when none
    private int _runningStartCardId;

    // Next-card override: TryGetNextCard takes whatever is set and clears
    // it. The flag keeps a null target distinct from "no override set".
    private bool _hasNextOverride;
    private CardNumberData _nextOverride;

    private int _excaliburAnswers;
    private int _excaliburWorthyAnswers;
    private int _excaliburFailedAttempts;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
    }

    // The map bundle's cards: texts and numbers, index for index.
    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        _cardTexts = cardTexts;
        _cardNums = cardNums;

        _indexByNum.Clear();
        _indexById.Clear();
        _mainCardIndices.Clear();
        // The count is rebuilt for each bundle: every card with a worthy or unworthy event on
        // either side counts as one question.
        _excaliburQuestionCount = 0;

        for (int i = 0; i < _cardNums.Length; i++)
        {
            CardNumberData num = _cardNums[i];
            // When two cards share an id, the later index wins in _indexById.
            _indexByNum[num] = i;
            _indexById[num.id] = i;
            if (IsMainCardId(num.id))
                _mainCardIndices.Add(i);
            if (IsExcaliburAnswer(num.rightEventCard) || IsExcaliburAnswer(num.leftEventCard))
                _excaliburQuestionCount++;
        }

        // Validate only logs errors; a broken bundle still loads.
        Validate();
    }

    // Every map card's wordings: one text per card number, in order.
    public void SetCardText(CardTextData[] cardTexts)
    {
        _cardTexts = cardTexts;

        if (_cardTexts.Length != _cardNums.Length)
            Debug.LogError($"{nameof(MapEventsHandler)}: map bundle has {_cardTexts.Length} texts but {_cardNums.Length} cards for this language.");
    }

    // A main card's id starts with two digits forming an even number.
    private static bool IsMainCardId(int id)
    {
        string idString = id.ToString();
        // For example, 4203 starts with 42 and is a main card; 3105 starts with 31 and is not; ids
        // with one digit never are.
        return idString.Length >= 2 && int.Parse(idString.Substring(0, 2)) % 2 == 0;
    }

    // =====================================================================
    // VALIDATION
    // =====================================================================

    private static bool IsExcaliburAnswer(byte eventId) => eventId == ExcaliburWorthyAnswerEvent || eventId == ExcaliburUnworthyAnswerEvent;
    private static bool IsExcaliburRetry(CardNumberData card) => card != null && (card.rightEventCard == ExcaliburRetryEvent || card.leftEventCard == ExcaliburRetryEvent);

    private void Validate()
    {
        if (_cardTexts.Length != _cardNums.Length)
            Debug.LogError($"{nameof(MapEventsHandler)}: map bundle has {_cardTexts.Length} texts but {_cardNums.Length} cards.");

        // The Excalibur win goes to the main card after the running start card, so a bundle needs
        // at least two.
        if (_mainCardIndices.Count < 2)
            Debug.LogError($"{nameof(MapEventsHandler)}: map bundle needs at least 2 main cards (Excalibur start + win), found {_mainCardIndices.Count}.");

        if (_excaliburQuestionCount == 0)
            Debug.LogError($"{nameof(MapEventsHandler)}: no Excalibur question in the map bundle (no card with event {ExcaliburWorthyAnswerEvent}/{ExcaliburUnworthyAnswerEvent}).");

        foreach (CardNumberData num in _cardNums)
        {
            // every target that isn't end (null) must be another card in this bundle
            if (num.RightNextCard != null && !_indexByNum.ContainsKey(num.RightNextCard))
                Debug.LogError($"{nameof(MapEventsHandler)}: map card {num.id}'s right answer links outside the map bundle.");
            if (num.LeftNextCard != null && !_indexByNum.ContainsKey(num.LeftNextCard))
                Debug.LogError($"{nameof(MapEventsHandler)}: map card {num.id}'s left answer links outside the map bundle.");

            // an Excalibur retry card must point at the first question
            if (IsExcaliburRetry(num) && num.RightNextCard == null)
                Debug.LogError($"{nameof(MapEventsHandler)}: Excalibur retry card {num.id} has no right-answer link (it should point to the first question).");
        }

        // every scene state with a start card must point at a real main card
        foreach (FirstConquestCards conquestCards in Object.FindObjectsByType<FirstConquestCards>(FindObjectsInactive.Include))
        {
            if (conquestCards.StartCardId == 0) continue;

            if (!_indexById.TryGetValue(conquestCards.StartCardId, out int cardIndex))
            {
                Debug.LogError($"{nameof(MapEventsHandler)}: {conquestCards.name} starts map card {conquestCards.StartCardId}, which isn't in the map bundle.", conquestCards);
                continue;
            }

            if (!_mainCardIndices.Contains(cardIndex))
            {
                Debug.LogError($"{nameof(MapEventsHandler)}: {conquestCards.name} starts map card {conquestCards.StartCardId}, which isn't a main card (first two digits must be even).", conquestCards);
                continue;
            }
        }
    }

    // =====================================================================
    // PROGRESS MEMORY
    // =====================================================================

    // Restores the map's progress from a save.
    public void SaveFound(PlayerData.DataMapEvents data)
    {
        // With no saved data, the current progress is kept rather than cleared.
        if (data == null) return;

        _triggeredStateIds.Clear();
        if (data.triggeredStateIds != null)
            _triggeredStateIds.UnionWith(data.triggeredStateIds);

        _pendingStartCardIds.Clear();
        if (data.pendingStartCardIds != null)
            _pendingStartCardIds.AddRange(data.pendingStartCardIds);
    }

    // Current memory for the next save: every state captured, and map card
    // numbers still waiting to play.
    public List<short> GetTriggeredStateIds() => new List<short>(_triggeredStateIds);
    public List<int> GetPendingStartCardIds() => new List<int>(_pendingStartCardIds);

    // =====================================================================
    // QUEUE
    // =====================================================================

    // A conquered state with a start card queues that card, once per state.
    // States without a start card aren't remembered, so a start card added
    // to one later still gets to play.
    public void OnStateConquered(StateButton state)
    {
        FirstConquestCards conquestCards = state.GetComponent<FirstConquestCards>();
        if (conquestCards == null || conquestCards.StartCardId == 0) return;

        short stateId = WarsManager.instance.GetStateId(state);
        // Marked before the bundle check, so a start card missing from the bundle never plays for
        // that state even after the bundle is fixed.
        if (!_triggeredStateIds.Add(stateId)) return;

        if (!_indexById.ContainsKey(conquestCards.StartCardId))
        {
            Debug.LogError($"{nameof(MapEventsHandler)}: {state.name} starts map card {conquestCards.StartCardId}, which isn't in the map bundle.", state);
            return;
        }

        _pendingStartCardIds.Add(conquestCards.StartCardId);
    }

    // Overrides the card TryGetNextCard hands out next, null included.
    private void SetNextCard(CardNumberData next)
    {
        _hasNextOverride = true;
        _nextOverride = next;
    }

    public bool OwnsCard(CardNumberData card) =>
        card != null && _indexByNum.ContainsKey(card);

    // =====================================================================
    // TRIGGERS
    // =====================================================================

    // Picks the oldest pending start card only when no sequence is already
    // playing, so queued start cards play one after the other.
    public bool TryTakePendingStartCard(out CardTextData text, out CardNumberData num)
    {
        text = null;
        num = null;

        // At most one sequence runs at a time; the others wait in order.
        if (_runningStartCardId != 0) return false;

        for (int i = 0; i < _pendingStartCardIds.Count; i++)
        {
            if (_indexById.TryGetValue(_pendingStartCardIds[i], out int cardIndex))
            {
                _runningStartCardId = _pendingStartCardIds[i];
                // Each sequence starts with its Excalibur counts at zero.
                ResetExcalibur();
                text = _cardTexts[cardIndex];
                num = _cardNums[cardIndex];
                return true;
            }
        }
        return false;
    }

    // Returns whether the next card is one the bundle has; if not, the
    // running sequence ends.
    public bool TryGetNextCard(CardNumberData answered, bool isRight, out CardTextData text, out CardNumberData num)
    {
        // default: the answer's link; an override set by SetNextCard
        // replaces it.
        CardNumberData next = _hasNextOverride ? _nextOverride : (isRight ? answered.RightNextCard : answered.LeftNextCard);
        _hasNextOverride = false;
        _nextOverride = null;

        if (next != null && _indexByNum.TryGetValue(next, out int cardIndex))
        {
            text = _cardTexts[cardIndex];
            num = _cardNums[cardIndex];
            return true;
        }

        // A null link or one outside the bundle ends the sequence and removes its start card from
        // the queue.
        EndRunningSequence();
        text = null;
        num = null;
        return false;
    }

    private void EndRunningSequence()
    {
        if (_runningStartCardId == 0) return;

        _pendingStartCardIds.Remove(_runningStartCardId);
        _runningStartCardId = 0;
        ResetExcalibur();
    }

    // The main card following the start card's one in table order, or null.
    private CardNumberData MainCardAfter(int startCardId)
    {
        if (!_indexById.TryGetValue(startCardId, out int cardIndex))
            return null;

        // -1 when the start card is not a main card.
        int mainCardOffset = _mainCardIndices.IndexOf(cardIndex);
        if (mainCardOffset < 0 || mainCardOffset + 1 >= _mainCardIndices.Count)
            return null;

        return _cardNums[_mainCardIndices[mainCardOffset + 1]];
    }

    // =====================================================================
    // EXCALIBUR
    //
    // Once every Excalibur question is answered, all worthy answers win;
    // anything else sends the player back to a question.
    // =====================================================================

    // The Excalibur intro card's icon, shown on the next card.
    public void ExcaliburIntro()
    {
        CardManager.instance.ShowCardAccessoriesOnNextCard();
    }

    public void ExcaliburAnswer(bool worthy)
    {
        _excaliburAnswers++;
        if (worthy) _excaliburWorthyAnswers++;
        // Answers are counted until every question is answered, so a question answered twice
        // counts twice.
        if (_excaliburAnswers < _excaliburQuestionCount) return;

        // A win needs every answer to be worthy; one unworthy answer sends the player back.
        bool allWorthy = _excaliburWorthyAnswers == _excaliburQuestionCount;
        _excaliburAnswers = 0;
        _excaliburWorthyAnswers = 0;

        if (allWorthy)
        {
            Achievements.Unlock(Achievements.Excalibur);
            // A null result, when there is no later main card, ends the sequence on the next card.
            SetNextCard(MainCardAfter(_runningStartCardId));
            CardManager.instance.PlayMagicItemAnimation(_excaliburAnimatorTrigger, _excaliburInventoryIndex);
        }
        else
        {
            CardManager.instance.SetCardAccessoriesVisible(false);

            // Go back along the left links through retry cards, one step
            // further for each failed attempt.
            CardNumberData back = CardManager.instance.CurrentCardNumbers.LeftNextCard;
            // Each failed attempt goes one retry card further back, stopping when the next left
            // link is no longer a retry card.
            for (int i = 0; i < _excaliburFailedAttempts && back != null && IsExcaliburRetry(back.LeftNextCard); i++)
                back = back.LeftNextCard;
            // Counted after the walk, so the first failure goes back zero extra steps.
            _excaliburFailedAttempts++;

            SetNextCard(back);
        }
    }

    // The retry card's right answer: its right link, with the icon shown.
    public void ExcaliburRetry()
    {
        SetNextCard(CardManager.instance.CurrentCardNumbers.RightNextCard);
        CardManager.instance.ShowCardAccessoriesOnNextCard();
    }

    private void ResetExcalibur()
    {
        _excaliburAnswers = 0;
        _excaliburWorthyAnswers = 0;
        _excaliburFailedAttempts = 0;
    }
}
