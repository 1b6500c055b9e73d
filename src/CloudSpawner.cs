/*
 * Runs a pooled field of UI clouds that drift with a slowly turning wind, and a tap game built on
 * them. Cloud slots and their shadow images share one index, which moves between a free queue and
 * an active list as clouds spawn, leave the despawn circle, burst or fade. Outside the event, five
 * taps in a row start a storm: the wind turns down, spawning speeds up, storm clouds appear, and a
 * 20-second timer runs. Each tap changes a shared score. The round ends once the timer is full and
 * every cloud is back in the pool. Then the result card is chosen, the normal spawner and wind are
 * restarted, and the counter lights are reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RTLTMPro;
using UnityEngine.Serialization;

public class CloudSpawner : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; Cloud reads it to report taps.
    /// </summary>
    public static CloudSpawner instance;

    [FormerlySerializedAs("poolSize")]
    [Header("Pooling")][SerializeField] private int _poolSize = 60;

    [Header("References")]
    [SerializeField] private RectTransform _cloudParent;
    [SerializeField] private RectTransform _cloudShadowParent;

    [SerializeField] private Image _cloudPrefab;
    [SerializeField] private Image _cloudShadowPrefab;
    [SerializeField] private Image _stormCloudPrefab;
    [SerializeField] private Sprite[] _cloudSprites;
    [SerializeField] private Sprite[] _cloudSpritesShadows;

    [Header("Spawn Settings")]
    [SerializeField] private float spawnDistanceFromEdge = 256;
    [SerializeField] private float despawnDistanceFromEdge = 300f;
    [SerializeField] private float minSpawnDelay = 1.5f;
    [SerializeField] private float maxSpawnDelay = 3f;
    [SerializeField] private float minSpeed = 5f;
    [SerializeField] private float maxSpeed = 15f;
    /// <summary>
    /// A storm cloud comes out about once in this many spawns, and only while the storm runs.
    /// </summary>
    [SerializeField] private int _chanceOfStromCloudeInEvery = 15;

    [Header("Wind Settings")]
    [SerializeField] private float windAngleChangeSpeed = 15f;
    [SerializeField] private float noiseStrength = 5f;
    [SerializeField] private float noiseFreq = 0.1f;

    [Header("Fade Settings")]
    [SerializeField] private float spawnFadeInDuration = 1f;

    [Header("Burst & Game Mode Settings")]
    [SerializeField] private float burstScale = 1.5f;
    [SerializeField] private float burstInflateDuration = 0.22f;
    [SerializeField] private float burstShrinkDuration = 0.12f;
    [SerializeField] private float burstDisappearDelay = 0.03f;
    [SerializeField] private float stormTriggerRatio = 0.6f;
    [SerializeField] private float stormSpawnRate = 0.08f;
    [SerializeField] private float stormDuration = 8f;
    [SerializeField] private float stormDownSpeed = 200f;

    [Header("UI")]
    [SerializeField] private RTLTextMeshPro _scoreNumText;
    [SerializeField] private RTLTextMeshPro _scoreText;
    [SerializeField] private Slider _timerSlider;
    [SerializeField] private Slider _scoreSlider;
    [SerializeField] private GameObject _buttons;
    [SerializeField] private Animator _chaosDataParentAnimator;
    [FormerlySerializedAs("_cloudIcons")] [SerializeField] private Image[] _cloudCounter;

    [Header("Audio")]
    [SerializeField] private AudioClip _dogCryingSFX;
    [SerializeField] private AudioClip _stampedeSFX;
    [SerializeField] private AudioClip[] _popSFX;

    /// <summary>
    /// Free slot indices; a slot is in this queue or in activeClouds, not both.
    /// </summary>
    private Queue<int> _poolQueue = new Queue<int>();
    private Cloud[] _pool;
    private Image[] shadowPool;
    private List<int> activeClouds = new List<int>();
    /// <summary>
    /// Per-slot speed and noise phase, indexed like _pool and shadowPool.
    /// </summary>
    private float[] speeds;
    private float[] noiseOffsets;
    /// <summary>
    /// Slots hidden by the last fade-out, kept so the next fade-in brings back the same clouds at
    /// their old positions.
    /// </summary>
    private List<int> lastFadedOutClouds = new List<int>();

    private float spawnTimer;
    private float currentAngle;
    private float targetAngle;
    private Vector2 _windDir;
    private float _maxHalf;
    private float _despawnRadius;
    private float _radius;

    private int _totalNumberOfTappedCloud = 0;
    /// <summary>
    /// Outside the storm it counts the taps still needed, from 5 down; during the storm it holds
    /// the score instead.
    /// </summary>
    private int _cloudNeedToChaos = 5;
    private bool _chaosIsRunning;
    /// <summary>
    /// True from the tap that starts the storm until ChaosEvent sets _chaosIsRunning, so the idle
    /// counter leaves the count alone meanwhile.
    /// </summary>
    private bool _preChaosIsRunning = false;
    private Coroutine _spawnerCoroutine;
    private Coroutine _windChangerCoroutine;
    private Coroutine _idleCounterCoroutine;
    /// <summary>
    /// Scales every cloud's speed; 20 from the storm's start until LastCloudOfChaos, so speeds of 5
    /// to 15 become 100 to 300 units per second.
    /// </summary>
    private float _chaosMultiplier = 1;

    private Animator _timerAnimator;

    private Color _shadowColor = new Color(0, 0, 0, 0.3f);
    private bool _permissionToChaos;
    private float _spawnCooldown = 5f;
    private float _lastCloudTappedIn;
    private WaitForSeconds _idleCounterWait;
    /// <summary>
    /// Cleared by FadeOutClouds so SpawnClouds stops taking slots while the field is hidden.
    /// </summary>
    private bool _spawnPermission = true;

    private CardNumberData[] _cardNums = new CardNumberData[2];
    private CardTextData[] _cardTexts = new CardTextData[2];

    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }

        // The pool arrays must exist before the starting clouds below take slots from the queue.
        SetupPool();

        currentAngle = 0f;
        targetAngle = 0f;
        _windDir = AngleToVector(currentAngle);
        spawnTimer = Random.Range(minSpawnDelay, maxSpawnDelay);
        // With the default pool of 60 this gives 10 clouds already on screen at start, placed
        // anywhere inside the parent rect.
        int initialActiveCount = Mathf.Min(_poolSize / 2, 10);

        // For a 1920 by 1080 parent, _maxHalf is 960, so clouds spawn at radius 1216 and are
        // removed at 1260. Keeping the despawn radius above the spawn radius stops a new cloud
        // from being removed on its first frame.
        _maxHalf = Mathf.Max(_cloudParent.rect.width * 0.5f, _cloudParent.rect.height * 0.5f);
        _radius = _maxHalf + spawnDistanceFromEdge;
        _despawnRadius = _maxHalf + despawnDistanceFromEdge;

        for (int k = 0; k < initialActiveCount; k++)
        {
            int cloudIndex = _poolQueue.Dequeue();
            Cloud cloud = _pool[cloudIndex];

            RectTransform cloudRect = cloud.image.rectTransform;
            if (_cloudSprites != null && _cloudSprites.Length > 0)
            {
                int spriteNum = Random.Range(0, _cloudSprites.Length);
                cloud.SetSprite(_cloudSprites[spriteNum]);
                // Shadow sprites are looked up with the cloud sprite's index, so the two arrays
                // are parallel.
                shadowPool[cloudIndex].sprite = _cloudSpritesShadows[spriteNum];
            }

            speeds[cloudIndex] = Random.Range(minSpeed, maxSpeed);

            float px = Random.Range(-_cloudParent.rect.width * 0.5f, _cloudParent.rect.width * 0.5f);
            float py = Random.Range(-_cloudParent.rect.height * 0.5f, _cloudParent.rect.height * 0.5f);
            cloudRect.anchoredPosition = new Vector2(px, py);

            cloud.gameObject.SetActive(true);
            shadowPool[cloudIndex].gameObject.SetActive(true);

            activeClouds.Add(cloudIndex);
        }

        _timerAnimator = _timerSlider.GetComponent<Animator>();
        _idleCounterWait = new WaitForSeconds(2);
    }

    /// <summary>
    /// Runs on every enable, including after FadeOutAllRoutine turns the component off, so the
    /// spawner, wind and idle counter restart each time.
    /// </summary>
    private void OnEnable()
    {
        // Disabling does not stop coroutines, so the loops of the last enable are stopped here.
        if (_spawnerCoroutine != null) StopCoroutine(_spawnerCoroutine);
        if (_windChangerCoroutine != null) StopCoroutine(_windChangerCoroutine);
        if (_idleCounterCoroutine != null) StopCoroutine(_idleCounterCoroutine);
        _spawnerCoroutine = StartCoroutine(SpawnClouds());
        _windChangerCoroutine = StartCoroutine(ChangeTheWind());

        _idleCounterCoroutine = StartCoroutine(DeactiveCloudCounterRepeatedly());
    }

    private void SetupPool()
    {
        _pool = new Cloud[_poolSize];
        shadowPool = new Image[_poolSize];
        speeds = new float[_poolSize];
        noiseOffsets = new float[_poolSize];

        // The slot number is stored as a byte on the Cloud, so a tap reports its slot directly.
        for (byte i = 0; i < _poolSize; i++)
        {
            // Spawn Cloud
            var spawned = Instantiate(_cloudPrefab, _cloudParent);
            // Touches on parts of the sprite with alpha under 0.5 do not count as taps.
            spawned.alphaHitTestMinimumThreshold = 0.5f;
            spawned.gameObject.SetActive(false);

            _pool[i] = spawned.GetComponent<Cloud>();
            _pool[i].index = i;
            _pool[i].image = spawned;
            _pool[i].animator = spawned.GetComponent<Animator>();
            _poolQueue.Enqueue(i);

            speeds[i] = 0f;
            // A random phase per slot keeps the clouds from bobbing in step in UpdateClouds.
            noiseOffsets[i] = Random.value * 100f;

            // Spawn Shadow
            var shadow = Instantiate(_cloudShadowPrefab, _cloudShadowParent);
            shadow.gameObject.SetActive(false);

            // Shadow i always follows cloud i; UpdateClouds and SpawnClouds copy the cloud
            // position to it.
            shadowPool[i] = shadow;
        }
    }

    void Update()
    {
        UpdateClouds(Time.deltaTime);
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
    
    /// <summary>
    /// Element 1 of the card arrays is the win card and element 0 the loss card, as set by
    /// SetCardTextAndNum.
    /// </summary>
    public void CloudResultCard(bool isWin)
    {
        if(isWin)
        {
            AssetBundleManager.instance.InsertToCardsList(_cardTexts[1], _cardNums[1], true);
        }
        else
        {
            AssetBundleManager.instance.InsertToCardsList(_cardTexts[0], _cardNums[0], true);
        }
    }

    public void FadeInClouds(float duration)
    {
        _spawnPermission = true;

        StartCoroutine(FadeInAllRoutine(duration));
    }

    public void FadeOutClouds(float duration)
    {
        _spawnPermission = false;

        StartCoroutine(FadeOutAllRoutine(duration));
    }

    public void DespawnMe(GameObject gObj)
    {
        
    }

    /// <summary>
    /// Called by Timer when the 20 seconds end. It stops the storm spawner so the remaining clouds
    /// can drain. LastCloudOfChaos then starts here, or later from UpdateClouds or
    /// CloudBurstAnimation when the last cloud leaves.
    /// </summary>
    public void CancelCloudChaosEvent()
    {
        Debug.Log("CancelCloudChaosEvent");
        StopCoroutine(_spawnerCoroutine);
        // Every cloud may already be back in the pool when the time runs out.
        if (_poolQueue.Count == _poolSize)
            StartCoroutine(LastCloudOfChaos());

        _timerAnimator.SetTrigger("TimesUp");
    }

    public void TutorialEnds()
    {
        _permissionToChaos = true;
    }

    /// <summary>
    /// At 270 degrees the wind vector is (0, -1), straight down; at 90 it is (0, 1), straight up.
    /// </summary>
    private void ChangeTheWindInChaos()
    {
        if(_chaosIsRunning)
        {
            targetAngle = 270;
            currentAngle = 270;
            _windDir = AngleToVector(targetAngle);
        }
        else
        {
            targetAngle = 90;
            currentAngle = 90;
            _windDir = AngleToVector(targetAngle);
        }
    }

    /// <summary>
    /// Loops forever: it waits, picks a new heading within 90 degrees of the current one, and turns
    /// toward it at windAngleChangeSpeed degrees per second.
    /// </summary>
    private IEnumerator ChangeTheWind()
    {
        targetAngle = 0;
        while (true)
        {
            // The pause grows with the heading: 0 degrees waits 20 seconds, 60 waits 24, and -90
            // waits 14.
            yield return new WaitForSeconds(( targetAngle / 30 + 10) * 2);

            // The target is not wrapped, so headings can drift past 360 or below 0 over many
            // turns.
            targetAngle = Random.Range(-90f, 90f) + currentAngle;

            // MoveTowardsAngle returns the target exactly once it is within one step, which ends
            // this loop.
            while (currentAngle != targetAngle)
            {
                currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, windAngleChangeSpeed * Time.deltaTime);
                _windDir = AngleToVector(currentAngle);
                yield return null;
            }
        }
    }

    private Vector2 AngleToVector(float angle)
    {
        float rad = angle * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
    }

    /// <summary>
    /// Takes one free slot every _spawnCooldown seconds (5 normally, 0.1 in the storm), after a
    /// first 3-second wait, and places it just outside the view upwind.
    /// </summary>
    IEnumerator SpawnClouds()
    {
        yield return new WaitForSeconds(3);
        while (true)
        {
            if(_spawnPermission && _poolQueue.Count > 0)
            {
                int cloudIndex = _poolQueue.Dequeue();
                Cloud cloud = _pool[cloudIndex];
                // Tapping disables the Cloud component so a bursting cloud cannot be tapped again;
                // reuse turns it back on.
                cloud.enabled = true;

                RectTransform cloudRect = cloud.image.rectTransform;

                // One roll picks both the sprite and the storm chance. With 4 sprites and the
                // default 15, roll is 0 to 59: roll % 4 picks the sprite evenly, and roll / 4 is 0
                // only for rolls 0 to 3, a 1 in 15 chance.
                int roll = Random.Range(0, _cloudSprites.Length * _chanceOfStromCloudeInEvery);
                cloud.SetSprite(_cloudSprites[roll % _cloudSprites.Length]);
                shadowPool[cloudIndex].sprite = _cloudSpritesShadows[roll % _cloudSprites.Length];
                
                cloud.image.enabled = true;

                if(_chaosIsRunning && roll / _cloudSprites.Length == 0)
                {
                    cloud.isStorm = true;
                    cloud.image.color = Color.black;
                }

                speeds[cloudIndex] = Random.Range(minSpeed, maxSpeed);

                Vector2 windDir = _windDir.normalized;

                // Calculate the wind angle
                float angle = Mathf.Atan2(windDir.y, windDir.x) * Mathf.Rad2Deg;

                float range = 45f;                 // +/- 45 degrees = 90° cone opposite wind
                // The spawn point lies in a 90-degree arc facing away from the wind. With the
                // storm's 270-degree wind it is between 45 and 135 degrees, the top side, so
                // clouds fall across the view.
                float randomAngle = (angle + 180 + Random.Range(-range, range)) * Mathf.Deg2Rad;
                Vector2 spawnPos = new Vector2(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle)) * _radius;
                cloudRect.anchoredPosition = spawnPos;

                shadowPool[cloudIndex].rectTransform.anchoredPosition = spawnPos;

                cloud.gameObject.SetActive(true);
                shadowPool[cloudIndex].gameObject.SetActive(true);
                
                activeClouds.Add(cloudIndex);
            }
            else
            {
                Debug.Log("Run Out Of Cloud!!!!!!!!!!!!!");
            }
            
            yield return new WaitForSeconds(_spawnCooldown);
        }
    }

    /// <summary>
    /// Moves each active cloud along the wind at its own speed plus a vertical Perlin wobble, and
    /// returns clouds past _despawnRadius to the pool.
    /// </summary>
    private void UpdateClouds(float dt)
    {
        float timeNoise = Time.time * noiseFreq;

        // Walking backward lets RemoveAt drop the current entry without skipping the next one.
        for (int i = activeClouds.Count - 1; i >= 0; i--)
        {
            int cloudIndex = activeClouds[i];
            Cloud cloud = _pool[cloudIndex];
            RectTransform cloudRect = cloud.image.rectTransform;

            Vector2 pos = cloudRect.anchoredPosition;

            // Maps the noise from about 0..1 to about -1..1, so the wobble is up to noiseStrength
            // units per second either way.
            float perl = (Mathf.PerlinNoise(timeNoise + noiseOffsets[cloudIndex], 0f) - 0.5f) * 2f;

            Vector2 desiredMovement = _windDir * speeds[cloudIndex] * _chaosMultiplier + 
                                      Vector2.up * (perl * noiseStrength);

            pos += desiredMovement * dt;
            cloudRect.anchoredPosition = pos;

            shadowPool[cloudIndex].rectTransform.anchoredPosition = pos; 

            // Storm tint is cleared before a cloud goes back to the pool, so the next spawn starts
            // white.
            if (pos.magnitude >= _despawnRadius)
            {
                if (cloud.isStorm)
                {
                    cloud.SetColorWhite();
                    cloud.isStorm = false;
                }
                cloud.gameObject.SetActive(false);
                shadowPool[cloudIndex].gameObject.SetActive(false);

                _poolQueue.Enqueue(cloudIndex);
                activeClouds.RemoveAt(i);

                // A full pool once the storm's time is up means the last cloud has left, which ends
                // the round.
                if(_chaosIsRunning && _poolQueue.Count == _poolSize && _timerSlider.value >= 1)
                {
                    StartCoroutine(LastCloudOfChaos());
                }
            }
        }
    }

    /// <summary>
    /// Fades every cloud that is active at the start, then hides them, returns them to the pool and
    /// turns this component off.
    /// </summary>
    private IEnumerator FadeOutAllRoutine(float duration)
    {
        lastFadedOutClouds.Clear();
        foreach(int i in activeClouds)
            lastFadedOutClouds.Add(i);

        float t = 0f;
        // Only the alpha is animated; the colour is taken from slot 0 and applied to every faded
        // cloud and shadow.
        Color fadeColor = _pool[0].image.color;

        while (t < duration)
        {
            fadeColor.a = 1f - (t / duration);

            foreach (int i in lastFadedOutClouds)
            {
                _pool[i].image.color = fadeColor;
                shadowPool[i].color = fadeColor;
            }

            t += Time.deltaTime;
            yield return null;
        }

        foreach (int i in lastFadedOutClouds)
        {
            _pool[i].image.gameObject.SetActive(false);
            shadowPool[i].gameObject.SetActive(false);

            _poolQueue.Enqueue(i);
            activeClouds.Remove(i);
        }

        // Stops Update, so nothing moves until the component is enabled again, which also restarts
        // the coroutines through OnEnable.
        enabled = false;
    }

    /// <summary>
    /// Shows the clouds from the last fade-out again at alpha 0 and raises it to 1 over the
    /// duration; the list is cleared at the end, so a second call does nothing.
    /// </summary>
    private IEnumerator FadeInAllRoutine(float duration)
    {
        if (lastFadedOutClouds.Count == 0) yield break;

        foreach (int i in lastFadedOutClouds)
        {
            _pool[i].image.color = new Color(1, 1, 1, 0f);
            _pool[i].image.gameObject.SetActive(true);

            shadowPool[i].color = new Color(1,1,1,0f);
            shadowPool[i].gameObject.SetActive(true);

            activeClouds.Add(i);
        }
        // The faded clouds were queued for reuse when they faded out; back on the map they leave
        // the queue.
        _poolQueue = new Queue<int>(System.Linq.Enumerable.Except(_poolQueue, lastFadedOutClouds));

        float t = 0f;
        Color fadeColor = _pool[0].image.color;

        while (t < duration)
        {
            fadeColor.a = t / duration;

            foreach (int i in lastFadedOutClouds)
            {
                _pool[i].image.color = fadeColor;
                shadowPool[i].color = fadeColor;
            }

            t += Time.deltaTime;
            yield return null;
        }

        fadeColor.a = 1;
        foreach (int i in lastFadedOutClouds)
        {
            _pool[i].image.color = fadeColor;
            shadowPool[i].color = fadeColor;
        }

        lastFadedOutClouds.Clear();
    }

    /// <summary>
    /// Before the storm each tap lowers the count and lights one counter, and the tap at count 1
    /// starts the storm. During the storm a normal cloud adds 1 and a storm cloud takes 3. Every
    /// tap except the one that starts the storm bursts its cloud.
    /// </summary>
    public void CloudTapped(int cloudIndex, bool isStorm = false)
    {
        _totalNumberOfTappedCloud++;

        if(_chaosIsRunning)
        {
            if(isStorm)
            {
                _cloudNeedToChaos -= 3;
            }
            else
            {
                _cloudNeedToChaos++;
            }

            // The score bar is centred at 0.5: a score of 80 fills it to 1, and -80 empties it.
            _scoreSlider.value = 0.5f + _cloudNeedToChaos / 160f;
            _scoreNumText.text = _cloudNeedToChaos.ToString();

            _pool[cloudIndex].enabled = false;
            StartCoroutine(CloudBurstAnimation(cloudIndex));

            PlayRandomPopSFX();
        }
        else
        {
            // Only reachable after TutorialEnds. The tapped cloud is not burst here; the camera
            // follows it instead.
            if(_cloudNeedToChaos == 1 && _permissionToChaos)
            {
                // Start the chaos event
                
                AudioManager.instance.PlaySFX(_dogCryingSFX);

                _chaosMultiplier = 20;
                _preChaosIsRunning = true;

                // The wind and the spawner are paused until ChaosEvent and LastCloudOfChaos
                // restart them.
                StopCoroutine(_windChangerCoroutine);
                StopCoroutine(_spawnerCoroutine);

                targetAngle = 90;
                currentAngle = 90;
                _windDir = AngleToVector(targetAngle);

                MenuManager.instance.ChaosCloudStarted(1);

                StartCoroutine(ChaosEvent());

                _cloudNeedToChaos--;
                // Counter lights go by the count after the decrement. From 5, taps light counters
                // 4, 3, 2, 1, and this fifth tap lights 0.
                _cloudCounter[_cloudNeedToChaos].color = Color.white;

                WorldMap.instance.WatchWithoutScale(_pool[cloudIndex].transform.position, 0.5f);
                // The tapped cloud now moves at 20 times its speed straight up, and the camera
                // follows it for one second.
                StartCoroutine(MoveWithCloud(_pool[cloudIndex].transform));
            }
            else
            {
                _lastCloudTappedIn = Time.time;

                // The count stops at 0 (a storm needs the tutorial's end), as the counter lights
                // are indexed by it.
                if (_cloudNeedToChaos > 0)
                    _cloudNeedToChaos--;

                if(_cloudNeedToChaos > 0)
                {
                    _cloudCounter[_cloudNeedToChaos].color = Color.white;
                }
                
                _pool[cloudIndex].enabled = false;
                StartCoroutine(CloudBurstAnimation(cloudIndex));

                PlayRandomPopSFX();
            }
        }
    }

    private void PlayRandomPopSFX()
    {
        // Uses the clock as a cheap picker: at 12.3456 seconds with 3 clips, 12345 % 3 selects
        // clip 0.
        AudioManager.instance.PlaySFX(_popSFX[ (int)(Time.time * 1000) % _popSFX.Length]);
    }
    
    /// <summary>
    /// Hides the party sliders and buttons and shows the question panel after 1 second. After 5
    /// more seconds it starts the storm: the score is set to 0, clouds spawn every 0.1 seconds, and
    /// the wind blows down.
    /// </summary>
    private IEnumerator ChaosEvent()
    {
        CardManager.instance.ShowPartiesSlider(1, false);
        CardManager.instance.ShowPartiesSlider(2, false);
        CardManager.instance.ShowPartiesSlider(3, false);

        _buttons.SetActive(false);

        yield return new WaitForSeconds(1);
        _chaosDataParentAnimator.gameObject.SetActive(true);
        _chaosDataParentAnimator.SetTrigger("ShowQuestion");

        _scoreSlider.value = 0;
        _timerSlider.value = 0;
        _scoreNumText.text = "0";

        yield return new WaitForSeconds(5);
        
        // Hides the whole row of tap-counter lights through the first light's parent.
        _cloudCounter[0].transform.parent.gameObject.SetActive(false);

        StartCoroutine(WorldMap.instance.ShakeTransform(transform, 25, 20, 25, 0.5f, 3));

        AudioManager.instance.PlaySFX(_stampedeSFX);

        _chaosIsRunning = true;
        _preChaosIsRunning = false;
        _cloudNeedToChaos = 0;
        _spawnCooldown = 0.1f;
        targetAngle = 270;
        currentAngle = 270;
        _windDir = AngleToVector(targetAngle);

        _spawnerCoroutine = StartCoroutine(SpawnClouds());

        StartCoroutine(Timer());
    }

    /// <summary>
    /// Plays the burst animation for 0.4 seconds, with the shadow hidden at once, then hides the
    /// cloud and returns its slot.
    /// </summary>
    private IEnumerator CloudBurstAnimation(int cloudIndex)
    {
        Cloud cloud = _pool[cloudIndex];
        cloud.animator.enabled = true;
        shadowPool[cloudIndex].gameObject.SetActive(false);

        yield return new WaitForSeconds(0.4f);
        cloud.animator.enabled = false;

        if(cloud.isStorm)
        {
            cloud.SetColorWhite();
            cloud.isStorm = false;
        }
        
        cloud.gameObject.SetActive(false);
        // A cloud that drifted past the edge while bursting is back in the pool already.
        if (!activeClouds.Remove(cloudIndex)) yield break;
        _poolQueue.Enqueue(cloudIndex);

        if(_chaosIsRunning && _poolQueue.Count == _poolSize && _timerSlider.value >= 1)
        {
            StartCoroutine(LastCloudOfChaos());
        }
    }

    /// <summary>
    /// Fills the timer bar over 20 seconds, then ends the storm through CancelCloudChaosEvent.
    /// </summary>
    private IEnumerator Timer()
    {
        float t = 0;
        // Starting one frame below zero makes the first frame's addition show 0 on the bar.
        t -= Time.deltaTime;

        while (_chaosIsRunning && t < 20)
        {
            t += Time.deltaTime;

            _timerSlider.value = t / 20;

            yield return null;
        }
        CancelCloudChaosEvent();
    }

    /// <summary>
    /// Picks the result after half a second, resets the game to its normal state, and restarts the
    /// spawner and wind that were stopped for the storm.
    /// </summary>
    private IEnumerator LastCloudOfChaos()
    {
        yield return new WaitForSeconds(0.5f);

        // A score of 80 or more wins, which is a full score bar.
        if(_cloudNeedToChaos > 79)
        {
            CloudResultCard(true);
            MenuManager.instance.ChaosCloudWin(1);
        }
        else
        {
            CloudResultCard(false);
            MenuManager.instance.ChaosCloudLost(1);
        }

        // The count is set back to 5 so the next five taps are needed for another storm.
        _cloudNeedToChaos = 5;
        _chaosIsRunning = false;
        _chaosMultiplier = 1;
        _spawnCooldown = 5f;
        _buttons.SetActive(true);

        yield return new WaitForSeconds(1);

        WorldMap.instance.CancelCloudChaosEvent();

        _spawnerCoroutine = StartCoroutine(SpawnClouds());
        _windChangerCoroutine = StartCoroutine(ChangeTheWind());

        yield return new WaitForSeconds(0.5f);

        _chaosDataParentAnimator.gameObject.SetActive(false);

        WorldMap.instance.CancelCloudChaosEvent();
        
        CardManager.instance.ShowPartiesSlider(1, true);
        CardManager.instance.ShowPartiesSlider(2, true);
        CardManager.instance.ShowPartiesSlider(3, true);
        _cloudCounter[0].transform.parent.gameObject.SetActive(true);

        DeactiveAllCloudCounter();
    }

    /// <summary>
    /// Every 2 seconds without a tap for more than 5 seconds, one lit counter is dimmed and the
    /// count goes up by one. From count 3, with lights 3 and 4 on, it dims light 3 and moves to 4,
    /// then dims 4 and stops at 5.
    /// </summary>
    private IEnumerator DeactiveCloudCounterRepeatedly()
    {
        while(true)
        {
            if(!_chaosIsRunning && !_preChaosIsRunning && _cloudNeedToChaos != 5 && Time.time - _lastCloudTappedIn > 5)
            {
                _cloudCounter[_cloudNeedToChaos].color = _shadowColor;
                _cloudNeedToChaos++;
            }

            yield return _idleCounterWait;
        }
    }

    private void DeactiveAllCloudCounter()
    {
        foreach(Image counterImage in _cloudCounter)
        {
            counterImage.color = _shadowColor;
        }
    }

    /// <summary>
    /// Passes the cloud's movement each frame to the camera for one second, then asks the map for a
    /// full view.
    /// </summary>
    private IEnumerator MoveWithCloud(Transform watchingCloud)
    {
        float duration = 1f;
        Vector3 previousPosition = watchingCloud.position;
        // Waiting one frame first makes the first delta a real frame of movement rather than zero.
        yield return null;

        WorldMap.instance.StartMoveWithSoldier();
        while (duration > 0)
        {
            WorldMap.instance.MoveWithSoldier(watchingCloud.position - previousPosition);
            previousPosition = watchingCloud.position;

            duration -= Time.deltaTime;
            yield return null;
        }

        WorldMap.instance.CloudChaosNeedsFullView();
    }
}
