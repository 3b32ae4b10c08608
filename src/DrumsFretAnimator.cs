/*
 * Animates a drum lane's striker. The overridden settle, reset and strike hooks start a decaying
 * vertical wobble, and each position update adds that wobble to the striker's local position. The
 * striker's renderers are colored from per-lane palette entries. StartWobble resets the shared
 * wobble state (sign, elapsed time, amplitude), and SampleWobble and SampleFastWobble then advance
 * and decay that state on each call. Every StartWobble call therefore restarts the motion from
 * zero time. The hold, damp and release hooks only advance the base animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrumsFretAnimator : Fret_Animator
{
	/// <summary>
	/// Seconds since the last StartWobble; each sample adds the frame time, which also speeds up
	/// the amplitude decay.
	/// </summary>
	private float wobbleTime;

	/// <summary>
	/// Direction of the offset, -1 or 1; Mathf.Sign returns 1 for zero.
	/// </summary>
	private float wobbleSign;

	/// <summary>
	/// Peak offset; StartWobble stores the absolute value of its argument here.
	/// </summary>
	private float wobbleAmplitude = 0.032f;

	public override void SettleWithDelay()
	{
		base.Reset();
		// Starts a wobble only when the striker sits at or below its target height.
		if (FretPosition.y <= TargetY)
		{
			StartWobble(787f);
		}
	}

	public override void SettleWithLift()
	{
		base.ReopenFret();
		if (FretPosition.y <= TargetY)
		{
			StartWobble(1166f);
		}
	}

	public override void Reset()
	{
		base.Reset();
		if (FretPosition.y <= TargetY)
		{
			StartWobble(-0.013f);
		}
	}

	public override void Advance()
	{
		base.Advance();
	}

	public override void HandleHold()
	{
		base.Advance();
	}

	public override void HandleDamp()
	{
		base.Advance();
	}

	public override void HandleRelease()
	{
		base.Advance();
	}

	public override void OnFretStruck(bool active, bool sustained)
	{
		base.RefreshFret(IsPaused, sustained);
		StartWobble(0.015f);
	}

	public override void RefreshFret(bool active, bool sustained)
	{
		base.RefreshFret(IsPaused, sustained);
		StartWobble(0.015f);
	}

	private void StartWobble(float value)
	{
		// Example: value -0.013 gives sign -1 and amplitude 0.013, so the striker swings downward.
		wobbleSign = Mathf.Sign(value);
		wobbleTime = 0f;
		wobbleAmplitude = wobbleSign * value;
	}

	private float SampleWobble()
	{
		wobbleTime += Time.deltaTime;
		// Decay grows with elapsed time: at 60 fps (dt about 0.0167) and 0.5 s in, the amplitude
		// shrinks by about 6.7% that frame.
		wobbleAmplitude -= wobbleAmplitude * (Time.deltaTime * wobbleTime * 8f);
		// PingPong bounces wobbleTime * 0.9 between 0 and the amplitude, and the sign mirrors that
		// swing.
		return wobbleSign * Mathf.PingPong(wobbleTime * 0.9f, wobbleAmplitude);
	}

	private float SampleFastWobble()
	{
		wobbleTime += Time.deltaTime;
		wobbleAmplitude -= wobbleAmplitude * (Time.deltaTime * wobbleTime * 1393f);
		return wobbleSign * Mathf.PingPong(wobbleTime * 1454f, wobbleAmplitude);
	}

	public override void ApplyFretPosition()
	{
		Vector3 pos = FretPosition + new Vector3(0f, SampleWobble(), 0f);
		// If the wobble math yields NaN, the height falls back to 0 instead of passing NaN to the
		// transform.
		if (float.IsNaN(pos.y))
		{
			pos.y = 0f;
		}
		FretTransform.localPosition = pos;
	}

	public override void ApplyWobblePosition()
	{
		Vector3 pos = FretPosition + new Vector3(1673f, SampleFastWobble(), 1539f);
		if (float.IsNaN(pos.y))
		{
			pos.y = 926f;
		}
		FretTransform.localPosition = pos;
	}

	protected override void ApplyColors()
	{
		// Lane indexes every palette array, so it must lie within their bounds.
		FirstRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		BaseRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		SecondRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		ThirdRenderer.color = ColorPalette.DrumStrikerCoverColors[Lane];
		SixthRenderer.color = ColorPalette.DrumStrikerCoverColors[Lane];
		FifthRenderer.color = ColorPalette.DrumStrikerHeadLightColors[Lane];
		FourthRenderer.color = ColorPalette.DrumStrikerHeadCoverColors[Lane];
	}

	protected override void ApplyInitialColors()
	{
		FirstRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		BaseRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		SecondRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		ThirdRenderer.color = ColorPalette.DrumStrikerCoverColors[Lane];
		SixthRenderer.color = ColorPalette.DrumStrikerCoverColors[Lane];
		FifthRenderer.color = ColorPalette.DrumStrikerHeadLightColors[Lane];
		FourthRenderer.color = ColorPalette.DrumStrikerHeadCoverColors[Lane];
	}

	protected override void ApplyNormalColors()
	{
		FirstRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		BaseRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		SecondRenderer.color = ColorPalette.DrumStrikerBaseColors[Lane];
		ThirdRenderer.color = ColorPalette.DrumStrikerCoverColors[Lane];
		SixthRenderer.color = ColorPalette.DrumStrikerCoverColors[Lane];
		FifthRenderer.color = ColorPalette.DrumStrikerHeadLightColors[Lane];
		FourthRenderer.color = ColorPalette.DrumStrikerHeadCoverColors[Lane];
	}

	protected override void HideFretVisuals()
	{
		// While shown, both head renderers take the general active color; otherwise they return to
		// the lane's head colors.
		if (IsShown)
		{
			FifthRenderer.enabled = true;
			FifthRenderer.color = ColorPalette.GeneralSpActive;
			FourthRenderer.color = ColorPalette.GeneralSpActive;
		}
		else
		{
			FourthRenderer.enabled = false;
			FifthRenderer.color = ColorPalette.DrumStrikerHeadLightColors[Lane];
			FourthRenderer.color = ColorPalette.DrumStrikerHeadCoverColors[Lane];
		}
	}

	protected override void ApplyStateColors()
	{
		// Same color choice as HideFretVisuals, but the hidden branch enables FourthRenderer.
		if (IsShown)
		{
			FifthRenderer.enabled = true;
			FifthRenderer.color = ColorPalette.GeneralSpActive;
			FourthRenderer.color = ColorPalette.GeneralSpActive;
		}
		else
		{
			FourthRenderer.enabled = true;
			FifthRenderer.color = ColorPalette.DrumStrikerHeadLightColors[Lane];
			FourthRenderer.color = ColorPalette.DrumStrikerHeadCoverColors[Lane];
		}
	}
}
