/*
 * Sums the score, solo bonus and combo of each active player every frame and shows them, along
 * with a streak indicator that slides between two heights. Start keeps the component disabled
 * until the game manager has players, then loads the stored high score for the current score key
 * and enables it so Update runs. In Training mode outside practice, the component stays disabled.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
	private int indicatorDirection = -1;

	private float indicatorSpeed = 0.3f;

	private float indicatorMaxY = 0.36f;

	private float indicatorMinY = 0.28f;

	public Transform IndicatorTransform;

	[SerializeField]
	private HighScoreDisplay highScoreDisplay;

	private bool modifiersActive;

	private BasePlayer[] players;

	private int totalScore;

	private int totalBonus;

	private int totalCombo;

	private int highScore;

	private int combinedScore;

	private int lastCombo;

	private Vector3 indicatorPosition;

	private bool highScoreFlashed;

	private YieldInstruction flashDelay = new WaitForSeconds(3.5f);

	private System.Collections.IEnumerator flashRoutine;

	public SpriteFont streakDisplay;

	public SpriteFont scoreDisplay;

	public StarProgress starProgress;

	/// <summary>
	/// The direction changes only on frames where the combo changed. A combo of 30 or more moves
	/// the indicator down toward indicatorMinY, and a smaller combo moves it up toward
	/// indicatorMaxY. Before any change, the direction is -1, which MoveIndicator leaves untouched.
	/// </summary>
	private void UpdateStreakDisplay()
	{
		if (lastCombo != totalCombo)
		{
			if (totalCombo >= 30)
			{
				indicatorDirection = 2;
			}
			else if (totalCombo < 30)
			{
				indicatorDirection = 1;
			}
		}
		lastCombo = totalCombo;
		streakDisplay.SetNumericValue(totalCombo);
		// The transform is written back only when MoveIndicator reports that it moved or clamped
		// the indicator.
		if (MoveIndicator(indicatorDirection))
		{
			IndicatorTransform.localPosition = indicatorPosition;
		}
	}

	private System.Collections.IEnumerator Start()
	{
		if (GlobalVariables.Instance.CurrentGameMode == StrikeCore.GameMode.Training && !GlobalVariables.Instance.IsPracticeMode)
		{
			base.enabled = false;
			yield break;
		}
		// The component stays disabled while waiting, so Update never reads a null players array.
		base.enabled = false;
		GameManager gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();
		// The iterator is created once, and an iterator cannot be replayed, so the
		// highScoreFlashed guard in Update starts it only once.
		flashRoutine = FlashHighScore();
		highScoreDisplay.SetShown(true);
		while (gameManager.Players == null || gameManager.Players.Length == 0)
		{
			yield return null;
		}
		players = gameManager.Players;
		highScore = GlobalVariables.Instance.CurrentSong.scores.GetScoreEntry(GlobalVariables.Instance.GetScoreKey()).Score;
		highScoreDisplay.SetScore(highScore);
		modifiersActive = GlobalVariables.Instance.AreModifiersActive();
		base.enabled = true;
	}

	private System.Collections.IEnumerator FlashHighScore()
	{
		highScoreDisplay.SetShown(false);
		yield return flashDelay;
		highScoreDisplay.SetShown(true);
	}

	private void UpdateTotals()
	{
		totalCombo = 0;
		totalScore = 0;
		totalBonus = 0;
		// Totals restart at zero on each call. Null entries and players whose input is inactive
		// are skipped.
		for (int i = 0; i < players.Length; i++)
		{
			BasePlayer basePlayer = players[i];
			if (!(basePlayer == null) && basePlayer.Input.IsActive)
			{
				totalScore += basePlayer.Score;
				totalBonus += basePlayer.SoloScore;
				totalCombo += basePlayer.CurrentCombo;
			}
		}
		combinedScore = totalScore + totalBonus;
		scoreDisplay.SetNumericValue(combinedScore);
	}

	private void Update()
	{
		UpdateTotals();
		UpdateStreakDisplay();
		if (!GlobalVariables.Instance.IsPracticeMode)
		{
			// Star progress uses totalScore alone, leaving out the solo bonus.
			starProgress.SetProgress(totalScore);
			// A stored high score of zero never triggers the flash.
			if (highScore != 0 && !modifiersActive && GlobalVariables.Instance.Modifiers == StrikeCore.Modifier.None && combinedScore > highScore && !highScoreFlashed)
			{
				highScoreFlashed = true;
				StartCoroutine(flashRoutine);
			}
		}
	}

	/// <summary>
	/// Returns false only when y already sits exactly on the target limit. For example, y=0.35 with
	/// speed 0.3 and deltaTime 0.05 gives 0.365 and returns true. The next frame clamps y to 0.36
	/// and returns true, and the frame after that returns false.
	/// </summary>
	private bool MoveIndicator(int indicatorDirection)
	{
		indicatorPosition = IndicatorTransform.localPosition;
		if (indicatorDirection == 1)
		{
			if (indicatorPosition.y >= indicatorMaxY)
			{
				if (indicatorPosition.y > indicatorMaxY)
				{
					indicatorPosition.y = indicatorMaxY;
					return true;
				}
				return false;
			}
			indicatorPosition.y += indicatorSpeed * Time.deltaTime;
		}
		if (indicatorDirection == 2)
		{
			if (indicatorPosition.y <= indicatorMinY)
			{
				if (indicatorPosition.y < indicatorMinY)
				{
					indicatorPosition.y = indicatorMinY;
					return true;
				}
				return false;
			}
			indicatorPosition.y -= indicatorSpeed * Time.deltaTime;
		}
		return true;
	}

	/// <summary>
	/// playerIndex must lie within players, which stays null until Start has finished waiting.
	/// </summary>
	public void DeductPlayerStars(int playerIndex)
	{
		starProgress.AddProgressFromZero(-players[playerIndex].CalculateBaseScore());
	}
}
