/*
 * Plays frame-by-frame sprite animations. Animator advances through Frames by the time elapsed
 * since Restart while IsPlaying, then stops and clears the sprite after the last frame.
 * OpenHitAnimator drives one such Animator and loads its own two colours into it before each
 * restart.
 */
using UnityEngine;

/// <summary>A sprite animation on the highway (a fret flash, a flame, a glow), tinted normal or highlighted.</summary>
public class Animator : MonoBehaviour
{
    public SpriteRenderer Renderer;
    public Sprite[] Frames;
    public float FrameRate = 30f;
    public Color normalColor = Color.white;
    public Color highlightColor = Color.white;
    public bool IsPlaying { get; private set; }
    public int Frame { get; private set; }
    float elapsed;

    public void Play()
    {
        IsPlaying = true;
    }

    public void Restart()
    {
        Frame = 0;
        elapsed = 0f;
        // Shows frame 0 at once rather than at the next Update; with no frames, the current sprite
        // is kept.
        Renderer.sprite = Frames.Length > 0 ? Frames[0] : Renderer.sprite;
        Play();
    }

    public void RestartHighlighted(bool highlighted)
    {
        SetHighlight(highlighted);
        Restart();
    }

    public void SetHighlight(bool highlighted)
    {
        Renderer.color = highlighted ? highlightColor : normalColor;
    }

    public void StopIfPlaying()
    {
        if (IsPlaying) Stop();
    }

    public void Stop()
    {
        IsPlaying = false;
        Frame = 0;
        if (Frames.Length > 0) Renderer.sprite = null;
    }

    void Update()
    {
        if (!IsPlaying) return;
        elapsed += Time.deltaTime;
        // The frame comes from total elapsed time, not from a per-update count: at 30 frames a
        // second, 0.1 s gives frame 3, and a long hitch skips frames.
        Frame = (int)(elapsed * FrameRate);
        if (Frame >= Frames.Length)
        {
            Stop();
            return;
        }
        Renderer.sprite = Frames[Frame];
    }
}

/// <summary>The flash across the highway when an open note is hit.</summary>
public class OpenHitAnimator : MonoBehaviour
{
    public Animator Flash;
    public Color PrimaryColor;
    public Color SecondaryColor;

    public void RestartHighlighted(bool highlighted)
    {
        // Highlighted uses PrimaryColor and normal uses SecondaryColor. Both are copied on every
        // call, so changing them takes effect at the next restart.
        Flash.normalColor = SecondaryColor;
        Flash.highlightColor = PrimaryColor;
        Flash.RestartHighlighted(highlighted);
    }

    public void Stop() => Flash.Stop();

    public void ResetAnimation() => Flash.StopIfPlaying();
}
