/*
 * Starts the assigned particle system when a tween callback plays forward.
 */
using UnityEngine;
public class ParticleStarter : MonoBehaviour
{
    public ParticleSystem system;
    
    public void StartParticleSystem(UITweener caller){
        // Reverse tween playback leaves the particles untouched.
        if (caller.direction == AnimationOrTween.Direction.Forward)
            system.Play();
    }
}
