using UnityEngine;

/// <summary>
/// One step of a SpriteAnimationHandler: its sprites, speed, and how long or how it loops.
/// </summary>
[System.Serializable]
public class AnimationKeyFrame
{
    public Sprite[] sprites;
    public int FPS;
    public bool playReverse;
    public bool pingPong;
    public int duration;
}
