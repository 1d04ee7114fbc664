/*
 * Turns the reverb and low-pass filters on or off together for every object in sounds.
 */
using UnityEngine;

public class AudioDecorEffectHandler : MonoBehaviour {
    public GameObject[] sounds;


    public void EnableEffects()
    {
        // Each entry needs both an AudioReverbFilter and an AudioLowPassFilter; if either is
        // missing, GetComponent returns null and the assignment throws.
        for (int i = 0; i < sounds.Length; i++)
        {
            sounds[i].GetComponent<AudioReverbFilter>().enabled= true;
            sounds[i].GetComponent<AudioLowPassFilter>().enabled = true;
            
        }
    }

    public void DisableEffects()
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            sounds[i].GetComponent<AudioReverbFilter>().enabled = false;
            sounds[i].GetComponent<AudioLowPassFilter>().enabled = false;
            
        }
    }
}
