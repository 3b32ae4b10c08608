using UnityEngine;

/// <summary>A fret (striker) at the bottom of the highway: pressed, held, hit and sustaining states.</summary>
public abstract class BaseFretAnimator : MonoBehaviour, IFretListener
{
	public int Lane;

	public NoteColorPalette ColorPalette { get; set; }

	protected bool IsPaused;

	protected bool IsActive;

	public bool IsHeld { get; private set; }

	public bool IsSustaining;

	public abstract void RefreshFret(bool frozen, bool shown);

	public abstract void Reset();

	public abstract void Advance();

	public virtual void ResetFretState(bool frozen, bool shown)
	{
	}

	public virtual void ReopenFret()
	{
	}

	public void Press()
	{
		IsHeld = true;
		Advance();
	}

	public void Release()
	{
		IsHeld = false;
		Reset();
	}

	public void Hit(bool sustained, bool shown)
	{
		IsSustaining = sustained;
		OnFretStruck(IsActive, shown);
	}

	public virtual void OnFretStruck(bool active, bool shown)
	{
		RefreshFret(IsPaused, shown);
	}

	public virtual void SettleWithDelay()
	{
	}

	public virtual void SettleWithLift()
	{
	}

	public virtual void HandleHold()
	{
	}

	public virtual void HandleDamp()
	{
	}

	public virtual void HandleRelease()
	{
	}
}

/// <summary>A six-fret striker: a black and a white key, each shown pressed or not.</summary>
public class GHLFret_Animator : BaseFretAnimator
{
	public SpriteRenderer BlackRenderer;

	public SpriteRenderer WhiteRenderer;

	public Sprite NormalSprite;

	public Sprite PressedSprite;

	public ushort State { get; private set; }

	/// <summary>State bits: 1 black pressed, 2 white pressed, 4 lefty remap.</summary>
	public void ApplyState(NoteColorPalette palette, int index, ushort state)
	{
		State = state;
		bool remapped = (state & 4) != 0;
		int lane = remapped ? 2 - index : index;
		BlackRenderer.sprite = (state & 1) != 0 ? PressedSprite : NormalSprite;
		WhiteRenderer.sprite = (state & 2) != 0 ? PressedSprite : NormalSprite;
		BlackRenderer.color = palette.SixFretStrikerBaseColors[lane];
		WhiteRenderer.color = palette.SixFretStrikerBaseColors[lane + 3];
	}

	public override void RefreshFret(bool frozen, bool shown)
	{
		IsPaused = frozen;
	}

	public override void Reset()
	{
		IsActive = false;
	}

	public override void Advance()
	{
		IsActive = true;
	}
}
