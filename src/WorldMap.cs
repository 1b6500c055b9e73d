/*
 * Pans and zooms a UI world map from one-finger drag, two-finger pinch and the mouse wheel,
 * keeping the viewport inside the scaled bounds. Below scale 0.7 it shows a larger war room layer,
 * uses that layer's rect as the bounds and halves the zoom rate. It switches back above 0.7 only
 * when the viewport fits wholly inside the map. Awake keeps one static instance, builds the input
 * actions and the lower scale limit, then disables the component, so handlers attach only when it
 * is enabled again and detach in OnDisable. Update runs either pinch zoom or panning each frame,
 * and each step ends in ClampToBounds. Public methods animate or jump the view to a point, follow
 * a soldier until the player touches, force a full view for the cloud event, and shake a
 * transform.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class WorldMap : MonoBehaviour
{
    /// <summary>
    /// The first WorldMap to wake claims this; any later one destroys its own game object in Awake.
    /// </summary>
    public static WorldMap instance;

    [SerializeField] private Transform _tool;
    [SerializeField] private GameObject _bigMap;
    /// <summary>
    /// Layer shown below scale 0.7; its rect becomes the clamp bounds then, and its size sets
    /// _minScale.
    /// </summary>
    [SerializeField] private RectTransform _warRoom;
    /// <summary>
    /// The watch methods treat this as the point that stays fixed while the map scales, measuring
    /// the scaling drift from its world position.
    /// </summary>
    [SerializeField] private RectTransform _centerChild;
    [SerializeField] private RectTransform _viewport;
    private float _xCanvasSize; // اندازه‌ی افقی کانتینر
    private float _yCanvasSize; // اندازه‌ی عمودی کانتینر
    private RectTransform _map;
    private PlayerInputActions _playerInputActions;
    private InputAction _fingerMovement;
    private InputAction _fingerPressed;
    private InputAction _secondFingerPressed;
    private InputAction _secondFingerMovement;
    private InputAction _mouseScroll;
    private bool _isPressed = false;
    /// <summary>
    /// Set when a second finger touches and cleared only in TouchReleased, so a pinch lasts until
    /// the first finger lifts; lifting the second finger does nothing.
    /// </summary>
    private bool _isZoom = false;
    private bool _isWatchPosition = false;
    private Coroutine _watchPositionCoroutine;

    // finger
    private Vector2 _fingerFirstPosition;
    private Vector2 _fingerPreviousPoint;
    private Vector2 _fingerPosition;

    private Vector2 _secondFingerPreviousPoint;
    private Vector2 _secondFingerPosition;


    private Vector3 _defaultPosition;


    /// <summary>
    /// Negative so a positive wheel value raises the scale: a value of 120 adds 0.6. Halved on
    /// entering the war room view, doubled on leaving it.
    /// </summary>
    [SerializeField] private float _zoomSpeed = -0.005f;
    [SerializeField] private float[] _xyMinMax = new float[4];


    private float _previousDistance;
    /// <summary>
    /// Negative so spreading fingers raises the scale: 50 more pixels between them adds 0.1. Halved
    /// and doubled with the war room switch like _zoomSpeed.
    /// </summary>
    private float _pinchMultiplier = -0.002f;

    private Vector3 _centerOfViewport;

    /// <summary>
    /// Cleared by WatchPosition and WatchWithoutScale, set again when a watch animation finishes or
    /// InstantWatchPosition runs; wheel and pinch zoom do nothing while false.
    /// </summary>
    bool _permissionToZoom = true;
    private RectTransform _rectTransform;

    private Vector2 _screenCenter;
    private Vector2 _defaultPivotPoint;
    private bool _warRoomShow = false;

    private Camera _mainCamera;
    private float _viewWidth;
    private float _viewHeight;

    private Vector2 _boundsMin;
    private Vector2 _boundsMax;
    /// <summary>
    /// Rect whose scaled size ClampToBounds uses as limits: _map normally, _warRoom while
    /// _warRoomShow is true.
    /// </summary>
    private RectTransform _boundRectTransform;
    private Vector2 _mapCenterInitial;

    // ======================= Cloud Chaos Event =============================
    private bool _cloudChaos = false;


    // ===================== Smart Zoom ==========================
    private float _minScale;
    private float _mapChangePoint;

    private bool _pinchInitialized = false;

    /// <summary>
    /// Read only in OnEnable, so it takes effect the next time the component is enabled and does
    /// not stop an enabled map.
    /// </summary>
    private bool _tutorialBan = false;
    /// <summary>
    /// Any touch press sets this, so the player's drag stops MoveWithSoldier from following;
    /// StartMoveWithSoldier clears it.
    /// </summary>
    private bool _playerCanceledMovingWithSoldier = false;

    // ===============================================================
    private void Awake()
    {
        // Returning right after DestroyImmediate keeps the duplicate from overwriting the instance
        // or building input actions.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;

        


        _defaultPosition = transform.position;
        _playerInputActions = new PlayerInputActions();
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;
        _secondFingerPressed = _playerInputActions.Player.SecondFingerPressed;
        _secondFingerMovement = _playerInputActions.Player.SecondFingerMovement;
        _mouseScroll = _playerInputActions.Player.ScrollWheel;

        _mainCamera = Camera.main;

        _map = GetComponent<RectTransform>();

        _screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        _defaultPivotPoint = _map.pivot;
        _mapCenterInitial = _map.position;
        _boundRectTransform = _map;

        _mapChangePoint = Mathf.Max(_viewport.rect.width / (((_map.rect.height * 0.75f) / _map.localScale.x)) + .1f, _viewport.rect.height / ((_map.rect.height) / _map.localScale.x) + .1f);
        _mapChangePoint *= 2;
        // Lower zoom limit: the larger of viewport width over 0.75 of the war room height divided
        // by its x scale, and viewport height over that height divided by its x scale, each plus
        // 0.1. Example: a 1080 by 1920 viewport and a war room 4000 high at scale 1 give 0.46 and
        // 0.58, so 0.58.
        _minScale = Mathf.Max(_viewport.rect.width / (((_warRoom.rect.height * 0.75f) / _warRoom.localScale.x)) + .1f, _viewport.rect.height / ((_warRoom.rect.height) / _warRoom.localScale.x) + .1f);
        Debug.Log("_minScale: " + _minScale);
        // Leaves the component disabled after setup; input is handled only after another caller
        // sets enabled to true.
        enabled = false;
    }

    private void Start()
    {
        // اندازه‌ی صفحه‌یی که شامل این نقشه است را بدست آورید.
        RectTransform canvasRect = UIManager.instance.GetCanvas().GetComponent<RectTransform>();

        _viewWidth = canvasRect.rect.width;
        _viewHeight = canvasRect.rect.height;
    }

    private void OnEnable()
    {
        // While the tutorial ban is set, enabling is refused and no handlers are attached;
        // OnDisable detaches whatever the ban, which may have been set while the map was enabled.
        if (!_tutorialBan)
        {
            _playerInputActions.Enable();

            _fingerPressed.canceled += TouchReleased;
            _fingerPressed.started += TouchPressed;

            _secondFingerPressed.canceled += SecondTouchReleased;
            _secondFingerPressed.started += SecondTouchPressed;
            _mouseScroll.performed += OnMouseScroll;

            _centerOfViewport = Vector3.zero;
        }
        else
        {
            enabled = false;
        }
    }

    private void OnDisable()
    {
        _fingerPressed.canceled -= TouchReleased;
        _fingerPressed.started -= TouchPressed;

        _secondFingerPressed.canceled -= SecondTouchReleased;
        _secondFingerPressed.started -= SecondTouchPressed;
        _mouseScroll.performed -= OnMouseScroll;

        _playerInputActions.Disable();
    }


    private void Update()
    {
        // Pinch takes precedence over panning while a second finger is down; pinch checks the zoom
        // gates itself, while panning stops only for the cloud event.
        if (_isZoom)
        {
            HandlePinchZoom();
        }
        else if (_isPressed && !_cloudChaos)
        {
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();

            TutorialManager.instance.NextState(2);
            // Shifts the map by the finger's screen movement since last frame. Example: previous
            // (500, 300) and current (520, 290) subtract (-20, 10), moving the map 20 right and 10
            // down with the finger.
            transform.position -= new Vector3(
                (_fingerPreviousPoint.x - _fingerPosition.x),
                (_fingerPreviousPoint.y - _fingerPosition.y)
            );
            ClampToBounds();

            _fingerPreviousPoint = _fingerPosition;
        }
    }

    private void TouchPressed(InputAction.CallbackContext context)
    {
        // Start point for the release test; the previous point is reset to it so the first pan
        // frame moves by only that frame's motion.
        _fingerFirstPosition = _fingerMovement.ReadValue<Vector2>();
        _fingerPreviousPoint = _fingerFirstPosition;
        _isPressed = true;
        _playerCanceledMovingWithSoldier = true;
    }

    private void TouchReleased(InputAction.CallbackContext context)
    {
        Debug.Log("TouchReleased");
        _isPressed = false;

        // A release counts as a drag when the last read finger position is more than 2 pixels from
        // the press point on either axis, or a pinch was active. Example: press at (100, 100),
        // last read (101, 103) gives a y difference of -3, so it counts; a tap within 2 pixels
        // notifies nothing.
        if (_isZoom || _fingerFirstPosition.x - _fingerPosition.x > 2 || _fingerFirstPosition.x - _fingerPosition.x < -2
            || _fingerFirstPosition.y - _fingerPosition.y > 2 || _fingerFirstPosition.y - _fingerPosition.y < -2)
        {
            _isZoom = false;
            WarsManager.instance.WorldMapChanged(true);
            // WarsManager's PermissionTrue is called 0.1 seconds later through the coroutine
            // below, not at once.
            StartCoroutine(PermissionTrue());
        }
    }
    private IEnumerator PermissionTrue()
    {
        yield return new WaitForSeconds(.1f);
        WarsManager.instance.PermissionTrue();
    }

    private void SecondTouchPressed(InputAction.CallbackContext context)
    {
        _fingerPosition = _fingerMovement.ReadValue<Vector2>();
        _secondFingerPosition = _secondFingerMovement.ReadValue<Vector2>();
        // Baseline distance between fingers; HandlePinchZoom still replaces it on its first frame
        // because _pinchInitialized is cleared here.
        _previousDistance = Vector2.Distance(_fingerPosition, _secondFingerPosition);
        _pinchInitialized = false;
        _isZoom = true;
    }
    private void SecondTouchReleased(InputAction.CallbackContext context)
    {
    }

    private void OnMouseScroll(InputAction.CallbackContext context)
    {
        if (_permissionToZoom && !_cloudChaos)
        {
            float scrollValue = context.ReadValue<float>();
            // Near-zero wheel events return early, so they neither advance the tutorial nor
            // rescale.
            if (Mathf.Abs(scrollValue) < 0.01f)
                return;

            TutorialManager.instance.NextState(3);

            // The cursor is mapped into the map's local space with a null camera, the screen-space
            // overlay convention. The scale is clamped to [_minScale, 3.3]; example: scale 1 and a
            // wheel value of 120 give 1 + 120 × 0.005 = 1.6.
            Vector2 mousePosition = Mouse.current.position.ReadValue();

            // تبدیل موقعیت ماوس از مختصات صفحه به مختصات محلی مپ
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_map, mousePosition, null, out Vector2 localMousePoint);

            // مقیاس جدید
            float newScale = Mathf.Clamp(_map.localScale.x - scrollValue * _zoomSpeed, _minScale, 3.3f);

            // نقطه قبل از تغییر مقیاس
            Vector3 before = _map.TransformPoint(localMousePoint);

            // اعمال مقیاس
            _map.localScale = Vector3.one * newScale;

            // نقطه بعد از تغییر مقیاس
            Vector3 after = _map.TransformPoint(localMousePoint);

            // جبران حرکت طبیعی که در تغییر مقیاس از مرکز رخ داده
            _map.position += (before - after);

            // Above 0.7 the map returns only if the viewport lies wholly inside the map's scaled
            // rect; otherwise the scale is held at 0.7, again keeping the cursor point fixed.
            if (_warRoomShow)
            {
                if (newScale > .7f)
                {
                    if (IsInSmallMap())
                    {
                        _warRoomShow = false;
                        _boundRectTransform = _map;

                        _warRoom.gameObject.SetActive(false);
                        CloudSpawner.instance.enabled = true;
                        CloudSpawner.instance.FadeInClouds(.8f);
                        // Doubling undoes the halving made on entering the war room, so the speed
                        // alternates between two values.
                        _zoomSpeed *= 2;
                    }
                    else
                    {

                        before = _map.TransformPoint(localMousePoint);

                        _map.localScale = Vector3.one * .7f;

                        // نقطه بعد از تغییر مقیاس
                        after = _map.TransformPoint(localMousePoint);

                        _map.position += (before - after);
                    }
                }
            }
            else
            {
                if (newScale < .7f)
                {
                    _warRoomShow = true;
                    _boundRectTransform = _warRoom;

                    _warRoom.gameObject.SetActive(true);
                    CloudSpawner.instance.FadeOutClouds(.8f);

                    _zoomSpeed /= 2;
                }
            }

            ClampToBounds();
            WarsManager.instance.WorldMapChanged(false);
        }
    }
    private void HandlePinchZoom()
    {
        if (_permissionToZoom && !_cloudChaos)
        {
            // محاسبه فاصله بین دو انگشت
            _fingerPosition = _fingerMovement.ReadValue<Vector2>();
            _secondFingerPosition = _secondFingerMovement.ReadValue<Vector2>();
            float currentDistance = Vector2.Distance(_fingerPosition, _secondFingerPosition);

            // The first frame only records the distance, so a stale baseline from the press cannot
            // cause a jump.
            if (!_pinchInitialized)
            {
                // نخستین فریم حرکت -> فقط مقداردهی اولیه
                _previousDistance = currentDistance;
                _pinchInitialized = true;
                return;
            }

            // محاسبه تغییر فاصله
            float delta = currentDistance - _previousDistance;

            // Small changes return before _previousDistance is updated, so slow finger drift adds
            // up until it exceeds 0.01 pixels.
            if (Mathf.Abs(delta) < 0.01f)
                return; // جلوگیری از نوسان‌های ریز یا صفر
            TutorialManager.instance.NextState(3);

            // به‌روزرسانی مقدار قبلی برای فریم‌های بعدی
            _previousDistance = currentDistance;

            // محاسبه مرکز دو انگشت
            Vector2 midpoint = (_fingerPosition + _secondFingerPosition) / 2;

            // تبدیل مرکز دو انگشت به نقطه در فضای نقشه
            Canvas canvas = UIManager.instance.GetCanvas();
            // RectTransformUtility needs a null camera for an overlay canvas and the canvas's
            // camera otherwise.
            Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                _map, // RectTransform نقشه
                midpoint,
                cam,
                out Vector3 worldMidpoint
            );



            Vector2 localPoint = _map.InverseTransformPoint(worldMidpoint);

            // ذخیره مقدار قبلی scale
            float oldScale = _map.localScale.x;

            // محاسبه scale جدید
            float newScale = Mathf.Clamp(oldScale - delta * _pinchMultiplier, _minScale, 2.7f);

            // محاسبه جابه‌جایی برای حفظ موقعیت نسبت به نقطه لمس
            Vector3 moveToCenter = -(Vector3)localPoint;
            // The new scale is oldScale minus delta times _pinchMultiplier, clamped to [_minScale,
            // 2.7]. Example: scale 1 and fingers 50 pixels further apart give 1.1; with localPoint
            // (100, 0) this is (10, 0), and subtracting it offsets the 10 units that point gained
            // from scaling.
            moveToCenter *= oldScale - newScale;

            _map.localScale = Vector3.one * newScale;

            _map.position -= moveToCenter;

            // Same 0.7 threshold logic as the wheel path, with _pinchMultiplier in place of
            // _zoomSpeed.
            if (_warRoomShow)
            {
                if (newScale > .7f)
                {
                    if (IsInSmallMap())
                    {
                        _warRoomShow = false;
                        _boundRectTransform = _map;

                        _warRoom.gameObject.SetActive(false);
                        CloudSpawner.instance.enabled = true;
                        CloudSpawner.instance.FadeInClouds(.8f);
                        _pinchMultiplier *= 2;
                    }
                    else
                    {
                        _map.localScale = Vector3.one * .7f;
                        // Adds the shift for the scale change from newScale back to 0.7, so the
                        // point under the fingers stays put.
                        _map.position += (Vector3)localPoint * (newScale - .7f);
                    }
                }
            }
            else
            {
                if (newScale < .7f)
                {
                    _warRoomShow = true;
                    _boundRectTransform = _warRoom;

                    _warRoom.gameObject.SetActive(true);
                    CloudSpawner.instance.FadeOutClouds(.8f);

                    _pinchMultiplier /= 2;
                }
            }

            ClampToBounds();
            WarsManager.instance.WorldMapChanged(true);
        }
    }
    private void ClampToBounds()
    {
        // left and bottom are the viewport center's offsets from the map's center in the parent's
        // coordinates; bottom adds the viewport's own vertical offset.
        var left = -transform.localPosition.x;
        var bottom = -transform.localPosition.y + _viewport.localPosition.y;

        // Each axis pushes back at most one edge: if a viewport edge passes half the scaled bound
        // size, the map shifts by the excess. Example: bounds 2000 wide at scale 1, viewport 1080
        // wide, map x -600: left is 600, 600 + 540 = 1140 exceeds 1000, so x becomes -460 and the
        // right edges meet.
        if (left + _viewport.rect.width / 2 > _map.localScale.x * _boundRectTransform.rect.width / 2)
            _map.localPosition += new Vector3(left + _viewport.rect.width / 2 - _map.localScale.x * _boundRectTransform.rect.width / 2, 0);

        else if (left - _viewport.rect.width / 2 < -_map.localScale.x * _boundRectTransform.rect.width / 2)
            _map.localPosition += new Vector3(left - _viewport.rect.width / 2 + _map.localScale.x * _boundRectTransform.rect.width / 2, 0);


        if (bottom + _viewport.rect.height / 2 > _map.localScale.x * _boundRectTransform.rect.height / 2)
            _map.localPosition += new Vector3(0, bottom + _viewport.rect.height / 2 - _map.localScale.x * _boundRectTransform.rect.height / 2);

        else if (bottom - _viewport.rect.height / 2 < -_map.localScale.x * _boundRectTransform.rect.height / 2)
            _map.localPosition += new Vector3(0, bottom - _viewport.rect.height / 2 + _map.localScale.x * _boundRectTransform.rect.height / 2);
    }

    private bool IsInSmallMap()
    {
        var left = -transform.localPosition.x;
        var bottom = -transform.localPosition.y + _viewport.localPosition.y;

        // True only when all four viewport edges lie strictly inside the map's scaled rect; unlike
        // ClampToBounds it always tests _map, not the current bounds rect.
        if (left + _viewport.rect.width / 2 < _map.localScale.x * _map.rect.width / 2)
        {
            if (left - _viewport.rect.width / 2 > -_map.localScale.x * _map.rect.width / 2)
            {
                if (bottom + _viewport.rect.height / 2 < _map.localScale.x * _map.rect.height / 2)
                {
                    if (bottom - _viewport.rect.height / 2 > -_map.localScale.x * _map.rect.height / 2)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    public void WatchPosition(Vector2 watchPos, float targetScale = 2.2f)
    {
        _permissionToZoom = false;
        if (_watchPositionCoroutine != null)
        {
            StopCoroutine(_watchPositionCoroutine);
        }
        // Stops any running watch animation, then aims at a point 5% of the viewport height lower
        // in y than watchPos.
        _watchPositionCoroutine = StartCoroutine(WatchPositionAnimation(watchPos - new Vector2(0, _viewport.rect.height * 0.05f), targetScale));
    }
    public void WatchWithoutScale(Vector2 watchPos, float duration)
    {
        _permissionToZoom = false;
        if (_watchPositionCoroutine != null)
        {
            StopCoroutine(_watchPositionCoroutine);
        }
        // Passes the current scale as the target, so only the position animates, over the given
        // duration.
        _watchPositionCoroutine = StartCoroutine(WatchPositionAnimation(watchPos - new Vector2(0, _viewport.rect.height * 0.05f), transform.localScale.x, duration));
    }

    public IEnumerator WatchPositionAnimation(Vector3 watchPos, float targetScale = 2.2f, float duration = .5f)
    {
        // مقدار اولیه مقیاس
        float initialScale = transform.localScale.x;

        // محاسبه موقعیت نهایی بر اساس محاسبات 
        Vector3 oldPosition = transform.position;
        // deltaWithViewportCenter brings watchPos onto the viewport center;
        // deltaWithWatchPointCenter times scaleChange offsets the drift that scaling causes around
        // _centerChild.
        Vector3 deltaWithViewportCenter = _viewport.position - watchPos;
        Vector3 deltaWithWatchPointCenter = watchPos - _centerChild.position;
        // Example: scale 1 to 2.2 gives scaleChange -1.2; a point 100 units right of _centerChild
        // ends 220 right after scaling, so the target moves 120 left. The initial scale must be
        // nonzero.
        float scaleChange = (initialScale - targetScale) / initialScale;
        var targetPosition = oldPosition + deltaWithViewportCenter + deltaWithWatchPointCenter * scaleChange;

        // مقدار اولیه موقعیت
        Vector3 startPosition = transform.position;

        // A duration of zero or less skips the loop and jumps straight to the final values;
        // progress follows Time.deltaTime, so a zero time scale stalls it.
        float elapsed = 0f;

        // حرکت به مقدار نهایی در زمان تعیین‌شده
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            // حرکت موقعیت
            transform.position = Vector3.Lerp(startPosition, targetPosition, t);

            // تغییر مقیاس
            float newScale = Mathf.Lerp(initialScale, targetScale, t);
            transform.localScale = Vector3.one * newScale;

            yield return null;
        }

        transform.position = targetPosition;
        transform.localScale = Vector3.one * targetScale;
        // Only an animation that runs to the end restores zooming; one stopped by StopCoroutine
        // leaves that to the next.
        _permissionToZoom = true;
    }

    public void InstantWatchPosition(Vector3 watchPos, float targetScale = 2.2f)
    {
        float initialScale = transform.localScale.x;

        // محاسبه موقعیت نهایی بر اساس محاسبات 
        Vector3 deltaWithViewportCenter = _viewport.position - watchPos;
        float scaleChange = (initialScale - targetScale) / initialScale;
        Vector3 deltaWithWatchPointCenter = watchPos - _centerChild.position;

        // Same result as WatchPositionAnimation applied at once: center first, then rescale, then
        // add the correction computed from the old scale.
        transform.position += deltaWithViewportCenter;

        // تغییر مقیاس
        transform.localScale = Vector3.one * targetScale;
        transform.position += deltaWithWatchPointCenter * scaleChange;
        _permissionToZoom = true;

        return;
    }
    public void WatchOurCountry()
    {
    }
    /// <summary>
    /// Returns the viewport's size, not the canvas's.
    /// </summary>
    public Vector2 GetCanvasSize()
    {
        return new Vector2(_viewport.rect.width, _viewport.rect.height);
    }

    public void SetMapScale(float mapScale)
    {
        _map.localScale = new Vector3(mapScale, mapScale, 1);
    }
    public float CurrentMapScale
    {
        get { return _map.localScale.x; }
    }

    /// <summary>
    /// A negative value zooms in when fingers spread; the war room switch later halves or doubles
    /// whatever value is set here.
    /// </summary>
    public void SetPinchMultiplier(string multiplierText)
    {
        // Read with a dot whatever the locale; text that does not parse leaves the multiplier as it was.
        if (float.TryParse(multiplierText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float multiplier))
            _pinchMultiplier = multiplier;
    }

    public void CloudChaosNeedsFullView()
    {
        _cloudChaos = true;
        // Smallest scale at which the map covers the viewport on both axes. Example: viewport 1080
        // by 1920 and map 4000 by 3000 give 0.27 and 0.64, so 0.64.
        float targetScale = Mathf.Max(_viewport.rect.width / _map.rect.width, _viewport.rect.height / _map.rect.height);
        if (_watchPositionCoroutine != null)
            StopCoroutine(_watchPositionCoroutine);
        // Passing the map's own position centers it on the viewport while rescaling over 2
        // seconds; _cloudChaos blocks pan and zoom meanwhile.
        _watchPositionCoroutine = StartCoroutine(WatchPositionAnimation(transform.position, targetScale, 2));
    }

    public void CancelCloudChaosEvent()
    {
        _cloudChaos = false;
        WarsManager.instance.LookCenter(false);
    }

    public void SetTutorialBan(bool isBanned)
    {
        _tutorialBan = isBanned;
    }

    // ========================= Soldier Related =========================

    public void StartMoveWithSoldier()
    {
        _playerCanceledMovingWithSoldier = false;
    }
    public void MoveWithSoldier(Vector3 moveStep)
    {
        if (!_playerCanceledMovingWithSoldier)
        {
            // Moves the map opposite the step, so the followed point stays in view; no clamp is
            // applied.
            transform.position -= moveStep;
        }
    }

    // ============================= Shake ==============================

    public IEnumerator ShakeTransform(Transform target, float duration, float strength, float frequency, float fadeInTime = 0f, float fadeOutTime = 0.2f)
    {
        // The starting local position is restored at the end; stopping the coroutine early leaves
        // the offset in place.
        Vector3 originalPosition = target.localPosition;
        float seedX = Random.Range(0f, 1000f);
        float seedY = Random.Range(0f, 1000f);
        float timer = 0;

        while (timer < duration)
        {
            timer += Time.deltaTime;

            // قدرت لرزش
            float currentStrength = 1f;

            // شدت آرام در ابتدا
            if (fadeInTime > 0 && timer < fadeInTime)
            {
                currentStrength = timer / fadeInTime;
            }

            // شدت آرام در پایان
            float fadeOutStartTime = duration - fadeOutTime;
            if (fadeOutTime > 0 && timer > fadeOutStartTime)
            {
                // Linear fade over the last fadeOutTime. Example: duration 1 and fadeOutTime 0.2
                // at timer 0.9 give progress 0.5, halving strength.
                float fadeOutProgress = (timer - fadeOutStartTime) / fadeOutTime;
                currentStrength *= 1f - fadeOutProgress;
            }

            // حرکت متناوب شبیه لرزه‌های واقعی
            float shakeX = (Mathf.PerlinNoise(seedX, timer * frequency) - 0.5f) * 2f * strength * currentStrength;
            float shakeY = (Mathf.PerlinNoise(seedY, timer * frequency) - 0.5f) * 2f * strength * currentStrength;

            target.localPosition = originalPosition + new Vector3(shakeX, shakeY, 0f);

            yield return null;
        }

        // بازگشت به موقعیت اولیه
        target.localPosition = originalPosition;
    }
}
