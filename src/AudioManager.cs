/*
 * Singleton MonoBehaviour that plays music, one-shot and scheduled sound effects through its
 * serialized sources, and turns UI slider values into mixer decibels. Awake keeps the first
 * instance and destroys any later duplicate's GameObject. Start subscribes both sliders, so they
 * must be assigned. The current music index is remembered so that replaying the same track is
 * skipped, and StopMusic clears it. Looping or time-stretched effects play on clones of the SFX
 * source, which are destroyed after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    [Header("Audio Sources")]
    [SerializeField] private AudioSource _musicSource;
    [SerializeField] private AudioSource _sfxSource;
    [SerializeField] private AudioSource _weatherSource;

    [Header("Deafult Audio Clips")]
    [SerializeField] private AudioClip[] _musicTracks;
    [SerializeField] private AudioClip[] _sfxTracks;

    [Header("Weather Audio Clips")]
    [SerializeField] private AudioClip[] _winterMusic;

    [Header("Audio Mixer")]
    [SerializeField] private AudioMixer _audioMixer;

    [Header("UI Sliders")]
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;

    [Header("Animation Syncs")]
    [SerializeField] private List<GameObject> _excaliburLights = new List<GameObject>();

    public static AudioManager instance;
    private const float MinSliderVolume = 0.0001f;
    private int _musicIndex = -1;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        musicSlider.onValueChanged.AddListener(SetMusicVolume);
        sfxSlider.onValueChanged.AddListener(SetSFXVolume);
    }

    public void PlayMusic(int trackIndex)
    {
        if (_musicIndex == trackIndex)
        {
            return;
        }

        _musicSource.clip = _musicTracks[trackIndex];
        _musicIndex = trackIndex;
        _musicSource.Play();
    }

    public void PlaySFX(AudioClip sfx)
    {
        _sfxSource.PlayOneShot(sfx);
    }

    public void PlaySFXFromBand(AudioClipPool[] bands, float normalizedValue)
    {
        if (bands == null || bands.Length == 0) return;

        // The value is clamped to 0..1 and inverted, so high values pick early bands. With 4
        // bands, 0.8 gives floor(0.8)=0, 0.3 gives floor(2.8)=2, and 0 gives 4, which is clamped
        // to 3.
        int bandIndex = Mathf.Clamp(Mathf.FloorToInt((1f - Mathf.Clamp01(normalizedValue)) * bands.Length), 0, bands.Length - 1);

        AudioClip clip = bands[bandIndex].PickRandom();
        if (clip != null)
            PlaySFX(clip);
    }

    public void PlayScheduledSFX(AudioClip sfx, List<double> times, Animator animator)
    {
        StartCoroutine(PlayScheduledRoutine(sfx, times, animator));
    }

    IEnumerator PlayScheduledRoutine(AudioClip sfx, List<double> times, Animator animator)
    {
        int index = 0;
        _sfxSource.clip = sfx;
        // Starting 0.1 s ahead on the DSP clock gives the scheduled playback and the elapsed-time
        // checks below the same start point.
        double startTime = AudioSettings.dspTime + 0.1;
        _sfxSource.PlayScheduled(startTime);

        while (AudioSettings.dspTime < startTime) yield return null;

        while (index < times.Count)
        {
            // Entries in times are seconds after the audio starts, and at most one entry is
            // handled per frame.
            double elapsed = AudioSettings.dspTime - startTime;

            if (elapsed >= times[index])
            {
                // When the fourth time is reached, the animator's "Next" trigger also fires.
                if (index == 3)
                {
                    _excaliburLights[3].SetActive(true);
                    animator.SetTrigger("Next");
                }
                _excaliburLights[index].SetActive(true);
                index++;
            }

            yield return null;
        }
    }

    public void PlaySFX(int sfxIndex)
    {
        _sfxSource.PlayOneShot(_sfxTracks[sfxIndex]);
    }

    public void LoopSFX(AudioClip clip)
    {
        AudioSource source = Instantiate(_sfxSource, transform);
        source.clip = clip;
        source.loop = true;
        source.Play();
        // The looping clone is removed after 100 seconds.
        Destroy(source.gameObject, 100);
    }

    public void PlaySFXWithDuration(AudioClip sfx, float targetDuration)
    {
        AudioSource source = Instantiate(_sfxSource, transform);
        source.clip = sfx;
        // A 2 s clip with a 1 s target plays at pitch 2, and the clone is destroyed once the
        // target duration has passed.
        source.pitch = sfx.length / targetDuration;
        source.Play();
        Destroy(source.gameObject, targetDuration);
    }

    public void SetMusicVolume(float volume)
    {
        Debug.Log("music: " + volume);
        _audioMixer.SetFloat("MusicVolume", SliderToDecibels(volume));
    }

    public void SetSFXVolume(float volume)
    {
        Debug.Log("sfx: " + volume);
        _audioMixer.SetFloat("SFXVolume", SliderToDecibels(volume));
    }

    private static float SliderToDecibels(float volume)
    {
        // 20·log10 maps slider values to decibels, so 1 gives 0 dB and 0.5 gives about -6 dB.
        // Values at or below 0.0001 map to -80 dB, which avoids taking the log of zero.
        return volume <= MinSliderVolume ? -80f : Mathf.Log10(volume) * 20f;
    }

    public void StopMusic()
    {
        _musicSource.Stop();
        // Nothing plays now, so the next PlayMusic starts its track whichever it is.
        _musicIndex = -1;
    }
}
