/*
 * Runs a scripted, numbered tutorial as a state machine. _nextTutorialState holds the step being
 * waited for, and NextState runs that step's setup only when the caller reports exactly that step
 * as done. Button clicks, territory picks routed through StateSelected, soldier dispatches through
 * DispatchedSoldier and cancellations through SelectedStateCanceled all feed back into NextState.
 * NextState unlocks or locks buttons, moves the pointer hand and the camera, and swaps the board
 * text taken from _cardTexts. Steps that await a delay park the counter at 200 so no report can
 * match during the wait. ActiveTutorial starts at step 0 and SetNextTutorialState resumes partway
 * through.
 */
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using TMPro;

public class TutorialManager : MonoBehaviour
{
    // In the inspector, assign the RectTransform (image) you want to focus on
    [SerializeField]
    private RectTransform[] _targetRectTransforms = new RectTransform[9];
    // The RectTransform of the text board panel
    [SerializeField]
    private RectTransform _textBoard;
    // The TMP_Text component for displaying the message/instructions
    [SerializeField]
    private RTLTextMeshPro _toturialText;
    [SerializeField]
    private Button _mapButton;
    [SerializeField]
    private Button _cardButton;
    [SerializeField]
    private Material _material;

    [SerializeField]
    private GameObject _OkButton;
    [SerializeField]
    private GameObject _tutorialOverlay;
    [SerializeField]
    private GameObject _mapLock;

    [SerializeField]
    private Button _confirmButton;
    [SerializeField]
    private Button _plusButton;
    [SerializeField]
    private Button _crossButton;
    
    /// <summary>
    /// These default arrays are replaced by whatever the setters pass in. Steps read _cardTexts up
    /// to index 22, and the currency and map reminders index from the end, so the supplied array
    /// needs at least 23 entries and a fixed tail layout.
    /// </summary>
    private CardNumberData[] _cardNums = new CardNumberData[14];
    private CardTextData[] _cardTexts = new CardTextData[14];
    /// <summary>
    /// Holds the step the tutorial is waiting for, not the one last finished. During awaited delays
    /// it is set to 200, which matches no case and no step a caller reports.
    /// </summary>
    private int _nextTutorialState;

    private byte _numberOfSoldierBought;
    private Animator _animator;

    /// <summary>
    /// Keeps a second currency warning from restarting the text and the timer while the first
    /// 3-second warning is still showing.
    /// </summary>
    private bool _notEnoughCurrencyIsActive;
    /// <summary>
    /// Step 10 is completed twice, and this flag tells the first pass from the second.
    /// </summary>
    private bool _isFirstSoldierMade;

    public static TutorialManager instance;

    private void Awake()
    {
        // When a second TutorialManager wakes, it destroys its own GameObject, so instance keeps
        // pointing at the first one.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }

        // The Animator on the text object gets the ShowQuestion trigger every time a step changes
        // the board text.
        _animator = _toturialText.GetComponent<Animator>();
    }

    private void Start()
    {
        // The board and the pointer hand stay hidden until a step turns them on.
        _textBoard.gameObject.SetActive(false);
        PointerHand.instance.gameObject.SetActive(false);
    }

    // Called once to assign the card data:
    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        // Only the array references are stored, so later changes the caller makes to these arrays
        // show up in later steps.
        _cardNums = cardNums;
        _cardTexts = cardTexts;
    }
    
    public void SetCardText(CardTextData[] cardTexts)
    {
        // Replaces only the texts and leaves _cardNums as it was, which matters to
        // PlayerForgotToCheckMap.
        _cardTexts = cardTexts;
    }

    public void ActiveTutorial()
    {
        Debug.Log("ActiveTutorial");
        // Sets the counter to 0 first so that the report of step 0 passes NextState's guard and
        // case 0's setup runs.
        _nextTutorialState = 0;

        NextState(0);
    }

    /// <summary>
    /// Each case sets the counter to the step that is awaited next and then prepares the UI for it.
    /// Because the method is async void, callers get control back at the first await, while the
    /// rest of the case finishes later on Unity's main-thread synchronization context.
    /// </summary>
    public async void NextState(int completedState)
    {
        // Only the step the tutorial is waiting for may advance it. Calls that report any other
        // state are ignored, which lets the StateSelected, DispatchedSoldier and cancel handlers
        // call this freely.
        if (completedState != _nextTutorialState)
        {
            return;
        }

        Debug.Log(" completedState: " + completedState);
        Debug.Log(" _nextTutorialState: " + _nextTutorialState);

        try
        {
        switch (_nextTutorialState)
        {
            // Opens the map for the first time. It unlocks the map button, removes the lock,
            // disables the card controller and points the hand at target 0. The cross button stays
            // locked until step 12.
            case 0:
                Debug.Log("State");
                _nextTutorialState = 1;
                _mapButton.interactable = true;
                _mapLock.SetActive(false);
                CardController.instance.enabled = false;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.BackToDefaultPosition();
                PointerHand.instance.SetTarget(_targetRectTransforms[0], false);
                _crossButton.interactable = false;

                CardManager.instance.MapStatus(true);
                break;
            // Reached once the map is opened. It hides the hand, shows the first question and
            // deals the next card.
            case 1:
                
                _nextTutorialState = 2;
                PointerHand.instance.gameObject.SetActive(false);
                _textBoard.gameObject.SetActive(true);
                _toturialText.text = _cardTexts[0].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");

                CardManager.instance.NextCard(true);
                break;
            case 2:
                // Parks the counter while the board blinks off and on for 500 ms each. The real
                // next step, 3, is set only after the new text is up, so clicks during the blink
                // are ignored.
                _nextTutorialState = 200;

                await System.Threading.Tasks.Task.Delay(500);
                _textBoard.gameObject.SetActive(false);
                await System.Threading.Tasks.Task.Delay(500);
                _textBoard.gameObject.SetActive(true);
                _toturialText.text = _cardTexts[1].question;
                UpdateTextBoxSize();

                _animator.SetTrigger("ShowQuestion");
                _nextTutorialState = 3;
                break;
            case 3:
                _nextTutorialState = 200;

                await System.Threading.Tasks.Task.Delay(500);
                _textBoard.gameObject.SetActive(false);
                await System.Threading.Tasks.Task.Delay(500);
                _nextTutorialState = 4;
                _textBoard.gameObject.SetActive(true);
                _toturialText.text = _cardTexts[2].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                _OkButton.SetActive(true);
                break;
            // The board hides for half a second and comes back with the camera centred. Step 5
            // becomes reachable before the question shows.
            case 4:
                _nextTutorialState = 200;
                
                _textBoard.gameObject.SetActive(false);

                await System.Threading.Tasks.Task.Delay(500);
                _nextTutorialState = 5;
                _textBoard.gameObject.SetActive(true);
                WarsManager.instance.LookCenter();
                _toturialText.text = _cardTexts[3].question;
                UpdateTextBoxSize();

                _animator.SetTrigger("ShowQuestion");
                _OkButton.SetActive(true);
                break;
            // The OK button is hidden for this step. After one second the hand points at target 1,
            // and step 6 can then only be completed by StateSelected when that territory is
            // picked.
            case 5:
                _nextTutorialState = 200;
                _toturialText.text = _cardTexts[4].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                _OkButton.SetActive(false);
                await System.Threading.Tasks.Task.Delay(1000);
                _nextTutorialState = 6;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[1], true);
                break;
            case 6:
                _nextTutorialState = 7;
                // Lifetime selection is switched off and map panning is disabled while the
                // explanation for step 7 is shown.
                WarsManager.instance.PermissionToSelectLifeTime(false);
                WorldMap.instance.enabled = false;
                PointerHand.instance.gameObject.SetActive(false);
                _toturialText.text = _cardTexts[5].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
                
            case 7:
                _nextTutorialState = 8;
                // Map movement comes back and the overlay is removed, so from here the player can
                // see and use the whole map.
                WorldMap.instance.enabled = true;
                _tutorialOverlay.SetActive(false);
                _OkButton.SetActive(true);
                _toturialText.text = _cardTexts[6].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            case 8:
                _nextTutorialState = 9;
                PointerHand.instance.gameObject.SetActive(false);
                _toturialText.text = _cardTexts[7].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            case 9:
                _nextTutorialState = 10;
                _toturialText.text = _cardTexts[8].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            // On the first report of 10, the counter stays at 10, text 9 is shown, OK is hidden
            // and confirm is unlocked. The next report of 10 shows text 10 and moves on to 11.
            case 10:
                if (_isFirstSoldierMade)
                {
                    _nextTutorialState = 11;
                    _toturialText.text = _cardTexts[10].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                }
                else
                {
                    _nextTutorialState = 10;
                    _isFirstSoldierMade = true;
                    _OkButton.SetActive(false);
                    _toturialText.text = _cardTexts[9].question;
                    _confirmButton.interactable = true;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");                    
                }
                break;
            case 11:
                        _nextTutorialState = 12;
                        // The plus button stays locked from here until step 27 unlocks it again.
                        _plusButton.interactable = false;
                        _toturialText.text = _cardTexts[11].question;
                        UpdateTextBoxSize();
                        _animator.SetTrigger("ShowQuestion");
                        _OkButton.SetActive(true);
                break;
            case 12:
                _nextTutorialState = 13;
                _OkButton.SetActive(false);
                _toturialText.text = _cardTexts[12].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                // Unlocking cross makes it possible to complete step 13. SelectedStateCanceled
                // also rewinds to 13 from steps 15 and 16.
                _crossButton.interactable = true;
                break;
            case 13:
                _nextTutorialState = 14;
                // Lifetime selection is allowed again for the guided attack, and cross is locked
                // again. The hand then points at target 2.
                WarsManager.instance.PermissionToSelectLifeTime(true);
                _crossButton.interactable = false;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[2], true);
                _toturialText.text = _cardTexts[13].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            case 14:
                _nextTutorialState = 15;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[1], true);
                // The camera watches the midpoint of the two highlighted territories. For example,
                // world positions (0,0) and (4,2) give a focus point of (2,1), reached in 1.6 s.
                WorldMap.instance.WatchWithoutScale((_targetRectTransforms[1].transform.position + _targetRectTransforms[2].transform.position) / 2f, 1.6f);
                break;
            case 15:
                // Waits for exactly three soldiers to be dispatched. DispatchedSoldier completes
                // step 16 only for a count of 3.
                _nextTutorialState = 16;
                PointerHand.instance.gameObject.SetActive(false);
                _toturialText.text = _cardTexts[14].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            case 16:
                // After the dispatch is accepted, the counter is parked for 2 s. The same
                // instruction text as in step 13 is reused while the hand moves on to target 3.
                _nextTutorialState = 200;
                
                await System.Threading.Tasks.Task.Delay(2000);
                _nextTutorialState = 17;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[3], true);
                _toturialText.text = _cardTexts[13].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            case 17:
                // Mirrors step 14 for target 3. The camera moves to the midpoint between targets 1
                // and 3.
                _nextTutorialState = 18;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[1], true);
                WorldMap.instance.WatchWithoutScale((_targetRectTransforms[1].transform.position + _targetRectTransforms[3].transform.position) / 2f, 1.6f);
                break;
            case 18:
                PointerHand.instance.gameObject.SetActive(false);
                // Step 19 waits for exactly one dispatched soldier, which DispatchedSoldier
                // checks.
                _nextTutorialState = 19;
    
                _toturialText.text = _cardTexts[14].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            case 19:
                _nextTutorialState = 200;
                await System.Threading.Tasks.Task.Delay(2000);
                _nextTutorialState = 20;
                _toturialText.text = _cardTexts[15].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                _OkButton.SetActive(true);
                break;
            case 20:
                // The card button is unlocked and the hand points at target 4 with the same false
                // flag that step 0 uses for the map button.
                _nextTutorialState = 21;
                _OkButton.SetActive(false);
                    _toturialText.text = _cardTexts[16].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                _cardButton.interactable = true;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[4], false);
                break;
            case 21:

                // The map button is locked and the board is hidden, and music track 2 starts. Step
                // 22 is then completed by a dispatch of more than two soldiers.
                _nextTutorialState = 22;
                _mapButton.interactable = false;
                _textBoard.gameObject.SetActive(false);
                PointerHand.instance.gameObject.SetActive(false);
                AudioManager.instance.PlayMusic(2);
                break;
            case 22:
                // Repeats step 0's map-opening setup for the second round.
                _nextTutorialState = 23;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.BackToDefaultPosition();
                PointerHand.instance.SetTarget(_targetRectTransforms[0], false);
                _mapButton.interactable = true;
                

                CardManager.instance.MapStatus(true);
                _mapLock.SetActive(false);
                CardController.instance.enabled = false;
                break;
            case 23:
                // Parked for 2 s after text 17 shows. Step 24 is then awaited, with the hand on
                // target 1.
                _nextTutorialState = 200;
                _textBoard.gameObject.SetActive(true);
                _toturialText.text = _cardTexts[17].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                PointerHand.instance.gameObject.SetActive(false);
                await System.Threading.Tasks.Task.Delay(2000);
                _nextTutorialState = 24;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[1], true);
                break;

            case 24:
                _nextTutorialState = 25;
                PointerHand.instance.gameObject.SetActive(true);
                PointerHand.instance.SetTarget(_targetRectTransforms[5], true);
                _toturialText.text = _cardTexts[18].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;
            case 25:
                _nextTutorialState = 26;
                PointerHand.instance.gameObject.SetActive(false);
                _toturialText.text = _cardTexts[19].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                break;

            case 26:
                // Reached from a dispatch of more than seven soldiers. The next card is dealt and
                // the counter is parked for 4 s before text 20 is shown.
                _nextTutorialState = 200;
                CardManager.instance.NextCard(true);
                await System.Threading.Tasks.Task.Delay(4000);
                _nextTutorialState = 27;
                _toturialText.text = _cardTexts[20].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                _OkButton.SetActive(true);
                break;
            case 27:
                _nextTutorialState = 28;
                _toturialText.text = _cardTexts[21].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                _OkButton.SetActive(true);
                // Plus and cross are unlocked together here, ahead of the free play that follows.
                _plusButton.interactable = true;
                _crossButton.interactable = true;
                break;
            case 28:
                // The board is hidden and the card manager is told the tutorial is over, while the
                // counter keeps counting to 32. From 28 on, StateSelected and DispatchedSoldier
                // pass actions through without advancing the tutorial.
                _nextTutorialState = 29;
                _OkButton.SetActive(false);
                _textBoard.gameObject.SetActive(false);
                _cardButton.interactable = true;
                CardManager.instance.TutorialEnds();
                break;
            case 29:
                // Advances the counter with no visible change.
                _nextTutorialState = 30;
                break;
            case 30:
                _nextTutorialState = 31;
                _OkButton.SetActive(true);
                _textBoard.gameObject.SetActive(true);
                _toturialText.text = _cardTexts[22].question;
                UpdateTextBoxSize();
                _animator.SetTrigger("ShowQuestion");
                // Unlike the earlier camera moves, this one calls WatchPosition on the midpoint of
                // targets 1 and 6.
                WorldMap.instance.WatchPosition((_targetRectTransforms[1].transform.position + _targetRectTransforms[6].transform.position) / 2f, 1.6f);
                break;
            case 31:
                _nextTutorialState = 32;
                _OkButton.SetActive(false);
                _textBoard.gameObject.SetActive(false);
                // Final step. It hands control to the commanders, the cloud spawner, jousting,
                // blackjack and the card manager, and unlocks every button the tutorial had
                // locked.
                WarsManager.instance.TutorialStatus(false);
                WarsManager.instance.ActiveCommanders();
                CloudSpawner.instance.TutorialEnds();
                Jousting.instance.ActiveJoustingButton();
                BlackjackManager.instance.ActiveBlackjackButton();
                CardManager.instance.TutorialEnds();
                
                _cardButton.interactable = true;
                _mapButton.interactable = true;
                _mapLock.SetActive(false);
                _plusButton.interactable = true;
                _confirmButton.interactable = true;
                _crossButton.interactable = true;
                break;
        }
        }
        catch(System.Exception ex)
        {
            // The logged value is the counter at the moment the exception was thrown, so it may be
            // the next step or the parking value 200 rather than completedState.
            Debug.LogError("TutorialManager.NextState threw while handling state " + _nextTutorialState + ": " + ex.ToString());
            // safe fallback: revert to the completed state so the sequence doesn't break
            _nextTutorialState = completedState;
        }
    }

    public void StateSelected(StateButton state)
    {
        // When the one-time selection permission is off, the click only turns it back on and is
        // otherwise used up, so the territory is not selected.
        if (!WarsManager.instance.PermissionToSelectOneTime)
        {
            WarsManager.instance.PermissionTrue();
            return;
        }
        
        switch (_nextTutorialState)
        {
            // Each guided case passes the click to WarsManager only when the clicked button's
            // transform is the highlighted target, and then completes that step. Other territories
            // are ignored, and so are states not listed here.
            case 6:
                if (state.transform == _targetRectTransforms[1].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(6);
                }
                break;
            case 8:
                if (state.transform == _targetRectTransforms[2].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(8);
                }
                break;
            case 14:
                if (state.transform == _targetRectTransforms[2].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(14);
                }
                break;
            case 15:
                if (state.transform == _targetRectTransforms[1].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(15);
                }
                break;
            case 17:
                if (state.transform == _targetRectTransforms[3].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(17);
                }
                break;
            case 18:
                if (state.transform == _targetRectTransforms[1].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(18);
                }
                break;
            case 24:
                if (state.transform == _targetRectTransforms[1].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(24);
                }
                break;
            case 25:
                if (state.transform == _targetRectTransforms[5].transform)
                {
                    WarsManager.instance.StateSelected(state);
                    NextState(25);
                }
                break;
            case 28:
                // Steps 28 through 32 pass every selection straight through without advancing the
                // tutorial.
                WarsManager.instance.StateSelected(state);
                break;
            case 29:
                WarsManager.instance.StateSelected(state);
                break;
            case 30:
                WarsManager.instance.StateSelected(state);
                break;
            case 31:
                WarsManager.instance.StateSelected(state);
                break;
            case 32:
                WarsManager.instance.StateSelected(state);
                break;
        }
    }

    public void SelectedStateCanceled()
    {
        Debug.Log("SelectedStateCanceled");
        // Rewinds to an earlier step and completes it so its setup runs again. For example,
        // cancelling at 15 sets 13, and case 13 points the hand at target 2 again, awaiting 14.
        // Cancelling at 18 replays case 16, which waits 2 s before pointing at target 3.
        switch (_nextTutorialState)
        {
            case 15:
                _nextTutorialState = 13;
                NextState(_nextTutorialState);
                break;
            case 16:
                _nextTutorialState = 13;
                NextState(_nextTutorialState);
                break;
            case 18:
                _nextTutorialState = 16;
                NextState(_nextTutorialState);
                break;
            case 19:
                _nextTutorialState = 16;
                NextState(_nextTutorialState);
                break;
            case 25:
                _nextTutorialState = 23;
                NextState(_nextTutorialState);
                
                break;
            case 26:
                _nextTutorialState = 23;
                NextState(_nextTutorialState);
                break;
            // Cancelling at 17 leaves the tutorial where it is.
            case 17:
                break;
                
        }
    }

    /// <summary>
    /// This returns whether the dispatch of soldierCount soldiers is allowed. The guided steps
    /// accept only the exact count they ask for and advance the tutorial when it is given; any
    /// other count returns false. From step 28 on, every dispatch is accepted, and any other state
    /// returns false.
    /// </summary>
    public bool DispatchedSoldier(int soldierCount)
    {
        Debug.Log("DispatchedSoldier: " + soldierCount);
        Debug.Log("_nextTutorialState: " + _nextTutorialState);
        // The guided cases report the current counter, so the guard in NextState passes. For
        // example, at 16 a dispatch of 3 runs case 16, which parks at 200, so a second dispatch
        // within the next 2 s falls to default and returns false.
        switch (_nextTutorialState)
        {
            case 16:
                if (soldierCount == 3)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                return false;
            case 19:
                if (soldierCount == 1)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                return false;
            case 22:
                // The threshold here is strict. For example, soldierCount = 2 is refused and
                // soldierCount = 3 is accepted.
                if (soldierCount > 2)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                return false;
            // learning how to use cards
            case 26:
                // Also strict, so 7 soldiers are refused and 8 are accepted.
                if (soldierCount > 7)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                return false;
            // These steps accept any count and do not call NextState.
            case 28:
                return true;

            case 29:
                return true;
            case 30:
                return true;
            case 31:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Calling this resumes the tutorial at step nextTutorialState. The counter is set to
    /// nextTutorialState - 1 and then that step is completed, so its setup runs. For example,
    /// nextTutorialState = 20 replays case 19 and ends up awaiting step 20.
    /// </summary>
    public void SetNextTutorialState(int nextTutorialState)
    {
        Debug.Log("SetNextTutorialState: " + nextTutorialState);
        _nextTutorialState = nextTutorialState;
        // Resuming after step 18 unlocks the confirm and map buttons, which steps 10 and 0 would
        // otherwise have unlocked.
        if (nextTutorialState > 18)
        {
            _confirmButton.interactable = true;

            _mapButton.interactable = true;
            _mapLock.SetActive(false);
        }


        // With an argument of 0 the counter becomes -1. The guard still passes, but no case
        // matches, so nothing runs and the counter stays at -1.
        _nextTutorialState -= 1;
        NextState(_nextTutorialState);
    }

    private void ChangeBoardPosition()
    {
        
    }

    /// <summary>
    /// During awaited delays this reads 200, not a step number.
    /// </summary>
    public int NextTutorialState => _nextTutorialState;

    /// <summary>
    /// Configures the overlay shader to focus on the specified RectTransform.
    /// The target's world position and size are used to compute the overlay parameters.
    /// You can adjust the extra radius (or other parameters) as needed.
    /// </summary>
    public void FocusOn(RectTransform target, float radiusMultiplier = 0.5f)
    {
        // Softness and padding are fractions of the screen height, so they scale with the
        // resolution.
        float edgeSoftness = 0.02f;
        float extraFactor = 0.01f;

        // Get the target's center in world space.
        Vector3 targetCenter = target.TransformPoint(target.rect.center);
        
        // Convert the world center to screen coordinates.
        // Note: If your Canvas is Screen Space - Camera or World Space,
        // you might need to pass along a Camera.
        Vector2 screenCenter = RectTransformUtility.WorldToScreenPoint(null, targetCenter);
        
        // Compute a radius in screen space based on the target's size.
        // Here we use the largest dimension of the target's rect, scaled by its lossy scale.
        float targetSizeScreen = Mathf.Max(target.rect.width * target.lossyScale.x, target.rect.height * target.lossyScale.y);

        // Add some extra padding (adjust extraFactor as needed).
        float extraRadius = Screen.height * extraFactor;
        // For example, a 100 by 50 target at scale 1 on a 1080-pixel-high screen, with the default
        // multiplier of 0.5, gives 100 * 0.5 + 10.8 = 60.8, and a softness of 21.6.
        float finalRadius = targetSizeScreen * radiusMultiplier + extraRadius;

        // Set a constant softness value.
        float softness = Screen.height * edgeSoftness;

        // Pass the calculated values to the material.
        _material.SetVector("_HoleCenter", screenCenter);
        _material.SetFloat("_Radius", finalRadius);
        _material.SetFloat("_EdgeSoftness", softness);
    }

    private void UpdateTextBoxSize()
    {
    }

    public async void NotEnoughCurrenciesToTrainSoldier(int whichCurrency)
    {
        // A warning that is already showing makes later calls return at once, and those calls are
        // not queued.
        if (_notEnoughCurrencyIsActive)
            return;
        _notEnoughCurrencyIsActive = true;
            _textBoard.gameObject.SetActive(true);
            // Warning texts are counted from the end of _cardTexts. For example, with 25 entries,
            // whichCurrency 1 reads index 24 and 2 reads index 23.
            _toturialText.text = _cardTexts[_cardTexts.Length - whichCurrency].question;
            UpdateTextBoxSize();
            _animator.SetTrigger("ShowQuestion");
            _OkButton.SetActive(false);

            await System.Threading.Tasks.Task.Delay(3000);

            // The board is hidden after three seconds whatever a tutorial step showed on it in the
            // meantime.
            _textBoard.gameObject.SetActive(false);
            _notEnoughCurrencyIsActive = false;

    }

    public void PlayerForgotToCheckMap()
    {
        // Takes the third-from-last entry of both the text and number arrays. For example, arrays
        // of 26 give index 23 in each, so both arrays must keep the same tail layout.
        AssetBundleManager.instance.InsertToCardsList(_cardTexts[_cardTexts.Length - 3], _cardNums[_cardNums.Length - 3], true);
    }
}
