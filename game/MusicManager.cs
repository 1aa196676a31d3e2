/*
 * Plays background music through one AudioSource kept alive across scenes, stepping through clips
 * in order from a random start and wrapping to the first after the last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SoomlaTraceback;

public class MusicManager : MonoBehaviour {

    public AudioClip[] clips;
    [HideInInspector]
    public AudioSource AS;
    public static MusicManager instance;
    public static MusicManager Instance {
        get {
            return instance;
        }
    }

    int currentClip;
    float volume = 0.4f;
    Coroutine co;

    // Use this for initialization
    void Awake() {
        // Only the first instance survives; a copy created when a scene with this object loads
        // again destroys itself.
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }

        if (PlayerPrefs.HasKey("nomusic")) {
            StaticData.hasMusic = false;
        }
        instance = this;
        AS = GetComponent<AudioSource>();
        AS.loop = false;
        AS.volume = volume;

        DontDestroyOnLoad(gameObject);
    }

    void Start() {
        currentClip = Random.Range(0, clips.Length);

        PlayMusic();
    }

    /// <summary>
    /// Does nothing while music is off; otherwise it cancels any pending next-song timer, plays the
    /// current clip, advances the index, and schedules itself one second after the clip ends.
    /// </summary>
    public void PlayMusic() {
        if (!StaticData.hasMusic) {
            return;
        }

        if(co != null) {
            StopCoroutine(co);
        }

        AS.clip = clips[currentClip];
        AS.Play();
        currentClip++;
        if (currentClip == clips.Length) {
            currentClip = 0;
        }
        co = StartCoroutine(PlayNextSong(AS.clip.length + 1));
    }

    IEnumerator PlayNextSong(float delay) {
        yield return new WaitForSeconds(delay);
        PlayMusic();
    }

    /// <summary>
    /// Stopping the coroutine too keeps the pending timer from restarting playback.
    /// </summary>
    public void StopMusic() {
        AS.Stop();
        if(co != null) {
            StopCoroutine(co);
        }
    }
}
