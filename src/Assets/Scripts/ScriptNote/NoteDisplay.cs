using UnityEngine;

/// <summary>One pooled note head on the highway.</summary>
public class NoteDisplay : MonoBehaviour
{
    public SpriteRenderer Head;
    public Sprite StrumSprite;
    public Sprite HopoSprite;
    public Sprite TapSprite;
    public Sprite AltTapSprite;
    public Sprite OpenSprite;
    [HideInInspector]
    public NoteColorPalette SharedMask;
    [HideInInspector]
    public Vector3 initialLocalScale;
    [HideInInspector]
    public bool altTaps;

    public void SetPositions(Vector3 position, int lane, Note note, bool starPowerActive, bool leftyFlip)
    {
        transform.localPosition = position;
        bool open = note.FretMask == 64;
        if (open)
            Head.sprite = OpenSprite;
        else if (note.IsTap)
            Head.sprite = altTaps ? AltTapSprite : TapSprite;
        else
            Head.sprite = note.IsHopo() ? HopoSprite : StrumSprite;
        if (starPowerActive)
            Head.color = SharedMask.GuitarNoteSpActive;
        else if (note.IsStarPower)
            Head.color = SharedMask.GuitarNoteSpPhrase;
        else
            Head.color = SharedMask.GuitarNoteColors[open ? 5 : lane % 5];
    }
}
