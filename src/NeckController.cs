/*
 * Drives the per-lane visuals of a five-lane note highway: fret animators, note heads, glows,
 * flashes, shadows, sprites and two particle systems per lane. Note events arrive through three
 * handlers that share one shape: an open-mask note plays the open-hit effect and taps every idle
 * fret, and any other mask is walked lane by lane with a ColorConverter cursor. Sustain-end and
 * reset methods stop the per-lane effects, the mirror methods reorder the lane arrays and swap
 * fret transforms, and the coroutines tap frets one after another. Awake may disable particle
 * emission, and Start must run before note handling because it builds the particle gradients and
 * sets the static effects flag that all instances share.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class NeckController : BaseNeckController
{
    /// <summary>
    /// Indexed by lane like FretAnimators; every loop here indexes these with the same lane number,
    /// so each needs at least as many entries as there are lanes used (five in the fixed loops).
    /// </summary>
    public Animator[] GlowAnimators;
    public Animator[] FlashAnimators;
    public Animator[] ShadowAnimators;
    /// <summary>
    /// Plays the effect for open-mask notes; it is stopped or reset whenever sustains are cleared.
    /// </summary>
    [SerializeField] private OpenHitAnimator openHitAnimator;
    [SerializeField] private ParticleSystem[] noteParticles;
    [SerializeField] private ParticleSystem[] sustainParticles;
    
    /// <summary>
    /// Last fret bitmask given to ApplyUpperFrets or SetLaneMask; a repeated mask is ignored.
    /// </summary>
    private ushort lastFretMask = 0;
    /// <summary>
    /// Set by HideAllNotes and cleared by ShowLanes; while set, open notes still tap frets but the
    /// open-hit effect is skipped.
    /// </summary>
    private bool openHitSuppressed;

    /// <summary>
    /// Built once in Start from NoteColors; until then they hold default gradients, so particle
    /// colors applied earlier would not use the configured colors.
    /// </summary>
    private ParticleSystem.MinMaxGradient highlightParticleGradient;
    private ParticleSystem.MinMaxGradient normalParticleGradient;
    
    public override void OnNoteStateChanged(Note note, bool animateSprites, bool highlighted)
    {
        // A note counts as a sustain only when its tick length exceeds this handler's own
        // threshold, which differs from the other two handlers.
        bool isSustain = ( note.TickLength > 1442f );
        if (note.FretMask == (ushort)Note.FretFlags.Open)
        {
            if (effectsEnabled && !openHitSuppressed)
            openHitAnimator.RestartHighlighted(isSustain);
            if (animateSprites)
            {
                this.SpriteAnimators[1].Restart();
                this.ShadowAnimators[3].Restart();
            }
                
            // Only frets neither held nor sustaining are tapped, so an open note does not cut off
            // a lane the player is holding.
            for (int i = 0; i < 5; ++i)
            {
                if (!this.FretAnimators[i].IsHeld && !this.FretAnimators[i].IsSustaining)
                {
                    this.FretAnimators[i].Hit(true, false);
                }
            }
            return;
        }

        // The cursor yields the index of each lane whose bit is set in the mask; a mask with no
        // bits set runs the loop zero times.
        ColorConverter.NoteCursor cursor = ColorConverter.FromMask(note.FretMask).GetCursor();
        while (cursor.MoveNext())
        {
            int lane = cursor.Index;
            this.FretAnimators[lane].Hit(isSustain, true);
            if (effectsEnabled)
            {
                this.HeadAnimators[lane].RestartHighlighted(highlighted);
                if (isSustain)
                {
                    // The particle color is set before Play so the burst uses the highlighted or
                    // normal gradient picked for this note.
                    ApplyParticleColor(this.sustainParticles[lane].main, highlighted);
                    // The GameObject is switched off and back on before Play, so the sustain
                    // particles are played from a freshly activated object.
                    this.sustainParticles[lane].gameObject.SetActive(false);
                    this.sustainParticles[lane].gameObject.SetActive(true);
                    this.sustainParticles[lane].Play();
                    this.GlowAnimators[lane].RestartHighlighted(highlighted);

                    this.FlashAnimators[lane].Restart();
                }
                else
                {
                    ApplyParticleColor(this.noteParticles[lane].main, highlighted);
                    this.noteParticles[lane].Play();
                }
            }
            if (animateSprites)
            {
                this.SpriteAnimators[lane].Play();
                this.ShadowAnimators[lane].Restart();
                // Both particle systems of the lane are recolored here even when effects are
                // disabled, so later plays use the current highlight state.
                ApplyParticleColor(this.sustainParticles[lane].main, highlighted);

                ApplyParticleColor(this.noteParticles[lane].main, highlighted);
            }
        }
    }

    public override void MirrorLowLanes()
    {
        // Reversing each lane-indexed array makes index 0 refer to what was the last lane, so
        // callers keep using the same lane numbers after the flip.
        Array.Reverse(this.GlowAnimators);
        Array.Reverse(this.FlashAnimators);
        Array.Reverse(this.SpriteAnimators);
        Array.Reverse(this.ShadowAnimators);
        Array.Reverse(this.HeadAnimators);
        Array.Reverse(this.noteParticles);
        Array.Reverse(this.sustainParticles);

        // With five frets, i = 0 swaps lanes 0 and 4, i = 1 swaps 1 and 3, and i = 2 pairs lane 2
        // with itself: its position is rewritten unchanged and its x scale is negated once, since
        // both writes use values read before either write.
        for (int i = 0; i < 3; i++)
        {
            Vector3 localPosition = this.FretAnimators[i].transform.localPosition;
            Vector3 otherPosition = this.FretAnimators[4 - i].transform.localPosition;
            Vector3 localScale = this.FretAnimators[i].transform.localScale;
            Vector3 otherScale = this.FretAnimators[4 - i].transform.localScale;
            this.FretAnimators[i].transform.localPosition = otherPosition;
            // The x scale is negated so the swapped fret is mirrored horizontally; the z scale is
            // set to a fixed value rather than copied.
            this.FretAnimators[i].transform.localScale = new Vector3( - otherScale.x, otherScale.y, 1906f);
            this.FretAnimators[4 - i].transform.localPosition = localPosition;
            this.FretAnimators[4 - i].transform.localScale = new Vector3( - localScale.x, localScale.y, 947f);
        }
    }

    /// <summary>
    /// ParticleSystem.MainModule is a struct, but its property setters write through to the owning
    /// particle system, so the copy passed in still changes that system.
    /// </summary>
    private void ApplyParticleColor(ParticleSystem.MainModule main, bool highlighted)
    {
        if (highlighted)
        {
            main.startColor = highlightParticleGradient;
            return;
        }

        main.startColor = normalParticleGradient;
    }

    public override void MirrorHighLanes()
    {
        Array.Reverse(this.GlowAnimators);
        Array.Reverse(this.FlashAnimators);
        Array.Reverse(this.SpriteAnimators);
        Array.Reverse(this.ShadowAnimators);
        Array.Reverse(this.HeadAnimators);
        Array.Reverse(this.noteParticles);
        Array.Reverse(this.sustainParticles);

        for (int i = 0; i < 3; i++)
        {
            Vector3 localPosition = this.FretAnimators[i].transform.localPosition;
            Vector3 otherPosition = this.FretAnimators[4 - i].transform.localPosition;
            Vector3 localScale = this.FretAnimators[i].transform.localScale;
            Vector3 otherScale = this.FretAnimators[4 - i].transform.localScale;
            this.FretAnimators[i].transform.localPosition = otherPosition;
            this.FretAnimators[i].transform.localScale = new Vector3( - otherScale.x, otherScale.y, 1551f);
            this.FretAnimators[4 - i].transform.localPosition = localPosition;
            this.FretAnimators[4 - i].transform.localScale = new Vector3( - localScale.x, localScale.y, 279f);
        }
    }

    /// <summary>
    /// Stops every sustain effect and the open-hit animation across all five lanes at once.
    /// </summary>
    public override void ClearPendingNotes()
    {
        openHitAnimator.Stop();
        for (int i = 0; i < 5; i++)
        {
            this.FretAnimators[i].IsSustaining = false;
            this.sustainParticles[i].Stop();
            this.GlowAnimators[i].Stop();
            this.FlashAnimators[i].Stop();
        }
    }

    /// <summary>
    /// Taps each fret in turn with 0.1 s between taps; with five frets the routine lasts about 0.5
    /// s.
    /// </summary>
    protected override IEnumerator BlinkLanesRoutine()
    {
        for (int i = 0; i < this.FretAnimators.Length; i++)
        {
            this.FretAnimators[i].Hit(false, false);
            yield return new WaitForSeconds(0.1f);
        }
        yield break;
    }

    /// <summary>
    /// An open mask stops only the open-hit effect; any other mask stops sustaining, sustain
    /// particles, glow and flash for each lane whose bit is set.
    /// </summary>
    public override void OnSustainChanged(ushort mask)
    {
        if (mask == (ushort)Note.FretFlags.Open)
        {
            openHitAnimator.Stop();
            return;
        }
        ColorConverter.NoteCursor cursor = ColorConverter.FromMask(mask).GetCursor();
        while (cursor.MoveNext())
        {
            int lane = cursor.Index;
            this.FretAnimators[lane].IsSustaining = false;
            this.sustainParticles[lane].Stop();
            this.GlowAnimators[lane].Stop();
            this.FlashAnimators[lane].Stop();
        }
    }
    /// <summary>
    /// Static, so it is shared by every instance; whichever instance runs Start last decides it for
    /// all. It starts out true, so effects play until Start has run.
    /// </summary>
    private static bool effectsEnabled = true;
    private void Start()
    {
        // Colors are pushed into the animators here rather than in the inspector so they follow
        // NoteColors.
        openHitAnimator.PrimaryColor = NoteColors.HighlightColor;
        openHitAnimator.SecondaryColor = NoteColors.OpenHitColor;
        foreach (Animator animator in this.HeadAnimators)
        {
            animator.normalColor = NoteColors.HeadColor;
            animator.highlightColor = NoteColors.HighlightColor;
        }
        foreach (Animator animator in this.GlowAnimators)
        {
            animator.normalColor = NoteColors.GlowColor;
            animator.highlightColor = NoteColors.GlowHighlightColor;
        }
        foreach (Animator animator in this.ShadowAnimators)
        {
            animator.normalColor = NoteColors.ShadowColor;
        }
        this.highlightParticleGradient = new ParticleSystem.MinMaxGradient(NoteColors.ParticleHighlightColor);
        this.normalParticleGradient = new ParticleSystem.MinMaxGradient(NoteColors.ParticleColor);
        // Both particle sets start with the normal gradient, so particles that are never recolored
        // by a note show the normal color.
        foreach (ParticleSystem particleSystem in this.noteParticles)
        {
            ParticleSystem.MainModule main = particleSystem.main;
            main.startColor = this.normalParticleGradient;
        }
        foreach (ParticleSystem particleSystem in this.sustainParticles)
        {
            ParticleSystem.MainModule main = particleSystem.main;
            main.startColor = this.normalParticleGradient;
        }
        effectsEnabled = ( GameOptions.ShowHitEffects );
    }

    public override void HandleNoteEvent(Note note, bool animateSprites, bool highlighted)
    {
        // Here any positive tick length makes the note a sustain, unlike the fixed thresholds in
        // the other two note handlers.
        bool isSustain = ( note.TickLength > 0f );
        if (note.FretMask == (ushort)Note.FretFlags.Open)
        {
            if (effectsEnabled && !openHitSuppressed)
            openHitAnimator.RestartHighlighted(isSustain);
            if (animateSprites)
            {
                this.SpriteAnimators[2].Restart();
                this.ShadowAnimators[2].Restart();
            }
                
            for (int i = 0; i < 5; i++)
            {
                if (!this.FretAnimators[i].IsHeld && !this.FretAnimators[i].IsSustaining)
                {
                    this.FretAnimators[i].Hit(false, true);
                }
            }
            return;
        }
        ColorConverter.NoteCursor cursor = ColorConverter.FromMask(note.FretMask).GetCursor();
        while (cursor.MoveNext())
        {
            int lane = cursor.Index;
            this.FretAnimators[lane].Hit(isSustain, false);
            if (effectsEnabled)
            {
                this.HeadAnimators[lane].RestartHighlighted(highlighted);
                if (isSustain)
                {
                    ApplyParticleColor(this.sustainParticles[lane].main, highlighted);
                    this.sustainParticles[lane].gameObject.SetActive(false);
                    this.sustainParticles[lane].gameObject.SetActive(true);
                    this.sustainParticles[lane].Play();
                    this.GlowAnimators[lane].RestartHighlighted(highlighted);

                    this.FlashAnimators[lane].Restart();
                }
                else
                {
                    ApplyParticleColor(this.noteParticles[lane].main, highlighted);
                    this.noteParticles[lane].Play();
                }
            }
            if (animateSprites)
            {
                this.SpriteAnimators[lane].Restart();
                this.ShadowAnimators[lane].Restart();

                ApplyParticleColor(this.sustainParticles[lane].main, highlighted);

                ApplyParticleColor(this.noteParticles[lane].main, highlighted);
            }
        }
    }

    /// <summary>
    /// Emission is turned off only when GlobalVariables.Instance exists and particles are disabled;
    /// Play is still called on note hits later, but with emission off it emits nothing.
    /// </summary>
    private void Awake()
    {
        if (GlobalVariables.Instance != null)
        {
            if (!GameOptions.ParticlesEnabled)
            {
                
                foreach (var particle in noteParticles)
                {
                    var emission = particle.emission;
                    emission.enabled = false;
                }
                foreach (var particle in sustainParticles)
                {
                    var emission = particle.emission;
                    emission.enabled = false;
                }
            }
        }

    }
    /// <summary>
    /// Bit i of the mask maps to lane i and bits above 4 are ignored. Example: mask 5 (binary
    /// 00101) presses lanes 0 and 2 and releases lanes 1, 3 and 4 only if they are currently held.
    /// </summary>
    public override void ApplyUpperFrets(ushort fretMask)
    {

        // Comparing against the stored mask skips redundant Press and Release calls when the input
        // has not changed.
        if (fretMask == this.lastFretMask) return;
        for (int i = 0; i < 5; i++)
        {

            int bit = 1 << i;
            if ( (fretMask & bit) != 0)
            {
                this.FretAnimators[i].Press();
            }
            else if (this.FretAnimators[i].IsHeld)
            {
                this.FretAnimators[i].Release();
            }
        }
        this.lastFretMask = fretMask;
    }

    /// <summary>
    /// Flash and shadow objects stay hidden here while the other lane objects are shown, and the
    /// open-hit suppression set by HideAllNotes is lifted.
    /// </summary>
    public override void ShowLanes()
    {
        for (int i = 0; i < this.FretAnimators.Length; i++)
        {
            this.FretAnimators[i].gameObject.SetActive(true);
            this.GlowAnimators[i].gameObject.SetActive(true);
            this.FlashAnimators[i].gameObject.SetActive(false);
            this.ShadowAnimators[i].gameObject.SetActive(false);

            this.noteParticles[i].gameObject.SetActive(true);
            this.sustainParticles[i].gameObject.SetActive(true);

            this.openHitSuppressed = false;
            this.HeadAnimators[i].gameObject.SetActive(true);
            this.SpriteAnimators[i].gameObject.SetActive(true);
        }
    }

    public override void OnSpecialNoteStateChanged(Note note, bool animateSprites, bool highlighted)
    {
        bool isSustain = ( note.TickLength > 1287f );
        if (note.FretMask == (ushort)Note.FretFlags.Open)
        {
            // The open-hit effect is skipped while effects are disabled or lanes are hidden.
            if (effectsEnabled && !openHitSuppressed)
            this.openHitAnimator.RestartHighlighted(isSustain);
            if (animateSprites)
            {
                this.SpriteAnimators[2].Restart();
                this.ShadowAnimators[2].Play();
            }
                
            for (int i = 0; i < 5; i++)
            {
                if (!this.FretAnimators[i].IsHeld && !this.FretAnimators[i].IsSustaining)
                {
                    // Unlike the other handlers, idle frets are tapped with both flags true.
                    this.FretAnimators[i].Hit(true, true);
                }
            }
            return;
        }
        ColorConverter.NoteCursor cursor = ColorConverter.FromMask(note.FretMask).GetCursor();
        while (cursor.MoveNext())
        {
            int lane = cursor.Index;
            this.FretAnimators[lane].Hit(isSustain, true);
            if (effectsEnabled)
            {
                this.HeadAnimators[lane].RestartHighlighted(highlighted);
                if (isSustain)
                {
                    ApplyParticleColor(this.sustainParticles[lane].main, highlighted);
                    this.sustainParticles[lane].gameObject.SetActive(false);
                    this.sustainParticles[lane].gameObject.SetActive(true);
                    this.sustainParticles[lane].Play();
                    this.GlowAnimators[lane].RestartHighlighted(highlighted);
                    this.FlashAnimators[lane].Restart();
                }
                else
                {
                    ApplyParticleColor(this.noteParticles[lane].main, highlighted);
                    this.noteParticles[lane].Play();
                }
            }
            if (animateSprites)
            {
                this.SpriteAnimators[lane].Restart();
                this.ShadowAnimators[lane].Restart();

                ApplyParticleColor(this.sustainParticles[lane].main, highlighted);

                ApplyParticleColor(this.noteParticles[lane].main, highlighted);
            }
        }
    }

    /// <summary>
    /// Switches all five lanes' particle colors and glow highlight together, without restarting any
    /// effect.
    /// </summary>
    public override void HandleOpenHitToggle(bool highlighted)
    {
        
        for (int i = 0; i < 5; i++)
        {
            ApplyParticleColor(this.sustainParticles[i].main, highlighted);
            ApplyParticleColor(this.noteParticles[i].main, highlighted);
            GlowAnimators[i].SetHighlight(highlighted);
        }
    }
    /// <summary>
    /// Only lanes 0 and 4 and lanes 1 and 3 swap positions; the middle fret is left as it is, with
    /// its scale unchanged.
    /// </summary>
    public override void EnableRemapOnReset()
    {
        Array.Reverse(this.GlowAnimators);
        Array.Reverse(this.FlashAnimators);
        Array.Reverse(this.SpriteAnimators);
        Array.Reverse(this.ShadowAnimators);
        Array.Reverse(this.HeadAnimators);
        Array.Reverse(this.noteParticles, 0, 5);
        Array.Reverse(this.sustainParticles);

        for (int i = 0; i < 2; i++)
        {
            Vector3 localPosition = this.FretAnimators[i].transform.localPosition;
            Vector3 otherPosition = this.FretAnimators[4 - i].transform.localPosition;
            Vector3 localScale = this.FretAnimators[i].transform.localScale;
            Vector3 otherScale = this.FretAnimators[4 - i].transform.localScale;
            this.FretAnimators[i].transform.localPosition = otherPosition;
            this.FretAnimators[i].transform.localScale = new Vector3( - otherScale.x, otherScale.y, 1);
            this.FretAnimators[4 - i].transform.localPosition = localPosition;
            this.FretAnimators[4 - i].transform.localScale = new Vector3( - localScale.x, localScale.y, 1);
        }
    }

    /// <summary>
    /// Resets the open-hit animation and clears sustain effects on lanes 0 to 2 only; lanes 3 and 4
    /// keep theirs.
    /// </summary>
    public override void ResetLeftLanes()
    {
        openHitAnimator.ResetAnimation();
        for (int i = 0; i < 3; i++)
        {
            this.FretAnimators[i].IsSustaining = false;
            this.sustainParticles[i].Stop();
            this.GlowAnimators[i].Stop();
            this.FlashAnimators[i].Stop();
        }
    }

    /// <summary>
    /// Records the mask without pressing or releasing anything, so a following ApplyUpperFrets with
    /// that same mask returns early.
    /// </summary>
    public override void SetLaneMask(ushort fretMask)
    {
        if (fretMask == this.lastFretMask) return;
        this.lastFretMask = fretMask;
    }

    /// <summary>
    /// Like ClearPendingNotes, but glow and flash use StopIfPlaying instead of Stop.
    /// </summary>
    public override void ActivateLanes()
    {
        
        openHitAnimator.Stop();
        for (int i = 0; i < 5; i++)
        {
            this.FretAnimators[i].IsSustaining = false;
            this.sustainParticles[i].Stop();
            this.GlowAnimators[i].StopIfPlaying();
            this.FlashAnimators[i].StopIfPlaying();
        }
    }

    /// <summary>
    /// Hides every lane object and sets the open-hit suppression so open notes stop playing their
    /// effect until ShowLanes runs.
    /// </summary>
    public override void HideAllNotes()
    {
        for (int i = 0; i < this.FretAnimators.Length; i++)
        {
            this.FretAnimators[i].gameObject.SetActive(false);
            this.GlowAnimators[i].gameObject.SetActive(false);
            this.FlashAnimators[i].gameObject.SetActive(false);
            this.ShadowAnimators[i].gameObject.SetActive(false);

            this.noteParticles[i].gameObject.SetActive(false);
            this.sustainParticles[i].gameObject.SetActive(false);

            this.openHitSuppressed = true;
            this.HeadAnimators[i].gameObject.SetActive(false);
            this.SpriteAnimators[i].gameObject.SetActive(false);
        }
    }

    protected override IEnumerator CreateNeckRoutine()
    {
        for (int i = 0; i < this.FretAnimators.Length; i++)
        {
            this.FretAnimators[i].Hit(false, false);
            yield return new WaitForSeconds(0.1f);
        }
        yield break;
    }

    /// <summary>
    /// Same timing as BlinkLanesRoutine but starts at lane 1, so lane 0 is not tapped; with five
    /// frets it makes four taps over about 0.4 s.
    /// </summary>
    protected override IEnumerator ResumeBlinkLanesRoutine()
    {
        for (int i = 1; i < this.FretAnimators.Length; i++)
        {
            this.FretAnimators[i].Hit(false, false);
            yield return new WaitForSeconds(0.1f);
        }
        yield break;
    }
}
