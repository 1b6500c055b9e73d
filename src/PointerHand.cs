/*
 * Moves a UI hand toward a target RectTransform each frame and turns it to point from the map
 * viewport's center toward the target. If the target is marked as inside the map and lies farther
 * from the center than four radii (scaled by the canvas), the hand swings back and forth along
 * that direction instead. Otherwise it moves to the target and starts the tap animation when it
 * arrives. Update reads _target without a null check, so SetTarget has to run before the first
 * Update. PlayRipple drives a separate ripple effect through material properties.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PointerHand : MonoBehaviour
{
    /// <summary>
    /// Speed in canvas units per second; it is multiplied by the canvas scaleFactor to give screen
    /// pixels.
    /// </summary>
    [SerializeField] private float moveSpeed =10;
    [SerializeField] private float backForthSpeed =2;
    [SerializeField] RectTransform _mapViewport;
    [SerializeField] private float duration = 0.6f;
    [SerializeField] private Material rippleMat;

    Coroutine current;
    
    /// <summary>
    /// One eighth of the viewport's shorter side, set in Start.
    /// </summary>
    float _radius;
    Vector2 centerScreen;
    float _swingPhase;
    RectTransform _pointer;
    Vector2 _rectSize;
    RectTransform _target;
    bool _isTargetInMap;
    bool _reachedTheTarget;
    Animator _animator;
    bool _isTapping;
    Vector2 _defaultPosition;
    Vector2 _adjustmentOutsideCircle;

    public static PointerHand instance;

    /// <summary>
    /// A duplicate destroys itself immediately and returns before caching components, so only the
    /// surviving instance sets _pointer and _defaultPosition.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(this.gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        _pointer = GetComponent<RectTransform>();
        _animator = GetComponent<Animator>();
        _defaultPosition = _pointer.position;


    }

    void Start()
    {
        _rectSize = new Vector2(_mapViewport.rect.width, _mapViewport.rect.height);
        _radius = Mathf.Min(_rectSize.x, _rectSize.y) / 8f;
        centerScreen = _mapViewport.position;
        // Built from the viewport's anchors and added to localPosition in MoveOutsideCircle. For
        // example, anchorMin.x 0.1, anchorMax.x 1 and width 800 give x = (0.1 - 0) × 800 = 80.
        _adjustmentOutsideCircle = new Vector2((_mapViewport.anchorMin.x - (1 - _mapViewport.anchorMax.x)) * _mapViewport.rect.width,
                                             (_mapViewport.anchorMin.y - (1 - _mapViewport.anchorMax.y)) * _mapViewport.rect.height);
    }

    void Update()
    {
        Vector2 targetScreen = RectTransformUtility.WorldToScreenPoint(null, _target.position);

        float distFromCentroid = Vector2.Distance(targetScreen, centerScreen);
        Vector2 dir = (targetScreen - centerScreen).normalized;
        // Atan2 measures from the +x axis, so subtracting 90 makes rotation 0 point up. A target
        // straight to the right, dir (1,0), gives -90.
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
        _pointer.rotation = Quaternion.Euler(0, 0, angle);

        // _radius is in canvas units and the distance is in screen pixels, so the scaleFactor
        // converts between them. With an 800×600 viewport the threshold is 300 × scaleFactor.
        if (_isTargetInMap && distFromCentroid >= _radius * 4f * UIManager.instance.GetCanvas().scaleFactor)
        {
            
            _reachedTheTarget = false;
            MoveOutsideCircle(dir);
            return;
        }
        MoveInsideCircle(targetScreen);
    }

    private void MoveInsideCircle(Vector2 targetScreen)
    {
        // After arrival the hand snaps to the target every frame, so it follows a moving target.
        // The tap animation is started only once.
        if (_reachedTheTarget)
        {
            _pointer.position = _target.position;
            if (!_isTapping)
            {
                _animator.SetBool("isTap", true);
                _isTapping = true;
            }
        }
        else
        {
            _isTapping = false;
            Vector2 current = _pointer.position;
            _pointer.position = Vector2.MoveTowards(current,
                                                  targetScreen,
                                                  moveSpeed * Time.deltaTime * UIManager.instance.GetCanvas().scaleFactor);

            // The reached flag is set once the hand's position matches the target's.
            if (_pointer.position == _target.position)
            {
                _reachedTheTarget = true;
            }
        }

    }

    private void MoveOutsideCircle(Vector2 dir)
    {
        Vector2 current = _pointer.position;
        if (_isTapping)
        {
            _animator.SetBool("isTap", false);
            _isTapping = false;
        }


        //Move to and fro
        _swingPhase += Time.deltaTime * backForthSpeed * UIManager.instance.GetCanvas().scaleFactor;

        // The swing band starts at |dir.x| × (width − height)/2 + 2.5 radii. For 800×600 with dir
        // (1,0), that is 100 + 187.5 = 287.5, and the hand swings between 287.5 and 362.5.
        float shift = Mathf.Abs(dir.x * (_rectSize.x - _rectSize.y) / 2);
        shift += _radius * 2.5f;

        float maxRadius = _radius + shift;
        float minRadius = shift;

        float osc = (Mathf.Sin(_swingPhase) + 1f) * 0.5f;
        float radius = Mathf.Lerp(minRadius, maxRadius, osc);
        _pointer.localPosition = dir * radius + _adjustmentOutsideCircle;

    }

    /// <summary>
    /// Clears tapping, the ripple fade and the reached flag. It stores the target even when the
    /// target is off screen, but then returns without moving the hand.
    /// </summary>
    public void SetTarget(RectTransform target, bool isInMap)
    {
        _animator.SetBool("isTap", false);
        rippleMat.SetFloat("_Fade", 0);
        _reachedTheTarget = false;
        _target = target;
        _isTargetInMap = isInMap;

        Vector3 targetScreen = RectTransformUtility.WorldToScreenPoint(null, _target.position);
        if (targetScreen.x <= 0.0f || targetScreen.x >= Screen.width ||
            targetScreen.y <= 0.0f || targetScreen.y >= Screen.height)
            return;

        // The small nudge keeps the distance above zero before dividing by it below.
        if (_pointer.position == _target.position)
            _pointer.position += Vector3.up;

        float dist = Vector2.Distance(_pointer.position, _target.position);
        // Pulls the hand along the same line to at most one pointer height from the target. With
        // height 100 and distance 400 the factor is 0.25, so the hand ends 100 away.
        if(dist > _pointer.rect.height)
            _pointer.position = _target.position +
                (_pointer.position - _target.position) * (_pointer.rect.height / dist);
    }

    public void PlayRipple()
    {
        rippleMat.SetVector("_Center", new Vector2(0.5f, 0.5f));

        // Stops any running ripple so that repeated calls restart it from zero.
        StopAllCoroutines();
        StartCoroutine(Animate());
    }

    IEnumerator Animate()
    {
        float t = 0f;

        while (t < duration)
        {
            t += Time.deltaTime;
            float normalized = t / duration;

            // Ease-Out
            float radiusCurve = Mathf.Lerp(0f, 0.5f, 1f - (1f - normalized) * (1f - normalized));
            float fadeCurve = 1f - normalized;

            rippleMat.SetFloat("_Radius", radiusCurve);
            rippleMat.SetFloat("_Fade", fadeCurve);

            yield return null;
        }

        // The last frame can push normalized past 1, so the fade is set to exactly 0 at the end.
        rippleMat.SetFloat("_Fade", 0f);
    }
    /// <summary>
    /// The target is not cleared, so the next Update moves the hand again.
    /// </summary>
    public void BackToDefaultPosition()
    {
        _pointer.position = _defaultPosition;
    }
}
