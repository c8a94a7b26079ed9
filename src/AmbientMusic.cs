/*
 * Plays background music that carries across scene loads. A countdown timer runs on unscaled time,
 * so Time.timeScale does not affect it, and when it reaches zero it picks a new clip. That clip is
 * either a random entry of audioClips or the clip fixed for the active scene in fixedSceneMusic.
 * Turning Settings.music off stops playback and sets the timer to 5 seconds, F11 skips to another
 * clip, and the volume follows Settings.musicVolume every frame.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(AudioSource))]
public class AmbientMusic : MonoBehaviour
{
    //AudioClips
    public AudioClip[] audioClips;
    private AudioSource source;
    private float timer;

    //AudioClip which should always play in one scene, intropart included
    [System.Serializable]
    public class FixedSceneMusic
    {
        public string sceneName;
        public AudioClip clip;
    }
    public FixedSceneMusic[] fixedSceneMusic;

    void Awake()
    {
        // Keeping the object alive across loads is what lets OnLevelWasLoaded swap to a scene's
        // fixed clip.
        DontDestroyOnLoad(gameObject);
        source = gameObject.GetComponent<AudioSource>();
    }

    void Update()
    {
        if (timer > 0)
            timer -= Time.unscaledDeltaTime;
        else
            nextAudioClip();

        // Each frame with music disabled and the source playing stops it and holds the next pick 5
        // seconds away.
        if (!Settings.music && source.isPlaying)
        {
            source.Stop();
            timer = 5;
        }

        if (Input.GetKeyDown(KeyCode.F11))
            nextAudioClip();

        source.volume = Settings.musicVolume;
    }

    //change Clip
    private void nextAudioClip()
    {
        // In LoadingScene the timer is left at or below zero, so the pick is retried every frame
        // until the scene changes.
        if (SceneManager.GetActiveScene().name == "LoadingScene")
            return;
        if (!Settings.music)
            timer = 5;

        try
        {
            // The random pick comes first and a fixed scene entry overrides it. An empty
            // audioClips makes Next(0, 0) return 0, the indexing throws, and the catch retries
            // after 30 seconds.
            AudioClip tmp = audioClips[new System.Random().Next(0, audioClips.Length)];
            if (fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name) != null)
            {
                tmp = fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name).clip;
                // A fixed entry with a null clip keeps that scene silent and rechecks every 5
                // seconds.
                if (tmp == null)
                {
                    timer = 5;
                    source.Stop();
                    return;
                }

            }
            source.clip = tmp;
            // The countdown equals the clip length, so a 180 s clip triggers the next pick as it
            // ends.
            timer = source.clip.length;

            source.Play();
        }catch (Exception)
        {
            Debug.LogWarning("Ambient Music Error occured, try again to set clip in 30 seconds");
            timer = 30;
        }

    }

    void OnLevelWasLoaded()
    {
        if (fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name) != null)
        {
            // The clip is switched only when it differs, so a fixed track already playing goes on
            // uninterrupted, and scenes without an entry keep the current clip.
            if (source.clip != fixedSceneMusic.FirstOrDefault(n => n.sceneName == SceneManager.GetActiveScene().name).clip)
                nextAudioClip();
        }
    }
}
