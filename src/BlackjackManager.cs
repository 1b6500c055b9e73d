/*
 * Runs a blackjack round against a dealer, drawn as animated UI cards, and routes each prompt and
 * result through CardManager using text and number entries picked from fixed slots of two arrays.
 * GameStart clears the table, refills a 52-card deck and draws the player's first card; a
 * coroutine then deals the dealer's face-up card, animates the player's card and deals the
 * dealer's face-down card. After that, outside calls to Hit and Stand drive play. Stand lets the
 * dealer reveal and draw to 17 before the scores are compared. Every draw goes through DrawCard,
 * which overwrites _lastDrawnCard and adds to one soft-ace counter used by both hands, so callers
 * copy the card reference and move the dealer's aces into _dealerAces straight after each draw.
 * The arrays must be supplied through SetCardTextAndNum before anything indexes them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
public class BlackjackManager : MonoBehaviour
{
    /// <summary>
    /// Single live instance, set by the first Awake; any later copy destroys itself.
    /// </summary>
    public static BlackjackManager instance;
    /// <summary>
    /// SlotMin takes the column as index % 4 and the row as index / 4, so the fifth card wraps to a
    /// new row.
    /// </summary>
    const int CardsPerRow = 4;
    const float SlotWidth = 0.2f;
    const float CardHeightFraction = 0.15f; // card height as fraction of canvas height
    const float PlayerRowBaseY = 0.075f; // y of first player row
    const float PlayerRowStepY = 0.2f; // spacing between player rows
    const float DealerRowBaseY = 0.775f; // y of first dealer row
    const float DealerRowStepY = -0.2f; // spacing between dealer rows, grows downward
    /// <summary>
    /// Deck positions 0..51 map to a suit of index / 13 and a rank of index % 13.
    /// </summary>
    const int DeckSize = 52;
    const int RanksPerSuit = 13;
    /// <summary>
    /// Indexed by suit, 0..3.
    /// </summary>
    [SerializeField] private Sprite[] _shapesSprites = new Sprite[4];
    /// <summary>
    /// Indexed by rank minus 10, so ranks 10, 11 and 12 use entries 0, 1 and 2.
    /// </summary>
    [SerializeField] private Sprite[] _blackjackCharacters = new Sprite[3];
    /// <summary>
    /// Ranks 0..9 use entry rank + 1 (1..10), and the three face ranks use entry 10; DrawCard reads
    /// no other entry.
    /// </summary>
    [SerializeField] private Sprite[] _medievalNumbers = new Sprite[11];
    [Header("Card Visuals"), SerializeField] private Transform _mainGameCard;
    /// <summary>
    /// Cloned under _cardBox for each draw; child 0 must be the shadow Image and child 1 the pivot,
    /// whose first child holds the face images at child indices 0 to 3.
    /// </summary>
    [SerializeField] private RectTransform _baseCardPrefab;
    /// <summary>
    /// Back overlay for the dealer's face-down card; it stays attached until FlipAnimation hides
    /// it.
    /// </summary>
    [SerializeField] private RectTransform _backCard;
    /// <summary>
    /// Back overlay reused for every face-up deal; PlayCardAnimation hides it once the turn passes
    /// edge-on.
    /// </summary>
    [SerializeField] private RectTransform _backCardSecond;
    [SerializeField] private Transform _cardBox;
    [Header("UI"), SerializeField] private Animator _questionAnimator;
    [SerializeField] private Button _blackjackButton;
    [SerializeField] private GameObject _blackjackLock;
    [SerializeField] private AudioClip _cardFlippingSFX;

    private int _playerScore;
    private int _dealerScore;
    /// <summary>
    /// Aces currently counted as 11 that can still fall back to 1 by subtracting 10. DrawCard adds
    /// to it for either hand, so during the deal the dealer's share is moved into _dealerAces.
    /// </summary>
    private byte _softAceCount;
    /// <summary>
    /// Dealer's soft aces, held apart during the player's turn and copied back into _softAceCount
    /// in EndGame.
    /// </summary>
    private int _dealerAces;
    /// <summary>
    /// Slots as the code uses them: 0 readiness card, 1 onward tutorial steps, 4 running score, 5
    /// bust, 6 tie, 7 loss, 8 stand and win, 9 stand after bust, 10 closing, 11 too little party
    /// value.
    /// </summary>
    CardNumberData[] _cardNums = new CardNumberData[12];
    CardTextData[] _cardTexts = new CardTextData[12];
    /// <summary>
    /// Cards already placed per side; the next card goes to the slot of this index, and the count
    /// rises only after its animation ends.
    /// </summary>
    private int _countOfPlayerCards;
    private int _countOfDealerCards;
    /// <summary>
    /// Overwritten by every DrawCard, so the player and dealer references below must be copied
    /// before the next draw.
    /// </summary>
    private RectTransform _lastDrawnCard;
    private RectTransform _lastPlayerCard;
    private RectTransform _lastDealerCard;
    
    /// <summary>
    /// Undrawn deck indices; a draw swaps the picked entry with the last one and removes the last,
    /// so order is not kept.
    /// </summary>
    readonly List<int> _availableCardIndices = new List<int>(DeckSize);

    /// <summary>
    /// Slot shown by the next tutorial step; PreGame sets it to 1 and each step moves it on by one.
    /// </summary>
    byte _tutorialIndex;

    void Awake()
    {
        // A second manager removes itself at once, before its own Start or Update can run.
        if (instance)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
    }
    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        // The arrays are stored by reference, so later changes made by the caller show up here
        // too.
        _cardNums = cardNums;
        _cardTexts = cardTexts;
    }
    
    public void SetCardText(CardTextData[] cardTexts)
    {
        _cardTexts = cardTexts;
    }

    public void GetReadyBlackJack()
    {
        // When slot 0's card is already queued or already shown, it is nudged instead of being
        // inserted a second time.
        if (AssetBundleManager.instance.IsCardWaitingInDeck(_cardNums[0]) || CardManager.instance.CurrentCardNumbers == _cardNums[0])
        {
            CardManager.instance.NudgeNewCard(0);
            return;
        }
        
        AssetBundleManager.instance.InsertToCardsList(_cardTexts[0], _cardNums[0]);
    }

    public void PreGame()
    {
        _tutorialIndex = 1;
        CardManager.instance.SetBlackJackOrTutorialStatus(true);
        StartCoroutine(NextTutorialWithTimer());
    }

    public void GameStart()
    {
        CardManager.instance.SetBlackJackOrTutorialStatus(true);
        // When party value 3 is under 0.05 no round is dealt: slot 11 is shown, and the amount
        // from BlackJackWithdrawingMoney is read now but added to that party only after a
        // one-second delay.
        if (CardManager.instance.GetPartysValue()[3] < 0.05f)
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[11], _cardNums[11]);
            StartCoroutine(ActiveCardControllerWithDelay(1.7f));
            StartCoroutine(AddToPartyWithDelay(3, CardManager.instance.BlackJackWithdrawingMoney()));
            return;
        }
        MenuManager.instance.BlackJackStarted();
        // Old cards and the deck are reset before any state is zeroed, so the new round starts
        // from 52 cards on an empty table.
        PrepareCardBox();
        ResetDeck();
        _playerScore = 0;
        _softAceCount = 0;
        _dealerScore = 0;
        _dealerAces = 0;
        _countOfPlayerCards = 0;
        _countOfDealerCards = 0;
        // The player's first card is drawn now but sits unmoved until GameStartIEnumerator
        // animates it into player slot 0.
        _playerScore = DrawCard(_playerScore);
        _lastPlayerCard = _lastDrawnCard;
        StartCoroutine(GameStartIEnumerator());
    }

    public void Hit()
    {
        _playerScore = DrawCard(_playerScore);
        _lastPlayerCard = _lastDrawnCard;
        _questionAnimator.gameObject.SetActive(false);
        // Over 21 with a soft ace is not a bust: one ace drops to 1. For example, soft 17 (ace and
        // six) plus an eight is 25, which becomes 15 with no soft aces left.
        if (_playerScore > 21)
        {
            if (_softAceCount > 0)
            {
                _softAceCount--;
                _playerScore -= 10;
                // In the prompt texts, "+" is replaced by the player's score.
                CardManager.instance.SetupForBlackjack(_cardTexts[4].question.Replace("+", _playerScore.ToString()),
                    _cardTexts[4].rightAnswer, _cardTexts[4].leftAnswer, _cardNums[4]);
            }
            else
            {
                CardManager.instance.SetupForBlackjack(_cardTexts[5].question.Replace("+", _playerScore.ToString()),
                    _cardTexts[5].rightAnswer, _cardTexts[5].leftAnswer, _cardNums[5]);
                // The loss is reported here, but the round only ends when Stand runs EndGame,
                // which then shows slot 9.
                MenuManager.instance.BlackJackLost();
            }
        }
        else
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[4].question.Replace("+", _playerScore.ToString()),
                _cardTexts[4].rightAnswer, _cardTexts[4].leftAnswer, _cardNums[4]);
        }
        StartCoroutine(HitIEnumerator());
    }

    public void Stand()
    {
        StartCoroutine(EndGame());
    }

    public void CloseTheGame()
    {
        _backCard.gameObject.SetActive(false);
        CardManager.instance.SetupForBlackjack(_cardTexts[10].question, _cardTexts[10].rightAnswer, _cardTexts[10].leftAnswer, _cardNums[10]);
        _cardBox.gameObject.SetActive(false);
        // Both back overlays are moved out of the box first, so the loop below does not destroy
        // them with the dealt cards.
        _backCard.parent = _cardBox.parent;
        _backCardSecond.parent = _cardBox.parent;
        // Destroy takes effect at the end of the frame, so childCount stays the same and every
        // index stays valid during the loop.
        for (int destroyIndex = 0; destroyIndex < _cardBox.childCount; destroyIndex++)
        {
            Destroy(_cardBox.GetChild(destroyIndex).gameObject);
        }
        StartCoroutine(ActiveCardControllerWithDelay(0.5f));
    }

    public void NextTutorial()
    {
        StartCoroutine(NextTutorialWithTimer());
    }

    public void ActiveBlackjackButton()
    {
        // Unlocks the blackjack button and clears the minigame flag on CardManager.
        _blackjackButton.interactable = true;
        _blackjackLock.SetActive(false);
        CardManager.instance.SetBlackJackOrTutorialStatus(false);
    }

    public RectTransform GetBlackJackButtonRectTransform()
    {
        return _blackjackButton.GetComponent<RectTransform>();
    }
    
    IEnumerator GameStartIEnumerator()
    {
        _questionAnimator.gameObject.SetActive(false);
        bool playerHasSoftAce = false;
        // The prompt shows the one-card player score while the first dealer card is drawn a second
        // later.
        CardManager.instance.SetupForBlackjack(_cardTexts[4].question.Replace("+", _playerScore.ToString()), _cardTexts[4].rightAnswer, _cardTexts[4].leftAnswer, _cardNums[4]);
        yield return new WaitForSeconds(1f);
        byte playerSoftAces = _softAceCount;
        _dealerScore = DrawCard(_dealerScore);
        // A soft ace added by this draw belongs to the dealer; the player's own stays counted.
        if (_softAceCount > playerSoftAces)
        {
            _softAceCount = playerSoftAces;
            _dealerAces = 1;
        }

        // The dealer's up card moves first, then the player's first card; the player path waits
        // one second because the dealer score is no longer zero.
        yield return HitIEnumerator(false);
        yield return HitIEnumerator();
        if (_softAceCount > 0)
            playerHasSoftAce = true;
        _dealerScore = DrawCard(_dealerScore);
        // A dealer ace drawn second counts as a soft ace only if it pushed the counter past the
        // player's share. A player with one soft ace plus a dealer ace drawn on 10 reaches 2 and
        // moves one to the dealer. An ace drawn on the dealer's first ace (score 11) counts as 1
        // and adds nothing.
        if (_softAceCount > 1 || (_softAceCount > 0 && !playerHasSoftAce))
        {
            _softAceCount--;
            _dealerAces++;
        }
        // The second dealer card flies in face down under _backCard and stays hidden until EndGame
        // flips it.
        _lastDealerCard = _lastDrawnCard;
        yield return MoveDealerCard();

        Debug.Log($"[ASSIST-DEBUG] BlackJackManager (dealer second card): enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }

    IEnumerator EndGame()
    {
        // A busted player already got the loss in Hit, so the dealer neither reveals nor draws.
        if (_playerScore > 21)
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[9].question, _cardTexts[9].rightAnswer, _cardTexts[9].leftAnswer, _cardNums[9]);
            _questionAnimator.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
        }
        else
        {
            // A blank question keeps slot 8's answers while the dealer plays; the result text is
            // written once the dealer stops.
            CardManager.instance.SetupForBlackjack(" ", _cardTexts[8].rightAnswer, _cardTexts[8].leftAnswer, _cardNums[8]);
            _questionAnimator.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
            // FlipAnimation works on _lastDrawnCard, so the hidden dealer card is selected first.
            _lastDrawnCard = _lastDealerCard;
            yield return FlipAnimation(new Vector2(0.03f, 0.015f), 0.18f, 0.12f);
            
            // The dealer draws to 17; the player's turn is over, so the soft-ace count now holds
            // the dealer's, and a soft ace drops to 1 when the dealer goes over 21.
            _softAceCount = (byte)_dealerAces;
            // The dealer stands on every total from 17 up, soft ones included: an ace and a six
            // give 17 and stop.
            while (_dealerScore < 17)
            {
                _dealerScore = DrawCard(_dealerScore);
                // Only one ace softens per draw. For example, 16 (soft ace plus five) draws a nine
                // to 25, drops to 15 and keeps drawing.
                if (_dealerScore > 21 && _softAceCount > 0)
                {
                    _softAceCount--;
                    _dealerScore -= 10;
                }
                yield return HitIEnumerator(false);
            }

            string question;
            // Dealer bust or a lower dealer total is a win worth 0.1 to party 3; a tie is worth
            // 0.05, and a loss adds nothing.
            if (_dealerScore > 21 || _dealerScore < _playerScore)
            {
                MenuManager.instance.BlackJackWin();
                // In the result texts, "+" is replaced by the player score and "#" by the dealer
                // score.
                question = _cardTexts[8].question.Replace("+", _playerScore.ToString()).Replace("#", _dealerScore.ToString());
                CardManager.instance.AddToParty(3, 0.1f);
            }
            else if (_dealerScore > _playerScore)
            {
                MenuManager.instance.BlackJackLost();
                question = _cardTexts[7].question.Replace("+", _playerScore.ToString()).Replace("#", _dealerScore.ToString());
            }
            else
            {
                question = _cardTexts[6].question.Replace("+", _playerScore.ToString()).Replace("#", _dealerScore.ToString());
                CardManager.instance.AddToParty(3, 0.05f);
            }
            CardManager.instance.WriteInQuestion(question);
        }

        Debug.Log($"[ASSIST-DEBUG] BlackJackManager.EndGame: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
        _questionAnimator.gameObject.SetActive(true);
        _questionAnimator.SetTrigger("ShowQuestion");
    }

    /// <summary>
    /// Animates the newest card into the next slot of its side. The player path waits one second
    /// once the dealer has cards, re-enables CardController and shows the question again; the
    /// dealer path does neither.
    /// </summary>
    IEnumerator HitIEnumerator(bool isPlayer = true)
    {
        if (isPlayer)
        {
            if (_dealerScore != 0)
                yield return new WaitForSeconds(1f);
            yield return PlayCardAnimation(_lastPlayerCard, SlotMin(_countOfPlayerCards, PlayerRowBaseY, PlayerRowStepY), SlotMax(_countOfPlayerCards, PlayerRowBaseY, PlayerRowStepY), 0.75f, _backCardSecond, true);
            _countOfPlayerCards++;
            Debug.Log($"[ASSIST-DEBUG] BlackJackManager.HitIEnumerator: enabling CardController at frame {Time.frameCount}");
            CardController.instance.enabled = true;
            _questionAnimator.gameObject.SetActive(true);
            _questionAnimator.SetTrigger("ShowQuestion");
        }
        else
        {
            yield return PlayCardAnimation(_lastDrawnCard, SlotMin(_countOfDealerCards, DealerRowBaseY, DealerRowStepY), SlotMax(_countOfDealerCards, DealerRowBaseY, DealerRowStepY), 0.5f, _backCardSecond, true);
            _countOfDealerCards++;
        }
    }

    IEnumerator MoveDealerCard()
    {
        // The dealer's hidden card is turned 180° about Y as a whole, so FlipAnimation's further
        // -180° brings its face back to 0°.
        _lastDrawnCard.eulerAngles = new Vector3(0,180,0);
        yield return PlayCardAnimation(_lastDrawnCard, SlotMin(_countOfDealerCards, DealerRowBaseY, DealerRowStepY), SlotMax(_countOfDealerCards, DealerRowBaseY, DealerRowStepY), 0.5f, _backCard, false);
        _countOfDealerCards++;
    }

    IEnumerator NextTutorialWithTimer()
    {
        // Shows the tutorial slot first, then moves on, so PreGame's index 1 is the first step
        // shown.
        CardManager.instance.SetupForBlackjack(_cardTexts[_tutorialIndex].question,
            _cardTexts[_tutorialIndex].rightAnswer, _cardTexts[_tutorialIndex].leftAnswer, _cardNums[_tutorialIndex]);
         _tutorialIndex ++;
        yield return new WaitForSeconds(0.5f);
        Debug.Log($"[ASSIST-DEBUG] BlackJackManager.NextTutorialWithTimer: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }

    IEnumerator ActiveCardControllerWithDelay(float time)
    {
        yield return new WaitForSeconds(time);
        Debug.Log($"[ASSIST-DEBUG] BlackJackManager.ActiveCardControllerWithDelay: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }

    /// <summary>
    /// The party is raised and the minigame flag cleared after one second, together with the 1.7 s
    /// controller re-enable started by GameStart.
    /// </summary>
    IEnumerator AddToPartyWithDelay(byte partyIndex, float amount)
    {
        yield return new WaitForSeconds(1f);
        CardController.instance.PartyGoUp(partyIndex);
        CardManager.instance.AddToParty(partyIndex, amount);
        CardManager.instance.SetBlackJackOrTutorialStatus(false);
    }

    void PrepareCardBox()
    {
        // Same teardown as CloseTheGame, except the box is turned back on to take the new round's
        // cards.
        _backCard.gameObject.SetActive(false);
        _cardBox.gameObject.SetActive(false);
        _backCard.parent = _cardBox.parent;
        _backCardSecond.parent = _cardBox.parent;
        for (int destroyIndex = 0; destroyIndex < _cardBox.childCount; destroyIndex++)
        {
            Destroy(_cardBox.GetChild(destroyIndex).gameObject);
        }
        _cardBox.gameObject.SetActive(true);
    }

    void ResetDeck()
    {
        _availableCardIndices.Clear();
        for (int i = 0; i < DeckSize; i++)
            _availableCardIndices.Add(i);
    }

    int DrawCard(int score)
    {
        // The deck refills itself when empty, so a draw always finds a card.
        if (_availableCardIndices.Count == 0)
            ResetDeck();
        // Swap-remove example: with all 52 left, picking position 5 takes card 5, moves card 51
        // into position 5 and drops the last entry, leaving 51 cards.
        int pickedPos = Random.Range(0, _availableCardIndices.Count);
        int cardIndex = _availableCardIndices[pickedPos];
        int lastPos = _availableCardIndices.Count - 1;

        _availableCardIndices[pickedPos] = _availableCardIndices[lastPos];
        _availableCardIndices.RemoveAt(lastPos);

        _lastDrawnCard = Instantiate(_baseCardPrefab.gameObject, _cardBox).GetComponent<RectTransform>();

        // For example, index 27 gives suit 2 and rank 1, which adds rank + 1 = 2 to the score.
        int suit = cardIndex / RanksPerSuit;
        int rank = cardIndex % RanksPerSuit;
        // The number image serves ranks 0..9; the face ranks 10..12 use the character and
        // face-number images instead.
        _lastDrawnCard.GetChild(1).GetChild(0).GetChild(1).gameObject.SetActive(rank < 10);
        _lastDrawnCard.GetChild(1).GetChild(0).GetChild(0).GetComponent<Image>().sprite = _shapesSprites[suit];
        switch (rank)
        {
            case 0:
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(1).GetComponent<Image>().sprite = _medievalNumbers[1];
                // An ace counts 11 only when the total stays at or under 21: on 10 it makes a soft
                // 21, and on 11 it adds 1 for 12.
                if (score < 11)
                {
                    _softAceCount++;
                    score += 11;
                }
                else
                    score++;
                break;
            case 10:
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(3).gameObject.SetActive(true);
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(2).gameObject.SetActive(true);
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(3).GetComponent<Image>().sprite = _blackjackCharacters[0];
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(2).GetComponent<Image>().sprite = _medievalNumbers[10];
                score += 10;
                break;
            case 11:
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(3).gameObject.SetActive(true);
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(2).gameObject.SetActive(true);
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(3).GetComponent<Image>().sprite = _blackjackCharacters[1];
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(2).GetComponent<Image>().sprite = _medievalNumbers[10];
                score += 10;
                break;
            case 12:
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(3).gameObject.SetActive(true);
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(2).gameObject.SetActive(true);
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(3).GetComponent<Image>().sprite = _blackjackCharacters[2];
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(2).GetComponent<Image>().sprite = _medievalNumbers[10];
                score += 10;
                break;
            default:
                _lastDrawnCard.GetChild(1).GetChild(0).GetChild(1).GetComponent<Image>().sprite = _medievalNumbers[rank + 1];
                score += rank + 1;
                break;
        }
        return score;
    }

    /// <summary>
    /// Returns anchors as fractions of the parent. For example, dealer index 4 gives column 0 and
    /// row 1, so x = 0.2 and y = 0.775 - 0.2 = 0.575.
    /// </summary>
    static Vector2 SlotMin(int index, float rowBaseY, float rowStepY)
    {
        return new Vector2(SlotWidth + SlotWidth * (index % CardsPerRow), rowBaseY + rowStepY * (index / CardsPerRow));
    }

    /// <summary>
    /// The minimum and maximum share x, so the card's width comes from its own sizeDelta while its
    /// height follows the 0.15 anchor span.
    /// </summary>
    static Vector2 SlotMax(int index, float rowBaseY, float rowStepY)
    {
        return SlotMin(index, rowBaseY, rowStepY) + new Vector2(0, CardHeightFraction);
    }


    /// <summary>
    /// Plays the deal sound, lifts the card, squashes it, then flies it along a raised curve to the
    /// target anchors while turning the pivot from 180° (when revealing) to 0°, then snaps it and
    /// bounces it. The shadow tilts with the card and narrows when the card is edge-on.
    /// </summary>
    IEnumerator PlayCardAnimation(RectTransform cardRoot, Vector2 targetAnchorMin, Vector2 targetAnchorMax, float duration,RectTransform backOverlay, bool revealFace, float arcHeight = 0.08f, float overshoot = 0.012f, float tiltZ = 8f, float cardLiftScale = 0.08f, float shadowLiftScale = 0.35f, float shadowExtraScale = 0.03f)
    {
        AudioManager.instance.PlaySFX(_cardFlippingSFX);
        RectTransform cardPivot = cardRoot.GetChild(1).GetComponent<RectTransform>();
        RectTransform shadow = cardRoot.GetChild(0).GetComponent<RectTransform>();
        Image shadowImage = shadow.GetComponent<Image>();
        Vector2 startMin = cardRoot.anchorMin;
        Vector2 startMax = cardRoot.anchorMax;
        // The curve's control point is the midpoint of start and target raised by arcHeight, which
        // gives the lob.
        Vector2 controlMin = (startMin + targetAnchorMin) * 0.5f + Vector2.up * arcHeight;
        Vector2 controlMax = (startMax + targetAnchorMax) * 0.5f + Vector2.up * arcHeight;
        Color shadowColor = shadowImage.color;
        float pivotStartY = revealFace ? 180f : 0f;

        if (backOverlay != null)
        {
            // The overlay is parented to the pivot so it turns with the card and covers the face
            // until it is hidden.
            backOverlay.SetParent(cardPivot, false);
            backOverlay.gameObject.SetActive(true);
            backOverlay.localPosition = Vector3.zero;
            backOverlay.offsetMin = new Vector2(backOverlay.offsetMin.x, 0);
            backOverlay.offsetMax = new Vector2(backOverlay.offsetMax.x, 0);
            backOverlay.eulerAngles = Vector3.zero;
        }

        cardPivot.localEulerAngles = new Vector3(0, pivotStartY, 0);
        cardPivot.localScale = Vector3.one * (1f + cardLiftScale);
        shadow.localScale = Vector3.one * (1f + shadowLiftScale);

        yield return Anticipation(cardPivot);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            float eased = EaseOutCubic(t);

            Vector2 currentMin = QuadraticBezier(startMin, controlMin, targetAnchorMin, eased);
            Vector2 currentMax = QuadraticBezier(startMax, controlMax, targetAnchorMax, eased);

            // In the last 12% of eased travel the card overshoots along its travel direction with
            // a sine hump that is 0 at 0.88 and 1. At eased 0.94 the overshoot is its full 0.012.
            if (eased > 0.88f)
            {
                float overshootT = (eased - 0.88f) / 0.12f;
                Vector2 direction = (targetAnchorMin - startMin).normalized;
                Vector2 directionMax = (targetAnchorMax - startMax).normalized;
                float currentOvershoot = Mathf.Sin(overshootT * Mathf.PI) * overshoot;
                currentMin += direction * currentOvershoot;
                currentMax += directionMax * currentOvershoot;
            }

            cardRoot.anchorMin = currentMin;
            cardRoot.anchorMax = currentMax;
            cardRoot.anchoredPosition = Vector2.zero;

            float angle = Mathf.Lerp(pivotStartY, 0f, eased);
            float tilt = Mathf.Sin(eased * Mathf.PI) * tiltZ;
            cardPivot.localEulerAngles = new Vector3(0, angle, tilt);

            // The back hides once the turn passes edge-on, at 90°, so the face shows for the rest
            // of the spin.
            if (revealFace && angle <= 90f && backOverlay != null && backOverlay.gameObject.activeSelf)
                backOverlay.gameObject.SetActive(false);

            float currentCardScale = Mathf.Lerp(1f + cardLiftScale, 1f, t);
            float currentShadowScale = currentCardScale + Mathf.Lerp(shadowExtraScale, 0f, t);
            cardPivot.localScale = Vector3.one * currentCardScale;

            shadow.localEulerAngles = new Vector3(0, 0, tilt);
            // The shadow narrows as the card turns: |cos 90°| = 0 gives 0.15 of its width, and 0°
            // gives the full width.
            float edgeOnThinning = Mathf.Lerp(CardHeightFraction, 1f, Mathf.Abs(Mathf.Cos(angle * Mathf.Deg2Rad)));
            shadow.localScale = new Vector3(currentShadowScale * edgeOnThinning, currentShadowScale, 1f);
            shadowColor.a = Mathf.Lerp(0.18f, 0.35f, t);
            shadowImage.color = shadowColor;

            yield return null;
        }

        // Exact final values are set after the loop, so tilt, scale and position end at their
        // targets whatever the last frame left.
        cardRoot.anchorMin = targetAnchorMin;
        cardRoot.anchorMax = targetAnchorMax;
        cardRoot.anchoredPosition = Vector2.zero;
        cardPivot.localEulerAngles = new Vector3(0, 0, 0);
        cardPivot.localScale = Vector3.one;
        shadow.localScale = Vector3.one;

        yield return LandingBounce(cardPivot, shadow);
        shadow.localEulerAngles = Vector3.zero;
        shadowColor.a = 0.35f;
        shadowImage.color = shadowColor;

    }

    /// <summary>
    /// Nudges the card by deltaAnchor while it turns 90°, hides _backCard at edge-on, then returns
    /// while it turns the other 90°. A card at 180° goes through 90° to 0°.
    /// </summary>
    IEnumerator FlipAnimation(Vector2 deltaAnchor, float goDuration, float returnDuration)
    {
        Vector2 startAnchorMin = _lastDrawnCard.anchorMin;
        Vector2 startAnchorMax = _lastDrawnCard.anchorMax;
        Vector2 targetAnchorMin = startAnchorMin + deltaAnchor;
        Vector2 targetAnchorMax = startAnchorMax + deltaAnchor;
        float startY = _lastDrawnCard.localEulerAngles.y;
        _lastDrawnCard.anchoredPosition = Vector2.zero;

        float elapsed = 0f;
        while (elapsed < goDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / goDuration));
            _lastDrawnCard.anchorMin = Vector2.Lerp(startAnchorMin, targetAnchorMin, t);
            _lastDrawnCard.anchorMax = Vector2.Lerp(startAnchorMax, targetAnchorMax, t);
            _lastDrawnCard.localEulerAngles = new Vector3(0f, Mathf.Lerp(startY, startY - 90f, t), 0f);
            _lastDrawnCard.anchoredPosition = Vector2.zero;
            yield return null;
        }
        _backCard.gameObject.SetActive(false);
        
        elapsed = 0f;
        while (elapsed < returnDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / returnDuration));
            _lastDrawnCard.anchorMin = Vector2.Lerp(targetAnchorMin, startAnchorMin, t);
            _lastDrawnCard.anchorMax = Vector2.Lerp(targetAnchorMax, startAnchorMax, t);
            _lastDrawnCard.localEulerAngles = new Vector3(0f, Mathf.Lerp(startY - 90f, startY - 180f, t), 0f);
            _lastDrawnCard.anchoredPosition = Vector2.zero;
            yield return null;
        }
        _lastDrawnCard.anchorMin = startAnchorMin;
        _lastDrawnCard.anchorMax = startAnchorMax;
        _lastDrawnCard.anchoredPosition = Vector2.zero;
        _lastDrawnCard.localEulerAngles = new Vector3(0f, startY - 180f, 0f);
    }

    private static IEnumerator Anticipation(RectTransform cardPivot, float duration = 0.08f, float squash = 0.05f)
    {
        Vector3 startScale = cardPivot.localScale;
        // At the middle of the sine, t = 0.5, the pivot is 5% wider and 5% shorter than at the
        // start; it ends back at its start scale.
        Vector3 squashedScale = new Vector3(startScale.x * (1f + squash), startScale.y * (1f - squash), 1f);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            cardPivot.localScale = Vector3.Lerp(startScale, squashedScale, Mathf.Sin(t * Mathf.PI));
            yield return null;
        }

        cardPivot.localScale = startScale;
    }

    private static IEnumerator LandingBounce(RectTransform cardPivot, RectTransform shadow, float duration = 0.22f, float squashAmount = 0.09f, float wobbleCount = 2.5f, float decayRate = 7f)
    {
        Vector3 cardBaseScale = cardPivot.localScale;
        Vector3 shadowBaseScale = shadow.localScale;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            // The damped sine makes 1.25 cycles over the bounce. At t = 0.2 the wobble is
            // sin(0.5π)·e^-1.4 ≈ 0.247, giving scaleY ≈ 0.978 and scaleX ≈ 1.013.
            float wobble = Mathf.Sin(t * Mathf.PI * wobbleCount) * Mathf.Exp(-t * decayRate);
            float scaleY = 1f - (wobble * squashAmount);
            float scaleX = 1f + (wobble * squashAmount * 0.6f);

            cardPivot.localScale = new Vector3(cardBaseScale.x * scaleX, cardBaseScale.y * scaleY, cardBaseScale.z);
            shadow.localScale = new Vector3(shadowBaseScale.x * scaleX, shadowBaseScale.y * scaleY, shadowBaseScale.z);
            yield return null;
        }

        cardPivot.localScale = cardBaseScale;
        shadow.localScale = shadowBaseScale;
    }

    private static float EaseOutCubic(float t)
    {
        // Fast start, slow finish: t = 0.5 gives 0.875.
        return 1f - Mathf.Pow(1f - t, 3f);
    }

    private static Vector2 QuadraticBezier(Vector2 a, Vector2 b, Vector2 c, float t)
    {
        float oneMinusT = 1f - t;
        // Returns a at t = 0 and c at t = 1; at t = 0.5 the result is (a + 2b + c) / 4.
        return oneMinusT * oneMinusT * a + 2f * oneMinusT * t * b + t * t * c;
    }
}
