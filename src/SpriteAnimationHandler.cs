/*
 * Drives a UI2DSpriteAnimation through a list of key-frame steps, each with its own sprites and
 * frame rate and flags for reversed, ping-pong or counted playback. PlayAnim stops any running
 * pass, loads the first step and starts a coroutine that waits frameDelay frames and then walks
 * the steps in order. The coroutine reads the animation's mIndex to count sprite changes and to
 * flip the sign of the frame rate for ping-pong.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

//This Class handle UI2DsPriteAnimations and Animation Key Frames Data

public class SpriteAnimationHandler : MonoBehaviour
{
    //AnimationVars
    private UI2DSpriteAnimation spriteAnim;
    public AnimationKeyFrame[] keyFrames;
    public int frameDelay;
    private int currentStep;
    private int currentFrame;
    private Sprite currentSprite;

    private IEnumerator myCoroutine;

    public void PlayAnim()
    {
        // Stopping first keeps two coroutines from writing to the same animation.
        StopAnim();
        myCoroutine = PlayAnimation();
        spriteAnim = GetComponent<UI2DSpriteAnimation>();
        currentStep = 0;
        spriteAnim.frames = keyFrames[currentStep].sprites;
        spriteAnim.framesPerSecond = keyFrames[currentStep].FPS;
        StartCoroutine(myCoroutine);
    }

    public void StopAnim()
    {
        if (myCoroutine != null)
            StopCoroutine(myCoroutine);

        myCoroutine = null;
    }

    //Started after temp delay.
    IEnumerator PlayAnimation()
    {
        currentFrame = 0;
        float time = Time.time;
        //Delay before anim start
        if (frameDelay > 0)
        {
            // frameDelay counts rendered frames, not seconds; e.g. 3 waits through three
            // end-of-frame yields.
            while (currentFrame < frameDelay)
            {
                currentFrame++;
                yield return new WaitForEndOfFrame();
            }
        }

        if (keyFrames.Length > 0)
        {
            currentStep = 0;
            while (currentStep < keyFrames.Length)
            {
                if (keyFrames[currentStep].playReverse)
                {
                    // A reversed copy is played, so the shared array keeps its order for the next
                    // pass.
                    spriteAnim.frames = keyFrames[currentStep].sprites.Reverse().ToArray();
                }
                else
                {
                    spriteAnim.frames = keyFrames[currentStep].sprites;
                }
                spriteAnim.framesPerSecond = keyFrames[currentStep].FPS;
                spriteAnim.mIndex = 0;
                // Records the starting sprite so that later comparisons can detect when the
                // animation advances.
                currentSprite = spriteAnim.frames[spriteAnim.mIndex];
                spriteAnim.enabled = true;
                currentFrame = 0;
                spriteAnim.mIndex = 0;

                // The loop condition never changes inside the loop, so a ping-pong step runs until
                // StopAnim is called and later steps are not reached.
                while (keyFrames[currentStep].pingPong)
                {
                    if (spriteAnim.frames[spriteAnim.mIndex] != currentSprite)
                    {
                        currentSprite = spriteAnim.frames[spriteAnim.mIndex];
                        // Reaching the last sprite while running forward makes the frame rate
                        // negative, and reaching index 0 while it is negative makes it positive
                        // again, so playback bounces between the two ends.
                        if (spriteAnim.mIndex == spriteAnim.frames.Length - 1 && spriteAnim.framesPerSecond > 0)
                        {
                            spriteAnim.framesPerSecond *= -1;
                        }

                        if (spriteAnim.mIndex == 0 && spriteAnim.framesPerSecond < 0)
                        {
                            spriteAnim.framesPerSecond *= -1;
                        }
                    }

                    yield return new WaitForEndOfFrame();
                }
                currentFrame = 0;
                // duration counts sprite changes, not frames: currentFrame grows only when the
                // sprite shown differs from the last one seen. A duration of 0 or less moves
                // straight to the next step.
                if (keyFrames[currentStep].duration > 0)
                {

                    while (currentFrame < keyFrames[currentStep].duration)
                    {
                        // e.g. with 4 sprites, once 3 changes have been counted, mIndex is forced
                        // back to 0 so the count continues from the first sprite.
                        if (currentFrame == spriteAnim.frames.Length - 1)
                        {
                            spriteAnim.mIndex = 0;
                        }

                        yield return new WaitForEndOfFrame();
                        if (spriteAnim.frames[spriteAnim.mIndex] != currentSprite)
                        {
                            currentFrame++;
                            currentSprite = spriteAnim.frames[spriteAnim.mIndex];
                        }
                    }
                }
                // The coroutine ends after the last step, and the animation component stays
                // enabled on that step's frames.
                currentStep++;
            }
        }
    }
}
