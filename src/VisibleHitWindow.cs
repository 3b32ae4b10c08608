using UnityEngine;

public class VisibleHitWindow : MonoBehaviour
{
	private Transform cachedTransform;

	public float VerticalOffset;

	private BasePlayer player;

	private GameManager gameManager;

	private int noteSpeed;

	private void Start()
	{
		cachedTransform = base.transform;
		player = cachedTransform.parent.GetComponent<BasePlayer>();
		noteSpeed = player.Input.Profile.noteSpeed.CurrentValue;
		gameManager = player.gameManager;
		// When hit windows are hidden, the object is destroyed instead of having its sprite
		// enabled.
		if (!GameOptions.ShowHitWindow)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		GetComponent<SpriteRenderer>().enabled = true;
		// Calling Update sizes and places the sprite before its first frame.
		Update();
	}

	private void Update()
	{
		// Height is hit window width times note speed: 0.1 at speed 5 gives 0.5.
		cachedTransform.localScale = new Vector3(cachedTransform.localScale.x, player.HitWindowWidth * noteSpeed);
		// Negated so z decreases as calibrated song time advances.
		float scroll = - (gameManager.SongTime + gameManager.CalibrationOffset);
		cachedTransform.localPosition = new Vector3(0f, 0f, scroll * noteSpeed + VerticalOffset);
	}
}
