/*
 * Drives a star meter from note counts. AddProgressFromZero turns the total note count into
 * thresholds using StepValues. SetProgress then advances the star step, swaps sprites, plays
 * particles, and scales the fill bar and marker within the current step. SetProgress relies on
 * Start having turned markerTravel into a distance.
 */
using UnityEngine;

public class StarProgress : MonoBehaviour
{
	public Transform fillTransform = null;

	public Transform markerTransform = null;

	public SpriteRenderer primaryRenderer;

	public SpriteRenderer secondaryRenderer;

	public Sprite[] frameSprites;

	[SerializeField]
	private ParticleSystem starParticles;

	private int currentStep = default(int);

	private int stepStart = default(int);

	private int stepSize = default(int);

	private int totalNotes = default(int);

	private float markerY = default(float);

	private float previousFill = default(float);

	public void Start()
	{
		secondaryRenderer.sprite = (primaryRenderer.sprite = null);
		// Turns the end X into a distance from the start X, e.g. 1.63 - 1.07 = 0.56.
		markerTravel -= markerStartX;
		markerY = markerTransform.localPosition.y;
		if (!GameOptions.ParticlesEnabled)
		{
			ParticleSystem.EmissionModule emission = starParticles.emission;
			emission.enabled = false;
		}
	}

	public void Reset()
	{
		currentStep = 0;
		stepSize = 0;
		stepStart = 0;
		secondaryRenderer.sprite = (primaryRenderer.sprite = null);
	}

	public void AddProgressFromZero(int notes)
	{
		if (!GlobalVariables.Instance.IsPracticeMode)
		{
			// Notes accumulate across calls, and each call restarts the meter from step zero.
			totalNotes += notes;
			Reset();
			// With 100 total notes the thresholds become 10, 50, 100, 200 and so on.
			for (int i = 0; i < stepThresholds.Length; i++)
			{
				stepThresholds[i] = Mathf.CeilToInt(totalNotes * StepValues[i]);
			}
		}
	}

	public void SetProgress(int value)
	{
		// Once the last step is reached, or the value is unchanged, nothing is redone.
		if (stepThresholds != null && currentStep != maxStep && value != lastValue)
		{
			int nextThreshold = stepThresholds[currentStep];
			lastValue = value;
			// One large jump can pass several thresholds in a single call.
			while (currentStep < maxStep && value >= nextThreshold)
			{
				stepStart = nextThreshold;
				nextThreshold = stepThresholds[++currentStep];
				secondaryRenderer.sprite = (primaryRenderer.sprite = frameSprites[currentStep]);
				starParticles.Play();
				if (currentStep == maxStep)
				{
					fillTransform.localScale = new Vector3(fillWidth, 0.15f, 1f);
					markerTransform.localPosition = new Vector3(markerStartX + markerTravel, markerY, 0f);
					return;
				}
				stepSize = nextThreshold - stepStart;
			}
			previousFill = currentFill;
			// Before the first threshold stepSize is zero, so fill is measured from zero.
			if (stepSize > 0)
			{
				// With thresholds 10 and 50 and value 30, fill is (30 - 10) / 40 = 0.5, and the
				// marker sits at 1.07 + 0.56 * 0.5 = 1.35.
				currentFill = ((float)value - (float)stepStart) / (float)stepSize;
			}
			else
			{
				currentFill = (float)value / (float)nextThreshold;
			}
			if (currentFill != previousFill)
			{
				fillTransform.localScale = new Vector3(fillWidth * currentFill, 0.15f, 1f);
				markerTransform.localPosition = new Vector3(markerStartX + markerTravel * currentFill, markerY, 0f);
			}
		}
	}

	public static readonly float[] StepValues = new float[9] { 0.1f, 0.5f, 1f, 2f, 2.8f, 3.6f, 4.4f, 5.2f, 6f };

	private int[] stepThresholds = new int[9];

	private int maxStep = 7;

	private float fillWidth = 3.51f;

	private float markerStartX = 1.07f;

	private float markerTravel = 1.63f;

	private float currentFill = -1f;

	private int lastValue = -1;
}
