/*
 * Plays sound effects chosen by name through three AudioSources created in Start, used in
 * round-robin order so up to three clips can overlap. Calls made before Start, or while
 * StaticData.hasSound is false, are ignored.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{

    private AudioSource[] AS;
    private int AScount = 3;
    
    public AudioClip[] dominoTouch;
    public AudioClip click, win, cash, match, locked, hint;
    private int indexAS;
    private int dominoCount;
    /// <summary>
    /// Set in Start so PlaySound does nothing until the sources exist.
    /// </summary>
    private bool initiated;

    void Start()
    {
        initiated = true;
        AS = new AudioSource[AScount];
        for(int i = 0; i < AScount; ++i)
        {
            AS[i] = gameObject.AddComponent<AudioSource>();
            AS[i].playOnAwake = false;
        }


        dominoCount = dominoTouch.Length;
    }

    public void PlaySound(string sound, float volume = 0.8f)
    {
        if (!StaticData.hasSound || !initiated)
        {
            return;
        }

        if (sound == "click")
        {
            AS[indexAS].clip = click;
        }
        else if (sound == "domino")
        {
            // The integer overload of Random.Range excludes its maximum, so any index from 0 to
            // dominoCount-1 can be picked.
            AS[indexAS].clip = dominoTouch[Random.Range(0, dominoCount)];
        }
        else if (sound == "win")
        {
            AS[indexAS].clip = win;
        }
        else if (sound == "cash")
        {
            AS[indexAS].clip = cash;
        }
        else if(sound == "match")
        {
            AS[indexAS].clip = match;
        }
        else if (sound == "locked")
        {
            AS[indexAS].clip = locked;
        }
        else if (sound == "hint")
        {
            AS[indexAS].clip = hint;
        }

        // An unknown name leaves this source's previous clip in place, so that clip plays again.
        AS[indexAS].volume = volume;
        AS[indexAS].Play();
        // With three sources, the fourth call reuses the first source and cuts off whatever it was
        // playing.
        ++indexAS;
        if(indexAS == AScount)
        {
            indexAS = 0;
        }
    }

}
