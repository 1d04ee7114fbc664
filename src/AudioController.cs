/*
 * Holds the game-wide sound state as static lists and two on/off flags, and applies them to every
 * registered music source and UI click sound. Music is muted by setting each registered
 * AudioSource's volume to zero and restored to its VolumeManager value or 1, rather than stopped;
 * effects are silenced by skipping playback or by zeroing UIPlaySound volumes. Each toggle saves
 * its flag to PlayerPrefs under "MusicEnabled" or "EffectEnabled", and FetchPlayerPref reads both
 * back, so it should run before anything relies on the flags. RegisterMusic and
 * RegisterUIPlaySound apply the current flag as soon as a new entry is added.
 */
using UnityEngine;
using System.Collections.Generic;

//use: On load => FetchPlayerPref
//use: On every Unity Audiosource => Call RegisterMusic
//Apply settings to registered Musics (see how to register)
public static class AudioController
{
    #region FIELDS
    //Ref to settingGFXButtons
    private static CustomToggle musiqueGFXToggler;
    private static CustomToggle effectGFXToggler;

    public static List<AudioSource> musiques = new List<AudioSource>();
    public static List<UIPlaySound> sounds = new List<UIPlaySound>();

    public static bool effectEnabled = true;
    public static bool musicsEnabled = true;
    #endregion

    //Mute
    public static void ToggleMusics()
    {
        Debug.Log("Toggle Musiques " + musiques.Count);
        musicsEnabled = !musicsEnabled;
        ActiveMusics(musicsEnabled);
        PlayerPrefs.SetInt("MusicEnabled", musicsEnabled ? 1 : 0);
    }

    /// <summary>
    /// really defaults to true, so ActiveMusics() restores volumes; unlike ToggleMusics it changes
    /// neither musicsEnabled nor PlayerPrefs, so a caller can mute for a while without touching the
    /// saved setting.
    /// </summary>
    public static void ActiveMusics(bool really = true)
    {
        Debug.Log("Activating MUSIC :" + really + " directly");
        if (really)
        {
            foreach (AudioSource music in musiques)
            {
                // A VolumeManager on the same object supplies the source's normal level; without
                // one the source goes back to full volume 1.
                if (music.GetComponent<VolumeManager>() != null)
                    music.volume = music.GetComponent<VolumeManager>().volume;
                else
                    music.volume = 1;
            }
        }
        else
        {
            foreach (AudioSource music in musiques)
            {
                music.volume = 0;
            }
        }
    }

    public static void ToggleEffects()
    {
        effectEnabled = !effectEnabled;
        PlayerPrefs.SetInt("EffectEnabled", effectEnabled ? 1 : 0);
        for (int i = 0; i < sounds.Count; i++)
        {
            // Effects are silenced through volume only, so registered UIPlaySound components still
            // fire but are inaudible at 0.
            sounds[i].volume = effectEnabled ? 1 : 0;
        }
    }


    public static void PlayEffect(AudioClip clip)
    {
        if (effectEnabled)
            NGUITools.PlaySound(clip);
    }

    public static void PlayEffect(AudioSource source)
    {
        if (effectEnabled)
        {
            source.volume = 1;
            source.Play();
        }
    }

    /// <summary>
    /// When the fade ends, iTween sends StopMusic to target with source as its argument;
    /// FadeOutManager handles that message by stopping and disabling the source.
    /// </summary>
    public static void FadeOutMusic(GameObject target, AudioSource source, float time, float delay = 0)
    {
        iTween.AudioTo(target, iTween.Hash("audiosource", source, "volume", 0, "easetype", iTween.EaseType.linear, "time", time, "oncomplete", "StopMusic", "oncompletetarget", target, "oncompleteparams", source, "delay", delay));
    }

    public static void FadeInMusic(GameObject target, AudioSource source, float time, float delay = 0)
    {
        // While music is off the fade-in is skipped and the source keeps its current volume.
        if (musicsEnabled)
            iTween.AudioTo(target, iTween.Hash("audiosource", source, "volume", 1, "easetype", iTween.EaseType.linear, "time", time, "delay", delay));
    }

    public static void RegisterMusic(AudioSource source)
    {
        if (!musiques.Contains(source))
        {
            Debug.Log("Registering in AudioController : " + source.name);
            musiques.Add(source);
            // Re-applies the flag to the whole list, so the new source starts at the muted or
            // normal volume.
            ActiveMusics(musicsEnabled);
        }
        else
        {
            Debug.Log(source.name + " Already registered in AudioController");
        }
    }

    public static void RegisterUIPlaySound(UIPlaySound uiPlaySound)
    {
        if (!sounds.Contains(uiPlaySound))
        {
            sounds.Add(uiPlaySound);
            uiPlaySound.volume = effectEnabled ? 1 : 0;
        }
        else
        {
            Debug.Log(uiPlaySound.audioClip.name + " Already registered in AudioController");
        }
    }

    public static void FetchPlayerPref()
    {
        //Reglage Musique
        if (PlayerPrefs.HasKey("MusicEnabled"))
        {
            if (PlayerPrefs.GetInt("MusicEnabled") > 0)
            {
                musicsEnabled = true;
                Debug.Log("Activating MUSIC");
                ActiveMusics();
            }
            else
            {
                musicsEnabled = false;
                ActiveMusics(false);
            }
        }
        else
        {
            // With no stored key the in-memory default is saved instead, so a first launch keeps
            // music on, since musicsEnabled starts true.
            PlayerPrefs.SetInt("MusicEnabled", musicsEnabled ? 1 : 0);
        }
        if (PlayerPrefs.HasKey("EffectEnabled"))
        {
            // Toggles only when the stored value and the current flag disagree, e.g. stored 0
            // while effectEnabled is true; ToggleEffects then flips the flag, saves it again and
            // updates every registered sound.
            if ((PlayerPrefs.GetInt("EffectEnabled") > 0 && !effectEnabled) || (PlayerPrefs.GetInt("EffectEnabled") <= 0 && effectEnabled))
            {
                ToggleEffects();
            }
        }
        else
        {
            PlayerPrefs.SetInt("EffectEnabled", effectEnabled ? 1 : 0);
        }
    }
}
