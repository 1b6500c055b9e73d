/*
 * Drives a two-layer falling-weather effect on UI canvases, as snow for winter or as rain, through
 * a numbered step that a save can store and restore. Public calls start stages: a coming stage
 * fades in a frost overlay and slides in a light layer; a here stage deepens the frost and brings
 * in a heavy layer; a gone stage, for winter only, slows the scroll and slides both layers out.
 * Coroutines move the layers and ramp the speed and angle fields for each layer, and Update turns
 * those fields into texture offsets on the two active materials every frame. The active layer pair
 * and materials are swapped between snow and rain by reference. Each sequel checks _weatherStep,
 * so a resumed step jumps straight to end states instead of replaying the animations.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class WeatherManager : MonoBehaviour
{
    [Header("Winter")]
    [SerializeField] Canvas _canvasLowLayer;
    [SerializeField] Canvas _canvasHighLayer;
    [SerializeField] RectTransform _snowNotMuch;
    [SerializeField] RectTransform _snowALot;
    [SerializeField] Material _snowNotMuchMaterial;
    [SerializeField] Material _snowALotMaterial;

    [SerializeField] RectTransform _rainNotMuch;
    [SerializeField] RectTransform _rainALot;
    [SerializeField] Material _rainNotMuchMaterial;
    [SerializeField] Material _rainALotMaterial;

    [SerializeField] Image _frozenScreen;
    [SerializeField] Image _frozenColorImage;
    [SerializeField] Image _stormColorImage;
    [SerializeField] Image _thunder;
    
    [Header("Parameters")]
    [SerializeField] float _aLotSpeed;
    [SerializeField] float _aLotAngle;

    [SerializeField] float _notMuchSpeed;
    [SerializeField] float _notMuchAngle;

    [Header("Audio")]
    [SerializeField] AudioClip _thunderSFX;
    [SerializeField] AudioClip _rainSFX;
    [SerializeField] AudioClip _windSFX;
    [SerializeField] AudioClip _blizzardSFX;

    private float width;
    private float _canvasHeight;
    /// <summary>
    /// Not used.
    /// </summary>
    private bool _b;
    /// <summary>
    /// Offsets accumulate without bound for as long as the component runs.
    /// </summary>
    private float _aLotSnowOffsetX;
    private float _aLotSnowOffsetY;
    private float _notMuchSnowOffsetX;
    private float _notMuchSnowOffsetY;

    /// <summary>
    /// This is the active pair, chosen by Start, SetWeatherState, WinterIsComing or RainIsComing.
    /// The sequels, the jumps and Update all work through these fields.
    /// </summary>
    private RectTransform _notMuch;
    private RectTransform _aLot;
    private Material _notMuchMaterial;
    private Material _aLotMaterial;

    /// <summary>
    /// Handles are kept so WinterIsHere can stop the wind and WinterGone can stop the blizzard.
    /// Rain and thunder loops are not kept, so they end only by running out or through
    /// StopAllCoroutines.
    /// </summary>
    private Coroutine _windSoundCoroutine;
    private Coroutine _blizzardSoundCoroutine;
    /// <summary>
    /// 0 is untouched, 1 means the frost fade is running, 3 means the light layer is coming, 4
    /// means the heavy layer is in, 5 and 6 mean the light layer is leaving and returning, 8 means
    /// the here stage has ended, and 9 means winter is gone. Several sequels set the next step
    /// before a yield, so a step read mid-animation already names the next stage, and a resume
    /// jumps over the one in progress.
    /// </summary>
    private int _weatherStep;


    public int WeatherState
    {
        get
        {
            // Steps 3 and 8 are set while a slide or ramp is still under way and not awaited, so a
            // save reads them one lower. A resume at 2 or 7 then jumps those into place instead of
            // leaving them half done. The lowered value is also written back to the field.
            if (_weatherStep == 3 || _weatherStep == 8)
            {
                _weatherStep--;
            }
            return _weatherStep;
        }
    }

    /// <summary>
    /// The rain pair is on the layers, so a save can resume rain rather than winter.
    /// </summary>
    public bool IsRaining => _notMuch == _rainNotMuch;

    public static WeatherManager instance;

    void Awake()
    {
        // Only the first instance registers; a later copy destroys its own game object at once and
        // returns.
        if (instance != null)
        {
            DestroyImmediate(this.gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        // Measured once; every slide target is 0, minus this height, or minus twice this height.
        _canvasHeight = _canvasLowLayer.GetComponent<RectTransform>().rect.height;

        // Start resets to the snow pair, so a rain pair set by SetWeatherState holds only if that
        // call comes after Start.
        _notMuch = _snowNotMuch;
        _aLot = _snowALot;
        _notMuchMaterial = _snowNotMuchMaterial;
        _aLotMaterial = _snowALotMaterial;
    }

    public void SetWeatherState(int weatherStep, bool isRaining = false)
    {
        // Without rain, the pair already active is kept; then ContinueTheWeather routes the step.
        _weatherStep = weatherStep;
        if (isRaining)
        {
            _notMuch = _rainNotMuch;
            _aLot = _rainALot;
            _notMuchMaterial = _rainNotMuchMaterial;
            _aLotMaterial = _rainALotMaterial;
            // As RainIsComing does: the frost is winter's only.
            _frozenScreen.enabled = false;
        }
        ContinueTheWeather();
    }
    
    void Update()
    {
        // The Y offset changes by speed times frame time, so at speed -0.1 it falls by 0.1 a
        // second. Both materials are written every frame, even while a layer is hidden.
        _aLotSnowOffsetY += Time.deltaTime * _aLotSpeed;
        _aLotSnowOffsetX += Time.deltaTime * _aLotAngle;
        _aLotMaterial.SetFloat("_OffsetX", _aLotSnowOffsetX);
        _aLotMaterial.SetFloat("_OffsetY", _aLotSnowOffsetY);

        _notMuchSnowOffsetY += Time.deltaTime * _notMuchSpeed;
        _notMuchSnowOffsetX += Time.deltaTime * _notMuchAngle;
        _notMuchMaterial.SetFloat("_OffsetX", _notMuchSnowOffsetX);
        _notMuchMaterial.SetFloat("_OffsetY", _notMuchSnowOffsetY);
    }



    public void WinterIsComing()
    {
        _frozenColorImage.gameObject.SetActive(false);
        _stormColorImage.gameObject.SetActive(false);

        _notMuch = _snowNotMuch;
        _aLot = _snowALot;
        _notMuchMaterial = _snowNotMuchMaterial;
        _aLotMaterial = _snowALotMaterial;

        // Subtracting the current alpha keeps RGB and sets alpha to 0, so the fade starts from
        // clear.
        _frozenScreen.color -= new Color(0, 0, 0, _frozenScreen.color.a);
        _frozenScreen.enabled = true;

        _windSoundCoroutine = StartCoroutine(WindSound());
        StartCoroutine(WinterIsComingAnimationSequel());
    }

    IEnumerator WindSound()
    {
        // Twenty plays 5 s apart give about 100 s of wind.
        for (int i = 0; i < 20; i++)
        {
            AudioManager.instance.PlaySFX(_windSFX);
            yield return new WaitForSeconds(5);
        }
    }

    IEnumerator BlizzardSound()
    {
        // Waits 5 s, then plays twenty times, 9 s apart.
        yield return new WaitForSeconds(5);
        for (int i = 0; i < 20; i++)
        {
            AudioManager.instance.PlaySFX(_blizzardSFX);
            yield return new WaitForSeconds(9);
        }
    }

    IEnumerator RainSound()
    {
        for (int i = 0; i < 20; i++)
        {
            // Twenty plays, a minute apart.
            AudioManager.instance.PlaySFX(_rainSFX);
            yield return new WaitForSeconds(60);
        }
    }


    public void RainIsComing()
    {
        _frozenColorImage.gameObject.SetActive(false);
        _stormColorImage.gameObject.SetActive(false);

        _notMuch = _rainNotMuch;
        _aLot = _rainALot;
        _notMuchMaterial = _rainNotMuchMaterial;
        _aLotMaterial = _rainALotMaterial;

        // The Image stays disabled, so the alpha changes the rain sequels make to it are not
        // drawn.
        _frozenScreen.enabled = false;

        StartCoroutine(RainSound());
        StartCoroutine(RainIsComingAnimationSequel());
    }


    IEnumerator WinterIsComingAnimationSequel()
    {
        // Step 0 is a fresh start and plays the fade. Any other step jumps to the fade's end with
        // no fade.
        if (_weatherStep == 0)
        {
            // The fade is not awaited; the fixed 6 s wait outlasts its 1 s length.
            StartCoroutine(FreezeScreenAnimation(0.1f, 1));
            _weatherStep = 1;
            yield return new WaitForSeconds(6);
        }
        else
        {
            JumpIntoFreezeScreenStep(0.1f);
        }

        // This slide is not awaited, so step 3 is set as it starts. At -0.1 the layer moves 169
        // units a second, so a 1080-unit canvas takes about 6.4 s.
        StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, true));
        _weatherStep = 3;
    }

    IEnumerator RainIsComingAnimationSequel()
    {
        if (_weatherStep == 0)
        {
            StartCoroutine(FreezeScreenAnimation(0.1f, 1));
            _weatherStep = 1;
            yield return new WaitForSeconds(6);
        }
        else
        {
            JumpIntoFreezeScreenStep(0.1f);
        }

        // Same path as winter, but at -1.6 the slide moves 2704 units a second, sixteen times as
        // fast.
        StartCoroutine(StartSnowing(-1.6f, _notMuch, _notMuchMaterial, true));
        _weatherStep = 3;
    }

    public void WinterIsHere()
    {
        _frozenColorImage.gameObject.SetActive(true);
        // This is null when resuming straight into this stage, since only WinterIsComing starts
        // the wind.
        if (_windSoundCoroutine != null)
        {
            StopCoroutine(_windSoundCoroutine);
        }
        _blizzardSoundCoroutine = StartCoroutine(BlizzardSound());

        StartCoroutine(WinterIsHereAnimationSequel());
    }

    public void RainIsHere()
    {
        _stormColorImage.gameObject.SetActive(true);
        StartCoroutine(Thunder());
        StartCoroutine(RainIsHereAnimationSequel());
    }


    IEnumerator Thunder()
    {
        // Only alpha is changed; RGB comes from the image's own colour.
        Color newColor = _thunder.color;

        // Fifty rounds of three flashes at alphas 0.4, 0.25 and 0.1, then 1 s of dark before the
        // sound and 10 s to the next round, about 11.3 s a round.
        for (int i = 0; i < 50; i++)
        {
            _thunder.gameObject.SetActive(true);
            newColor = new Color(newColor.r, newColor.g, newColor.b, 0.4f);
            _thunder.color = newColor;
            yield return new WaitForSeconds(0.09f);

            _thunder.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.04f);

            _thunder.gameObject.SetActive(true);
            newColor = new Color(newColor.r, newColor.g, newColor.b, 0.25f);
            _thunder.color = newColor;
            yield return new WaitForSeconds(0.065f);

            _thunder.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.03f);

            _thunder.gameObject.SetActive(true);
            newColor = new Color(newColor.r, newColor.g, newColor.b, 0.1f);
            _thunder.color = newColor;
            yield return new WaitForSeconds(0.09f);

            _thunder.gameObject.SetActive(false);
            yield return new WaitForSeconds(1);
            AudioManager.instance.PlaySFX(_thunderSFX);
            yield return new WaitForSeconds(10);
        }
    }


    IEnumerator WinterIsHereAnimationSequel()
    {
        // Step 2 comes from WeatherState lowering 3: the light layer is placed at once, then the
        // normal step-3 path runs.
        if (_weatherStep == 2)
        {
            JumpIntoFreezeScreenStep(0.1f);
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
            _weatherStep = 3;
        }
        if (_weatherStep == 3)
        {
            // Adds 0.9 alpha over 0.5 s on top of the current value, then sets exactly 0.9. The
            // heavy slide beside it is awaited.
            StartCoroutine(FreezeScreenAnimation(0.9f, 0.5f));
            yield return StartCoroutine(StartSnowing(-0.1f, _aLot, _aLotMaterial, true));
            _weatherStep = 4;
            yield return new WaitForSeconds(3);
        }
        else
        {
            // Any later step resumes here, with the frost and both layers put straight into their
            // end state.
            JumpIntoFreezeScreenStep(0.9f);
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
            JumpIntoSnowStep(-0.1f, _aLot, _aLotMaterial, true);
        }

        if (_weatherStep == 4)
        {
            // The step advances before the awaited slide, so a save taken during it resumes past
            // it.
            _weatherStep = 5;
            // Leaving moves the light layer from minus the canvas height down to minus twice the
            // height.
            yield return StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, false));
        }
        else
        {
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, false);
        }

        if (_weatherStep == 5)
        {
            _weatherStep = 6;
            // Reparented to the second canvas, then slid in again from position 0.
            _notMuch.transform.parent = _canvasHighLayer.transform;
            yield return StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, true));
            yield return new WaitForSeconds(3);
        }
        else
        {
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
        }

        // Over 10 s, heavy speed goes from -0.1 to -0.5 and light speed from -0.1 to -0.3; both
        // angles go from 0 to 0.1. These ramps are not awaited, so step 8 is set as they start.
        StartCoroutine(ChangeValuesOfMaterials(10, _aLotMaterial, -0.4f, 0.1f));
        StartCoroutine(ChangeValuesOfMaterials(10, _notMuchMaterial, -0.2f, 0.1f));
        _weatherStep = 8; //WinterIsHere was the last step
    }


    IEnumerator RainIsHereAnimationSequel()
    {
        if (_weatherStep == 2)
        {
            JumpIntoFreezeScreenStep(0.1f);
            JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, true);
            _weatherStep = 3;
        }
        if (_weatherStep == 3)
        {
            StartCoroutine(FreezeScreenAnimation(0.9f, 0.5f));
            yield return StartCoroutine(StartSnowing(-1.6f, _aLot, _aLotMaterial, true));
            _weatherStep = 4;
            yield return new WaitForSeconds(3);
        }
        else
        {
            JumpIntoFreezeScreenStep(0.9f);
            JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, true);
            JumpIntoSnowStep(-1.6f, _aLot, _aLotMaterial, true);
        }

        if (_weatherStep == 4)
        {
            _weatherStep = 5;
            yield return StartCoroutine(StartSnowing(-1.6f, _notMuch, _notMuchMaterial, false));
        }
        else
        {
            JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, false);
        }

        if (_weatherStep == 5)
        {
            _weatherStep = 6;
            _notMuch.transform.parent = _canvasHighLayer.transform;
            yield return StartCoroutine(StartSnowing(-1.6f, _notMuch, _notMuchMaterial, true));
            yield return new WaitForSeconds(3);
        }
        else
        {
            JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, true);
        }

        // The same speed deltas as winter, but over 1 s, with the angles going to -0.1. For
        // example, heavy speed goes from -1.6 to -2.0.
        StartCoroutine(ChangeValuesOfMaterials(1, _aLotMaterial, -0.4f, -0.1f));
        StartCoroutine(ChangeValuesOfMaterials(1, _notMuchMaterial, -0.2f, -0.1f));
        _weatherStep = 8;
    }






    void JumpIntoFreezeScreenStep(float targetValue)
    {
        // Sets alpha only and leaves the object's active state alone.
        _frozenScreen.color = new Color(_frozenScreen.color.r, _frozenScreen.color.g, _frozenScreen.color.b, targetValue);
    }

    /// <summary>
    /// Puts a layer straight into its end state. Coming layers go to -canvasHeight, where a slide
    /// ends, with the given speed and zero angle, and leaving layers are hidden.
    /// </summary>
    void JumpIntoSnowStep(float movingSpeed, RectTransform movingObject, Material material, bool isComing)
    {
        if (isComing)
        {
            movingObject.gameObject.SetActive(true);
            movingObject.anchoredPosition = new Vector2(0, -_canvasHeight);
            // The speed pair is picked by material reference; any material other than
            // _aLotMaterial sets the light fields.
            if (material == _aLotMaterial)
            {
                _aLotSpeed = movingSpeed;
                _aLotAngle = 0;
            }
            else
            {
                _notMuchSpeed = movingSpeed;
                _notMuchAngle = 0;
            }
        }
        else
        {
            movingObject.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds the full deltas at once, matching where ChangeValuesOfMaterials ends, for resuming past
    /// a ramp.
    /// </summary>
    void JumpIntoValuesOfMaterial(Material material, float totalSpeedDelta, float totalAngleDelta)
    {
        if (material == _aLotMaterial)
        {
            _aLotSpeed += totalSpeedDelta;
            _aLotAngle += totalAngleDelta;
        }
        else
        {
            _notMuchSpeed += totalSpeedDelta;
            _notMuchAngle += totalAngleDelta;
        }
    }

    IEnumerator FreezeScreenAnimation(float targetValue, float duration)
    {
        Color fadeAmount = new Color(0, 0, 0, targetValue);

        // Activates the object; the Image's enabled flag is left as set elsewhere.
        _frozenScreen.gameObject.SetActive(true);
        float t = 0;

        while (t < duration)
        {
            t += Time.deltaTime;
            // Each frame adds targetValue × dt/duration to alpha, so the loop adds about
            // targetValue to the start alpha; the last line snaps it to exactly targetValue.
            _frozenScreen.color += fadeAmount * (Time.deltaTime / duration);
            yield return null;
        }
        _frozenScreen.color = new Color(_frozenScreen.color.r, _frozenScreen.color.g, _frozenScreen.color.b, targetValue);
    }


    IEnumerator StartSnowing(float movingSpeed, RectTransform movingObject, Material material, bool isComing)
    {
        float targetPosition;

        // A coming layer restarts at 0 and stops at minus the canvas height. A leaving layer
        // continues from where it is, down to minus twice the height, and stays active there.
        if (isComing)
        {
            movingObject.anchoredPosition = new Vector2(0, 0);
            targetPosition = -_canvasHeight;
        }
        else
        {
            targetPosition = -(_canvasHeight * 2);
        }

        movingObject.gameObject.SetActive(true);

        // Scrolling halts during the slide; afterwards the speed is restored, but the angle stays
        // 0.
        if (material == _aLotMaterial)
        {
            _aLotSpeed = 0;
            _aLotAngle = 0;
        }
        else
        {
            _notMuchSpeed = 0;
            _notMuchAngle = 0;
        }
        // Every caller passes a negative speed, so y falls each frame. The loop stops on the first
        // frame past the target, which can overshoot slightly.
        while (movingObject.anchoredPosition.y > targetPosition)
        {
            Vector2 position = movingObject.anchoredPosition;
            position.y += movingSpeed * Time.deltaTime * 1690;
            movingObject.anchoredPosition = position;
            yield return null;
        }
        if (material == _aLotMaterial)
        {
            _aLotSpeed = movingSpeed;
        }
        else
        {
            _notMuchSpeed = movingSpeed;
        }
    }

    IEnumerator ChangeValuesOfMaterials(float duration, Material material, float totalSpeedDelta, float totalAngleDelta)
    {
        float startSpeed;
        float startAngle;
        float targetSpeed;
        float targetAngle;
        float elapsed;

        // Start values are read when the coroutine begins. Lerp with t clamped to 1 moves toward
        // the target, and a final exact assignment follows.
        if (material == _aLotMaterial)
        {
            startSpeed = _aLotSpeed;
            startAngle = _aLotAngle;
            targetSpeed = startSpeed + totalSpeedDelta;
            targetAngle = startAngle + totalAngleDelta;
            elapsed = 0;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                _aLotSpeed = Mathf.Lerp(startSpeed, targetSpeed, t);
                _aLotAngle = Mathf.Lerp(startAngle, targetAngle, t);
                yield return null;
            }
            _aLotSpeed = targetSpeed;
            _aLotAngle = targetAngle;
        }
        else
        {
            startSpeed = _notMuchSpeed;
            startAngle = _notMuchAngle;
            targetSpeed = startSpeed + totalSpeedDelta;
            targetAngle = startAngle + totalAngleDelta;
            elapsed = 0;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                _notMuchSpeed = Mathf.Lerp(startSpeed, targetSpeed, t);
                _notMuchAngle = Mathf.Lerp(startAngle, targetAngle, t);
                yield return null;
            }
            _notMuchSpeed = targetSpeed;
            _notMuchAngle = targetAngle;
        }
    }




    public void WinterGone()
    {
        StartCoroutine(WinterGoneAnimationSequel());
    }

    IEnumerator WinterGoneAnimationSequel()
    {
        // Step 7 comes from WeatherState lowering 8, so the end of the here stage is rebuilt at
        // once, including the deltas its ramps would have reached.
        if (_weatherStep == 7)
        {
            _weatherStep = 8;
            JumpIntoFreezeScreenStep(0.9f);
            JumpIntoSnowStep(-0.1f, _aLot, _aLotMaterial, true);
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
            JumpIntoValuesOfMaterial(_aLotMaterial, -0.4f, 0.1f);
            JumpIntoValuesOfMaterial(_notMuchMaterial, -0.2f, 0.1f);
        }

        // Over 10 s, heavy speed goes from -0.5 to -0.2 and light speed from -0.3 to -0.2, with
        // both angles returning to 0. Only the light ramp is awaited, but both last 10 s.
        if (_weatherStep == 8)
        {
            _weatherStep = 9;
            StartCoroutine(ChangeValuesOfMaterials(10, _aLotMaterial, 0.3f, -0.1f));
            yield return StartCoroutine(ChangeValuesOfMaterials(10, _notMuchMaterial, 0.1f, -0.1f));
            // The light layer leaves first, then the heavy one, each awaited.
            yield return StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, false));
            yield return StartCoroutine(StartSnowing(-0.1f, _aLot, _aLotMaterial, false));
            // The frost, the winter tint and the blizzard loop go with the snow.
            JumpIntoFreezeScreenStep(0);
            _frozenColorImage.gameObject.SetActive(false);
            if (_blizzardSoundCoroutine != null)
            {
                StopCoroutine(_blizzardSoundCoroutine);
            }
        }
    }

    public void StopTheWeather()
    {
        // Halts every sequel, sound loop and slide. _weatherStep is left as it is, so
        // ContinueTheWeather can resume from it.
        StopAllCoroutines();
        _aLot.gameObject.SetActive(false);
        _notMuch.gameObject.SetActive(false);
        _frozenScreen.gameObject.SetActive(false);
        // The tints and a flash cut short go too; the sequels turn them on again.
        _frozenColorImage.gameObject.SetActive(false);
        _stormColorImage.gameObject.SetActive(false);
        _thunder.gameObject.SetActive(false);
    }

    /// <summary>
    /// Routes a saved step to a sequel. Steps 0 and below reset to 0 and start nothing, 1 runs
    /// WinterIsComing, 2 to 6 run WinterIsHere, 7 and 8 run WinterGone, and 9 and above start
    /// nothing. Rain runs RainIsComing at 1; it has no end, so 2 to 8 run RainIsHere with its sound.
    /// </summary>
    public void ContinueTheWeather()
    {
        if (_weatherStep <= 0)
        {
            _weatherStep = 0;
        }
        else if (_weatherStep < 2)
        {
            if (IsRaining)
            {
                RainIsComing();
            }
            else
            {
                WinterIsComing();
            }
        }
        else if (_weatherStep < 9 && IsRaining)
        {
            // RainIsHere starts no rain sound itself; only RainIsComing does.
            StartCoroutine(RainSound());
            RainIsHere();
        }
        else if (_weatherStep < 7)
        {
            WinterIsHere();
        }
        else if (_weatherStep < 9)
        {
            WinterGone();
        }
    }
}
