using UnityEngine;

/// <summary>
/// Plays one-shot sound effects at a point in the world. One controller is kept across scenes
/// (EndGamePanel spares it when clearing a scene); with none present effects are silent.
/// </summary>
public class SoundEffectController : MonoBehaviour
{
    public enum EffectType
    {
        Crossbow,
        cannon_Shot,
        castle_break,
        Catapult_Shot,
        HandCannon_Shot,
        Bow,
        mortar_Explosion,
        Hwacha_Shot,
        mortar_Shot,
        ArrowImpact,
        Shield_Arrow,
        tower_break
    }

    [System.Serializable]
    public class SoundEffect
    {
        public EffectType type;
        public AudioClip clip;
    }

    /// <summary>
    /// The clip of each effect; an effect without an entry is silent.
    /// </summary>
    public SoundEffect[] soundEffects;

    private static SoundEffectController instance;

    void Awake()
    {
        // A second controller (from a reloaded scene) gives way to the one already kept.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Plays the effect's clip at the point with the given volume (0 to 1) on a temporary audio
    /// source that is removed once the clip has played.
    /// </summary>
    public static void playSoundEffect(EffectType type, Vector3 position, float volume)
    {
        if (instance == null)
        {
            instance = FindObjectOfType<SoundEffectController>();
        }
        if (instance == null)
        {
            return;
        }

        AudioClip clip = instance.getClip(type);
        if (clip == null)
        {
            return;
        }

        GameObject source = new GameObject("SoundEffect_" + type);
        source.transform.position = position;
        AudioSource audioSource = source.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.volume = volume;
        audioSource.Play();
        // A clip of unknown length (blank art) is kept for one second.
        Destroy(source, clip.length > 0 ? clip.length : 1f);
    }

    private AudioClip getClip(EffectType type)
    {
        if (soundEffects == null)
        {
            return null;
        }
        for (int i = 0; i < soundEffects.Length; i++)
        {
            if (soundEffects[i] != null && soundEffects[i].type == type)
            {
                return soundEffects[i].clip;
            }
        }
        return null;
    }
}
