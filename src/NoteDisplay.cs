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
    public NoteColorPalette ColorPalette;
    [HideInInspector]
    public Vector3 initialLocalScale;
    [HideInInspector]
    public bool altTaps;
    /// <summary>A six-fret note head, coloured as its renderer colours a black or a white fret.</summary>
    public bool SixFret;
    BaseNoteRenderer track;

    public void SetPositions(Vector3 position, int lane, Note note, bool starPowerActive, bool leftyFlip)
    {
        transform.localPosition = position;
        // Only a mask exactly equal to Open is drawn as open. Open combined with any other fret
        // takes the lane's sprite and colour.
        bool open = note.FretMask == (ushort)Note.FretFlags.Open;
        if (open)
            Head.sprite = OpenSprite;
        else if (note.IsTap)
            Head.sprite = altTaps ? AltTapSprite : TapSprite;
        else
            Head.sprite = note.IsHopo() ? HopoSprite : StrumSprite;
        // The first match wins. Active star power beats a star power phrase, and both beat fret
        // colours. The renderer is fetched from the parent once and then cached.
        if (starPowerActive)
            Head.color = ColorPalette.GuitarNoteSpActive;
        else if (note.IsStarPower)
            Head.color = ColorPalette.GuitarNoteSpPhrase;
        else if (SixFret)
            Head.color = (track ?? (track = transform.parent.GetComponent<BaseNoteRenderer>())).NoteColor(SixFretFlag(lane, note.FretMask, leftyFlip));
        else
            Head.color = ColorPalette.GuitarNoteColors[open ? 5 : lane % 5];
    }

    /// <summary>The black or white fret of a six-fret note in a lane. The lefty flip swapped the rows of the chart's notes
    /// (GHLPlayer.LoadChart), so they are swapped back: a black note stays black.</summary>
    static ushort SixFretFlag(int lane, ushort mask, bool leftyFlip)
    {
        // 9 sets bits 0 and 3, so shifting it by the lane keeps that lane's black and white fret:
        // lane 1 keeps 0x12, which is B2 and W2. Only lanes 0 to 2 select such a pair.
        ushort fret = (ushort)(mask & (9 << lane));
        // Moves each row by three bits: B1 (1) becomes W1 (8), and W3 (0x20) becomes B3 (4).
        return leftyFlip ? (ushort)((fret & 7) << 3 | (fret & 56) >> 3) : fret;
    }
}
