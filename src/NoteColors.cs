/*
 * Holds a fixed palette of Unity Color values for drawing notes, frets, drums, star power and
 * solos. Per-lane colors are arrays indexed by lane, and the later fields reuse or dim earlier
 * ones. Static fields are initialized in declaration order, so each source color must stay above
 * the fields built from it.
 */
using UnityEngine;

public static class NoteColors
{
	/// <summary>
	/// The three-argument Color constructor leaves alpha at 1. This array has six entries, one more
	/// than FretLightColors, so index 5 is valid only here.
	/// </summary>
	public static readonly Color[] FretColors = new Color[6]
	{
		new Color(0f, 1f, 0f),
		new Color(1f, 0f, 0f),
		new Color(1f, 1f, 0f),
		new Color(0f, 0.541f, 1f),
		new Color(1f, 0.702f, 0f),
		new Color(0.733f, 0f, 1f)
	};

	public static readonly Color[] FretLightColors = new Color[5]
	{
		new Color(0f, 1f, 0f),
		new Color(1f, 0.549f, 0.549f),
		new Color(1f, 1f, 0.345f),
		new Color(0.47f, 0.823f, 1f),
		new Color(1f, 0.749f, 0.16f)
	};

	public static readonly Color[] DrumColors = new Color[4]
	{
		new Color(1f, 0.275f, 0.392f),
		new Color(1f, 0.9f, 0.196f),
		new Color(0.117f, 0.392f, 1f),
		new Color(0f, 1f, 0f)
	};

	public static readonly Color[] DrumLightColors = new Color[4]
	{
		new Color(1f, 0.549f, 0.549f),
		new Color(1f, 0.94f, 0.36f),
		new Color(0.38f, 0.62f, 1f),
		new Color(0.65f, 1f, 0.486f)
	};

	public static readonly Color[] FiveLaneColors = new Color[5]
	{
		new Color(0f, 1f, 0f),
		new Color(1f, 0f, 0f),
		new Color(1f, 1f, 0f),
		new Color(0f, 0.776f, 1f),
		new Color(1f, 0.827f, 0.235f)
	};

	public static readonly Color StarPowerColor = new Color(0f, 1f, 1f);

	public static readonly Color NeutralColor = new Color(1f, 1f, 1f);

	public static readonly Color StarPowerLightColor = new Color(0.321f, 1f, 1f);

	public static readonly Color StarPowerSustainColor = new Color(0.49f, 1f, 0.843f);

	public static readonly Color StarPowerSustainLightColor = new Color(0.49f, 1f, 0.843f);

	public static readonly Color StarPowerDarkColor = new Color(0f, 0.569f, 0.471f);

	public static readonly Color ActivationColor = new Color(0f, 1f, 1f);

	public static readonly Color AccentColor = new Color(1f, 0.275f, 0f);

	public static readonly Color HighlightColor = new Color(1f, 1f, 0f);

	public static readonly Color OpenNoteColor = new Color(0.86f, 0.2f, 0.98f);

	public static readonly Color SoloColor = new Color(1f, 0.808f, 0.5255f);

	/// <summary>
	/// Shares the FretLightColors array instance. readonly guards only the field, so changing an
	/// element through either name changes both.
	/// </summary>
	public static readonly Color[] GlowColors = FretLightColors;

	public static readonly Color[] OutlineColors = FretColors;

	public static readonly Color OpenHitColor = OpenNoteColor;

	public static readonly Color HeadColor = NeutralColor;

	public static readonly Color GlowColor = NeutralColor;

	public static readonly Color GlowHighlightColor = StarPowerColor;

	/// <summary>
	/// The only color built with an explicit alpha.
	/// </summary>
	public static readonly Color ShadowColor = new Color(0f, 0f, 0f, 0.5f);

	public static readonly Color ParticleColor = NeutralColor;

	public static readonly Color ParticleHighlightColor = StarPowerLightColor;

	/// <summary>
	/// Multiplying a Color by a float scales alpha too, so SoloColor (1, 0.808, 0.5255, 1) becomes
	/// (0.6, 0.4848, 0.3153, 0.6).
	/// </summary>
	public static readonly Color SoloColorDull = SoloColor * 0.6f;

	/// <summary>
	/// Reads the sixth FretColors entry, which works only because FretColors is declared and
	/// initialized above.
	/// </summary>
	public static readonly Color DrumsColor = FretColors[5];

	public static readonly Color DrumsColorLighter = NeutralColor;

	public static readonly Color DrumOpenInactive = FretColors[4] * 0.6f;

	public static readonly Color GreenInactive = DrumColors[3] * 0.6f;

	public static readonly Color RedInactive = DrumColors[0] * 0.6f;
}
