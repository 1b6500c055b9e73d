/*
 * Turns finger drags into z rotation of a dial tape, at 20 degrees per soldier. A press records
 * the start angle and finger position and disables the confirm button. Update then rotates the
 * tape by the drag while the finger is down, within clamped limits. Release snaps the tape in six
 * timed steps to the angle of the chosen count. While the dial is enabled the world map component
 * is disabled. SetSoldierNum sets the maximum, the starting angle and which number labels are
 * visible.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections;

public class TapeController : MonoBehaviour
{
    [SerializeField] float _tapeSpeed = 0.1f;

    PlayerInputActions _playerInputActions;
    InputAction _fingerMovement;
    InputAction _fingerPressed;

    [SerializeField] Button _mapToolConfrimButton;

    bool _isPressed = false;

    Vector2 _fingerFirstPosition;
    Vector2 _fingerPosition;

    float _firstAngle;

    int _soldierNum;

    GameObject[] _numbersOnTape;

    const float _degreesPerSoldier = 20;

    public static TapeController instance;

    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;

        _playerInputActions = new PlayerInputActions();
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;

        // Child index i is the label for i soldiers.
        _numbersOnTape = new GameObject[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            _numbersOnTape[i] = transform.GetChild(i).gameObject;
        }
    }
    void Start()
    {

    }
    private void OnEnable()
    {
        _playerInputActions.Enable();

        _fingerPressed.canceled += TouchReleased;
        _fingerPressed.started += TouchPressed;

        if (WorldMap.instance != null)
        {
            WorldMap.instance.enabled = false;
        }
    }

    private void OnDisable()
    {
        _fingerPressed.canceled -= TouchReleased;
        _fingerPressed.started -= TouchPressed;

        _playerInputActions.Disable();
        // The dial's rule holds only while it is open: plus mode confirms with the same Button.
        _mapToolConfrimButton.interactable = true;

        if (WorldMap.instance != null)
        {
            WorldMap.instance.enabled = true;
        }
    }

    float TapeAngle
    {
        get
        {
            // Maps euler z from 0..360 into -90..270, so small backward turns read as negative;
            // for example, z 355 gives Repeat(445, 360) = 85, minus 90 = -5.
            return Mathf.Repeat(transform.localEulerAngles.z + 90, 360f) - 90;
        }
        set
        {
            transform.localEulerAngles = new Vector3(0f, 0f, value);
        }
    }
    void Update()
    {
        if (_isPressed)
        {
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();

            // Moving the finger left or down gives a positive drag, and the x part is flipped when
            // the tape is mirrored through a negative x scale.
            float dragDistance = (transform.lossyScale.x < 0 ? -1 : 1) * (_fingerFirstPosition.x - _fingerPosition.x)
                + (_fingerFirstPosition.y - _fingerPosition.y);

            // Dividing by the canvas scale factor turns screen pixels into canvas units. The
            // limits stay inside half a step beyond 0 and the maximum; for 3 soldiers the top is
            // 69.9, which still reads as 3.
            TapeAngle = Mathf.Clamp(_firstAngle + dragDistance * _tapeSpeed / UIManager.instance.GetCanvas().scaleFactor, -9.9f, _soldierNum * _degreesPerSoldier + 10 - 0.1f);
        }
    }
    void TouchPressed(InputAction.CallbackContext context)
    {
        // A new press ends the last release's snap, so two snaps never add their steps together.
        StopAllCoroutines();
        _firstAngle = TapeAngle;
        _fingerFirstPosition = _fingerMovement.ReadValue<Vector2>();
        _isPressed = true;

        _mapToolConfrimButton.interactable = false;
    }
    void TouchReleased(InputAction.CallbackContext context)
    {
        _isPressed = false;

        _fingerFirstPosition = _fingerMovement.ReadValue<Vector2>();

        // The snap target is the selected count times 20 degrees.
        StartCoroutine(BeOnAAngle(DispatchedSoldierNum() * _degreesPerSoldier));
    }
    IEnumerator BeOnAAngle(float targetAngle)
    {
        // Confirm is allowed only when at least one soldier is selected.
        _mapToolConfrimButton.interactable = targetAngle > 0;

        // The step is fixed from the angle at release, so six equal moves 0.05 s apart reach the
        // target in about 0.3 s.
        float step = (targetAngle - TapeAngle) / 6;
        for (int i = 0; i < 6; i++)
        {
            TapeAngle += step;
            yield return new WaitForSeconds(.05f);
        }
    }
    public void SetSoldierNum(int soldierNum)
    {
        _soldierNum = soldierNum;
        TapeAngle = soldierNum * _degreesPerSoldier;
        _mapToolConfrimButton.interactable = soldierNum > 0;

        // Labels 0 to soldierNum are shown; soldierNum must be less than the child count or
        // indexing fails.
        for (int i = 0; i <= soldierNum; i++)
        {
            _numbersOnTape[i].SetActive(true);
        }
        for (int i = soldierNum + 1; i < _numbersOnTape.Length; i++)
        {
            _numbersOnTape[i].SetActive(false);
        }
    }
    public byte DispatchedSoldierNum()
    {
        // Adding 10 before flooring rounds to the nearest step: 29 degrees gives floor(39/20) = 1
        // and 31 degrees gives 2. The result is then held to 0..soldierNum.
        return (byte)Mathf.Clamp(Mathf.FloorToInt((TapeAngle + 10) / _degreesPerSoldier), 0, _soldierNum);
    }
}
