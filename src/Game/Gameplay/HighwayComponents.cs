using System;
using UnityEngine;

public interface IFretListener
{
    NoteColorPalette ColorPalette { get; set; }
}

public interface ITrackRenderer
{
}

public enum FadeChannel
{
    Notes
}

public enum SidebarMode
{
    Normal,
    PrecisionMode,
    DrunkMode
}

/// <summary>Colours the sides of the highway by the play mode.</summary>
public class TrackSidebarColoring : MonoBehaviour
{
    public SpriteRenderer Sidebar;
    public Color NormalColor = Color.white;
    public Color PrecisionColor = new Color(1f, 0.5f, 0f);
    public Color DrunkColor = new Color(0.6f, 0f, 1f);
    public void SetMode(SidebarMode mode)
    {
        // Any mode other than the two named ones falls back to NormalColor.
        Sidebar.color = mode == SidebarMode.PrecisionMode ? PrecisionColor : mode == SidebarMode.DrunkMode ? DrunkColor : NormalColor;
    }
}

/// <summary>Fades the notes of a track in and out along the highway.</summary>
public class TrackFadeManager : MonoBehaviour
{
    public void initNoteRenderer(ITrackRenderer renderer)
    {
    }
}

/// <summary>Scrolls the highway texture with the song.</summary>
public class HighwayScroll : MonoBehaviour
{
}

/// <summary>Shakes the camera when a combo breaks or a kick lands.</summary>
public class CameraShake : MonoBehaviour
{
    public Vector3 ShakeOffset = new Vector3(0f, 0.05f, 0f);
    Vector3 restPosition;
    Vector3 offset;
    float duration;
    float remaining;

    void Start()
    {
        // Captured once, so every shake is measured from where the camera sat at Start.
        restPosition = transform.localPosition;
    }

    public void Shake(Vector3 amount, float seconds)
    {
        offset = amount;
        duration = remaining = seconds;
    }

    void Update()
    {
        // A shake of zero or negative seconds does nothing, since this returns before duration is
        // ever divided by.
        if (remaining <= 0f) return;
        remaining -= Time.deltaTime;
        // Once remaining passes zero, strength is 0, so the last frame puts the camera back
        // exactly at rest.
        float strength = remaining > 0f ? remaining / duration : 0f;
        // The sign flips every frame, so the camera jitters on both sides of its rest position
        // while the size shrinks linearly. For example, with a 0.2 s shake and 0.1 s left, it
        // moves by half the offset.
        transform.localPosition = restPosition + offset * (strength * (Time.frameCount % 2 == 0 ? 1f : -1f));
    }
}

/// <summary>The beat lines on the highway.</summary>
public class BeatRenderer : MonoBehaviour
{
    public void Reset()
    {
    }
}
