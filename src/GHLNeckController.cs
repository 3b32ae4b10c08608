using System;
using System.Collections;
using UnityEngine;

public class GHLNeckController : BaseNeckController
{
	public override void ShowInitialPose()
	{
		for (int i = 0; i < this.FretAnimators.Length; i++)
		{
			this.FretAnimators[i].gameObject.SetActive(true);
			this.HeadAnimators[i].gameObject.SetActive(true);
			this.SpriteAnimators[i].gameObject.SetActive(false);
		}
		this.HeadAnimators[6].gameObject.SetActive(false);
		this.HeadAnimators[4].gameObject.SetActive(false);
	}

	public override void ApplyFretInput(Note note, bool playAnimation, bool highlighted)
	{
		if (!GameOptions.FretAnimations)
		{
			return;
		}
		if ((note.FretMask & 5) != 0)
		{
			this.HeadAnimators[1].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[0].RestartAndPlay();
			}
		}
		if ((note.FretMask & -2) != 0)
		{
			this.HeadAnimators[0].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[0].Replay();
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
		Array.Reverse(this.FretAnimators);
		Array.Reverse(this.SpriteAnimators);
		Animator animator = this.HeadAnimators[0];
		Animator animator2 = this.HeadAnimators[2];
		this.HeadAnimators[0] = animator2;
		this.HeadAnimators[2] = animator;
		this.isRemapped = true;
	}

	protected override IEnumerator PulseRoutine()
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

	public override void ApplyUpperFrets(ushort pressedFrets)
	{
		if (pressedFrets == this.MaxAngle)
		{
			return;
		}
		ushort num = 0;
		ushort num2 = 0;
		ushort num3 = 0;
		if ((pressedFrets & 1) != 0)
		{
			num |= 1;
		}
		if ((pressedFrets & 2) != 0)
		{
			num2 |= 1;
		}
		if ((pressedFrets & 4) != 0)
		{
			num3 |= 1;
		}
		if ((pressedFrets & 8) != 0)
		{
			num |= 2;
		}
		if ((pressedFrets & 16) != 0)
		{
			num2 |= 2;
		}
		if ((pressedFrets & 32) != 0)
		{
			num3 |= 2;
		}
		if (this.isRemapped)
		{
			if (num != 0)
			{
				num |= 4;
			}
			if (num2 != 0)
			{
				num2 |= 4;
			}
			if (num3 != 0)
			{
				num3 |= 4;
			}
		}
		(this.FretAnimators[0] as GHLFret_Animator).ApplyState(this.CurrentState, 0, num);
		(this.FretAnimators[1] as GHLFret_Animator).ApplyState(this.CurrentState, 1, num2);
		(this.FretAnimators[2] as GHLFret_Animator).ApplyState(this.CurrentState, 2, num3);
		this.MaxAngle = pressedFrets;
	}

	public override void OnSustainChanged(ushort frets)
	{
	}

	public override void ApplyOpenStrum(Note note, bool playAnimation, bool highlighted)
	{
		if (!GameOptions.FretAnimations)
		{
			return;
		}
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
				this.SpriteAnimators[1].RestartAndPlay();
			}
		}
		if ((note.FretMask & 47) != 0)
		{
			this.HeadAnimators[8].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[7].RestartAndPlay();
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
		Animator animator2 = this.HeadAnimators[2];
		this.HeadAnimators[0] = animator2;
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
				this.SpriteAnimators[1].Replay();
			}
		}
		if ((note.FretMask & 61) != 0)
		{
			this.HeadAnimators[2].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[6].RestartAndPlay();
			}
		}
		if ((note.FretMask & -3) != 0)
		{
			this.HeadAnimators[4].RestartHighlighted(highlighted);
			this.HeadAnimators[6].RestartHighlighted(highlighted);
			if (playAnimation)
			{
				this.SpriteAnimators[1].Replay();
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

	public override void HandleOpenHitToggle(bool enabled)
	{
	}

	public override void RotateAnimatorsLeft()
	{
		Array.Reverse(this.FretAnimators);
		Array.Reverse(this.SpriteAnimators);
		Animator animator = this.HeadAnimators[1];
		Animator animator2 = this.HeadAnimators[6];
		this.HeadAnimators[0] = animator2;
		this.HeadAnimators[3] = animator;
		this.isRemapped = true;
	}

	public override void RotateAnimatorsRight()
	{
		Array.Reverse(this.FretAnimators);
		Array.Reverse(this.SpriteAnimators);
		Animator animator = this.HeadAnimators[0];
		Animator animator2 = this.HeadAnimators[4];
		this.HeadAnimators[1] = animator2;
		this.HeadAnimators[5] = animator;
		this.isRemapped = false;
	}

	public override void HandleNoteEvent(Note note, bool playAnimation, bool highlighted)
	{
		if (!GameOptions.FretAnimations)
		{
			return;
		}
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

	private float stepDelay = 0.1f;

	private bool isRemapped;
}
