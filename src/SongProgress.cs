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
		GameObject gameObject = GameObject.Find("Game Manager");
		gameManager = gameObject.GetComponent<GameManager>();
	}

	private void FixedUpdate()
	{
		if (!(gameManager.SongTime < 0.0))
		{
			float num;
			if (!GlobalVariables.Instance.hasStimVideo)
			{
				num = (float)(gameManager.SongTime / gameManager.songTotalTime);
			}
			else
			{
				num = (float)((gameManager.SongTime - gameManager.stimVideoPlayedTime) / (gameManager.songTotalTime - gameManager.stimVideoPlayedTime));
			}
			num = Mathf.Clamp(num, 0f, 1f);
			markerPosition.x = markerStartX + (markerEndX - markerStartX) * num;
			fillScale.x = fillMaxWidth * num;
			fillTransform.localScale = fillScale;
			markerTransform.localPosition = markerPosition;
		}
	}
}
