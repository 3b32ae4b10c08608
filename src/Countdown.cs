/*
 * Shows an on-screen countdown during long gaps between the player's notes. When HideCountdown is
 * off, Start hides the timer graphics and launches one coroutine, which repeatedly waits for the
 * previous note to end, looks at the next note, and shows the timer only when that note is at
 * least MinimumGap seconds away. While shown, the text counts down seconds or beats and the fill
 * drains from 1 to 0 across the gap. Everything fades out before the note arrives. gameManager
 * must be assigned before Start, since its ProgressTracker is read there.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Countdown : MonoBehaviour {
    [HideInInspector] public GameManager gameManager;
    private ProgressTracker progressTracker;

    [SerializeField] private Image fill;
    [SerializeField] private Image timerImage;
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private BasePlayer player;

    private bool countInBeats;

    /// <summary>
    /// Song-time seconds the next note must be ahead of the current time for a countdown to appear.
    /// </summary>
    private const int MinimumGap = 10;
    private const double StartDelay = 0.2f;

    [HideInInspector] public bool isRunning;

    private Color fadeColor = Color.white;

    private void Start() {
        if (GlobalVariables.Instance.HideCountdown) {
            gameObject.SetActive(false);
        } else {
            timerImage.enabled = false;
            timerText.enabled = false;
            fill.enabled = false;

            countInBeats = GameOptions.CountdownInBeats;
            progressTracker = gameManager.ProgressTracker;

            _ = StartCoroutine(CountdownRoutine());
        }
    }

    private IEnumerator CountdownRoutine() {
        int shownCount = 0;
        int shownSeconds = -1;
        Note trackedNote = null;

        while (true) {
            while (gameManager.SongTime < player.LastNote.EndTime + StartDelay) {
                yield return null;
            }

            var nextNote = player.NextNote;
            if (nextNote == null) {
                gameObject.SetActive(false);
                yield break;
            }

            bool showCountdown = false;
            // Each note is judged only once. A note already seen and rejected keeps showCountdown
            // false, so the timer never starts partway through that gap.
            if (nextNote != trackedNote) {
                trackedNote = nextNote;
                showCountdown = nextNote.Time >= gameManager.SongTime + MinimumGap;
            }

            if (!showCountdown) {
                yield return null;
                continue;
            }

            int targetCount = progressTracker.GetBeatIndex(player.NextNote);
            double startTime = player.LastNote.EndTime;
            double endTime = nextNote.Time;
            double duration = endTime - startTime;

            isRunning = true;
            fill.enabled = true;
            timerText.enabled = true;
            timerImage.enabled = true;

            while (gameManager.SongTime < endTime) {
                // Truncated toward zero, so 4.7 s remaining shows 4.
                int secondsLeft = (int)(endTime - gameManager.SongTime);

                if (countInBeats) {
                    if (shownCount != progressTracker.CurrentBeat) {
                        shownCount = progressTracker.CurrentBeat;
                        timerText.text = (targetCount - shownCount).ToString();
                    }
                } else if (secondsLeft != shownSeconds) {
                    shownSeconds = secondsLeft;
                    timerText.text = shownSeconds.ToString();
                }

                // Example: the last note ends at 30 and the next starts at 45. At song time 37.5
                // this gives 1 - 7.5/15 = 0.5.
                fill.fillAmount = 1f - (float)((gameManager.SongTime - startTime) / duration);

                if (secondsLeft <= 2) {
                    // Alpha is remaining time minus 2: 1 at 3 s left, 0.5 at 2.5 s and 0 at 2 s,
                    // so the timer fades out over that second.
                    fadeColor.a = (float)(endTime - gameManager.SongTime) - 2f;
                    timerImage.color = fadeColor;
                    timerText.color = fadeColor;
                    fill.color = fadeColor;
                }

                // Leaves once under 2 s remain, so the timer is gone before the note.
                if (secondsLeft <= 1)
                    break;

                yield return null;
            }

            isRunning = false;
            timerImage.enabled = false;
            timerText.enabled = false;
            fill.enabled = false;
            // Restores full opacity so the next countdown starts visible.
            fadeColor.a = 1.0f;
            timerImage.color = fadeColor;
            timerText.color = fadeColor;
            fill.color = fadeColor;
        }
    }
}
