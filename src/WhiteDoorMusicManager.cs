/*
 * Keeps one looping background-music player alive across scene loads. The first instance registers
 * as Instance and survives loads, and any later one destroys its own GameObject. Awake configures
 * the AudioSource as non-spatial and looping, plays it even while the listener is paused, and
 * takes the volume from PlayerPrefs. SetVolume clamps the new level to 0–1, applies it and saves
 * it.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public sealed class WhiteDoorMusicManager : MonoBehaviour
{
    /// <summary>
    /// Saved volume is stored under this key, so changing it loses earlier saved values.
    /// </summary>
    private const string VolumePreferenceKey = "WHITE_DOOR_MUSIC_VOLUME_V2";

    [SerializeField, Range(0f, 1f)]
    private float _defaultVolume = 0.78f;
    [SerializeField]
    private AudioSource _audioSource;

    [SerializeField]
    private AudioClip _musicClip;

    public static WhiteDoorMusicManager Instance { get; private set; }
    /// <summary>
    /// Falls back to _defaultVolume when there is no AudioSource.
    /// </summary>
    public float Volume => _audioSource != null ? _audioSource.volume : _defaultVolume;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // The whole duplicate GameObject goes, not just this component.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        if (_audioSource == null)
        {
            _audioSource = GetComponent<AudioSource>();
        }

        if (_audioSource == null)
        {
            Debug.LogError("WHITE DOOR: WhiteDoorMusicManager needs an AudioSource.", this);
            return;
        }

        if (_musicClip == null)
        {
            Debug.LogError("WHITE DOOR: Background music clip is not assigned.", this);
            return;
        }

        _audioSource.clip = _musicClip;
        _audioSource.loop = true;
        _audioSource.playOnAwake = false;
        _audioSource.spatialBlend = 0f;
        _audioSource.dopplerLevel = 0f;
        // Keeps the music playing while AudioListener.pause is set.
        _audioSource.ignoreListenerPause = true;
        // A saved value wins over the default, and either is clamped to 0–1.
        _audioSource.volume = Mathf.Clamp01(PlayerPrefs.GetFloat(VolumePreferenceKey, _defaultVolume));
        _audioSource.Play();
    }

    public void SetVolume(float value)
    {
        var clampedValue = Mathf.Clamp01(value);
        // Keeping _defaultVolume updated lets Volume report the set level even without an
        // AudioSource.
        _defaultVolume = clampedValue;

        if (_audioSource != null)
        {
            _audioSource.volume = clampedValue;
        }

        PlayerPrefs.SetFloat(VolumePreferenceKey, clampedValue);
        // Writes the preference to disk immediately rather than only on quit.
        PlayerPrefs.Save();
    }

    private void OnDestroy()
    {
        // A destroyed duplicate is never Instance, so it can't clear the registered player.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnValidate()
    {
        _defaultVolume = Mathf.Clamp01(_defaultVolume);
    }
}
