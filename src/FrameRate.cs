/*
 * Averages the frame rate over each interval of unscaled time and shows it, coloured by speed, in
 * the TextMeshPro label on the same object.
 */
using TMPro;
using UnityEngine;

public class FrameRate : MonoBehaviour
{
	private float accumulatedFps;
	private int frameCount = 0;
	private float timeLeft;
	public float updateInterval = 0.5f;
	private TextMeshProUGUI fpsText;

	void Update()
	{
		timeLeft -= Time.unscaledDeltaTime;
		// Sums per-frame rates, so the shown value is their mean: frames of 0.01 s and 0.02 s give
		// 75, not 67.
		accumulatedFps += 1f / Time.unscaledDeltaTime;
		frameCount++;
		if (timeLeft <= 0) {
			float fps = accumulatedFps / frameCount;
			string text = string.Format("{0:N0} FPS", fps);
			fpsText.text = text;
			if (fps < 10) {
				fpsText.color = Color.red;
			}
			else if (fps < 30) {
				fpsText.color = Color.yellow;
			}
			else {
				fpsText.color = Color.green;
			}
			timeLeft = updateInterval;
			accumulatedFps = 0.0f;
			frameCount = 0;
		}
	}
	void Start()
	{
		fpsText = GetComponent<TextMeshProUGUI>();
		timeLeft = updateInterval;
	}
}
