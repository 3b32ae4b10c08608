/*
 * Turns drum pad input into note hits, misses, overhits, scoring and freestyle sounds for one drum
 * player. Each input pass writes the newly struck lanes into PressedFretMask as bit flags, and
 * writes per-lane velocities into _plrStatus. Update then either plays freestyle sounds or runs
 * ProcessPadHits. ProcessPadHits matches the struck lanes to buffered notes and sends them to
 * OnNoteHit or HandleOverhit. A drumroll state machine is shared by StartDrumroll,
 * RegisterLaneHit, ResetDrumroll, OnNoteHit and ProcessMissedNote: last_state_mask holds the roll
 * lanes, and a few counters and timestamps decide when a note missed inside a roll still counts as
 * a hit.
 */
using System;
using StrikeCore;
using UnityEngine;

public class DrumsPlayer : BasePlayer
{
    /// <summary>
    /// One bit per lane. Snare, the three toms and the three cymbals take the low seven bits, and
    /// the kick and double kick sit above them.
    /// </summary>
    public const ushort SnareFlag = 1;
    public const ushort Tom1Flag = 2;
    public const ushort Tom2Flag = 4;
    public const ushort Tom3Flag = 8;
    public const ushort Cymbal1Flag = 16;
    public const ushort Cymbal2Flag = 32;
    public const ushort Cymbal3Flag = 64;
    public const ushort AccentFlag = 512;
    public const ushort KickFlag = 128;
    public const ushort DoubleKickFlag = 256;
    /// <summary>
    /// Each mask is the OR of its flags: TomsMask is 2+4+8, PadsMask adds the snare for 15,
    /// CymbalsMask is 16+32+64 and KickMask is 128+256.
    /// </summary>
    public const ushort TomsMask = 14;
    public const ushort PadsMask = 15;
    public const ushort CymbalsMask = 112;
    public const ushort KickMask = 384;

    /// <summary>
    /// Holds the last velocity read for each lane. A value of -1 means no velocity, and the
    /// freestyle sound then plays at 127.
    /// </summary>
    private struct DrumBindings
    {
        public int Snare;
        public int Tom1;
        public int Tom2;
        public int Tom3;
        public int Kick;
        public int Cymbal1;
        public int Cymbal2;
        public int Cymbal3;
        /// <summary>
        /// Sets every lane to -1, so that GetNoteVelocity reports no velocity until a hit writes a
        /// real one.
        /// </summary>
        public void ResetToDefaults()
        {
            Snare = Tom1 = Tom2 = Tom3 = -1;
            Kick = Cymbal1 = Cymbal2 = Cymbal3 = -1;
        }
    }

    private DrumBindings _plrStatus;
    /// <summary>
    /// TIMING_INNER and TIMING_AUTOMISS are seconds past the current song time, used as limits in
    /// DisableNearFills. TIMING_OUTER is the window after the last lane hit in which a missed roll
    /// note still counts as hit.
    /// </summary>
    private const double TIMING_INNER = 0.25;
    private const double TIMING_AUTOMISS = 10.0;
    private const double TIMING_OUTER = 0.075;
    /// <summary>
    /// Seconds an ended drumroll keeps its lanes before ProcessPadHits clears it.
    /// </summary>
    private const double DRUMROLL_BUFFER_TIME = 1.0 / 2.0;
    /// <summary>
    /// Seconds a chord roll may go without completing one full cycle of its lanes before the combo
    /// breaks.
    /// </summary>
    private const double SCOREKEEPER_MULTIPLIER_HIT_LENIENCY = 3.0 / 4.0;
    /// <summary>
    /// The most consecutive misses forgiven in a roll lane: 2 for a single-lane roll and 4 when
    /// can_drumroll_chord is set.
    /// </summary>
    private const uint HOPO_MAX_DRUM_NOTES = 2;
    private const uint COMBO_MAX_DRUM_NOTES = 4;
    /// <summary>
    /// Velocity cut-off read from the profile. A ghost note needs a velocity below it, and an
    /// accent needs at least this value.
    /// </summary>
    uint velocity_threshold;
    bool is_digital_input;
    bool isProDrum;
    /// <summary>
    /// Lanes of the active drumroll. Zero means no roll is running.
    /// </summary>
    ushort last_state_mask;
    /// <summary>
    /// Roll lanes not yet struck in the current cycle. RegisterLaneHit clears bits from it and
    /// refills it from last_state_mask once every lane has been hit.
    /// </summary>
    ushort state_mask_change;
    /// <summary>
    /// Set when the roll began on a double-lane note. It allows the larger miss allowance and the
    /// one-time kick grace in HandleOverhit.
    /// </summary>
    bool can_drumroll_chord;

    /// <summary>
    /// Song time of the last roll lane hit, compared with TIMING_OUTER in ProcessMissedNote.
    /// </summary>
    double last_drum_note_time;
    double drumroll_end_time;
    /// <summary>
    /// Song time at which the current roll last completed a cycle, or at which it started.
    /// </summary>
    double drumroll_note_time;

    /// <summary>
    /// Count of misses forgiven in roll lanes since the last real lane hit.
    /// </summary>
    uint debounce_counter;
    /// <summary>
    /// Non-kick, non-roll notes hit while a roll is running. The third one ends the roll.
    /// </summary>
    uint forgiveness_counter;
    bool can_combo_miss;
    bool drumroll_ended;
    bool is_leftyflip;
    bool freestyle_after_countdown;
    /// <summary>
    /// Lanes struck in this input pass, taken before the non-pro cymbal folding.
    /// PlayFreestyleSounds reads it.
    /// </summary>
    ushort depress_mask_deferred;
    /// <summary>
    /// Digital pad state from the previous pass, so that only newly pressed buttons count as
    /// strikes.
    /// </summary>
    ushort last_pad_mask;

    bool use_freestyle_after_countdown = true;
    uint lefty_overhit_mask = 65u;

    /// <summary>
    /// Crossing the halfway mark is the moment star power becomes usable. For example 0.4 + 0.15 =
    /// 0.55 crosses it, and nearby fills are then turned off before the gain is forwarded with
    /// phraseAward set to true.
    /// </summary>
    protected override void GainStarPower(float amount, bool phraseAward)
    {
        if (StarPower < 0.5f && StarPower + amount >= 0.5f && !StarPowerActive)
        {
            DisableNearFills(ControllerLights.SongTime);
        }
        base.GainStarPower(amount, true);
    }

    /// <summary>
    /// Worked example: a plain note scores 50, extra points make it 65, and a dynamic hit doubles
    /// that to 130, or to 100 without extra points.
    /// </summary>
    protected override void ScoreNote(Note note, int pointsPerNote = 50)
    {
        if (note.HasExtraPoints)
        {
            pointsPerNote += 15;
        }
        if (note.IsDynamicHit)
        {
            pointsPerNote *= 2;
        }
        base.ScoreNote(note, pointsPerNote);
    }

    protected override bool MatchesLaneMask(Note s, ushort states)
    {
        return (states & s.FretMask) == s.FretMask;
    }

    /// <summary>
    /// Handles struck lanes that no note used. Strikes on roll lanes feed the roll instead of
    /// counting as overhits. A chord roll forgives one kick overhit. Any other overhit clears the
    /// roll, breaks the combo and adds to Overstrums.
    /// </summary>
    private void HandleOverhit(ushort states)
    {
        if (InCoda)
            return;

        // States that are a subset of the roll lanes count as a roll hit. For example, roll lanes
        // 3 with states 1 gives 1 & 3 = 1.
        if ((states & last_state_mask) == states)
        {
            RegisterLaneHit(states);
            debounce_counter = 0;
            return;
        }

        // can_combo_miss makes this kick grace fire only once per roll; ResetDrumroll re-arms it.
        if (last_state_mask != 0 && can_drumroll_chord && !can_combo_miss && (states & KickMask) != 0)
        {
            can_combo_miss = true;
            debounce_counter = 0;
            return;
        }

        // With lefty flip on and both the snare and Cymbal3 held, states that share a bit with
        // lefty_overhit_mask are ignored rather than counted as overhits.
        if (is_leftyflip && (PressedFretMask & SnareFlag) == SnareFlag && (PressedFretMask & Cymbal3Flag) == Cymbal3Flag && states != 0 && (states & lefty_overhit_mask) != 0u)
            return;

        ResetDrumroll();
        BreakCombo(true);
        Overstrums++;
    }

    /// <summary>
    /// Walks the buffered chords and lets each unresolved note take the pressed lanes it covers. It
    /// then ages out the drumroll, and finally sends any leftover strikes either to a pending star
    /// power activation or to HandleOverhit.
    /// </summary>
    private void ProcessPadHits()
    {
        ushort handled = 0;
        Note pendingActivation = null;
        if (NotesAddedCount > 0)
        {
            // The range runs from index 0 to NotesAddedCount - 1. The guard above keeps that upper
            // bound from going negative.
            foreach (Note chord in EnumerableRanges.EnumerateRange(NoteBuffer, 0, NotesAddedCount - 1))
            {
                if (chord != null)
                {
                    // Positive when the chord is still ahead of the song time, so the hit was
                    // early. This becomes LastTimingOffset for each note hit in the chord.
                    double delta = chord.Time - ControllerLights.SongTime;
                    Note.ChordEnumerator n = chord.Chord.GetEnumerator();
                    while (n.MoveNext())
                    {
                        Note s = n.Current;
                        if (s.IsResolved)
                            continue;
                        // Keeps the last unresolved activation note seen, even when it is not
                        // struck now, for the leftover-strike check below.
                        if ((s.Flags & Note.NoteFlags.DRUM_ACTIVATION) != 0)
                        {
                            pendingActivation = s;
                        }
                        // Pressed lanes not yet taken by an earlier note. For example, pressed
                        // 0b0011 with handled 0b0001 leaves 0b0010. Each strike is therefore used
                        // by at most one note.
                        if (((ushort)((PressedFretMask ^ handled) & PressedFretMask) & s.FretMask) != 0)
                        {
                            handled |= s.FretMask;
                            if (!Input.ManualStarPower && CanActivateStarPower && s.IsDrumActivation)
                            {
                                ActivateStarPower();
                            }
                            if ((s.Flags & (Note.NoteFlags.DRUMS_LANE | Note.NoteFlags.DRUMS_LANE_DOUBLE)) != 0)
                            {
                                debounce_counter = 0;
                                forgiveness_counter = 0;
                                RegisterLaneHit(s.FretMask);
                                StartDrumroll(s);
                            }
                            LastTimingOffset = (float)delta;
                            UpdateAccuracyDisplay();
                            OnNoteHit(s);
                        }
                    }
                }
            }
        }

        // An ended roll keeps its lanes for half a second, so trailing strikes still land on them,
        // and is then cleared.
        if (ControllerLights.SongTime - drumroll_end_time > DRUMROLL_BUFFER_TIME && last_state_mask != 0 && drumroll_ended)
        {
            ResetDrumroll();
        }

        // A chord roll whose lanes have not all been struck within 0.75 s of the last completed
        // cycle breaks the combo.
        if (ControllerLights.SongTime - drumroll_note_time > SCOREKEEPER_MULTIPLIER_HIT_LENIENCY && last_state_mask != 0 && can_drumroll_chord && !drumroll_ended)
        {
            BreakCombo(true);
            ResetDrumroll();
        }

        // If star power is ready, a leftover strike while notes are pending hits the activation
        // note. The return skips the overhit check for this pass.
        if (pendingActivation != null && !pendingActivation.WasHit && CanActivateStarPower && (PressedFretMask ^ handled) != 0 && HasPendingNote)
        {
            if ((pendingActivation.Flags & (Note.NoteFlags.DRUMS_LANE | Note.NoteFlags.DRUMS_LANE_DOUBLE)) != 0)
            {
                debounce_counter = 0;
                forgiveness_counter = 0;
                RegisterLaneHit(pendingActivation.FretMask);
                StartDrumroll(pendingActivation);
            }
            OnNoteHit(pendingActivation);
            return;
        }

        if ((PressedFretMask ^ handled) != 0 && HasPendingNote)
        {
            HandleOverhit((ushort)(PressedFretMask ^ handled));
        }
    }

    protected override bool CanHitNote(Note s, ushort states)
    {
        return (states & s.FretMask) == s.FretMask;
    }

    /// <summary>
    /// The bot presses every lane of the first buffered chord at once. For accents and ghosts it
    /// writes a velocity that clears the dynamic test: 127 for an accent and velocity_threshold - 1
    /// for a ghost.
    /// </summary>
    protected override void HandleBotInput()
    {
        PressedFretMask = 0;
        if (NotesAddedCount == 0)
            return;

        Note.ChordEnumerator n = NoteBuffer[0].Chord.GetEnumerator();
        while (n.MoveNext())
        {
            Note s = n.Current;
            PressedFretMask |= s.FretMask;
            if (s.IsAccent || s.IsGhost)
            {
                // The ghost check comes first, so a note flagged both ghost and accent gets the
                // ghost velocity.
                int velocity = s.IsGhost ? (int)velocity_threshold - 1 : s.IsAccent ? 127 : 0;
                switch (s.FretMask)
                {
                    case SnareFlag:
                        _plrStatus.Snare = velocity;
                        break;
                    case Tom1Flag:
                        _plrStatus.Tom1 = velocity;
                        break;
                    case Tom2Flag:
                        _plrStatus.Tom2 = velocity;
                        break;
                    case Tom3Flag:
                        _plrStatus.Tom3 = velocity;
                        break;
                    case KickFlag:
                        _plrStatus.Kick = velocity;
                        break;
                    case Cymbal2Flag:
                        _plrStatus.Cymbal2 = velocity;
                        break;
                    case Cymbal3Flag:
                        _plrStatus.Cymbal3 = velocity;
                        break;
                    case Cymbal1Flag:
                        _plrStatus.Cymbal1 = velocity;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Records a roll lane hit. Example: with roll lanes 3, hitting the snare leaves
    /// state_mask_change at 2. Hitting Tom1 then empties it, which stamps drumroll_note_time and
    /// refills it to 3.
    /// </summary>
    private void RegisterLaneHit(ushort lanes)
    {
        last_drum_note_time = ControllerLights.SongTime;
        state_mask_change &= (ushort)~lanes;
        if (state_mask_change == 0)
        {
            drumroll_note_time = ControllerLights.SongTime;
            state_mask_change = last_state_mask;
        }
    }

    /// <summary>
    /// Turns off fills that start soon after time: before time plus the fill's own length, or
    /// within TIMING_INNER. It also clears the activation flag on each such fill's activation note.
    /// </summary>
    public void DisableNearFills(double time)
    {
        foreach (PlayerNetworkData bar in DrumFills)
        {
            // Stops the walk at the first fill starting more than TIMING_AUTOMISS seconds ahead.
            // Fills listed after it are not checked.
            if (bar.StartTime > time + TIMING_AUTOMISS)
                return;

            if (bar.StartTime < time + bar.TimeLength * 1f || bar.StartTime < time + TIMING_INNER)
            {
                bar.IsActive = false;
                bar.ActivationNote.Flags &= ~Note.NoteFlags.DRUM_ACTIVATION;
            }
        }
    }

    protected override bool IsNoteHeld(Note s)
    {
        return CanHitNote(s, PressedFretMask);
    }

    /// <summary>
    /// The input is in seconds and is scaled to milliseconds for the polynomial, then back. Example
    /// at 0.05: without sustains, 13 + 3 × 12.4805915 ≈ 50.44 ms, giving 0.0504. With sustains, -20
    /// + 0.4889 × 170 ≈ 63.11 ms, giving 0.0631.
    /// </summary>
    protected override float ApplyModifier(float value)
    {
        value *= 1000f;
        if (NoSustains)
        {
            return (float)(13d - (-0.04 * value - 0.0004 * Math.Pow(value, 2d)) * 12.4805915) / 1000f;
        }
        return (float)(-20d + (0.0110924369747899 * value - 2.628539e-05 * Math.Pow(value, 2d)) * 170d) / 1000f;
    }

    public override void ResetState()
    {
        base.ResetState();
        AccentNotes = 0;
        GhostNotes = 0;
    }

    /// <summary>
    /// Mirrors the kit. The snare and Tom3 swap, as do Tom1 and Tom2 and Cymbal1 and Cymbal2, while
    /// Cymbal3 and the kick stay. Bits outside these eight lanes, such as DoubleKickFlag, are
    /// dropped.
    /// </summary>
    private ushort GetLeftyFlipInputFlags(ushort currentPadState)
    {
        ushort flipped = 0;
        if ((currentPadState & Tom3Flag) != 0)
        {
            flipped |= SnareFlag;
        }
        if ((currentPadState & Tom1Flag) != 0)
        {
            flipped |= Tom2Flag;
        }
        if ((currentPadState & Tom2Flag) != 0)
        {
            flipped |= Tom1Flag;
        }
        if ((currentPadState & SnareFlag) != 0)
        {
            flipped |= Tom3Flag;
        }
        if ((currentPadState & Cymbal3Flag) != 0)
        {
            flipped |= Cymbal3Flag;
        }
        if ((currentPadState & Cymbal1Flag) != 0)
        {
            flipped |= Cymbal2Flag;
        }
        if ((currentPadState & Cymbal2Flag) != 0)
        {
            flipped |= Cymbal1Flag;
        }
        if ((currentPadState & KickFlag) != 0)
        {
            flipped |= KickFlag;
        }
        return flipped;
    }

    /// <summary>
    /// Adds the note's lanes to the roll. A roll that had ended is cleared first, so it starts
    /// fresh.
    /// </summary>
    private void StartDrumroll(Note note)
    {
        if (drumroll_ended)
        {
            ResetDrumroll();
        }
        // Lanes already in the roll change nothing. This keeps can_drumroll_chord and the cycle
        // time from resetting on every note.
        if ((last_state_mask & note.FretMask) == 0)
        {
            can_drumroll_chord = (note.Flags & Note.NoteFlags.DRUMS_LANE_DOUBLE) != 0;
            drumroll_ended = false;
            last_state_mask |= note.FretMask;
            state_mask_change |= note.FretMask;
            drumroll_note_time = ControllerLights.SongTime;
        }
    }

    /// <summary>
    /// Runs the base update, then picks the mode for this frame. It plays freestyle sounds during
    /// the countdown and until notes arrive, plays freestyle sounds and scores hits during the
    /// coda, and otherwise only scores hits.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // The freestyle flag is raised while the countdown runs and stays up after it ends, until
        // the first note is buffered.
        if (use_freestyle_after_countdown && CountdownTimer.isRunning && !freestyle_after_countdown)
        {
            freestyle_after_countdown = true;
        }
        else if (freestyle_after_countdown && NotesAddedCount != 0)
        {
            freestyle_after_countdown = false;
        }

        // Drops the drum level to 0.15 for the whole coda, and restores it on the first frame
        // after the coda ends.
        if (InCoda)
        {
            BassAudioManager.Instance.SetInstrumentLevel(ChartData.Instrument.Drums, false, 0.15f);
        }
        else if (WasInCoda)
        {
            BassAudioManager.Instance.SetInstrumentLevel(ChartData.Instrument.Drums, true, -1f);
        }

        if (CountdownTimer.isRunning || freestyle_after_countdown || (NotesAddedCount == 0 && !HasPendingNote))
        {
            PlayFreestyleSounds();
            return;
        }

        if (InCoda)
        {
            PlayFreestyleSounds();
            ProcessPadHits();
            return;
        }

        ProcessPadHits();
    }

    protected void PlayHitNote(Note note)
    {
        if (AnimateHits)
        {
            neckController.HandleNoteEvent(note, true, IsStarPowerEnabled);
        }
        else
        {
            neckController.HandleNoteEvent(note, false, IsStarPowerEnabled);
        }

        // Only a pure kick note shakes the camera. A chord that includes the kick has a different
        // FretMask.
        if (note.FretMask == KickFlag)
        {
            CameraShaker.Shake(new Vector3(0f, 0.0225f, 0f), 0.25f);
        }
    }

    /// <summary>
    /// Marks a note hit and applies the roll and dynamic rules. With ForceStrum set, a ghost or
    /// accent struck at the wrong velocity returns early, is not marked hit and scores nothing.
    /// </summary>
    protected override void OnNoteHit(Note eachNote)
    {
        // Counts plain hits made during a roll. After three of them, the roll is treated as over.
        if ((eachNote.FretMask & KickMask) == 0 && last_state_mask != 0 && (eachNote.Flags & (Note.NoteFlags.DRUMS_LANE | Note.NoteFlags.DRUMS_LANE_DOUBLE)) == 0)
        {
            forgiveness_counter++;
            if (forgiveness_counter >= 3u)
            {
                ResetDrumroll();
            }
        }
        // A roll-end note keeps the roll alive for DRUMROLL_BUFFER_TIME from now; ProcessPadHits
        // then clears it.
        if ((eachNote.Flags & Note.NoteFlags.DRUMS_LANE_END) != 0)
        {
            drumroll_ended = true;
            drumroll_end_time = ControllerLights.SongTime;
        }

        // A velocity of -1, meaning dynamics are off or no velocity was read, fails both dynamic
        // checks. Such a note is then scored as a plain hit, unless ForceStrum is set.
        int velocity = GetNoteVelocity(eachNote);
        if (eachNote.IsGhost)
        {
            if (velocity < velocity_threshold && velocity >= 0)
            {
                eachNote.IsDynamicHit = true;
                GhostNotes++;
            }
            else if (ForceStrum)
            {
                return;
            }
        }
        else if (eachNote.IsAccent)
        {
            if (velocity >= velocity_threshold && velocity >= 0)
            {
                eachNote.IsDynamicHit = true;
                AccentNotes++;
            }
            else if (ForceStrum)
            {
                return;
            }
        }

        // Once base.OnNoteHit has run, ScoreNote sees IsDynamicHit, which was set above, so the
        // doubling applies.
        eachNote.WasHit = true;
        InstrumentMuted = false;
        base.OnNoteHit(eachNote);
        ScoreNote(eachNote, 50);
        PlayHitNote(eachNote);
        // Finds the audio stem for this note type and restores its volume, which a miss in
        // ProcessMissedNote mutes.
        int stemIndex = BassAudioManager.GetLaneIndexModern(AudioHandle, eachNote.IsCymbal, eachNote.IsTom, eachNote.FretMask == KickFlag, eachNote.IsExtendedSustain);
        if (!InCoda)
        {
            BassAudioManager.Instance.SetStemVolume(stemIndex, true, -1f);
        }
    }

    /// <summary>
    /// Plays a feedback sound for each lane in depress_mask_deferred, at its stored velocity or at
    /// 127 when none is stored. It works only on the lanes struck in the last input pass.
    /// </summary>
    private void PlayFreestyleSounds()
    {
        if (!EnableNoteGlow)
            return;

        if ((depress_mask_deferred & Tom3Flag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleTom3, (short)(_plrStatus.Tom3 < 0 ? 127 : _plrStatus.Tom3));
        }
        if ((depress_mask_deferred & Tom1Flag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleTom1, (short)(_plrStatus.Tom1 < 0 ? 127 : _plrStatus.Tom1));
        }
        if ((depress_mask_deferred & Tom2Flag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleTom2, (short)(_plrStatus.Tom2 < 0 ? 127 : _plrStatus.Tom2));
        }
        if ((depress_mask_deferred & SnareFlag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleSnare, (short)(_plrStatus.Snare < 0 ? 127 : _plrStatus.Snare));
        }
        if ((depress_mask_deferred & Cymbal3Flag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleCymbal3, (short)(_plrStatus.Cymbal3 < 0 ? 127 : _plrStatus.Cymbal3));
        }
        if ((depress_mask_deferred & Cymbal1Flag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleCymbal1, (short)(_plrStatus.Cymbal1 < 0 ? 127 : _plrStatus.Cymbal1));
        }
        if ((depress_mask_deferred & Cymbal2Flag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleCymbal2, (short)(_plrStatus.Cymbal2 < 0 ? 127 : _plrStatus.Cymbal2));
        }
        if ((depress_mask_deferred & KickFlag) != 0)
        {
            BassAudioManager.Instance.PlayFeedbackSound(SoundEffectType.FreestyleKick, (short)(_plrStatus.Kick < 0 ? 127 : _plrStatus.Kick));
        }
    }

    /// <summary>
    /// Clears all roll state except the timestamps and debounce_counter, which each new hit or roll
    /// sets again.
    /// </summary>
    private void ResetDrumroll()
    {
        forgiveness_counter = 0u;
        last_state_mask = 0;
        state_mask_change = 0;
        can_drumroll_chord = false;
        can_combo_miss = false;
        drumroll_ended = false;
    }

    protected override bool IsLaneHeldInRoll(Note s, ushort states)
    {
        return (states & s.FretMask) == s.FretMask;
    }

    /// <summary>
    /// Only a single-lane mask matches one of the branches. Chords and the double kick fall through
    /// to the snare velocity.
    /// </summary>
    private int GetNoteVelocity(Note note)
    {
        if (note.FretMask == SnareFlag)
        {
            return _plrStatus.Snare;
        }
        else if (note.FretMask == Tom1Flag)
        {
            return _plrStatus.Tom1;
        }
        else if (note.FretMask == Tom2Flag)
        {
            return _plrStatus.Tom2;
        }
        else if (note.FretMask == Tom3Flag)
        {
            return _plrStatus.Tom3;
        }
        else if (note.FretMask == KickFlag)
        {
            return _plrStatus.Kick;
        }
        else if (note.FretMask == Cymbal1Flag)
        {
            return _plrStatus.Cymbal1;
        }
        else if (note.FretMask == Cymbal2Flag)
        {
            return _plrStatus.Cymbal2;
        }
        else if (note.FretMask == Cymbal3Flag)
        {
            return _plrStatus.Cymbal3;
        }
        return _plrStatus.Snare;
    }

    /// <summary>
    /// Decides whether a note that ran out of time is really a miss. Star power activation notes,
    /// roll-lane notes within the debounce allowance, double-lane notes that can join a running
    /// roll, and roll notes just after a lane hit are all passed to OnNoteHit instead.
    /// </summary>
    public override void ProcessMissedNote(Note eachNote)
    {
        if (CanActivateStarPower && eachNote.IsDrumActivation)
        {
            OnNoteHit(eachNote);
            return;
        }
        // Example: in a single-lane roll, the first two misses on its lanes are forgiven; the
        // third falls through. RegisterLaneHit does not reset the counter, but a real lane hit in
        // ProcessPadHits does.
        if ((eachNote.FretMask & last_state_mask) != 0)
        {
            if (debounce_counter < (can_drumroll_chord ? COMBO_MAX_DRUM_NOTES : HOPO_MAX_DRUM_NOTES))
            {
                debounce_counter++;
                OnNoteHit(eachNote);
                return;
            }
        }
        // A double-lane note on a lane new to the running roll extends the roll and counts as hit.
        if ((eachNote.Flags & Note.NoteFlags.DRUMS_LANE_DOUBLE) != 0 && last_state_mask != 0 && (last_state_mask & eachNote.FretMask) == 0)
        {
            StartDrumroll(eachNote);
            debounce_counter++;
            OnNoteHit(eachNote);
            return;
        }
        if ((eachNote.FretMask & last_state_mask) != 0 && ControllerLights.SongTime - last_drum_note_time < TIMING_OUTER)
        {
            OnNoteHit(eachNote);
            return;
        }
        // A kick miss leaves the roll running; any other miss ends it.
        if ((eachNote.FretMask & KickMask) == 0)
        {
            ResetDrumroll();
        }
        // The real miss goes to the base class. The matching audio stem is then muted, except
        // during the coda.
        base.ProcessMissedNote(eachNote);
        int stemIndex = BassAudioManager.GetLaneIndexModern(AudioHandle, eachNote.IsCymbal, eachNote.IsTom, eachNote.FretMask == KickFlag, eachNote.IsExtendedSustain);
        if (!InCoda)
        {
            BassAudioManager.Instance.SetStemVolume(stemIndex, false, -1f);
        }
    }

    protected override bool CanSustainNote(Note s)
    {
        return CanHitNote(s, PressedFretMask);
    }

    /// <summary>
    /// Builds PressedFretMask from newly struck lanes only, from either digital buttons or analog
    /// pads. It then applies lefty flip, keeps a copy for freestyle sounds, folds cymbals onto pads
    /// for non-pro play and adds the kick.
    /// </summary>
    protected override void HandleHumanInput()
    {
        if (!EnableNoteGlow)
            return;

        if (Input.Profile.isRemotePlayer)
            return;

        // Both masks are cleared every pass. Lanes held from an earlier pass are not struck again.
        depress_mask_deferred = 0;
        PressedFretMask = 0;

        // Digital buttons carry no velocity, so this path leaves _plrStatus untouched.
        if (is_digital_input)
        {
            bool RedButton = Input.RewiredPlayer.GetButton(3);
            bool BlueButton = Input.RewiredPlayer.GetButton(2);
            bool WhammyButton = Input.RewiredPlayer.GetButton(0);
            bool YellowButton = Input.RewiredPlayer.GetButton(1);
            bool AccentShiftButton = Input.RewiredPlayer.GetButton(40);
            bool ChordButton = Input.RewiredPlayer.GetButton(41);
            bool Right3Button = Input.RewiredPlayer.GetButton(42);
            bool Right2Button = Input.RewiredPlayer.GetButton(43);

            ushort conditionGate = 0;
            // When both the shift and the chord buttons are held and more than one of the four
            // conditions counts, cymbals come from this block. Each chosen cymbal clears its
            // button and the chord flag, so the later blocks do not add a pad for it.
            if (AccentShiftButton && ChordButton)
            {
                int pressedCount = 0;
                if (YellowButton)
                {
                    pressedCount += 1;
                }
                if (BlueButton || Right3Button)
                {
                    pressedCount += 1;
                }
                if (RedButton || Right2Button)
                {
                    pressedCount += 1;
                }
                if (WhammyButton || (!Right2Button && !Right3Button))
                {
                    pressedCount += 1;
                }

                if (pressedCount > 1)
                {
                    if (Right3Button)
                    {
                        conditionGate |= Cymbal1Flag;
                        BlueButton = false;
                        ChordButton = false;
                    }
                    if (Right2Button)
                    {
                        conditionGate |= Cymbal2Flag;
                        RedButton = false;
                        ChordButton = false;
                    }
                    if (!Right3Button && !Right2Button)
                    {
                        conditionGate |= Cymbal3Flag;
                        WhammyButton = false;
                        ChordButton = false;
                    }
                }
            }

            // Pads come from the buttons when shift is held or chord is not.
            if (AccentShiftButton || !ChordButton)
            {
                if (YellowButton)
                {
                    conditionGate |= SnareFlag;
                }
                if (BlueButton)
                {
                    conditionGate |= Tom1Flag;
                }
                if (RedButton)
                {
                    conditionGate |= Tom2Flag;
                }
                if (WhammyButton)
                {
                    conditionGate |= Tom3Flag;
                }
            }

            // With chord held, the same buttons give cymbals. For example, chord alone plus Blue
            // gives Cymbal1.
            if (ChordButton)
            {
                if (BlueButton)
                {
                    conditionGate |= Cymbal1Flag;
                }
                if (RedButton)
                {
                    conditionGate |= Cymbal2Flag;
                }
                if (WhammyButton)
                {
                    conditionGate |= Cymbal3Flag;
                }
            }
            // & binds tighter than ^, so this keeps bits set now but not in the last pass.
            // Example: last 0b0011 and now 0b0110 give 0110 ^ 0010 = 0100.
            PressedFretMask = (ushort)(conditionGate ^ last_pad_mask & conditionGate);
            last_pad_mask = conditionGate;
        }
        else
        {
            // Analog pads report the strike itself, so no edge detection is needed.
            if (Input.RewiredPlayer.GetButtonDown(1))
            {
                float axis = Input.RewiredPlayer.GetAxis(1);
                // Maps the axis to a velocity. 1.0 gives 127, 0.5 gives 0 and 0.75 gives 63.5,
                // which Math.Round takes to the even value 64. A dynamics mode of -1 stores -1
                // instead.
                _plrStatus.Snare = Input.Profile.dynamicsMode.CurrentValue == -1 ? -1 : (int)Math.Round((axis - 0.5f) * 2f * 127f);
                PressedFretMask |= SnareFlag;
            }
            if (Input.RewiredPlayer.GetButtonDown(2))
            {
                float axis = Input.RewiredPlayer.GetAxis(2);
                _plrStatus.Tom1 = Input.Profile.dynamicsMode.CurrentValue == -1 ? -1 : (int)Math.Round((axis - 0.5f) * 2f * 127f);
                PressedFretMask |= Tom1Flag;
            }
            if (Input.RewiredPlayer.GetButtonDown(3))
            {
                float axis = Input.RewiredPlayer.GetAxis(3);
                _plrStatus.Tom2 = Input.Profile.dynamicsMode.CurrentValue == -1 ? -1 : (int)Math.Round((axis - 0.5f) * 2f * 127f);
                PressedFretMask |= Tom2Flag;
            }
            if (Input.RewiredPlayer.GetButtonDown(0))
            {
                float axis = Input.RewiredPlayer.GetAxis(0);
                _plrStatus.Tom3 = Input.Profile.dynamicsMode.CurrentValue == -1 ? -1 : (int)Math.Round((axis - 0.5f) * 2f * 127f);
                PressedFretMask |= Tom3Flag;
            }
            if (Input.RewiredPlayer.GetButtonDown(37))
            {
                float axis = Input.RewiredPlayer.GetAxis(37);
                _plrStatus.Cymbal1 = Input.Profile.dynamicsMode.CurrentValue == -1 ? -1 : (int)Math.Round((axis - 0.5f) * 2f * 127f);
                PressedFretMask |= Cymbal1Flag;
            }
            if (Input.RewiredPlayer.GetButtonDown(38))
            {
                float axis = Input.RewiredPlayer.GetAxis(38);
                _plrStatus.Cymbal2 = Input.Profile.dynamicsMode.CurrentValue == -1 ? -1 : (int)Math.Round((axis - 0.5f) * 2f * 127f);
                PressedFretMask |= Cymbal2Flag;
            }
            if (Input.RewiredPlayer.GetButtonDown(39))
            {
                float axis = Input.RewiredPlayer.GetAxis(39);
                _plrStatus.Cymbal3 = Input.Profile.dynamicsMode.CurrentValue == -1 ? -1 : (int)Math.Round((axis - 0.5f) * 2f * 127f);
                PressedFretMask |= Cymbal3Flag;
            }
        }

        // The flip runs before the non-pro fold, so cymbals are mirrored as well as pads.
        if (is_leftyflip)
        {
            PressedFretMask = GetLeftyFlipInputFlags(PressedFretMask);
        }

        // Captured before the fold, so freestyle sounds still tell cymbals from toms.
        depress_mask_deferred = PressedFretMask;

        if (!isProDrum)
        {
            // A cymbal plays as the pad of its colour, and so does its velocity.
            if ((PressedFretMask & Cymbal1Flag) != 0)
            {
                _plrStatus.Tom1 = _plrStatus.Cymbal1;
            }
            if ((PressedFretMask & Cymbal2Flag) != 0)
            {
                _plrStatus.Tom2 = _plrStatus.Cymbal2;
            }
            if ((PressedFretMask & Cymbal3Flag) != 0)
            {
                _plrStatus.Tom3 = _plrStatus.Cymbal3;
            }
            // Shifting the cymbal bits right by 3 puts each one on its tom: 16→2, 32→4, 64→8. The
            // kick bit is dropped here and set again below.
            PressedFretMask = (ushort)((PressedFretMask & PadsMask) | ((PressedFretMask & CymbalsMask) >> 3));
        }
        // Either kick button adds the kick after the fold, so it survives in every mode.
        if (Input.RewiredPlayer.GetButtonDown(4) || Input.RewiredPlayer.GetButtonDown(24))
        {
            PressedFretMask |= KickFlag;
            depress_mask_deferred |= KickFlag;
        }
    }

    /// <summary>
    /// Resets the roll state and reads the profile settings before base.Awake. It then sets the hit
    /// window and timing offset, which are tighter when sustains are off, along with the input
    /// mode.
    /// </summary>
    protected override void Awake()
    {
        last_state_mask = 0;
        state_mask_change = 0;
        can_drumroll_chord = false;
        last_drum_note_time = 0d;
        drumroll_end_time = 0d;
        drumroll_note_time = 0d;
        debounce_counter = 0u;
        forgiveness_counter = 0u;
        can_combo_miss = false;
        drumroll_ended = false;
        // Read once here. Profile changes made after Awake do not reach the velocity checks.
        velocity_threshold = (uint)Input.Profile.velocityThreshold.CurrentValue;
        _plrStatus.ResetToDefaults();
        is_leftyflip = Input.Profile.leftyFlip.GetBoolValue;
        base.Awake();
        ScaleHitWindow = true;
        if (NoSustains)
        {
            BaseHitWindow = 0.04f;
            TimeOffset = 0.025f;
            trackSidebarLeft.SetMode(SidebarMode.PrecisionMode);
            trackSidebarRight.SetMode(SidebarMode.PrecisionMode);
        }
        else
        {
            BaseHitWindow = 0.085f;
            TimeOffset = 0.0375f;
        }
        StopOnHit = false;
        // Fixed at Awake. It decides which branch HandleHumanInput takes for the whole session.
        is_digital_input = Input.UsesDigitalPads();
        isProDrum = Input.Profile.instrument == StrikeCore.Instrument.ProDrums;
    }
}
