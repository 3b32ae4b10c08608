/*
 * Drives the neck visuals for a three-lane fret layout. The note handlers test bits of a note's
 * FretMask and restart the matching head animators with the highlight flag, plus sprite animators
 * when playAnimation is set. ApplyUpperFrets folds pressed-fret bits into one state per lane for
 * three GHLFret_Animator instances. The remap methods reorder FretAnimators, SpriteAnimators and
 * some HeadAnimators entries and set or clear isRemapped, which ApplyUpperFrets reads. Four
 * coroutines sweep a single pressed bit from 1 up to 64, holding each step for at least stepDelay
 * seconds of real time.
 */
using System;
using System.Collections;
using UnityEngine;

public class GHLNeckController : BaseNeckController
{
	/// <summary>
	/// Loops over FretAnimators.Length, so HeadAnimators and SpriteAnimators must be at least that
	/// long; fret and head objects are shown and sprite objects hidden.
	/// </summary>
	public override void ShowInitialPose()
	{
		for (int i = 0; i < this.FretAnimators.Length; i++)
		{
			this.FretAnimators[i].gameObject.SetActive(true);
			this.HeadAnimators[i].gameObject.SetActive(true);
			this.SpriteAnimators[i].gameObject.SetActive(false);
		}
		// These run after the loop, so head entries 6 and 4 end up hidden even though the loop
		// turned them on.
		this.HeadAnimators[6].gameObject.SetActive(false);
		this.HeadAnimators[4].gameObject.SetActive(false);
	}

	public override void ApplyFretInput(Note note, bool playAnimation, bool highlighted)
	{
		// Every note handler returns here without touching any animator when fret animations are
		// off in the options.
		if (!GameOptions.FretAnimations)
		{
			return;
		}
		// 5 covers bits 0 and 2; a mask of 1 enters this branch but not the next one.
		if ((note.FretMask & 5) != 0)
		{
			this.HeadAnimators[1].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[0].Restart();
			}
		}
		// -2 as an int matches any set bit except bit 0.
		if ((note.FretMask & -2) != 0)
		{
			this.HeadAnimators[0].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[0].Restart();
			}
		}
		if ((note.FretMask & 35) != 0)
		{
			this.HeadAnimators[4].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[6].Restart();
			}
		}
		if ((note.FretMask & -25) != 0)
		{
			this.HeadAnimators[5].RestartHighlighted(highlighted);
			this.HeadAnimators[3].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[0].Restart();
			}
		}
	}

	public override void EnableRemapOnReset()
	{
		// Reverses both arrays and swaps heads 0 and 2; a second call restores the order but
		// leaves isRemapped true.
		Array.Reverse(this.FretAnimators);
		Array.Reverse(this.SpriteAnimators);
		Animator animator = this.HeadAnimators[0];
		this.HeadAnimators[0] = this.HeadAnimators[2];
		this.HeadAnimators[2] = animator;
		this.isRemapped = true;
	}

	protected override IEnumerator PulseRoutine()
	{
		float time = Time.realtimeSinceStartup;
		ushort pressed = 1;
		// pressed takes the values 1, 2, 4 … 64, so seven patterns are shown; the shift to 128
		// ends the loop.
		while (pressed < 128)
		{
			this.ApplyUpperFrets(pressed);
			// Uses realtimeSinceStartup, so the sweep keeps its pace even when Time.timeScale is
			// zero.
			if (time + this.stepDelay < Time.realtimeSinceStartup)
			{
				pressed = (ushort)(pressed << 1);
				time = Time.realtimeSinceStartup;
			}
			// Waits one frame; ApplyUpperFrets runs every frame, but its early return skips
			// repeated patterns.
			yield return null;
		}
		yield break;
	}

	public override void ApplyUpperFrets(ushort pressedFrets)
	{
		// Skips the work when the bits match the last applied call, so a per-frame caller only
		// pushes changes.
		if (pressedFrets == this.LastPressedFrets)
		{
			return;
		}
		ushort fret1State = 0;
		ushort fret2State = 0;
		ushort fret3State = 0;
		// Bits 0–2 set bit 1 of lanes one to three, and bits 3–5 set bit 2 of the same lanes. For
		// example, pressedFrets 9 gives fret1State 3 and leaves the other two lanes at 0. Bit 6
		// reaches no lane, so 64 clears all three.
		if ((pressedFrets & 1) != 0)
		{
			fret1State |= 1;
		}
		if ((pressedFrets & 2) != 0)
		{
			fret2State |= 1;
		}
		if ((pressedFrets & 4) != 0)
		{
			fret3State |= 1;
		}
		if ((pressedFrets & 8) != 0)
		{
			fret1State |= 2;
		}
		if ((pressedFrets & 16) != 0)
		{
			fret2State |= 2;
		}
		if ((pressedFrets & 32) != 0)
		{
			fret3State |= 2;
		}
		// When remapped, each lane with any state also gets bit 4, so 9 becomes a fret1State of 7.
		if (this.isRemapped)
		{
			if (fret1State != 0)
			{
				fret1State |= 4;
			}
			if (fret2State != 0)
			{
				fret2State |= 4;
			}
			if (fret3State != 0)
			{
				fret3State |= 4;
			}
		}
		(this.FretAnimators[0] as GHLFret_Animator).ApplyState(this.ColorPalette, 0, fret1State);
		(this.FretAnimators[1] as GHLFret_Animator).ApplyState(this.ColorPalette, 1, fret2State);
		(this.FretAnimators[2] as GHLFret_Animator).ApplyState(this.ColorPalette, 2, fret3State);
		// Stored only after all three lanes are applied, for the comparison at the top.
		this.LastPressedFrets = pressedFrets;
	}

	public override void OnSustainChanged(ushort frets)
	{
	}

	/// <summary>
	/// Reads HeadAnimators[8] and SpriteAnimators[7], so those arrays need at least nine and eight
	/// entries.
	/// </summary>
	public override void ApplyOpenStrum(Note note, bool playAnimation, bool highlighted)
	{
		if (!GameOptions.FretAnimations)
		{
			return;
		}
		// -65 matches any set bit except bit 6.
		if ((note.FretMask & -65) != 0)
		{
			this.HeadAnimators[1].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[0].Play();
			}
		}
		if ((note.FretMask & -101) != 0)
		{
			this.HeadAnimators[0].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Restart();
			}
		}
		if ((note.FretMask & 47) != 0)
		{
			this.HeadAnimators[8].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[7].Restart();
			}
		}
		if ((note.FretMask & -88) != 0)
		{
			this.HeadAnimators[4].RestartHighlighted(highlighted);
			this.HeadAnimators[6].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Play();
			}
		}
	}

	public override void RotateAnimatorsDown()
	{
		Array.Reverse(this.FretAnimators);
		Array.Reverse(this.SpriteAnimators);
		Animator animator = this.HeadAnimators[0];
		this.HeadAnimators[0] = this.HeadAnimators[2];
		this.HeadAnimators[2] = animator;
		this.isRemapped = true;
	}

	protected override IEnumerator StrobeRoutine()
	{
		float time = Time.realtimeSinceStartup;
		ushort pressed = 1;
		while (pressed < 128)
		{
			this.ApplyUpperFrets(pressed);
			if (time + this.stepDelay < Time.realtimeSinceStartup)
			{
				pressed = (ushort)(pressed << 1);
				time = Time.realtimeSinceStartup;
			}
			yield return null;
		}
		yield break;
	}

	public override void ApplyHeldFrets(Note note, bool playAnimation, bool highlighted)
	{
		if (!GameOptions.FretAnimations)
		{
			return;
		}
		// 69 covers bits 0, 2 and 6; 10 covers bits 1 and 3; 61 covers bits 0 and 2–5.
		if ((note.FretMask & 69) != 0)
		{
			this.HeadAnimators[0].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Restart();
			}
		}
		if ((note.FretMask & 10) != 0)
		{
			this.HeadAnimators[1].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Restart();
			}
		}
		if ((note.FretMask & 61) != 0)
		{
			this.HeadAnimators[2].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[6].Restart();
			}
		}
		if ((note.FretMask & -3) != 0)
		{
			this.HeadAnimators[4].RestartHighlighted(highlighted);
			this.HeadAnimators[6].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Restart();
			}
		}
	}

	public override void HideAllNotes()
	{
		for (int i = 0; i < this.FretAnimators.Length; i++)
		{
			this.FretAnimators[i].gameObject.SetActive(false);
			this.HeadAnimators[i].gameObject.SetActive(false);
			this.SpriteAnimators[i].gameObject.SetActive(false);
		}
		// These run after the loop and hide head entries 3 and 4 even if they lie beyond
		// FretAnimators.Length.
		this.HeadAnimators[3].gameObject.SetActive(false);
		this.HeadAnimators[4].gameObject.SetActive(false);
	}

	protected override IEnumerator CreateNeckRoutine()
	{
		float time = Time.realtimeSinceStartup;
		ushort pressed = 1;
		while (pressed < 128)
		{
			this.ApplyUpperFrets(pressed);
			if (time + this.stepDelay < Time.realtimeSinceStartup)
			{
				pressed = (ushort)(pressed << 1);
				time = Time.realtimeSinceStartup;
			}
			yield return null;
		}
		yield break;
	}

	protected override IEnumerator SustainPulseRoutine()
	{
		float time = Time.realtimeSinceStartup;
		ushort pressed = 1;
		while (pressed < 128)
		{
			this.ApplyUpperFrets(pressed);
			if (time + this.stepDelay < Time.realtimeSinceStartup)
			{
				pressed = (ushort)(pressed << 1);
				time = Time.realtimeSinceStartup;
			}
			yield return null;
		}
		yield break;
	}

	public override void HandleOpenHitToggle(bool highlighted)
	{
	}

	public override void RotateAnimatorsLeft()
	{
		Array.Reverse(this.FretAnimators);
		Array.Reverse(this.SpriteAnimators);
		// Entries 0 and 3 are overwritten rather than swapped: index 0 takes head 6, and index 3
		// takes the former head 1, which also stays at index 1.
		Animator animator = this.HeadAnimators[1];
		this.HeadAnimators[0] = this.HeadAnimators[6];
		this.HeadAnimators[3] = animator;
		this.isRemapped = true;
	}

	public override void RotateAnimatorsRight()
	{
		Array.Reverse(this.FretAnimators);
		Array.Reverse(this.SpriteAnimators);
		Animator animator = this.HeadAnimators[0];
		this.HeadAnimators[1] = this.HeadAnimators[4];
		this.HeadAnimators[5] = animator;
		// Clearing the flag stops ApplyUpperFrets from adding bit 4 to the lane states.
		this.isRemapped = false;
	}

	public override void HandleNoteEvent(Note note, bool playAnimation, bool highlighted)
	{
		if (!GameOptions.FretAnimations)
		{
			return;
		}
		// 9, 18 and 36 pair bit n with bit n+3 for lanes 0–2, which is the same grouping
		// ApplyUpperFrets uses for lane states.
		if ((note.FretMask & 9) != 0)
		{
			this.HeadAnimators[0].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[0].Restart();
			}
		}
		if ((note.FretMask & 18) != 0)
		{
			this.HeadAnimators[1].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Restart();
			}
		}
		if ((note.FretMask & 36) != 0)
		{
			this.HeadAnimators[2].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[2].Restart();
			}
		}
		// Bit 6 has no lane of its own and restarts heads 3 and 4 together.
		if ((note.FretMask & 64) != 0)
		{
			this.HeadAnimators[3].RestartHighlighted(highlighted);
			this.HeadAnimators[4].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Restart();
			}
		}
	}

	public override void ClearPendingNotes()
	{
	}

	/// <summary>
	/// Seconds of real time per sweep step; at 0.1 a full seven-step sweep lasts at least 0.7
	/// seconds.
	/// </summary>
	private float stepDelay = 0.1f;

	/// <summary>
	/// Set by the reverse-and-swap remaps and by RotateAnimatorsLeft, and cleared by
	/// RotateAnimatorsRight.
	/// </summary>
	private bool isRemapped;
}
