/*
 * Turns the main-menu card into a swipeable map picker. While a finger is held, Update measures
 * the drag from the press point, moves and tilts the selected card and its two neighbours, and
 * records a direction code. On release, TouchReleased uses that code to snap the cards back, load
 * the selected map, or move the index one step. A move then runs CardChanged, which updates the
 * texts, blocks input for 0.4 seconds and rebuilds the three sprites through SetupMapCards. Every
 * offset is measured from the default positions captured in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using RTLTMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class MainMenuCardController : MonoBehaviour
{
    [SerializeField]
    private Animator _cardChangingAnimator;
    [SerializeField]
    private Animator _introductionTextAnimator;
    [SerializeField]
    private RTLTextMeshPro _nameText,_introductionText;
    [SerializeField]
    private Image _exMapCardImage;
    private Image _selectedMapCardImage;
    [SerializeField]
    private Image _nextMapCardImage,_tempMapCardImage;
    [SerializeField]
    private List<MapCardData> _mapCardDatas;
    /// <summary>
    /// Index into _mapCardDatas. Swipes only move it while it stays between 0 and Count - 1, so the
    /// sprite lookups in SetupMapCards stay in range.
    /// </summary>
    private short _selectedMapIndex;

    private PlayerInputActions _playerInputActions;
    private InputAction _fingerMovement, _fingerPressed;
    private Animator _playTextAnimator;
    private Vector2 _fingerFirstPoint, _fingerPosition;
    //0.Default, 1.Up, 2.Right, 3.Left
    private short _cardDirection;
    private bool _isPressed;
    private Vector3 _defaultPosition, _defaultExPosition, _defaultNextPosition, _defaultTempPosition;
    /// <summary>
    /// Drag threshold in pointer units, set to a tenth of the card's default x. For example, a
    /// default x of 540 gives 54: horizontal moves start past 54, play mode starts past 162 upward.
    /// </summary>
    private float _initValueToMove;

    /// <summary>
    /// Static handle filled by the first controller's Awake.
    /// </summary>
    public static MainMenuCardController instance;

    private void Awake()
    {
        if(instance != null)
        {
            // A second controller removes its whole object, and the rest of Awake does not run on it.
            DestroyImmediate(gameObject);
            return;
        }
        else
        {
            instance = this;
        }
        // GetComponentInChildren also checks this object itself, so an Animator here would be
        // found before any child's.
        _playTextAnimator = GetComponentInChildren<Animator>();
        _selectedMapCardImage = GetComponent<Image>();
        _playerInputActions = new(); 
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;
        // These defaults are the reference for every drag offset and for both reset methods, so
        // they must be captured before any movement.
        _defaultPosition = transform.position;
        _defaultExPosition = _exMapCardImage.transform.position;
        _defaultNextPosition = _nextMapCardImage.transform.position;
        _defaultTempPosition = _tempMapCardImage.transform.position;
        _initValueToMove = _defaultPosition.x / 10;
        _selectedMapIndex = 0;
        // With an empty _mapCardDatas this indexing throws, so the list needs at least one entry.
        _introductionText.text = _mapCardDatas[_selectedMapIndex].mapIntroduction;
        _nameText.text = _mapCardDatas[_selectedMapIndex].mapName;
        SetupMapCards();
        Debug.Log(_mapCardDatas.Count);
    }
    private void OnEnable()
    {
        // Awake runs before OnEnable, so the action map already exists here. The press-start and
        // release handlers are attached for as long as the component stays enabled.
        _playerInputActions.Enable();
        _fingerPressed.canceled += TouchReleased;
        _fingerPressed.started += TouchPressed;
    }
    private void OnDisable()
    {
        _fingerPressed.canceled -= TouchReleased;
        _fingerPressed.started -= TouchPressed;
        _playerInputActions.Disable();
    }
    private void Update()
    {
        if(_isPressed)
        {
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();
            transform.position = new Vector3(transform.position.x, (_defaultPosition.y + Mathf.Clamp(((_fingerPosition.y - _fingerFirstPoint.y) / 20),-3 * _initValueToMove, 3 * _initValueToMove)));
            if (_fingerPosition.x - _fingerFirstPoint.x > _initValueToMove)
            {
                // Trace with threshold 54 and a 154-unit drag to the right: the excess is 100,
                // giving tilt -2.5°, shift +10, a previous-card tilt of -(0.5 - 2) = 1.5° and a
                // next-card tilt of -4.5°.
                transform.eulerAngles = new Vector3(0f,0f, -Mathf.Clamp(((_fingerPosition.x -_fingerFirstPoint.x - _initValueToMove) / 40),0,10));
                transform.position = new Vector3((_defaultPosition.x + Mathf.Clamp(((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10), 0, 100)), transform.position.y);
                _exMapCardImage.transform.eulerAngles = new Vector3(0f, 0f, -Mathf.Clamp(((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove)/200)+(-2), -2, 2));
                _exMapCardImage.transform.position = new Vector3((_defaultExPosition.x + Mathf.Clamp(((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10), 0, 100)), _defaultExPosition.y + Mathf.Clamp((_fingerPosition.x - _fingerFirstPoint.x) /15 ,0,_defaultPosition.y-_defaultExPosition.y));
                _nextMapCardImage.transform.eulerAngles = new Vector3(0f, 0f, -Mathf.Clamp(((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 20) + 2, 2, 10));
                _nextMapCardImage.transform.position = new Vector3((_defaultNextPosition.x + Mathf.Clamp(((_fingerPosition.x - _fingerFirstPoint.x - _initValueToMove) / 10), 0, 100)), _nextMapCardImage.transform.position.y);
                // A rightward swipe leads back to the previous map when released (case 2).
                _cardDirection = 2;
            }
            else if(_fingerFirstPoint.x- _fingerPosition.x > _initValueToMove)
            {
                transform.eulerAngles = new Vector3(0f, 0f, Mathf.Clamp(((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 40), 0, 10));
                transform.position = new Vector3((_defaultPosition.x - Mathf.Clamp(((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10), 0, 100)), transform.position.y);
                _exMapCardImage.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Clamp(((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 20) + 2, 2, 10));
                _exMapCardImage.transform.position = new Vector3((_defaultExPosition.x - Mathf.Clamp(((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10), 0, 100)), _exMapCardImage.transform.position.y);
                _nextMapCardImage.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Clamp(((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 200) + -2, -2, 2));
                _nextMapCardImage.transform.position = new Vector3((_defaultNextPosition.x - Mathf.Clamp(((_fingerFirstPoint.x - _fingerPosition.x - _initValueToMove) / 10), 0, 100)), _defaultNextPosition.y + Mathf.Clamp((_fingerFirstPoint.x - _fingerPosition.x) / 15, 0, _defaultPosition.y - _defaultNextPosition.y));
                // A leftward swipe leads forward to the next map when released (case 3).
                _cardDirection = 3;
            }
            else
            {
                // Inside the dead zone the horizontal layout snaps back and the direction returns
                // to 0. The tilts of the two neighbouring cards are left as they are.
                BackToDefaultXPos();
            }


            // An upward drag overrides any horizontal direction set above, so releasing here loads
            // the map. The return also skips the vertical reset below, letting the card stay
            // raised.
            if (_fingerPosition.y - _fingerFirstPoint.y > _initValueToMove * 3)
            {
                //if cardposition up play mode..
                _cardDirection = 1;
                _playTextAnimator.SetBool("IsPlay", true);
                Debug.Log("Up");
                return;
            }
            if(_fingerFirstPoint.y - _fingerPosition.y <= _initValueToMove * 2)
            {
                SelectedMapBackToDefaultYPos();
            }
        }
    }
    /// <summary>
    /// Clears only the horizontal part of a drag. The current y and the neighbours' rotations stay,
    /// so vertical handling can go on in the same frame.
    /// </summary>
    private void BackToDefaultXPos()
    {
        transform.eulerAngles = new Vector3(0f, 0f, 0f);
        transform.position = new Vector3(_defaultPosition.x, transform.position.y);
        _exMapCardImage.transform.position = _defaultExPosition;
        _nextMapCardImage.transform.position = _defaultNextPosition;
        _cardDirection = 0;
    }
    /// <summary>
    /// Full reset after a release or a card change. It restores all four cards' positions, the
    /// neighbours' ±2° tilt and the play label.
    /// </summary>
    private void BackToDefaultPos()
    {
        transform.position = _defaultPosition;
        transform.eulerAngles = Vector3.zero;
        _exMapCardImage.transform.position = _defaultExPosition;
        _exMapCardImage.transform.eulerAngles = new Vector3(0,0,2);
        _nextMapCardImage.transform.position = _defaultNextPosition;
        _nextMapCardImage.transform.eulerAngles = new Vector3(0, 0, -2);
        _tempMapCardImage.transform.position = _defaultTempPosition;
        _cardDirection = 0;
        _playTextAnimator.SetBool("IsPlay", false);
    }
    private void SelectedMapBackToDefaultYPos()
    {
        // Only the up state is cleared; a left or right direction chosen in this frame is kept.
        if(_cardDirection == 1)
        {
            _cardDirection = 0;
        }
        _playTextAnimator.SetBool("IsPlay", false);
        transform.position = new Vector3(transform.position.x,_defaultPosition.y);
    }

    private void TouchPressed(InputAction.CallbackContext context)
    {
        // The press point is read from the movement action at the moment of the press, and all
        // drag deltas in Update are measured from it.
        _fingerFirstPoint = _fingerMovement.ReadValue<Vector2>();
        _isPressed = true;
    }

    private void TouchReleased(InputAction.CallbackContext context)
    {
        _isPressed = false;
        switch (_cardDirection)
        {
            case 0:
                BackToDefaultPos();
                break;
            case 1:
                // The scene build index is the card index plus one, so the first card loads build
                // index 1. The cards are not reset in this branch.
                MainMenuManager.instance.LoadMap(_selectedMapIndex + 1);
                break;
            case 3:
                // Moving forward needs a card after the current one; on the last card the swipe
                // just snaps back.
                if(_selectedMapIndex < _mapCardDatas.Count-1)
                {
                    _selectedMapIndex++;
                    if (_selectedMapIndex < _mapCardDatas.Count - 1)
                    {
                        _tempMapCardImage.gameObject.SetActive(true);
                        // The temp card takes the sprite that follows the new selection. When the
                        // new selection is the last map it is hidden, because no sprite follows.
                        _tempMapCardImage.sprite = _mapCardDatas[_selectedMapIndex+1].mapSprite;
                    }
                    else
                        _tempMapCardImage.gameObject.SetActive(false);
                    _cardChangingAnimator.enabled = true;
                    _cardChangingAnimator.SetTrigger("Next");
                    // The index has already changed, so CardChanged shows the new map's texts at
                    // once.
                    StartCoroutine(CardChanged());
                }
                else
                {
                    BackToDefaultPos();
                }
                break;
            case 2:
                // Mirrors case 3: the temp card takes the sprite before the new selection and is
                // hidden at index 0.
                if (_selectedMapIndex > 0)
                {
                    _selectedMapIndex--;
                    if (_selectedMapIndex > 0)
                    {
                        _tempMapCardImage.gameObject.SetActive(true);
                        _tempMapCardImage.sprite = _mapCardDatas[_selectedMapIndex-1].mapSprite;
                    }
                    else
                        _tempMapCardImage.gameObject.SetActive(false);
                    _cardChangingAnimator.enabled = true;
                    _cardChangingAnimator.SetTrigger("Ex");
                    StartCoroutine(CardChanged());
                }
                else
                {
                    BackToDefaultPos();
                }
                break;
        }
    }
    private IEnumerator CardChanged()
    {
        _introductionText.text = _mapCardDatas[_selectedMapIndex].mapIntroduction;
        _nameText.text = _mapCardDatas[_selectedMapIndex].mapName;
        _introductionTextAnimator.SetTrigger("ShowQuestion");
        // Input stays off for the 0.4 seconds of the change animation, so no new press can start a
        // drag until the cards are rebuilt and reset.
        _playerInputActions.Disable();
        yield return new WaitForSeconds(0.4f);
        _cardChangingAnimator.enabled = false;
        _playerInputActions.Enable();
        // The sprites are rebuilt only after the animator is disabled. Then BackToDefaultPos
        // returns every transform to its captured default.
        SetupMapCards();
        BackToDefaultPos();
    }
    private void SetupTexts()
    {
        
    }
    /// <summary>
    /// Refills the three visible cards around the index. With 3 maps and index 2, the previous card
    /// shows map 1 and the next card is hidden.
    /// </summary>
    private void SetupMapCards()
    {
        _selectedMapCardImage.sprite = _mapCardDatas[_selectedMapIndex].mapSprite;
        if (_selectedMapIndex != 0)
        {
            _exMapCardImage.gameObject.SetActive(true);

            _exMapCardImage.sprite = _mapCardDatas[_selectedMapIndex - 1].mapSprite;
        }
        else
        {
            _exMapCardImage.gameObject.SetActive(false);
        }
        if (_selectedMapIndex < _mapCardDatas.Count - 1)
        {
            _nextMapCardImage.gameObject.SetActive(true);
            _nextMapCardImage.sprite = _mapCardDatas[_selectedMapIndex + 1].mapSprite;
        }
        else
        {
            _nextMapCardImage.gameObject.SetActive(false);
        }
    }
}
