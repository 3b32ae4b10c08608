/*
 * Draws chart notes for one player's track by reusing a fixed pool of note objects rather than
 * creating objects per frame. Start reads the player's profile, computes lane spacing, builds the
 * pool and optionally mirrors the lanes; subclasses supply lane mapping, colours and the per-frame
 * Update. A frame converts the window's Y edges into chart times with UpdateVisibleBounds, finds
 * the on-screen slice of a note list with GetVisibleRange, fills pool slots with RenderNotes and
 * deactivates leftover slots with HideUnusedNotes. Pool slots are filled from index zero upward,
 * and one running slot index can be passed through several RenderNotes calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using StrikeCore;

[RequireComponent (typeof(BasePlayer))]
public abstract class BaseNoteRenderer : MonoBehaviour, ITrackRenderer, IFretListener
{
    [SerializeField]
    protected BasePlayer basePlayer;

    protected GameManager gameManager;
    /// <summary>
    /// Reset sets this back to zero when it clears the note list.
    /// </summary>
    protected int noteCursor;

    /// <summary>
    /// Number of note objects CreateNotePool makes; RenderNotes stops drawing once this many slots
    /// are used in one pass.
    /// </summary>
    protected int NotePoolSize = 500;

    [HideInInspector]
    public float noteSpeed;

    public float windowEnd;

    public float windowStart;
    public float timeOffset;

    protected float timeScale;

    public float firstTrackHeight;
    public float secondTrackHeight;


    protected float DefaultNoteWidth = 0.25f;


    protected bool modChartActive;

    public GameObject noteTemplate;
    protected GameObject[] noteObjects;
    protected NoteDisplay[] noteRenderers;
    /// <summary>
    /// Lane positions run from firstNoteXPos in steps of laneSpacing, one step per lane index.
    /// </summary>
    [Header("Note Positions"), SerializeField] protected float laneCount;
    [SerializeField] protected float firstNoteXPos;

    protected float laneSpacing;

    /// <summary>
    /// Chart times at the window's two edges, written by UpdateVisibleBounds and read by
    /// GetVisibleRange.
    /// </summary>
    protected float visibleStart;
    protected float visibleEnd;
    protected float scrollOffset;

    public List<Note> notes;

    protected TrackFadeManager trackFader;
    NoteColorPalette colorPalette;

    public FadeChannel Notes => FadeChannel.Notes;

    /// <summary>
    /// Maps a fret value to the lane index that GetNotePosition and GetNoteWidth use.
    /// </summary>
    protected abstract int GetLane(ushort noteValue);
    protected abstract Color GetNoteColor(ushort noteValue);
    protected abstract void Update();

    public NoteColorPalette ColorPalette
    {
        get => colorPalette;
        set => colorPalette = value;
    }

    /// <summary>The colour of one fret's or pad's note, as the renderer of the instrument gives it.</summary>
    public Color NoteColor(ushort fret) => GetNoteColor(fret);

    protected virtual void Start ()
    {
        gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        trackFader = GetComponent<TrackFadeManager>();
        // Spreads the lanes evenly from firstNoteXPos to its mirror; firstNoteXPos -2 with 5 lanes
        // gives spacing 1 and lanes at -2, -1, 0, 1, 2.
        laneSpacing = (firstNoteXPos * -2) / (laneCount - 1);
        noteSpeed = (float)basePlayer.Input.Profile.noteSpeed.CurrentValue;
        CreateNotePool();

        // Mirroring must come after the spacing is computed, because it negates that value.
        if (basePlayer.Input.Profile.leftyFlip) MirrorLanes();
        // For example, windowEnd 10, timeOffset 1 and noteSpeed 3 give timeScale 3.
        timeScale = (windowEnd - timeOffset) / noteSpeed;
        scrollOffset = 0f;
        // Mod charts stay off when the GrimAce modifier is also present.
        modChartActive = GetComponent<BasePlayer>().Input.Profile.HasModChartModifier && 
            !GetComponent<BasePlayer>().Input.Profile.HasModifier(Modifier.GrimAce);

        trackFader.initNoteRenderer(this);
    }

    /// <summary>
    /// Replaces the window and speed and recomputes timeScale as Start does; visibleStart and
    /// visibleEnd change only on the next UpdateVisibleBounds.
    /// </summary>
    public void SetWindow(float start_, float end_, float offset_, float speed_)
    {
        this.windowEnd = end_;
        this.windowStart = start_;
        this.timeOffset = offset_;
        this.noteSpeed = speed_;
        this.timeScale = (windowEnd - timeOffset) / noteSpeed;
    }

    /// <summary>
    /// Negating both start and step reverses lane order, so lanes at -2, -1, 0, 1, 2 become 2, 1,
    /// 0, -1, -2.
    /// </summary>
    protected virtual void MirrorLanes ()
    {
        firstNoteXPos *= -1;
        laneSpacing *= -1;
    }

    protected virtual void CreateNotePool ()
    {
        noteObjects = new GameObject[NotePoolSize];
        // Both scale axes are the note-size option's percentage times a track height: the first
        // track for x and the second for y.
        float NoteRenderSize = GameOptions.noteSize.GetFloatPercent * firstTrackHeight;
        float NoteRenderSizeMulti = GameOptions.noteSize.GetFloatPercent * secondTrackHeight;
        Vector2 srSize = new Vector2(NoteRenderSize, NoteRenderSizeMulti);

        noteRenderers = new NoteDisplay[NotePoolSize];
        for (int i = 0; i < NotePoolSize; i++)
        {
            // Pool objects start inactive and parented under this renderer, so RenderNotes only
            // has to activate and place them.
            noteObjects[i] = Instantiate(noteTemplate, Vector3.zero, noteTemplate.transform.rotation);
            noteObjects[i].SetActive(false);
            noteObjects[i].transform.parent = transform;
            noteObjects[i].transform.localScale = srSize;
            noteRenderers[i] = noteObjects[i].GetComponent<NoteDisplay>();
            noteRenderers[i].ColorPalette = ColorPalette;
            // In upside-down mode each pooled note has a one-in-two chance of a flipped y scale.
            if(BaseMenu.upsideDown && UnityEngine.Random.Range(0, 2) == 1)
            {
                noteObjects[i].transform.localScale = new Vector2 (NoteRenderSize, -NoteRenderSizeMulti);
            }
            // Recorded after the possible flip, so the stored scale includes it.
            noteRenderers[i].initialLocalScale = noteObjects[i].transform.localScale;
        }
    }

    /// <summary>
    /// With notes null, GetVisibleRange returns (-1, -1) and RenderNotes draws nothing.
    /// </summary>
    public virtual void Reset()
    {
        noteCursor = 0;
        notes = null;
    }

    /// <summary>
    /// Scans forward from indexOfTop and returns the first and last indices whose span overlaps
    /// visibleStart..visibleEnd, or -1 for both. indexOfTop moves past leading notes that have
    /// ended, so later frames skip them; the early break assumes ascending Time. Example: window 10
    /// to 12 and notes at 5 (duration 1), 9 (duration 2), 11 and 13 give (1, 2), with indexOfTop
    /// left at 1.
    /// </summary>
    protected (int IndexOfTop, int IndexOfBottom) GetVisibleRange<T>(List<T> notes, ref int indexOfTop) where T : ChartObject
    {
        if(notes == null)
        {
            return (-1, -1);
        }

        var indexOfTopInScreen = -1;
        var indexOfBottomInScreen = -1;

        for(int i = indexOfTop; i < notes.Count; i++)
        {
            
            var n = notes[i];
            
            // If past the bottom of the screen, break
            if(n.Time > visibleEnd)
            {
                break;
            }
            // If past the top of the screen, increase next indexOfTop
            if(n.Time + n.Duration < visibleStart)
            {
                // Only an unbroken run of ended notes at the top is skipped; an ended note that
                // follows a visible one leaves indexOfTop unchanged.
                if(i == indexOfTop) indexOfTop++;
            }
            else
            {
                if(indexOfTopInScreen == -1) indexOfTopInScreen = i;
                indexOfBottomInScreen = i;
            }
        }

        return (indexOfTopInScreen, indexOfBottomInScreen);
    }

    /// <summary>
    /// Draws notes start..end into pool slots beginning at iterator and returns the next free slot,
    /// so calls can be chained over several lists; each set bit of a note's mask takes its own
    /// slot.
    /// </summary>
    protected int RenderNotes<T> (List<T> notes, GameObject[] stuff, SpriteRenderer[] sprites, int start, int end, int iterator = 0) where T : ChartObject
    {
        if(notes == null)
        {
            return 0;
        }

        var poolSize = stuff.Length;

        for (int i = start; i <= end && i < notes.Count; i++)
        {
            if (iterator >= poolSize)
            {
                break;
            }

            T n = notes[i];
            foreach (var fret in ColorConverter.GetFretBits(n.NoteMask))
            {
                if (iterator >= poolSize)
                {
                    break;
                }

                ushort channel = (ushort)fret;
                int fixedChannel = GetLane(channel);

                stuff[iterator].SetActive(true);
                var sprite = sprites[iterator];
                Vector2 tempSize = sprite.size;
                tempSize.x = GetNoteWidth(fixedChannel);
                // Sustain length in world units plus a fixed 0.25 head, so duration 2 at speed 3
                // gives 6.25.
                tempSize.y = n.Duration * noteSpeed + 0.25f;
                sprite.size = tempSize;
                Color col = GetNoteColor(channel);
                // Notes drawn here use 0.75 alpha whatever alpha the palette colour has.
                col.a = 0.75f;
                sprite.color = col;
                float targetY = ColorConverter.CalcNoteYPosition(n.Time, gameManager.TimeInGreenNotes, timeOffset, noteSpeed);
                stuff[iterator].transform.localPosition = GetNotePosition(fixedChannel, targetY);
                iterator++;
            }
        }

        return iterator;
    }

    /// <summary>
    /// Chart time scrolls along local z, and x is the lane's position.
    /// </summary>
    protected virtual Vector3 GetNotePosition(int channelNumber, float targetY)
    {
        return new Vector3(firstNoteXPos + (laneSpacing * channelNumber), 0, targetY);
    }

    protected virtual float GetNoteWidth(int channelNumber)
    {
        return DefaultNoteWidth;
    }

    /// <summary>
    /// Converts the window's Y edges into chart times at the current song time; GetVisibleRange
    /// relies on these being current.
    /// </summary>
    protected void UpdateVisibleBounds()
    {
        visibleStart = ColorConverter.CalcTimeAtYPosition(windowStart, gameManager.TimeInGreenNotes, timeOffset, noteSpeed);
        visibleEnd = ColorConverter.CalcTimeAtYPosition(windowEnd, gameManager.TimeInGreenNotes, timeOffset, noteSpeed);
    }

    /// <summary>
    /// Deactivates slots from iterator upward and stops at the first slot already inactive, which
    /// relies on active slots forming one run from zero, as RenderNotes fills them.
    /// </summary>
    public static void HideUnusedNotes(GameObject[] stuff, int iterator)
    {
        for (int i = iterator; i < stuff.Length; i++)
        {
            GameObject note = stuff[i];
            if (!note.activeSelf)
                break;
            else
                note.SetActive(false);
        }
    }
}

public class NoteEvent : ChartObject
{
    public const ushort DefaultNoteMask = 0x8000;

    float time;
    float duration;
    uint flags;
    int lane;

    /// <summary>
    /// The mask is the constant DefaultNoteMask for every lane, so the lane is held only in Lane.
    /// </summary>
    public ushort NoteMask => DefaultNoteMask;

    public float Time { get => time; set => time = value; }
    public float Duration { get => duration; set => duration = value; }
    public int Lane { get => lane; set => lane = value; }
    public uint Flags { get => flags; set => flags = value; }
}
