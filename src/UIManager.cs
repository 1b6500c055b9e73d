/*
 * Slides UI panels by easing the horizontal anchors of their RectTransforms. It switches the side
 * bars between two layouts, opens and closes a side menu from a button call or the Escape input
 * action, and places a tooltip that shows card question and answer texts. _barsCurrentState picks
 * which entry of each bar anchor array is the target, and both the bar and menu toggles read it.
 * The bar toggle does not run while the menu is open or either toggle is animating, and the menu
 * toggle does not run while either is animating. Each toggle starts parallel anchor coroutines and
 * clears its busy flag after a fixed one-second wait.
 */
using System.Collections;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class UIManager : MonoBehaviour
{
    [SerializeField] private Canvas _canvas;

    [SerializeField] private RectTransform _leftBar;
    [SerializeField] private RectTransform _rightBar;
    [SerializeField] private RectTransform _leftMinigame;
    [SerializeField] private RectTransform _rightMinigame;
    [SerializeField] private RectTransform _menu;
    /// <summary>
    /// Index 0 covers the left side, stretched from the screen edge to the left bar; index 1 covers
    /// the right side, from the right bar to the other edge.
    /// </summary>
    [SerializeField] private RectTransform[] _blackScreens = new RectTransform[2];

    // Anchors
    [SerializeField] private Vector2[] _leftBarAnchors;
    /// <summary>
    /// Each Vector2 here is a horizontal anchor pair: x goes to anchorMin.x and y to anchorMax.x.
    /// The bar arrays are indexed by _barsCurrentState. For the minigame arrays, index 0 is the
    /// shown place and index 1 the hidden one.
    /// </summary>
    [SerializeField] private Vector2[] _rightBarAnchors;
    [SerializeField] private Vector2[] _leftMinigameAnchors;
    [SerializeField] private Vector2[] _rightMinigameAnchors;
    [SerializeField] private float[]   _minigamesVerticalAnchors = new float[2];

    [SerializeField] private RectTransform _menuButton;

    [SerializeField] private RectTransform[] _tooltipsRectTransforms = new RectTransform[4];
    [SerializeField] private RTLTextMeshPro _tooltipText;
    private CardTextData[] _tooltipCardTexts = new CardTextData[9];

    [Header("SFX")]
    [SerializeField] private AudioClip _menuButtonSFX;

    /// <summary>
    /// Always 0 or 1; flipped by the bar toggle and used to index every bar anchor array.
    /// </summary>
    private int     _barsCurrentState;
    private bool    _isBarAnimationRunning;
    private bool    _isMenuAnimationRunning;
    private bool    _isMenuOpen;
    /// <summary>
    /// Remembers whether opening the menu disabled CardController, so closing re-enables it only in
    /// that case.
    /// </summary>
    private bool    _wasCardControllerActive;

    private PlayerInputActions _playerInputActions;
    private InputAction _escButton;

    /// <summary>
    /// Stores the caller's array itself rather than a copy, so later edits to it show up in
    /// tooltips.
    /// </summary>
    public void SetCardTextName(CardTextData[] cardTexts)
    {

        _tooltipCardTexts = cardTexts;
    }

    /// <summary>
    /// Showing uses index 0 over 1.5 s and hiding uses index 1 over 1 s. Nothing cancels a running
    /// animation, so an earlier one on the same buttons keeps writing each frame until it ends.
    /// </summary>
    public void ShowMinigamesButton(bool isShow)
    {
        if (!isShow)
        {
            StartCoroutine(AnimateAnchorsHorizontal(_rightMinigame, _rightMinigameAnchors[1], 1f));
            StartCoroutine(AnimateAnchorsHorizontal(_leftMinigame, _leftMinigameAnchors[1], 1f));
        }
        else
        {
            StartCoroutine(AnimateAnchorsHorizontal(_rightMinigame, _rightMinigameAnchors[0], 1.5f));
            StartCoroutine(AnimateAnchorsHorizontal(_leftMinigame, _leftMinigameAnchors[0], 1.5f));
        }
       
    }
    
    #region Animations
    public void StartBarsAnimation()
    {
        // Blocked while the menu is open so the bars cannot move out from under it.
        if (_isBarAnimationRunning || _isMenuOpen || _isMenuAnimationRunning) return;

        StartCoroutine(BarsAnimationRoutine());
    }

    private IEnumerator BarsAnimationRoutine()
    {
        _isBarAnimationRunning = true;

        // Flips 0 to 1 and 1 to 0 before the animations below read it.
        _barsCurrentState = 1 - _barsCurrentState;

        StartCoroutine(AnimateAnchorsHorizontal(_leftBar, _leftBarAnchors[_barsCurrentState], 0.5f));
        StartCoroutine(AnimateAnchorsHorizontal(_rightBar, _rightBarAnchors[_barsCurrentState], 0.5f));
        // The menu's right edge sits on the left bar's left edge and its width is 1 − 2x. With x =
        // 0.25 its anchors become (−0.25, 0.25), so the closed menu lies left of the bar and half
        // off screen.
        StartCoroutine(AnimateAnchorsHorizontal(_menu, new Vector2(_leftBarAnchors[_barsCurrentState].x * 3 - 1, _leftBarAnchors[_barsCurrentState].x), 0.5f));
        StartCoroutine(AnimateAnchorsHorizontal(_blackScreens[0], new Vector2(0, _leftBarAnchors[_barsCurrentState].x), 0.5f));
        StartCoroutine(AnimateAnchorsHorizontal(_blackScreens[1], new Vector2(_rightBarAnchors[_barsCurrentState].y, 1), 0.5f));
        StartCoroutine(AnimateAnchorsHorizontal(_leftMinigame, _leftMinigameAnchors[_barsCurrentState], 1f));
        StartCoroutine(AnimateAnchorsHorizontal(_rightMinigame, _rightMinigameAnchors[_barsCurrentState], 1f));
        
        // One second covers the longest child animation; the flag is cleared by time, not by
        // waiting for the children to finish.
        yield return new WaitForSeconds(1f);
        _isBarAnimationRunning = false;
    }

    #region MenuAnimations
    
    private void OnEnable()
    {
        // Relies on Awake having created _playerInputActions, since Unity runs Awake before
        // OnEnable.
        _playerInputActions.Enable();
        _playerInputActions.Player.MenuButtonESC.performed += OnESCPerformed;
    }

    private void OnDisable()
    {

        _playerInputActions.Player.MenuButtonESC.performed -= OnESCPerformed;
        _playerInputActions.Disable();
    }

    void OnESCPerformed(InputAction.CallbackContext context)
    {
        Debug.Log("esc Performed");
        StartMenuAnimation();
    }

    public void StartMenuAnimation()
    {
        // The SFX plays only when the toggle actually starts, not when the call is refused.
        if (_isBarAnimationRunning || _isMenuAnimationRunning) return;

        AudioManager.instance.PlaySFX(_menuButtonSFX);
        StartCoroutine(MenuAnimationRoutine());
    }

    private IEnumerator MenuAnimationRoutine()
    {
        _isMenuAnimationRunning = true;

        if (_isMenuOpen)
        {
            StartCoroutine(AnimateAnchorsHorizontal(_leftBar, _leftBarAnchors[_barsCurrentState], 0.8f));
            StartCoroutine(AnimateAnchorsHorizontal(_menu, new Vector2(_leftBarAnchors[_barsCurrentState].x * 3 - 1, _leftBarAnchors[_barsCurrentState].x), 0.8f));
            StartCoroutine(MenuButtonAnimation(Vector3.zero, 0.7f, 0.1f));
            // Closing brings the minigame buttons back to their shown entry, index 0, whatever the
            // bar layout.
            StartCoroutine(AnimateAnchorsHorizontal(Jousting.instance.GetJoustingButtonRectTransform(), _leftMinigameAnchors[0], 1f));
            StartCoroutine(AnimateAnchorsHorizontal(BlackjackManager.instance.GetBlackJackButtonRectTransform(), _rightMinigameAnchors[0], 1f));
            _isMenuOpen = false;

            if (_wasCardControllerActive)
            {
                _wasCardControllerActive = false;
                CardController.instance.enabled = true;
            }

        }
        else
        {
            // Sends the left bar to the right bar's anchors shifted by the open layout's left-bar
            // max. With that max at 0.2 and right-bar anchors (0.8, 1.0), the left bar goes to
            // (1.0, 1.2), past the right screen edge.
            StartCoroutine(AnimateAnchorsHorizontal(_leftBar, new Vector2(_leftBarAnchors[1].y, _leftBarAnchors[1].y) + _rightBarAnchors[_barsCurrentState], 0.8f));
            // The open menu spans from the left bar's current left edge to the right bar's right
            // edge.
            StartCoroutine(AnimateAnchorsHorizontal(_menu, new Vector2(_leftBarAnchors[_barsCurrentState].x, _rightBarAnchors[_barsCurrentState].y), 0.8f));
            // Shifts the button left by the menu width plus the left bar width divided by 1.2,
            // both in the rects' local units; closing returns it to anchoredPosition zero.
            StartCoroutine(MenuButtonAnimation(new Vector3(_menuButton.anchoredPosition.x - _menu.rect.width - _leftBar.rect.width/1.2f, _menuButton.localPosition.y), 0.7f, 0.1f));
            StartCoroutine(AnimateAnchorsHorizontal(Jousting.instance.GetJoustingButtonRectTransform(), _leftMinigameAnchors[1], 1f));
            StartCoroutine(AnimateAnchorsHorizontal(BlackjackManager.instance.GetBlackJackButtonRectTransform(), _rightMinigameAnchors[1], 1f));
            _isMenuOpen = true;

            // Card input stays suspended while the menu is open.
            if (CardController.instance.enabled)
            {
                _wasCardControllerActive = true;
                CardController.instance.enabled = false;
            }
        }
        
        yield return new WaitForSeconds(1f);
        _isMenuAnimationRunning = false;
    }

    #endregion

    #region AnchorsForCubesAnimations

    /// <summary>
    /// Eases only the x components of anchorMin and anchorMax toward targetAnchors over duration
    /// seconds and keeps the y components. Progress comes from Time.deltaTime, so the animation
    /// stalls while the time scale is zero. A duration of zero or less skips the loop and snaps at
    /// once.
    /// </summary>
    private IEnumerator AnimateAnchorsHorizontal(RectTransform target, Vector2 targetAnchors, float duration)
    {
        Vector2 startMin = target.anchorMin;
        Vector2 startMax = target.anchorMax;
        Vector2 endMin = new Vector2(targetAnchors.x, startMin.y);
        Vector2 endMax = new Vector2(targetAnchors.y, startMax.y); ;

        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // Smooth interpolation (SmoothStep curve)
            float t = Mathf.Clamp01(elapsed / duration);
            float smoothT = Mathf.SmoothStep(0f, 1f, t);

            target.anchorMin = Vector2.Lerp(startMin, endMin, smoothT);
            target.anchorMax = Vector2.Lerp(startMax, endMax, smoothT);
            // Zeroing the offset every frame keeps the rect positioned by its anchors alone while
            // they move.
            target.anchoredPosition = Vector2.zero;

            yield return null;
        }

        // snap to exact values
        target.anchorMin = endMin;
        target.anchorMax = endMax;
        target.anchoredPosition = Vector2.zero;
    }
    
    /// <summary>
    /// Works like the horizontal version, but sets both vertical anchors to the same value,
    /// collapsing the vertical anchor span while x stays put.
    /// </summary>
    private IEnumerator AnimateAnchorsVertical(RectTransform target, float targetAnchors, float duration)
    {
        Vector2 startMin = target.anchorMin;
        Vector2 startMax = target.anchorMax;
        Vector2 endMin = new Vector2(startMin.x, targetAnchors);
        Vector2 endMax = new Vector2(startMax.x, targetAnchors);

        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // Smooth interpolation (SmoothStep curve)
            float t = Mathf.Clamp01(elapsed / duration);
            float smoothT = Mathf.SmoothStep(0f, 1f, t);

            target.anchorMin = Vector2.Lerp(startMin, endMin, smoothT);
            target.anchorMax = Vector2.Lerp(startMax, endMax, smoothT);
            target.anchoredPosition = Vector2.zero;

            yield return null;
        }

        // snap to exact values
        target.anchorMin = endMin;
        target.anchorMax = endMax;
        target.anchoredPosition = Vector2.zero;
    }
    
    /// <summary>
    /// The start position and angle are read after the delay, so the motion begins from wherever
    /// the button is at that moment.
    /// </summary>
    private IEnumerator MenuButtonAnimation(Vector3 targetLocalPosition, float duration, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        float elapsed = 0f;

        Vector3 startPosition = _menuButton.anchoredPosition;
        float startAngle = _menuButton.localEulerAngles.z;
        // localEulerAngles reports 0 to 360; mapping values above 180 to negatives lets the sign
        // tell which way the button last turned.
        if (startAngle > 180) startAngle -= 360;
        // From 0 or −90 the button turns to 90, and from 90 it turns to −90, so successive toggles
        // rotate it back and forth.
        float endAngle = startAngle > 0 ? -90 : 90;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            
            t = Mathf.SmoothStep(0f, 1f, t);
            // The z of the Vector3 result is dropped when it is written to the Vector2
            // anchoredPosition.
            _menuButton.anchoredPosition = Vector3.Lerp(startPosition, targetLocalPosition, t);
            _menuButton.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(startAngle, endAngle, t));

            yield return null;
        }

        // snap to exact values
        _menuButton.anchoredPosition = targetLocalPosition;
        _menuButton.localEulerAngles = new Vector3(0, 0, endAngle);
    }

    public void ShowHideLeftBar(bool isShow)
    {
        // Only toggles the GameObject; anchors and the state flags are left unchanged.
        _leftBar.gameObject.SetActive(isShow);
    }
    #endregion

    #endregion

    /// <summary>
    /// targetIndex picks both the text and the anchor rect in _tooltipsRectTransforms. Below 4 the
    /// tooltip goes to the right of that rect, otherwise to the left. The text entry is
    /// (targetIndex + 1) / 3 and the field is targetIndex % 3: 0 for the right answer, 1 the left
    /// answer, 2 the question. For example, 4 gives entry 1's left answer and 5 gives entry 2's
    /// question.
    /// </summary>
    public void Tooltip(byte targetIndex, bool isShow)
    {
        if (isShow)
        {
            _tooltipText.transform.parent.gameObject.SetActive(true);

            if (targetIndex < 4)
            {
                // An inactive inventory slot shows the question of entry 0 instead of an answer.
                if (!CardManager.instance.ActiveInventories[targetIndex])
                {
                    // question
                    if (_tooltipCardTexts[0] == null) { _tooltipText.transform.parent.gameObject.SetActive(false); return; }
                
                    _tooltipText.text = _tooltipCardTexts[0].question;
                }
                else
                {
                    // Indices 0 to 3 map to entries 0, 0, 1, 1. So 0 shows entry 0's right answer,
                    // 2 shows entry 1's question and 3 shows entry 1's right answer.
                    byte cardInventoryIndex = (byte)((targetIndex + 1) / 3);
                    // Returning early hides the tooltip panel again, which was shown above before
                    // any text was set.
                    if (cardInventoryIndex >= _tooltipCardTexts.Length || _tooltipCardTexts[cardInventoryIndex] == null) { _tooltipText.transform.parent.gameObject.SetActive(false); return; }
                
                    switch (targetIndex % 3)
                    {
                        case 0:
                            _tooltipText.text = _tooltipCardTexts[cardInventoryIndex].rightAnswer;
                            break;
                        case 1:
                            _tooltipText.text = _tooltipCardTexts[cardInventoryIndex].leftAnswer;
                            break;
                        case 2:
                        default:
                            _tooltipText.text = _tooltipCardTexts[cardInventoryIndex].question;
                            break;
                    }
                }
            
                // Rebuilding the mesh and layout now makes the text rect's width match the new
                // text within this frame, before that width is used for placement.
                _tooltipText.ForceMeshUpdate();
                LayoutRebuilder.ForceRebuildLayoutImmediate(_tooltipText.rectTransform.parent.GetComponent<RectTransform>());
            
                // Offsets by half the text's width plus half the target's width so the two edges
                // meet; scaleFactor converts those canvas-unit widths to the units of position.
                _tooltipText.rectTransform.parent.transform.position = _tooltipsRectTransforms[targetIndex].position +
                                                                       new Vector3(
                                                                           _tooltipText.rectTransform.rect.width / 2 +
                                                                           _tooltipsRectTransforms[targetIndex].rect.width / 2,
                                                                           0, 0) * _canvas.scaleFactor;
            }

            else
            {
                byte cardIndex = (byte)((targetIndex + 1) / 3);
                if (cardIndex >= _tooltipCardTexts.Length || _tooltipCardTexts[cardIndex] == null) { _tooltipText.transform.parent.gameObject.SetActive(false); return; }
                
                switch (targetIndex % 3)
                {
                    case 0:
                        _tooltipText.text = _tooltipCardTexts[cardIndex].rightAnswer;
                        break;
                    case 1:
                        _tooltipText.text = _tooltipCardTexts[cardIndex].leftAnswer;
                        break;
                    case 2:
                        _tooltipText.text = _tooltipCardTexts[cardIndex].question;
                        break;
                }
            
                _tooltipText.ForceMeshUpdate();
                LayoutRebuilder.ForceRebuildLayoutImmediate(_tooltipText.rectTransform.parent.GetComponent<RectTransform>());
            
                // Mirrors the branch above: subtracting the offset puts the tooltip to the left of
                // the target.
                _tooltipText.rectTransform.parent.transform.position = _tooltipsRectTransforms[targetIndex].position -
                                                                       new Vector3(
                                                                           _tooltipText.rectTransform.rect.width / 2 +
                                                                           _tooltipsRectTransforms[targetIndex].rect.width / 2,
                                                                           0, 0) * _canvas.scaleFactor;
            }
        }
        else _tooltipText.transform.parent.gameObject.SetActive(false);
    }
    #region Getters
    public Canvas GetCanvas() => _canvas;
    #endregion
    
    /// <summary>
    /// Set by the first UIManager to wake; a later one destroys its own GameObject instead.
    /// </summary>
    public static UIManager instance;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else instance = this;

        // One input actions object is created per component and shared by every OnEnable and
        // OnDisable pair.
        _playerInputActions = new PlayerInputActions();
        _playerInputActions.Player.MenuButtonESC.performed += OnESCPerformed;
        Debug.Log("esc Initialized");
    }
}
