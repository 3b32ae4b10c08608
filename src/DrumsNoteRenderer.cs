using System.Collections.Generic;
using UnityEngine;

/// <summary>The drum notes on the highway, drawn by the base renderer's RenderNotes: each pad of a note not yet hit is a bar
/// in its lane (red, yellow, blue, green) in the palette's tom or cymbal colour; a kick spans the highway in the kick colour.</summary>
public class DrumsNoteRenderer : BaseNoteRenderer
{
    private SpriteRenderer[] noteSprites;
    private readonly List<Note> shownNotes = new List<Note>();

    protected override void CreateNotePool()
    {
        base.CreateNotePool();
        noteSprites = new SpriteRenderer[noteObjects.Length];
        for (int i = 0; i < noteObjects.Length; i++)
        {
            noteSprites[i] = noteObjects[i].GetComponent<SpriteRenderer>();
        }
    }

    protected override int GetLane(ushort pad)
    {
        // Pad 1 is lane 0; toms 2, 4, 8 and cymbals 16, 32, 64 share lanes 1 to 3. Kicks and any
        // combined mask give -1.
        switch (pad)
        {
            case 1:
                return 0;
            case 2:
            case 16:
                return 1;
            case 4:
            case 32:
                return 2;
            case 8:
            case 64:
                return 3;
            default:
                return -1;
        }
    }

    protected override Color GetNoteColor(ushort pad)
    {
        int lane = GetLane(pad);
        if (lane < 0)
        {
            return ColorPalette.DrumNoteKick;
        }
        // With a valid lane, pad >= 16 can only be 16, 32 or 64, so it picks the cymbal colours.
        return pad >= 16 ? ColorPalette.DrumNoteCymColors[lane] : ColorPalette.DrumNoteTomColors[lane];
    }

    protected override Vector3 GetNotePosition(int lane, float targetY)
    {
        // A lane of -1 is a kick, centred at x = 0.
        return lane < 0 ? new Vector3(0f, 0f, targetY) : base.GetNotePosition(lane, targetY);
    }

    protected override float GetNoteWidth(int lane)
    {
        // A kick spans from the first lane to its mirror: twice |firstNoteXPos| plus one note
        // width.
        return lane < 0 ? Mathf.Abs(firstNoteXPos * 2f) + DefaultNoteWidth : DefaultNoteWidth;
    }

    protected override void Update()
    {
        if (basePlayer.Notes == null)
        {
            return;
        }
        UpdateVisibleBounds();
        var (top, bottom) = GetVisibleRange(basePlayer.Notes, ref noteCursor);
        shownNotes.Clear();
        // A negative top ends the loop at once. Notes already hit are left out, so they vanish
        // from the highway.
        for (int i = top; i >= 0 && i <= bottom; i++)
        {
            if (!basePlayer.Notes[i].WasHit)
            {
                shownNotes.Add(basePlayer.Notes[i]);
            }
        }
        HideUnusedNotes(noteObjects, RenderNotes(shownNotes, noteObjects, noteSprites, 0, shownNotes.Count - 1));
    }
}
