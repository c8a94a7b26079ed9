/*
 * Drives arena crowd audio from a mood value in 0 to 1. Each enemy kill, announced through a
 * static event subscribed in Start and removed in OnDestroy, raises mood and kicks the chorus wet
 * mix; Update eases the three wet mixes toward mood with a floor of 0.5, sets volume to mood plus
 * 0.1, and lets mood slowly decay.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioChorusFilter))]
public class GladiatorArenaAmbience : MonoBehaviour
{
    AudioSource source;
    AudioChorusFilter filter;

    [Range(0.0f, 1.0f)]
    public float mood;

    void Start()
    {
        source = gameObject.GetComponent<AudioSource>();
        filter = gameObject.GetComponent<AudioChorusFilter>();

        KillNotifier.onEnemyKilled += KillNotifier_onEnemyKilled;
    }

    void OnDestroy()
    {
        KillNotifier.onEnemyKilled -= KillNotifier_onEnemyKilled;
    }

    private void KillNotifier_onEnemyKilled(object sender, EventArgs e)
    {
        // Five kills take mood from 0 to the cap of 1.
        mood += 0.2f;
        if(mood > 1.0f)
        {
            mood = 1.0f;
        }

        addMoodSpike();
    }

    void addMoodSpike()
    {
        if(filter != null)
        {
            filter.wetMix2 += 1;
        }
    }

    void Update()
    {
        if(filter != null)
        {
            filter.wetMix1 = Mathf.Lerp(filter.wetMix1, mood, Time.deltaTime);
            filter.wetMix2 = Mathf.Lerp(filter.wetMix2, mood, Time.deltaTime);
            filter.wetMix3 = Mathf.Lerp(filter.wetMix3, mood, Time.deltaTime);

            if(filter.wetMix1 < 0.5f)
            {
                filter.wetMix1 = 0.5f;
            }
            if(filter.wetMix2 < 0.5f)
            {
                filter.wetMix2 = 0.5f;
            }
            if(filter.wetMix3 < 0.5f)
            {
                filter.wetMix3 = 0.5f;
            }

        }

        if(source != null)
        {
            source.volume = mood + 0.1f;
        }

        if(mood > 0.0f)
        {
            // Decays 0.001 per second, so one kill's 0.2 fades in about 200 seconds.
            mood -= Time.deltaTime * 0.001f;
        }
    }
}
