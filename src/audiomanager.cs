/*
 * Plays game sounds loaded from Resources under "Audio/". Playback goes through one lazily created
 * AudioManager that persists across scenes, and its static AudioSource serves background and
 * two-dimensional sounds. Each play call resolves a clip with getAudioClip and returns false when
 * none is found; otherwise it scales the volume by levels read once from the game options in
 * Awake. Positional sounds go either to a temporary source at a world point or to a new
 * AudioSource added to a given object. Instance must be read before any member that touches the
 * shared source, because only its getter assigns that source.
 */
using System.Collections.Generic;
using Bridaro.Common;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    protected static AudioManager _instance = null;

    public static AudioManager Instance
    {
        get
        {
            // Adding the AudioManager component runs Awake at once, so the option levels are read
            // before the AudioSource is attached. DontDestroyOnLoad then keeps both components
            // across scene loads.
            if (_instance == null)
            {
                var instanceObject = new GameObject("AudioManager");
                _instance = instanceObject.AddComponent<AudioManager>();
                _source = instanceObject.AddComponent<AudioSource>();
                DontDestroyOnLoad(instanceObject);
            }

            return _instance;
        }
    }

    public bool IsSoundPlaying
    {
        get { return _source.isPlaying; }
    }

    protected static int _numberPlaying;

    public AudioManager()
    {
    }

    private static AudioSource _source;

    #region Setup

    public void Awake()
    {
        // Only Master, Music and SFX are keys here, so any other audio type passed to a play
        // method throws on lookup. The levels are copied once, so later option changes reach
        // playback only by writing this dictionary.
        AudioLevels = new Dictionary<HBAudioType, float>
                          {
                              { HBAudioType.Master, HighbornGameOptions.CurrentOptions.MasterVolumeLevel },
                              { HBAudioType.Music, HighbornGameOptions.CurrentOptions.MusicVolumeLevel },
                              { HBAudioType.SFX, HighbornGameOptions.CurrentOptions.SfxVolumeLevel }
                          };
    }

    #endregion

    #region Variables

    public Dictionary<HBAudioType, float> AudioLevels { get; set; }

    #endregion

    private AudioClip getAudioClip(string soundName, bool random, int soundIndex)
    {
        var clips = Resources.LoadAll("Audio/" + soundName);

        // LoadAll returns every asset under the path. An empty result gives null here, and so does
        // a picked asset that is not an AudioClip, because the as-cast yields null. Either way the
        // calling play method returns false.
        if (clips.Length == 0)
        {
            return null;
        }

        var index = soundIndex;

        // The int overload of Random.Range excludes its upper bound, so three clips give 0, 1 or
        // 2. Without random, soundIndex is used as given and must be below the clip count.
        if (random)
        {
            index = Random.Range(0, clips.Length);
        }

        return clips[index] as AudioClip;
    }

    public virtual bool playBackgroundSound(string soundName, float volume)
    {
        var clip = getAudioClip(soundName, false, 0);

        if (clip == null)
        {
            return false;
        }

        // The volume comes straight from the argument, not from AudioLevels. Setting the clip
        // replaces whatever the shared source was playing.
        _source.volume = volume;
        _source.clip = clip;
        _source.Play();
        return true;
    }

    public virtual bool play3DSound(string soundName, Vector3 position, HBAudioType type)
    {
        return play3DSound(soundName, position, false, 0, type);
    }

    public virtual bool play3DSound(string soundName, Vector3 position, bool random, HBAudioType type)
    {
        return play3DSound(soundName, position, random, 0, type);
    }

    public virtual bool play3DSound(string soundName, Vector3 position, bool random, int soundIndex, HBAudioType type)
    {
        var clip = getAudioClip(soundName, random, soundIndex);

        if (clip == null)
        {
            return false;
        }

        var volume = 1f;
        // Non-master types are scaled by the master level: SFX at 0.5 with master at 0.8 gives
        // 0.4.
        if (type == HBAudioType.Master)
        {
            volume = AudioLevels[HBAudioType.Master];
        }
        else
        {
            volume = AudioLevels[type] * AudioLevels[HBAudioType.Master];
        }

        AudioSource.PlayClipAtPoint(clip, position, volume);
        return true;
    }


    public virtual bool Play3dClip(string resource, bool isLooped, GameObject parent, bool random, int index, HBAudioType type, float minDistance)
    {
        if (parent == null)
        {
            return false;
        }

        var clip = getAudioClip(resource, random, index);

        if (clip == null)
        {
            return false;
        }

        var volume = 1f;
        if (type == HBAudioType.Master)
        {
            volume = AudioLevels[HBAudioType.Master];
        }
        else
        {
            volume = AudioLevels[type] * AudioLevels[HBAudioType.Master];
        }

        // Each call adds another source to parent, and a looped one keeps playing for as long as
        // that component exists.
        var src = parent.AddComponent<AudioSource>();
        src.clip = clip;
        src.loop = isLooped;
        src.minDistance = minDistance;
        src.volume = volume;
        src.Play();

        return true;
    }

    public virtual bool playSound(string soundName, HBAudioType type = HBAudioType.SFX)
    {
        return playSound(soundName, false, 0, type);
    }

    public virtual bool playSound(string soundName, bool random, HBAudioType type = HBAudioType.SFX)
    {
        return playSound(soundName, random, 0, type);
    }

    public virtual bool playSound(string soundName, bool random, int soundIndex, HBAudioType type)
    {
        var clip = getAudioClip(soundName, random, soundIndex);

        if (clip == null)
        {
            return false;
        }

        var volume = 1f;
        if (type == HBAudioType.Master)
        {
            volume = AudioLevels[HBAudioType.Master];
        }
        else
        {
            volume = AudioLevels[type] * AudioLevels[HBAudioType.Master];
        }

        // PlayOneShot layers the clip onto the shared source without changing its assigned clip,
        // so a background sound keeps playing underneath.
        _source.PlayOneShot(clip, volume);
        return true;
    }
}
