/*
 * Animates one lane's striker, a stack of seven sprite renderers, by moving it down toward a
 * target height, recolouring it and reordering how it sorts. Start caches the resting local height
 * and derives a hidden height above it and an open height below it. Each frame, Update moves the
 * cached position, picks the sorting band and head colours, writes the position to the transform,
 * and then clips the stack with the mask based on that new transform height. IsActive, set by
 * Reset, Advance and ReopenFret, selects the target height, and RefreshFret and ResetFretState
 * lift the striker back to the hidden height.
 */
using UnityEngine;

public class Fret_Animator : BaseFretAnimator
{
	private float hiddenY;

	private float restY;

	private float openY;

	protected bool IsShown;

	protected Transform FretTransform;

	public SpriteRenderer BaseRenderer;

	public SpriteRenderer SecondRenderer;

	public SpriteRenderer FirstRenderer;

	public SpriteRenderer ThirdRenderer;

	public SpriteRenderer SixthRenderer;

	public SpriteRenderer FifthRenderer;

	public SpriteRenderer FourthRenderer;

	public SpriteMask FretMask;

	public Sprite NormalSprite;

	public Sprite AltSprite;

	public Sprite PressedSprite;

	public Sprite DisabledSprite;

	public UnityEngine.Color TintColor;

	protected Vector3 FretPosition;

	protected float TargetY;

	protected virtual void ApplyInitialColors()
	{
		FirstRenderer.color = ColorPalette.GuitarStrikerBaseColors[Lane];
		BaseRenderer.color = ColorPalette.GuitarStrikerBaseColors[Lane];
		SecondRenderer.color = ColorPalette.GuitarStrikerBaseColors[Lane];
		ThirdRenderer.color = ColorPalette.GuitarStrikerCoverColors[Lane];
		SixthRenderer.color = ColorPalette.GuitarStrikerCoverColors[Lane];
		FifthRenderer.color = ColorPalette.GuitarStrikerHeadLightColors[Lane];
		FourthRenderer.color = ColorPalette.GuitarStrikerHeadCoverColors[Lane];
	}

	/// <summary>
	/// Lifting to hiddenY makes Update lower the striker again. If frozen is true, it stays parked
	/// there, because UpdatePosition returns at once while IsPaused is set.
	/// </summary>
	public override void RefreshFret(bool frozen, bool shown)
	{
		IsPaused = frozen;
		FretPosition.y = hiddenY;
		IsShown = shown;
	}

	/// <summary>
	/// Units per second. With a deltaTime of 0.02, the striker drops 0.0055 per frame, or 0.011
	/// once it is below restY.
	/// </summary>
	private float speed = 0.275f;

	/// <summary>
	/// Reads the transform, which ApplyFretPosition has already updated this frame. Below restY,
	/// the head and base renderers draw only inside FretMask, and SecondRenderer is hidden.
	/// </summary>
	private void UpdateMask()
	{
		if (FretTransform.localPosition.y < restY)
		{
			SecondRenderer.enabled = false;
			FifthRenderer.maskInteraction = FourthRenderer.maskInteraction = BaseRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
			FretMask.enabled = true;
		}
		else
		{
			SecondRenderer.enabled = true;
			FifthRenderer.maskInteraction = FourthRenderer.maskInteraction = BaseRenderer.maskInteraction = SpriteMaskInteraction.None;
			FretMask.enabled = false;
		}
	}

	private void UpdateState()
	{
		// Above restY, the striker is still falling from hiddenY and draws in the high band. At or
		// below rest, the shown state ends and the striker returns to the low band.
		if (FretPosition.y > restY)
		{
			SetHighSortingOrder();
		}
		else
		{
			IsShown = false;
			SetLowSortingOrder();
		}
		if (IsActive)
		{
			IsShown = false;
			FifthRenderer.enabled = true;
		}
		else
		{
			FifthRenderer.enabled = false;
		}
		ApplyStateColors();
	}

	private void UpdatePosition()
	{
		if (IsPaused)
		{
			return;
		}
		// The striker only ever moves downward. Reaching or passing the target snaps it there. For
		// example, when the striker is deactivated at openY, the target becomes restY, which is
		// above it, so it jumps straight back up.
		TargetY = (IsActive ? openY : restY);
		if (FretPosition.y > TargetY)
		{
			if (!IsPaused)
			{
				float speedFactor = 1f;
				if (FretPosition.y < restY)
				{
					speedFactor = 2f;
				}
				FretPosition.y -= Time.deltaTime * speed * speedFactor;
			}
		}
		else
		{
			FretPosition.y = TargetY;
		}
	}

	public override void Reset()
	{
		IsActive = false;
	}

	public override void Advance()
	{
		IsActive = true;
	}

	/// <summary>
	/// A shown striker gives both head renderers the flame colour. Otherwise, both return to their
	/// lane colours.
	/// </summary>
	protected virtual void ApplyStateColors()
	{
		if (IsShown)
		{
			FifthRenderer.enabled = true;
			FifthRenderer.color = ColorPalette.StrikerHitFlame;
			FourthRenderer.color = ColorPalette.StrikerHitFlame;
		}
		else
		{
			FourthRenderer.enabled = true;
			FifthRenderer.color = ColorPalette.GuitarStrikerHeadLightColors[Lane];
			FourthRenderer.color = ColorPalette.GuitarStrikerHeadCoverColors[Lane];
		}
	}

	public virtual void ApplyFretPosition()
	{
		FretTransform.localPosition = FretPosition;
	}

	public override void ResetFretState(bool frozen, bool shown)
	{
		IsPaused = frozen;
		FretPosition.y = hiddenY;
		IsShown = shown;
	}

	public virtual void ApplyFretPositionInstant()
	{
		FretTransform.localPosition = FretPosition;
	}

	public override void ReopenFret()
	{
		IsActive = true;
	}

	public virtual void ApplyFretPositionSmooth()
	{
		FretTransform.localPosition = FretPosition;
	}

	/// <summary>
	/// These baselines must exist before Update runs. For example, if the local y is 0, then
	/// hiddenY is 0.0375, restY is 0 and openY is -0.0175.
	/// </summary>
	private void Start()
	{
		FretTransform = BaseRenderer.transform;
		FretPosition = FretTransform.localPosition;
		hiddenY = FretTransform.localPosition.y + 0.0375f;
		restY = FretTransform.localPosition.y;
		openY = FretTransform.localPosition.y - 0.0175f;
		ApplyInitialColors();
		SetLowSortingOrder();
	}

	protected virtual void ApplyColors()
	{
		FirstRenderer.color = ColorPalette.GuitarStrikerBaseColors[Lane];
		BaseRenderer.color = ColorPalette.GuitarStrikerBaseColors[Lane];
		SecondRenderer.color = ColorPalette.GuitarStrikerBaseColors[Lane];
		ThirdRenderer.color = ColorPalette.GuitarStrikerCoverColors[Lane];
		SixthRenderer.color = ColorPalette.GuitarStrikerCoverColors[Lane];
		FifthRenderer.color = ColorPalette.GuitarStrikerHeadLightColors[Lane];
		FourthRenderer.color = ColorPalette.GuitarStrikerHeadCoverColors[Lane];
	}

	/// <summary>
	/// The relative order of the renderers is the same as in the high band, so only the band
	/// changes.
	/// </summary>
	private void SetLowSortingOrder()
	{
		FirstRenderer.sortingOrder = -999;
		SecondRenderer.sortingOrder = -998;
		ThirdRenderer.sortingOrder = -998;
		BaseRenderer.sortingOrder = -997;
		FourthRenderer.sortingOrder = -996;
		FifthRenderer.sortingOrder = -995;
		SixthRenderer.sortingOrder = -994;
	}

	private void SetHighSortingOrder()
	{
		FirstRenderer.sortingOrder = 20000;
		SecondRenderer.sortingOrder = 20001;
		ThirdRenderer.sortingOrder = 20001;
		BaseRenderer.sortingOrder = 20002;
		FourthRenderer.sortingOrder = 20003;
		FifthRenderer.sortingOrder = 20004;
		SixthRenderer.sortingOrder = 20005;
	}

	/// <summary>
	/// This order matters. The position moves first, then the state is read from it, then it is
	/// written to the transform, and the mask is set last from the written transform.
	/// </summary>
	private void Update()
	{
		UpdatePosition();
		UpdateState();
		ApplyFretPosition();
		UpdateMask();
	}

	/// <summary>
	/// These hooks do nothing unless a subclass overrides them.
	/// </summary>
	protected virtual void ApplyNormalColors()
	{
	}

	protected virtual void HideFretVisuals()
	{
	}

	public virtual void ApplyWobblePosition()
	{
	}
}
