/*
 * Each physics step turns the game manager's song time into a 0–1 fraction, then widens a fill bar
 * and slides a marker to match. The manager is found by object name on enable; Start zeroes the
 * fill and keeps the marker's scene y.
 */
using UnityEngine;

public class SongProgress : MonoBehaviour
{
	private GameManager gameManager;

	public Transform fillTransform;

	public Transform markerTransform;

	[SerializeField]
	public PracticeUI practiceUI;

	private float markerStartX = 1.06f;

	private float markerEndX = 1.655f;

	private Vector3 markerPosition = new Vector3(1.06f, -0.148f, 0f);

	private Vector3 fillScale = new Vector3(0f, 0.1f, 1f);

	private float fillMaxWidth = 3.71f;

	private void Start()
	{
		fillTransform.localScale = fillScale;
		markerPosition.y = markerTransform.localPosition.y;
		markerTransform.localPosition = markerPosition;
	}

	private void OnEnable()
	{
		gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
	}

	private void FixedUpdate()
	{
		// While song time is negative, the bar keeps its last state.
		if (!(gameManager.SongTime < 0.0))
		{
			float progress;
			if (!GlobalVariables.Instance.hasStimVideo)
			{
				progress = (float)(gameManager.SongTime / gameManager.songTotalTime);
			}
			else
			{
				progress = (float)((gameManager.SongTime - gameManager.stimVideoPlayedTime) / (gameManager.songTotalTime - gameManager.stimVideoPlayedTime));
			}
			progress = Mathf.Clamp(progress, 0f, 1f);
			// With progress 0.5, x = 1.06 + 0.595 × 0.5 = 1.3575.
			markerPosition.x = markerStartX + (markerEndX - markerStartX) * progress;
			fillScale.x = fillMaxWidth * progress;
			fillTransform.localScale = fillScale;
			markerTransform.localPosition = markerPosition;
		}
	}
}
