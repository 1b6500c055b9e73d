/*
 * Runs one swipeable answer card. While a press is held, each Update moves and tilts the card from
 * the finger's offset to the press anchor. Past a commit distance, it reveals that side's answer,
 * party animators, circle and filler; releasing there calls CardManager.NextCard for that side.
 * Six scene buttons give a tap path: a trigger tilts the card to an engaged pose and flips in a
 * confirm/cancel pair, and dragging while engaged stretches the card or hands it back to free
 * drag. OnEnable and OnDisable subscribe and unsubscribe the press events and show or hide the
 * buttons. The map and input-lock flags keep the component disabled, and a first-card hint pauses
 * on input and resumes after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using RTLTMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CardController : MonoBehaviour
{
    /// <summary>
    /// One animator per party, indexed 0-3 by every parties loop and by PartyGoUp. Awake calls
    /// SetBool on each entry, so all four must be assigned.
    /// </summary>
    [SerializeField] Animator[] _partiesAnimator = new Animator[4];

    /// <summary>
    /// While a side is revealed, only that side's text is enabled. The beginning hint enables both.
    /// </summary>
    [SerializeField] RTLTextMeshPro _rightAnswerText;
    [SerializeField] RTLTextMeshPro _leftAnswerText;

    /// <summary>
    /// Revealing a side keeps only that side's circle active, and every cancel path deactivates
    /// both.
    /// </summary>
    [SerializeField] Animator _rightPartiesCircleAnimator;
    [SerializeField] Animator _leftPartiesCircleAnimator;

    [SerializeField] RTLTextMeshPro _backText;

    /// <summary>
    /// Takes the IsShowAnswer and IsBeginning bools. StopBeginningAnswers also plays its states
    /// directly by the names in the constants below.
    /// </summary>
    [SerializeField] Animator _answerAnimator;

    [Header("SFX")]
    [SerializeField] AudioClip _leftSFX;
    [SerializeField] AudioClip _rightSFX;
    [SerializeField] AudioClip _enterMapSFX;
    [SerializeField] AudioClip _enterCardSFX;

    [Header("Card Assist Buttons (scene-authored)")]
    [SerializeField] Button _leftTriggerButton;
    [SerializeField] Button _rightTriggerButton;
    [SerializeField] Button _leftConfirmButton;
    [SerializeField] Button _leftCancelButton;
    [SerializeField] Button _rightConfirmButton;
    [SerializeField] Button _rightCancelButton;

    [Header("Card Tilt & Swipe Tuning")]
    [Tooltip("Absolute max rotation (degrees) the card can ever reach - the swipe's own clamp ceiling, and the ceiling a direction button's tilt can be pulled further toward with the mouse.")]
    [SerializeField] float _assistTiltRotation = 10f;
    /// <summary>
    /// The commit distance is _initValueToMove times this value. With a 30 px base and 3, the
    /// answer reveals once the horizontal drag passes 90 px.
    /// </summary>
    [Tooltip("How far past the base drag distance (as a multiple of it) the player must swipe before the answer reveals - and before releasing the swipe commits the choice.")]
    [SerializeField] float _swipeCommitMultiplier = 3f;
    [Tooltip("Rotation (degrees) a direction button's tilt-in animation stops at - kept below Assist Tilt Rotation so grabbing the card and pulling further still has room to move before hitting the true max.")]
    [SerializeField] float _assistEngageRotation = 8f;

    [Header("Card Horizontal Offset (all three share one unit: fraction of screen width, e.g. 0.02 = 2%)")]
    [Tooltip("MAX - the absolute ceiling the card can ever be pushed to, by swipe or by pulling past the engaged pose with the mouse.")]
    [SerializeField] float _assistTiltOffsetRatio = 0.0208f;
    [Tooltip("ENGAGE - where a direction button's tilt-in animation stops on its own, before the player touches anything.")]
    [SerializeField] float _assistEngageOffsetRatio = 0.0104f;
    /// <summary>
    /// At 1920 px this is about 11.5 px. AssistEngagedDragUpdate cancels once the offset falls to
    /// this value, so a value at or above Engage cancels on the first frame of any non-outward
    /// drag.
    /// </summary>
    [Tooltip("CANCEL - dragging the engaged card back toward center, once its offset drops to this value, cancels the assist direction and hands over to ordinary free-drag control. Must be less than Engage. Rotation is scaled to match exactly at that same instant (using the swipe's own d = offset*10 + baseDragDistance relationship), so the handoff never jumps regardless of how close to Engage or to zero this is set.")]
    [SerializeField] float _assistCancelOffsetRatio = 0.006f;

    [Tooltip("How long each assist button's own flip-in/flip-out animation takes (the direction trigger and the confirm/cancel pair both use this).")]
    [SerializeField] float _assistFlipDuration = 0.1667f;
    [Tooltip("How long the card takes to tilt in when a direction button is pressed, and to tilt back to level when Cancel is pressed.")]
    [SerializeField] float _assistTiltDuration = 0.6f;
    [Tooltip("How long the card takes to spring back to the engaged pose when the mouse is released without pulling it far enough to cancel - a smooth glide instead of an instant snap.")]
    [SerializeField] float _assistReleaseSpringDuration = 0.3f;

    [Header("Swipe Commit Ring (scene-authored)")]
    [Tooltip("Radial-fill Image (Type=Filled, Radial 360) that follows the cursor during an ordinary swipe drag once the card starts tilting. Empty when the tilt just started, full right at the drag distance where releasing would commit the choice - emptying back down if pulled back toward center. Purely a visual aid; leave unassigned to disable it entirely.")]
    [SerializeField] Image _swipeCommitRing;

    [Tooltip("First card only: seconds after the player's last input (releasing the card undecided, or cancelling an assist direction) before the card's idle left/right hint animation starts again.")]
    [SerializeField] float _beginningResumeDelay = 3f;

    /// <summary>
    /// Eight flags, one per party per side: 0-3 for the right answer and 4-7 for the left. Each
    /// pair i and i+4 drives _partiesAnimator[i].
    /// </summary>
    bool[] _isPartiesHaveValue = new bool[8];

    /// Which direction button (if either) is currently engaged - drives the tilt, the answer reveal,
    /// and whether a direct drag continues along that axis
    enum AssistDirection { None, Left, Right }

    PlayerInputActions _playerInputActions;
    InputAction _fingerMovement, _fingerPressed;
    /// <summary>
    /// _fingerFirstPoint is the anchor that all drag distances are measured from. It is set on
    /// press and on release, and re-anchored when an assist hands over to free drag.
    /// </summary>
    Vector2 _fingerFirstPoint, _fingerPosition;
    /// <summary>
    /// 0 means no side committed, 1 means right is past the commit distance, and 2 means left is.
    /// TouchReleased and CancelAnswer branch on it.
    /// </summary>
    short _cardDirection = 0;
    /// <summary>
    /// Both default positions take the same value in Awake. Release paths restore
    /// _defaultCardPosition, and drag and assist offsets are measured from _defaultPosition.
    /// </summary>
    Vector2 _defaultCardPosition;
    bool _isPressed;
    Vector3 _defaultPosition;
    /// <summary>
    /// Base drag distance in screen pixels: the dead zone before tilting starts, and the unit for
    /// the commit distance. Set in Start.
    /// </summary>
    float _initValueToMove;
    bool _isBeginning;
    bool _isBeginningDebug = false;
    Coroutine _beginningResumeCoroutine;
    /// <summary>
    /// Becomes true once the press has moved past the drag threshold. On release it decides between
    /// a delayed hint resume and an immediate restart.
    /// </summary>
    bool _pressMovedCard;

    /// <summary>
    /// These must match the Animator's state names exactly, or Play and IsName silently miss.
    /// </summary>
    const string BeginningAnswerState = "Beginning Answer";
    const string HideAnswerState = "HideAnswerAnimation";
    const string ActiveAnswersState = "ActiveAnswers";

    // Assist (helper-button alternative to swiping)
    bool _isMapOpen;
    bool _inputLocked;
    AssistDirection _assistDirection = AssistDirection.None;
    Coroutine _assistTiltCoroutine;
    /// <summary>
    /// True while a tilt, tilt-back or spring-back coroutine is moving the card. Update ignores
    /// drags in that time so the two never write the transform together.
    /// </summary>
    bool _assistAnimating;
    bool _assistButtonsReady;
    bool _assistButtonsSuppressed;
    /// <summary>
    /// Starts far in the past so the first OnEnable can never count as a one-frame blip (frameCount
    /// - (-1000) is well over 1).
    /// </summary>
    int _assistLastDisableFrame = -1000;
    /// Live Z rotation (degrees) and horizontal offset (pixels from default) applied to the card each
    /// frame - tracked explicitly rather than read back from the transform each frame, since a card
    /// cancelled out of an assist direction needs to resume free swipe control immediately with no jump
    float _cardTiltZ;
    /// <summary>
    /// The offset is positive to the right and is paired with a negative Z tilt, the same sign
    /// convention the swipe uses.
    /// </summary>
    float _cardOffsetX;

    RectTransform _leftTriggerRect, _rightTriggerRect;
    RectTransform _leftConfirmRect, _leftCancelRect, _rightConfirmRect, _rightCancelRect;
    /// <summary>
    /// One-, two-element groups are built once so the flip and snap helpers can move a side's
    /// buttons together.
    /// </summary>
    RectTransform[] _bothTriggerRects, _leftTriggerRects, _rightTriggerRects, _leftConfirmCancelRects, _rightConfirmCancelRects;
    /// <summary>
    /// One handle per side. RestartAssistBothCoroutine stores one shared coroutine in both, so
    /// stopping either side stops the shared one.
    /// </summary>
    Coroutine _leftAssistButtonCoroutine, _rightAssistButtonCoroutine;

    public static CardController instance;

    /// <summary>
    /// Keeps the first instance. A later one destroys its own GameObject and returns before
    /// creating input actions or touching the buttons.
    /// </summary>
    private void Awake() {

        if(instance != null) {
            DestroyImmediate(gameObject);
            return;
        }
        else {
            instance = this;
        }

        _playerInputActions = new();
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;

        // Captured before anything has moved the card, so it is the resting pose that later
        // offsets return to.
        _defaultCardPosition = transform.position;

        _defaultPosition = transform.position;

        foreach (Animator animator in _partiesAnimator) {
            animator.SetBool("Landscape", true);
        }

        SetupAssistButtons();
    }

    private void Start() {
        // Finger positions are screen pixels, so the card width is scaled by the canvas factor: a
        // 300 px wide card on a 1.5 canvas gives 300/15*1.5 = 30 px.
        _initValueToMove = GetComponent<RectTransform>().rect.width / 15;
        _initValueToMove *= UIManager.instance.GetCanvas().scaleFactor;
    }

    private void OnEnable() {
        Debug.Log($"[ASSIST-DEBUG] OnEnable fired at frame {Time.frameCount}, _isMapOpen={_isMapOpen}, _assistDirection={_assistDirection}, _assistLastDisableFrame={_assistLastDisableFrame}");
        // Both guards return before subscribing, so no press is heard while a card animation or
        // the map holds the component off.
        if(_inputLocked) {
            Debug.Log("[ASSIST-DEBUG] OnEnable: input locked by a card animation, self-disabling immediately");
            enabled = false;
            return;
        }
        if(_isMapOpen) {
            Debug.Log("[ASSIST-DEBUG] OnEnable: _isMapOpen true, self-disabling immediately, no reveal logic runs");
            enabled = false;
            return;
        }

        _playerInputActions.Enable();

        _fingerPressed.canceled += TouchReleased;
        _fingerPressed.started += TouchPressed;

        if(_assistButtonsReady) {
            // A disable and re-enable within one frame, e.g. disabled at frame 500 and enabled at
            // 501, keeps the current assist state. Only the buttons OnDisable hid are restored.
            bool isInstantBlip = Time.frameCount - _assistLastDisableFrame <= 1;
            Debug.Log($"[ASSIST-DEBUG] OnEnable: isInstantBlip={isInstantBlip} (frame {Time.frameCount} - lastDisable {_assistLastDisableFrame})");
            if(isInstantBlip) {
                if(_assistDirection != AssistDirection.None) {
                    bool wasRight = _assistDirection == AssistDirection.Right;
                    // Snapped rather than flipped, so a blip shows no reveal animation. The card
                    // tilt is left where OnDisable stopped it.
                    SnapButtonGroup(wasRight ? _rightConfirmCancelRects : _leftConfirmCancelRects, true);
                    Debug.Log("[ASSIST-DEBUG] OnEnable: blip with direction engaged, restored confirm/cancel pair (no trigger reveal)");
                } else {
                    Debug.Log("[ASSIST-DEBUG] OnEnable: idle blip, doing nothing (no reveal)");
                }
            } else {
                // A real re-enable starts from no direction, since OnDisable already hid every
                // button and stopped the tilt coroutine; an engaged card goes back level.
                if(_assistDirection != AssistDirection.None) {
                    // Clears the revealed answer, then levels and centers the card, because
                    // OnDisable stopped the tilt wherever it was.
                    AssistDisengage();
                    _cardTiltZ = 0f;
                    _cardOffsetX = 0f;
                    ApplyCardTransform();
                }
                _assistDirection = AssistDirection.None;
                HideAllAssistButtonsInstant();
                if(!_assistButtonsSuppressed) {
                    Debug.Log($"[ASSIST-DEBUG] >>> OnEnable: REAL REVEAL FIRING (path 1) at frame {Time.frameCount} <<<");
                    // Flips both triggers in from edge-on under one shared coroutine. While
                    // suppressed they stay hidden until SetAssistButtonsSuppressed(false).
                    RestartAssistBothCoroutine(FlipButtonGroup(_bothTriggerRects, true, _assistFlipDuration));
                } else {
                    Debug.Log($"[ASSIST-DEBUG] OnEnable: suppressed, staying hidden at frame {Time.frameCount}");
                }
            }
        }
    }

    private void OnDisable() {
        Debug.Log($"[ASSIST-DEBUG] OnDisable fired at frame {Time.frameCount}, _assistDirection={_assistDirection}");

        _fingerPressed.canceled -= TouchReleased;
        _fingerPressed.started -= TouchPressed;
        // The release is no longer heard, so a press held now ends here without a choice.
        _isPressed = false;

        _playerInputActions.Disable();

        if(_assistButtonsReady) {
            // OnEnable compares against this frame to tell a blip from a real re-enable.
            _assistLastDisableFrame = Time.frameCount;
            // Disabling does not stop coroutines, so the tilt is stopped here with its handle.
            if(_assistTiltCoroutine != null) {
                StopCoroutine(_assistTiltCoroutine);
                _assistTiltCoroutine = null;
            }
            StopAssistButtonCoroutines();
            _assistAnimating = false;
            HideAllAssistButtonsInstant();
        }
    }

    /// <summary>
    /// Drags run only while a press is held and no assist tilt is animating. An engaged assist
    /// takes its own path, and everything else is the free swipe below.
    /// </summary>
    private void Update() {
        if(!_isPressed) {
            return;
        }

        if(_assistAnimating) {
            return;
        }

        if(_assistDirection != AssistDirection.None) {
            /// Direction already engaged - dragging further along the same axis stretches the card
            /// toward its exact maximum position, while pulling back past where the direction press
            /// left the card cancels it and resumes ordinary swipe control
            AssistEngagedDragUpdate();
            return;
        }

        _fingerPosition = _fingerMovement.ReadValue<Vector2>();

        if(!_pressMovedCard) {
            // Squared lengths are compared, so no square root is needed. With the 10 px fallback,
            // a move of (8, 8) gives 128 > 100 and counts as moved.
            float dragThreshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10f;
            _pressMovedCard = (_fingerPosition - _fingerFirstPoint).sqrMagnitude > dragThreshold * dragThreshold;
        }

        // The card follows vertically at 1/20 of the finger, clamped to twice the base. With a 30
        // px base, a 100 px move gives +5 px, and anything past 1200 px stops at 60 px.
        transform.position = new Vector3(
            transform.position.x,
            _defaultPosition.y + Mathf.Clamp(
                (_fingerPosition.y - _fingerFirstPoint.y)/20f, -2 * _initValueToMove, 2 * _initValueToMove
                ), 0
            );

        UpdateSwipeCommitRing();

        // Past the dead zone the excess drives both tilt and offset. With a 30 px base and a 120
        // px drag, the excess is 90, giving a rotation of -2.25 degrees and an offset of 9 px.
        // Right swipes use negative Z.
        if(_fingerPosition.x - _fingerFirstPoint.x > _initValueToMove) {

            transform.eulerAngles = new Vector3(0, 0,
                -Mathf.Clamp(
                (_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 40,
                0, _assistTiltRotation
                )
            );

            transform.position = new Vector3(
                _defaultPosition.x + Mathf.Clamp(
                    (_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10,
                    0, RatioToPixels(_assistTiltOffsetRatio)
                    ),
                transform.position.y, 0
                );

            // Strictly greater: with a 30 px base and multiplier 3, exactly 90 px does not commit
            // and 91 px does.
            if(_fingerPosition.x - _fingerFirstPoint.x > _initValueToMove * _swipeCommitMultiplier) {

                // The sound and party raise run only on the frame the direction changes. The rest
                // of this block repeats every frame the drag stays past the commit distance.
                if(_cardDirection != 1) {
                    CallRightCardSFX();
                    for(int i = 0; i < 4; i++) {

                        if(_isPartiesHaveValue[i]) {
                            _partiesAnimator[i].SetBool("isGoUp", true);
                        }
                        else {
                            _partiesAnimator[i].SetBool("isGoUp", false);
                        }
                    }
                }

                _cardDirection = 1;
                _leftAnswerText.enabled = false;
                _rightAnswerText.enabled = true;

                _leftPartiesCircleAnimator.gameObject.SetActive(false);
                _rightPartiesCircleAnimator.gameObject.SetActive(true);

                _rightPartiesCircleAnimator.SetTrigger("ShowQuestion");
                _answerAnimator.SetBool("IsShowAnswer", true);

                CardManager.instance.PartiesFillerActivator(true, true);
            }
            else {
                // Still tilted but short of commit, so the card keeps its pose (false) while the
                // answer hides and any parties raised for a prior commit go down.
                CancelAnswer(false);
            }
        }
        else if(_fingerFirstPoint.x - _fingerPosition.x > _initValueToMove) {
            // Mirror of the right branch: a positive Z tilt and a negative offset, with the same
            // /40 and /10 scaling.
            transform.eulerAngles = new Vector3(0, 0,
                Mathf.Clamp(
                (_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove)/40,
                0, _assistTiltRotation
                )
            );

            transform.position = new Vector3(
                _defaultPosition.x - Mathf.Clamp(
                    (_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10,
                    0, RatioToPixels(_assistTiltOffsetRatio)
                    ),
                transform.position.y, 0
                );

            if(_fingerFirstPoint.x - _fingerPosition.x > _initValueToMove * _swipeCommitMultiplier) {
                if(_cardDirection != 2) {
                    CallLeftCardSFX();
                    for(int i = 0; i < 4; i++) {

                        // The left answer reads flags 4-7, so party i rises when flag i+4 is set.
                        if(_isPartiesHaveValue[i + 4]) {
                            _partiesAnimator[i].SetBool("isGoUp", true);
                        }
                        else {
                            _partiesAnimator[i].SetBool("isGoUp", false);
                        }
                    }
                }

                _cardDirection = 2;

                _rightAnswerText.enabled = false;
                _leftAnswerText.enabled = true;

                _leftPartiesCircleAnimator.gameObject.SetActive(true);
                _rightPartiesCircleAnimator.gameObject.SetActive(false);

                _leftPartiesCircleAnimator.SetTrigger("ShowQuestion");
                _answerAnimator.SetBool("IsShowAnswer", true);

                CardManager.instance.PartiesFillerActivator(true, false);
            }
            else {
                CancelAnswer(false);
            }
        }
        else {

            // Inside the dead zone the card goes back to level and default x. Y stays under the
            // vertical follow above.
            CancelAnswer(true);
        }
    }

    /// <summary>
    /// Hides the revealed answer. With backToDefault it also levels the card and restores its x
    /// while keeping the current y.
    /// </summary>
    private void CancelAnswer(bool backToDefault) {
        if(backToDefault) {
            transform.eulerAngles = new Vector3(0, 0, 0);

            transform.position = new Vector3(
                _defaultCardPosition.x,
                transform.position.y
                );
        }

        if(_cardDirection != 0) {
            for(int i = 0; i < 4; i++) {

                // Picks the 0-3 block for right (_cardDirection 1) or 4-7 for left (2). Must run
                // before _cardDirection is reset.
                if(_isPartiesHaveValue[i + 4 * (_cardDirection - 1)]) {
                    _partiesAnimator[i].SetTrigger("GoDown");
                    _partiesAnimator[i].SetBool("isGoUp", false);
                }

            }
        }
        _cardDirection = 0;

        // Runs even when no side was committed, so every caller leaves the answer hidden and both
        // circles inactive.
        _answerAnimator.SetBool("IsShowAnswer", false);

        _leftPartiesCircleAnimator.gameObject.SetActive(false);
        _rightPartiesCircleAnimator.gameObject.SetActive(false);

        CardManager.instance.PartiesFillerActivator(false, false);
    }

    private void TouchPressed(InputAction.CallbackContext context) {
        // A press that lands on an assist button is left to that button, so tapping it never also
        // starts a drag.
        if(IsPointerOverAssistButtons()) {
            return;
        }

        _fingerFirstPoint = _fingerMovement.ReadValue<Vector2>();
        _isPressed = true;
        _pressMovedCard = false;

        // Any press cancels a pending hint resume and stops the first-card hint at once.
        StopBeginningHint();
    }

    private void TouchReleased(InputAction.CallbackContext context) {
        // Only presses that TouchPressed accepted are handled, so a release after a press on an
        // assist button, or after OnDisable, is ignored.
        if(!_isPressed) {
            return;
        }
        
        Debug.Log("CardFuuuuuuuuck");

        _isPressed = false;
        HideSwipeCommitRing();

        // An engaged assist keeps its direction on release. The card glides from its stretched or
        // pulled pose back to the engaged pose over _assistReleaseSpringDuration.
        if(_assistDirection != AssistDirection.None) {
            /// Releasing mid-engagement (card tilted toward a direction, not actually cancelled back to
            /// center by the drag itself) - tilt and offset glide back to the engaged pose (the same rest
            /// position the direction button itself already put it at), instead of reverting all the way
            /// to center like a normal anulation, and the assist state just stays as-is
            bool releasedRight = _assistDirection == AssistDirection.Right;
            float targetZ = releasedRight ? -_assistEngageRotation : _assistEngageRotation;
            float targetOffsetX = RatioToPixels(_assistEngageOffsetRatio);
            float targetOffsetSigned = releasedRight ? targetOffsetX : -targetOffsetX;

            if(_assistTiltCoroutine != null) {
                StopCoroutine(_assistTiltCoroutine);
            }
            _assistTiltCoroutine = StartCoroutine(AssistSpringBackRoutine(targetZ, targetOffsetSigned));
            return;
        }

        // The card snaps to its rest position in every case. Only a committed side (1 right, 2
        // left) ends the first-card state and asks CardManager for the next card.
        switch(_cardDirection) {
            case 0:
                transform.position = _defaultCardPosition;
                // A drag released undecided waits _beginningResumeDelay before restarting the
                // hint, while a plain tap restarts it now. Both paths do nothing off the first
                // card.
                if(_pressMovedCard) {
                    ScheduleBeginningResume();
                } else {
                    StartBeginningHint();
                }
                break;
            case 1:
                transform.position = _defaultCardPosition;
                _leftPartiesCircleAnimator.gameObject.SetActive(true);
                _rightPartiesCircleAnimator.gameObject.SetActive(true);
                _isBeginning = false;
                CardManager.instance.NextCard(true);
                break;
            case 2:
                transform.position = _defaultCardPosition;
                _leftPartiesCircleAnimator.gameObject.SetActive(true);
                _rightPartiesCircleAnimator.gameObject.SetActive(true);
                _isBeginning = false;
                CardManager.instance.NextCard(false);
                break;
        }

        // Re-anchoring means a stale anchor never leaks into the next press, which sets its own
        // anyway.
        _fingerFirstPoint = _fingerMovement.ReadValue<Vector2>();
        
        // Zeroed before CancelAnswer, so that call skips its GoDown loop and parties raised by a
        // committed swipe are not sent down here.
        _cardDirection = 0;
        CancelAnswer(true);
    }

    /// <summary>
    /// Turns on the answer animator's beginning hint and marks this as the first card, which
    /// enables the delayed hint resume paths.
    /// </summary>
    public void IsBeginning() {
        Debug.Log("IsBeginning");
        _answerAnimator.SetBool("IsBeginning", true);
        _isBeginning = true;
    }

    private void StopBeginningHint() {
        if(_beginningResumeCoroutine != null) {
            StopCoroutine(_beginningResumeCoroutine);
            _beginningResumeCoroutine = null;
        }
        // Cancels any pending resume first, so the hint cannot restart while the player is
        // interacting.
        CardManager.instance.IsNotBeginningCardAnimator();
        StopBeginningAnswers();
    }

    private void StopBeginningAnswers() {
        _answerAnimator.SetBool("IsBeginning", false);

        // An inactive animator cannot be queried or played, so the bool alone is left to take
        // effect.
        if(!_answerAnimator.isActiveAndEnabled) {
            return;
        }

        if(!_answerAnimator.GetCurrentAnimatorStateInfo(0).IsName(BeginningAnswerState)) {
            return;
        }

        // Only from the hint state: it jumps through ActiveAnswers at its start, then to
        // HideAnswerAnimation at normalized time 1. Each Update(0) applies the pose this frame, so
        // the hint ends hidden with no fade-out.
        _answerAnimator.Play(ActiveAnswersState, 0, 0f);
        _answerAnimator.Update(0f);

        _answerAnimator.Play(HideAnswerState, 0, 1f);
        _answerAnimator.Update(0f);
    }

    private void ScheduleBeginningResume() {
        if(_beginningResumeCoroutine != null) {
            StopCoroutine(_beginningResumeCoroutine);
        }
        // Restarts the timer from now. Off the first card, any pending resume is cancelled and the
        // handle cleared.
        _beginningResumeCoroutine = _isBeginning ? StartCoroutine(BeginningResumeRoutine()) : null;
    }

    private IEnumerator BeginningResumeRoutine() {
        yield return new WaitForSeconds(_beginningResumeDelay);

        // After the delay, it keeps waiting frame by frame while a press, an engaged direction or
        // an assist tilt is active. If _isBeginning went false meanwhile, the loop exits and
        // StartBeginningHint returns early.
        while(_isBeginning && (_isPressed || _assistDirection != AssistDirection.None || _assistAnimating)) {
            yield return null;
        }

        _beginningResumeCoroutine = null;
        StartBeginningHint();
    }

    private void StartBeginningHint() {
        if(!_isBeginning) {
            return;
        }

        // Both answer texts are shown for the hint, so it can swing between sides.
        _leftAnswerText.enabled = true;
        _rightAnswerText.enabled = true;
        CardManager.instance.Beginning();
        IsBeginning();
        _isBeginningDebug = true;
    }

    public void NotBeginning() {
        _answerAnimator.SetBool("IsBeginning", false);
    }

    public void SetBackTextActive() {
        _backText.enabled = true;
        CardManager.instance.SetBackCardSprite();
    }

    /// <summary>
    /// Unlike CancelAnswer, this sends all four parties down whatever their flags.
    /// </summary>
    public void PartiesGoDown() {
        for(int i = 0; i < 4; i++) {
            _partiesAnimator[i].SetTrigger("GoDown");
            _partiesAnimator[i].SetBool("isGoUp", false);
        }
    }

    /// <summary>
    /// The index must be 0-3, one per party animator.
    /// </summary>
    public void PartyGoUp(byte index) {
        _partiesAnimator[index].SetBool("isGoUp", true);
    }

    /// <summary>
    /// Locking disables the component and hides the ring. Unlocking only clears the flag, so the
    /// component stays off until something sets enabled again, e.g. MapStatus(false).
    /// </summary>
    public void SetInputLocked(bool locked) {
        Debug.Log($"[ASSIST-DEBUG] CardController.SetInputLocked({locked}) called at frame {Time.frameCount}");
        _inputLocked = locked;
        if(locked) {
            enabled = false;
            HideSwipeCommitRing();
        }
    }

    public void MapStatus(bool isOpen) {
        Debug.Log($"[ASSIST-DEBUG] CardController.MapStatus({isOpen}) called at frame {Time.frameCount}");
        // The flag is set before disabling and cleared before enabling, so OnEnable sees the new
        // map state and either refuses or runs its reveal.
        if(isOpen) {
            _isMapOpen = true;
            enabled = false;
            HideSwipeCommitRing();
            AudioManager.instance.PlaySFX(_enterMapSFX);
        } else {
            _isMapOpen = false;
            enabled = true;
            AudioManager.instance.PlaySFX(_enterCardSFX);
        }
    }

    /// <summary>
    /// Drops any engaged direction, stops the tilt and button coroutines, and hides every button.
    /// It reveals the triggers only when unsuppressing an enabled component; otherwise the next
    /// real OnEnable reveals them.
    /// </summary>
    public void SetAssistButtonsSuppressed(bool suppress) {
        if(!_assistButtonsReady) {
            return;
        }
        Debug.Log($"[ASSIST-DEBUG] SetAssistButtonsSuppressed({suppress}) called at frame {Time.frameCount}, enabled={enabled}");
        _assistButtonsSuppressed = suppress;
        _assistDirection = AssistDirection.None;
        if(_assistTiltCoroutine != null) {
            StopCoroutine(_assistTiltCoroutine);
            _assistTiltCoroutine = null;
        }
        StopAssistButtonCoroutines();
        _assistAnimating = false;
        HideAllAssistButtonsInstant();
        if(!suppress && enabled) {
            Debug.Log($"[ASSIST-DEBUG] >>> SetAssistButtonsSuppressed: REAL REVEAL FIRING (path 2) at frame {Time.frameCount} <<<");
            RestartAssistBothCoroutine(FlipButtonGroup(_bothTriggerRects, true, _assistFlipDuration));
        }
    }

    /// <summary>
    /// Returns the live array and replaces it by reference. It must hold at least eight entries,
    /// since the side reveals read indices up to 7.
    /// </summary>
    public bool[] IsPartiesHaveValue { get {return _isPartiesHaveValue; } set { _isPartiesHaveValue = value; } }

    public void CallRightCardSFX() {
        AudioManager.instance.PlaySFX(_rightSFX);
    }

    public void CallLeftCardSFX() {
        AudioManager.instance.PlaySFX(_leftSFX);
    }

    /// <summary>
    /// Converts a fraction of screen width to pixels: 0.0104 on a 1280 px screen is about 13.3 px.
    /// </summary>
    float RatioToPixels(float ratio) {
        return ratio * Screen.width;
    }

    /// Radial-fill (Image.FillMethod.Radial360) that follows the cursor while the card is being
    /// swiped - empty when the tilt just barely starts, full exactly at the swipe-commit distance,
    /// and back down toward empty if the player pulls the card back toward center mid-drag
    void UpdateSwipeCommitRing() {
        if(_swipeCommitRing == null) {
            return;
        }

        float rightDragAmount = _fingerPosition.x - _fingerFirstPoint.x;
        float leftDragAmount = _fingerFirstPoint.x - _fingerPosition.x;
        // The larger of the two signed distances is the unsigned horizontal drag, so one ring
        // serves both sides.
        float dragAmount = Mathf.Max(rightDragAmount, leftDragAmount);

        if(dragAmount <= _initValueToMove) {
            _swipeCommitRing.gameObject.SetActive(false);
            return;
        }

        _swipeCommitRing.gameObject.SetActive(true);
        _swipeCommitRing.transform.position = new Vector3(_fingerPosition.x, _fingerPosition.y, 0f);
        // It goes from empty at the base distance to full at the commit distance. With a 30 px
        // base and multiplier 3, a 60 px drag gives InverseLerp(30, 90, 60) = 0.5.
        _swipeCommitRing.fillAmount = Mathf.InverseLerp(_initValueToMove, _initValueToMove * _swipeCommitMultiplier, dragAmount);
    }

    void HideSwipeCommitRing() {
        if(_swipeCommitRing == null) {
            return;
        }

        _swipeCommitRing.gameObject.SetActive(false);
    }

    /// <summary>
    /// Smoothstep: 0 and 1 map to themselves with zero slope, 0.5 maps to 0.5, and 0.25 maps to
    /// 0.15625.
    /// </summary>
    static float AssistFlipEase(float t) {
        return t * t * (3f - 2f * t);
    }

    /// <summary>
    /// Buttons turn about Y between 270 degrees (edge-on) and 180 degrees (shown). When revealing,
    /// objects activate first so the turn is visible; when hiding, they deactivate after it ends.
    /// </summary>
    IEnumerator FlipButtonGroup(RectTransform[] rects, bool revealing, float duration) {
        float fromY = revealing ? 270f : 180f;
        float toY = revealing ? 180f : 270f;

        if(revealing) {
            for(int i = 0; i < rects.Length; i++) {
                rects[i].gameObject.SetActive(true);
            }
        }

        float elapsed = 0f;
        while(elapsed < duration) {
            elapsed += Time.deltaTime;
            float angle = Mathf.LerpUnclamped(fromY, toY, AssistFlipEase(Mathf.Clamp01(elapsed / duration)));
            for(int i = 0; i < rects.Length; i++) {
                rects[i].localEulerAngles = new Vector3(0f, angle, 0f);
            }
            yield return null;
        }

        // With a zero duration the loop never runs, so this final assignment is what sets the end
        // pose.
        for(int i = 0; i < rects.Length; i++) {
            rects[i].localEulerAngles = new Vector3(0f, toY, 0f);
        }

        if(!revealing) {
            for(int i = 0; i < rects.Length; i++) {
                rects[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets the same end pose FlipButtonGroup reaches, with no animation.
    /// </summary>
    void SnapButtonGroup(RectTransform[] rects, bool visible) {
        float angle = visible ? 180f : 270f;
        for(int i = 0; i < rects.Length; i++) {
            rects[i].gameObject.SetActive(visible);
            rects[i].localEulerAngles = new Vector3(0f, angle, 0f);
        }
    }

    void StopAssistButtonCoroutines() {
        if(_leftAssistButtonCoroutine != null) {
            StopCoroutine(_leftAssistButtonCoroutine);
            _leftAssistButtonCoroutine = null;
        }
        if(_rightAssistButtonCoroutine != null) {
            StopCoroutine(_rightAssistButtonCoroutine);
            _rightAssistButtonCoroutine = null;
        }
    }

    /// <summary>
    /// Each side runs at most one button animation. A new one stops the old, so a reveal and a hide
    /// never turn the same buttons at once.
    /// </summary>
    void RestartAssistSideCoroutine(bool isRight, IEnumerator routine) {
        if(isRight) {
            if(_rightAssistButtonCoroutine != null) {
                StopCoroutine(_rightAssistButtonCoroutine);
            }
            _rightAssistButtonCoroutine = StartCoroutine(routine);
        } else {
            if(_leftAssistButtonCoroutine != null) {
                StopCoroutine(_leftAssistButtonCoroutine);
            }
            _leftAssistButtonCoroutine = StartCoroutine(routine);
        }
    }

    /// <summary>
    /// One coroutine animates both triggers, and its handle goes in both slots so either per-side
    /// restart or StopAssistButtonCoroutines can stop it.
    /// </summary>
    void RestartAssistBothCoroutine(IEnumerator routine) {
        StopAssistButtonCoroutines();
        Coroutine sharedCoroutine = StartCoroutine(routine);
        _leftAssistButtonCoroutine = sharedCoroutine;
        _rightAssistButtonCoroutine = sharedCoroutine;
    }

    IEnumerator AssistEngageSequence(bool isRight) {
        yield return FlipButtonGroup(isRight ? _rightTriggerRects : _leftTriggerRects, false, _assistFlipDuration);
        AssistDirection expected = isRight ? AssistDirection.Right : AssistDirection.Left;
        // The direction may change during the trigger's flip-out, so the confirm/cancel pair flips
        // in only if this side is still engaged.
        if(_assistDirection == expected) {
            yield return FlipButtonGroup(isRight ? _rightConfirmCancelRects : _leftConfirmCancelRects, true, _assistFlipDuration);
        }
    }

    IEnumerator AssistRevertSequence(bool isRight) {
        yield return FlipButtonGroup(isRight ? _rightConfirmCancelRects : _leftConfirmCancelRects, false, _assistFlipDuration);
        yield return FlipButtonGroup(isRight ? _rightTriggerRects : _leftTriggerRects, true, _assistFlipDuration);
    }

    void SetupAssistButtons() {
        // Every path that animates or snaps buttons first checks this, since the rect arrays exist
        // only when all six buttons are set.
        _assistButtonsReady = _leftTriggerButton != null && _rightTriggerButton != null
            && _leftConfirmButton != null && _leftCancelButton != null
            && _rightConfirmButton != null && _rightCancelButton != null;

        if(!_assistButtonsReady) {
            Debug.LogWarning("CardController: one or more Card Assist Button references are unassigned - the helper-button swipe alternative is disabled until they're wired up in the Inspector.");
            return;
        }

        _leftTriggerRect = _leftTriggerButton.GetComponent<RectTransform>();
        _rightTriggerRect = _rightTriggerButton.GetComponent<RectTransform>();
        _leftConfirmRect = _leftConfirmButton.GetComponent<RectTransform>();
        _leftCancelRect = _leftCancelButton.GetComponent<RectTransform>();
        _rightConfirmRect = _rightConfirmButton.GetComponent<RectTransform>();
        _rightCancelRect = _rightCancelButton.GetComponent<RectTransform>();

        _bothTriggerRects = new[] { _leftTriggerRect, _rightTriggerRect };
        _leftTriggerRects = new[] { _leftTriggerRect };
        _rightTriggerRects = new[] { _rightTriggerRect };
        _leftConfirmCancelRects = new[] { _leftConfirmRect, _leftCancelRect };
        _rightConfirmCancelRects = new[] { _rightConfirmRect, _rightCancelRect };

        // The marker is how IsPointerOverAssistButtons recognizes the buttons. It is added at
        // runtime if the scene lacks it.
        EnsureAssistMarker(_leftTriggerButton.gameObject);
        EnsureAssistMarker(_rightTriggerButton.gameObject);
        EnsureAssistMarker(_leftConfirmButton.gameObject);
        EnsureAssistMarker(_leftCancelButton.gameObject);
        EnsureAssistMarker(_rightConfirmButton.gameObject);
        EnsureAssistMarker(_rightCancelButton.gameObject);

        _leftTriggerButton.onClick.AddListener(() => OnAssistTriggerClicked(false));
        _rightTriggerButton.onClick.AddListener(() => OnAssistTriggerClicked(true));
        _leftConfirmButton.onClick.AddListener(() => OnAssistConfirmClicked(false));
        _leftCancelButton.onClick.AddListener(() => OnAssistCancelClicked(false));
        _rightConfirmButton.onClick.AddListener(() => OnAssistConfirmClicked(true));
        _rightCancelButton.onClick.AddListener(() => OnAssistCancelClicked(true));

        // All buttons start hidden and edge-on. The first real OnEnable flips the triggers in.
        HideAllAssistButtonsInstant();
    }

    void HideAllAssistButtonsInstant() {
        SnapButtonGroup(_leftConfirmCancelRects, false);
        SnapButtonGroup(_rightConfirmCancelRects, false);
        SnapButtonGroup(_bothTriggerRects, false);
        // Restores the triggers' interactability, since engaging a side disables that side's
        // trigger.
        _leftTriggerButton.interactable = true;
        _rightTriggerButton.interactable = true;
    }

    void EnsureAssistMarker(GameObject buttonObject) {
        if(buttonObject.GetComponent<CardAssistButtonMarker>() == null) {
            buttonObject.AddComponent<CardAssistButtonMarker>();
        }
    }

    bool IsPointerOverAssistButtons() {
        if(EventSystem.current == null) {
            return false;
        }

        // All UI under the current pointer is raycast. A hit on a button's child also counts
        // because GetComponentInParent walks up to the marker.
        Vector2 screenPos = _fingerMovement.ReadValue<Vector2>();
        var eventData = new PointerEventData(EventSystem.current) { position = screenPos };
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        for(int i = 0; i < results.Count; i++) {
            if(results[i].gameObject.GetComponentInParent<CardAssistButtonMarker>() != null) {
                return true;
            }
        }
        return false;
    }

    void OnAssistTriggerClicked(bool isRight) {
        if(!_assistButtonsReady) {
            return;
        }

        AssistDirection dir = isRight ? AssistDirection.Right : AssistDirection.Left;
        // Pressing the engaged side's trigger again changes nothing.
        if(_assistDirection == dir) {
            return;
        }
        HideSwipeCommitRing();

        if(_isBeginning) {
            StopBeginningHint();
        }

        // Free drag writes the transform directly, so the tracked tilt and offset are refreshed
        // here. The engage tilt then starts from wherever the card actually is.
        SyncCardTiltFromTransform();

        if(_assistTiltCoroutine != null) {
            StopCoroutine(_assistTiltCoroutine);
            _assistTiltCoroutine = null;
            // The stopped routine never reached its own reset of _assistAnimating, so it is
            // cleared here.
            _assistAnimating = false;
        }

        // Switching sides directly puts the old side's trigger back and reverts its confirm/cancel
        // pair, while the new side engages.
        if(_assistDirection != AssistDirection.None) {
            bool wasRight = _assistDirection == AssistDirection.Right;
            (wasRight ? _rightTriggerButton : _leftTriggerButton).interactable = true;
            RestartAssistSideCoroutine(wasRight, AssistRevertSequence(wasRight));
        }

        _assistDirection = dir;
        (isRight ? _rightTriggerButton : _leftTriggerButton).interactable = false;

        AssistEngage(isRight);
        // The tilt routine blocks drags until the card reaches the engaged pose.
        _assistTiltCoroutine = StartCoroutine(AssistTiltRoutine(isRight));

        RestartAssistSideCoroutine(isRight, AssistEngageSequence(isRight));
    }

    void OnAssistConfirmClicked(bool isRight) {
        AssistDirection expected = isRight ? AssistDirection.Right : AssistDirection.Left;
        // A confirm for the side that is not engaged, e.g. from a button mid-flip, is ignored.
        if(_assistDirection != expected) {
            return;
        }

        _assistDirection = AssistDirection.None;

        if(_assistTiltCoroutine != null) {
            StopCoroutine(_assistTiltCoroutine);
            _assistTiltCoroutine = null;
        }
        StopAssistButtonCoroutines();
        _assistAnimating = false;

        // Confirming ends the first-card state and cancels any pending hint resume, like a
        // committed swipe.
        _isBeginning = false;
        if(_beginningResumeCoroutine != null) {
            StopCoroutine(_beginningResumeCoroutine);
            _beginningResumeCoroutine = null;
        }

        CardManager.instance.NextCard(isRight);
        AssistDisengage();

        HideAllAssistButtonsInstant();
        // The card snaps level and centered with no animation, and every button stays hidden.
        _cardTiltZ = 0f;
        _cardOffsetX = 0f;
        ApplyCardTransform();
    }

    void OnAssistCancelClicked(bool isRight) {
        AssistDirection expected = isRight ? AssistDirection.Right : AssistDirection.Left;
        if(_assistDirection != expected) {
            return;
        }

        _assistDirection = AssistDirection.None;

        if(_assistTiltCoroutine != null) {
            StopCoroutine(_assistTiltCoroutine);
            _assistAnimating = false;
        }

        AssistDisengage();

        (isRight ? _rightTriggerButton : _leftTriggerButton).interactable = true;
        // Glides from the current tracked pose, even one stretched by a drag, back to level over
        // _assistTiltDuration, while the buttons revert.
        _assistTiltCoroutine = StartCoroutine(AssistCardTiltBackRoutine());

        RestartAssistSideCoroutine(isRight, AssistRevertSequence(isRight));
        // Starts the resume delay after cancelling, but only on the first card.
        ScheduleBeginningResume();
    }

    IEnumerator AssistTiltRoutine(bool isRight) {
        _assistAnimating = true;
        // Right tilts to negative Z and offsets to +x, matching a right swipe.
        float targetRotation = isRight ? -_assistEngageRotation : _assistEngageRotation;
        float targetOffsetX = RatioToPixels(_assistEngageOffsetRatio);
        float targetOffset = isRight ? targetOffsetX : -targetOffsetX;

        yield return AnimateTiltTo(targetRotation, targetOffset, _assistTiltDuration);
        _assistAnimating = false;
    }

    IEnumerator AssistCardTiltBackRoutine() {
        _assistAnimating = true;
        yield return AnimateTiltTo(0f, 0f, _assistTiltDuration);
        _assistAnimating = false;
    }

    /// <summary>
    /// Used by TouchReleased with the engaged pose as its target, so a released stretch or pull
    /// settles back without changing the assist state.
    /// </summary>
    IEnumerator AssistSpringBackRoutine(float targetZ, float targetOffsetX) {
        _assistAnimating = true;
        yield return AnimateTiltTo(targetZ, targetOffsetX, _assistReleaseSpringDuration);
        _assistAnimating = false;
    }

    /// <summary>
    /// Drags while a side is engaged measure from the press anchor. Outward pulls stretch toward
    /// the absolute maxima, and inward pulls shrink the offset until it reaches the cancel value.
    /// </summary>
    void AssistEngagedDragUpdate() {
        _fingerPosition = _fingerMovement.ReadValue<Vector2>();

        transform.position = new Vector3(
            transform.position.x,
            _defaultPosition.y + Mathf.Clamp(
                (_fingerPosition.y - _fingerFirstPoint.y) / 20f, -2 * _initValueToMove, 2 * _initValueToMove
                ), 0
            );

        bool isRight = _assistDirection == AssistDirection.Right;

        float rawDrag = _fingerPosition.x - _fingerFirstPoint.x;
        // Flips the drag so one sign works for both sides: for right, a rightward drag of +50
        // becomes -50 (outward).
        float unsignedDrag = isRight ? -rawDrag : rawDrag;
        // negative = further out past the engaged pose, positive = back toward center and cancel

        float engageOffsetPx = RatioToPixels(_assistEngageOffsetRatio);
        float tiltOffsetPx = RatioToPixels(_assistTiltOffsetRatio);
        float cancelOffsetPx = RatioToPixels(_assistCancelOffsetRatio);

        float unsignedRotation;
        float unsignedOffsetMag;

        if(unsignedDrag < 0) {
            // toward full ceiling, past the engaged rest pose
            float inward = -unsignedDrag;
            // On 1920 px, an outward pull of 100 px gives a rotation of min(8 + 2.5, 10) = 10
            // degrees and an offset of min(20 + 10, 39.9) = 30 px.
            unsignedRotation = Mathf.Clamp(_assistEngageRotation + inward / 40f, 0f, _assistTiltRotation);
            unsignedOffsetMag = Mathf.Clamp(engageOffsetPx + inward / 10f, 0f, tiltOffsetPx);
        } else {
            // back toward zero (plain swipe's formula, but starting from the engaged rest pose
            // rather than from zero) - offset is continuous with Update()'s plain-swipe relationship
            // d = offset * 10 + baseDragDistance, so at unsignedOffsetMag == cancelOffsetPx the
            // rotation is already exactly where that same relationship has it waiting
            unsignedOffsetMag = engageOffsetPx - unsignedDrag / 10f;

            if(unsignedOffsetMag <= cancelOffsetPx) {
                LiveCancelAssistIntoFreeDrag(cancelOffsetPx, isRight);
                return;
            }

            // The floor keeps the division finite when Engage and Cancel are set equal.
            float pullRange = Mathf.Max(engageOffsetPx - cancelOffsetPx, 0.0001f);
            float t = Mathf.Clamp01((engageOffsetPx - unsignedOffsetMag) / pullRange);
            // Free swipe uses rotation = excess/40 and offset = excess/10, so rotation equals
            // offset/4. At an 11.5 px cancel offset that is about 2.9 degrees, which this branch
            // reaches just as the handoff happens.
            float cancelRotation = Mathf.Clamp(cancelOffsetPx / 4f, 0f, _assistTiltRotation);
            // On 1920 px, an inward drag of 50 gives an offset of 20 - 5 = 15 px and t ≈ 5/8.5 ≈
            // 0.59, so the rotation is about lerp(8, 2.9, 0.59) ≈ 5 degrees.
            unsignedRotation = Mathf.Lerp(_assistEngageRotation, cancelRotation, t);
        }

        _cardTiltZ = isRight ? -unsignedRotation : unsignedRotation;
        _cardOffsetX = isRight ? unsignedOffsetMag : -unsignedOffsetMag;

        // The y set above is kept here, so the vertical follow works during engagement as it does
        // in free drag.
        transform.eulerAngles = new Vector3(0, 0, _cardTiltZ);
        transform.position = new Vector3(
            _defaultPosition.x + _cardOffsetX,
            transform.position.y, 0
            );
    }

    void LiveCancelAssistIntoFreeDrag(float cancelOffsetPx, bool wasRight) {
        _assistDirection = AssistDirection.None;
        // This runs only when no tilt coroutine is animating, since Update skips drags during one,
        // so the old handle is just cleared.
        _assistTiltCoroutine = null;

        AssistDisengage();

        (wasRight ? _rightTriggerButton : _leftTriggerButton).interactable = true;
        RestartAssistSideCoroutine(wasRight, AssistRevertSequence(wasRight));

        _cardDirection = 0;

        // Re-anchor the drag start so the card's current offset carries on under plain free drag
        // from here, using Update()'s own d = offset * 10 + baseDragDistance relationship.
        float freeDragAnchor = _initValueToMove + cancelOffsetPx * 10f;

        Vector2 current = _fingerMovement.ReadValue<Vector2>();
        // Only x moves, so the vertical follow continues from the original press.
        _fingerFirstPoint = new Vector2(
            wasRight ? current.x - freeDragAnchor : current.x + freeDragAnchor,
            _fingerFirstPoint.y
        );
    }

    void SyncCardTiltFromTransform() {
        float z = transform.eulerAngles.z;
        // eulerAngles.z comes back in 0-360, so a card tilted -8 degrees reads 352 and is mapped
        // back to -8.
        _cardTiltZ = z > 180f ? z - 360f : z;
        _cardOffsetX = transform.position.x - _defaultPosition.x;
    }

    /// <summary>
    /// Linear blend from the tracked tilt and offset, not the transform. A zero or negative
    /// duration jumps straight to the target.
    /// </summary>
    IEnumerator AnimateTiltTo(float targetZ, float targetOffsetX, float duration) {
        float startZ = _cardTiltZ;
        float startOffsetX = _cardOffsetX;

        if(duration <= 0f) {
            _cardTiltZ = targetZ;
            _cardOffsetX = targetOffsetX;
            ApplyCardTransform();
            yield break;
        }

        float elapsed = 0f;
        while(elapsed < duration) {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            _cardTiltZ = Mathf.Lerp(startZ, targetZ, t);
            _cardOffsetX = Mathf.Lerp(startOffsetX, targetOffsetX, t);
            ApplyCardTransform();
            yield return null;
        }

        _cardTiltZ = targetZ;
        _cardOffsetX = targetOffsetX;
        ApplyCardTransform();
    }

    /// <summary>
    /// Y goes back to default, so any vertical drag offset is dropped whenever an assist animation
    /// or reset applies the pose.
    /// </summary>
    void ApplyCardTransform() {
        transform.eulerAngles = new Vector3(0, 0, _cardTiltZ);
        transform.position = new Vector3(
            _defaultPosition.x + _cardOffsetX,
            _defaultPosition.y, 0
            );
    }

    /// <summary>
    /// The same reveal a committed swipe shows. _cardDirection is left unchanged, so releases
    /// during engagement take TouchReleased's assist branch.
    /// </summary>
    void AssistEngage(bool isRight) {
        if(isRight) {
            CallRightCardSFX();
        } else {
            CallLeftCardSFX();
        }

        for(int i = 0; i < 4; i++) {
            // Right uses flags 0-3 and left uses 4-7. Setting the bool directly lowers as well as
            // raises each party.
            bool hasValue = isRight ? _isPartiesHaveValue[i] : _isPartiesHaveValue[i + 4];
            _partiesAnimator[i].SetBool("isGoUp", hasValue);
        }

        _leftAnswerText.enabled = !isRight;
        _rightAnswerText.enabled = isRight;

        _leftPartiesCircleAnimator.gameObject.SetActive(!isRight);
        _rightPartiesCircleAnimator.gameObject.SetActive(isRight);

        Animator circle = isRight ? _rightPartiesCircleAnimator : _leftPartiesCircleAnimator;
        circle.SetTrigger("ShowQuestion");
        _answerAnimator.SetBool("IsShowAnswer", true);

        CardManager.instance.PartiesFillerActivator(true, isRight);
    }

    /// <summary>
    /// Hides the answer, both circles and the filler. Party animators and the card transform are
    /// left to each caller.
    /// </summary>
    void AssistDisengage() {
        _answerAnimator.SetBool("IsShowAnswer", false);

        _leftPartiesCircleAnimator.gameObject.SetActive(false);
        _rightPartiesCircleAnimator.gameObject.SetActive(false);

        CardManager.instance.PartiesFillerActivator(false, false);
    }
}
