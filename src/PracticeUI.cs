/*
 * Shows a practice-mode stats panel as label/value rows, and the object destroys itself at start
 * outside practice mode. The rows are built once, after the game manager has a practice player,
 * either in Update or on the first ResetDisplay. Update polls the player's hit count each frame
 * and redraws the hit figures only when that count rises. LoadSongSections and LoadSongTotals set
 * the note count and length, which drive the average notes-per-second figure. SetSpeed and
 * ResetHitCounts clear the best score through ResetDisplay, which also zeroes the player's own hit
 * counter.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PracticeUI : MonoBehaviour
{
    private TextMeshProUGUI speedText;
    private TextMeshProUGUI hitPercentText;
    private TextMeshProUGUI bestHitText;
    private TextMeshProUGUI hitNotesText;
    private TextMeshProUGUI averageNpsText;
    private TextMeshProUGUI fretGhostsText;
    private TextMeshProUGUI dynamicsText;

    [SerializeField] private GameManager gameManager;
    [SerializeField] private GameObject elementRowPrefab;
    [SerializeField] private PracticeSectionDisplay sectionDisplay;

    private int bestHitPercent;
    private int hitPercent;
    private int notesHit;
    private int totalNotes;
    private int speed = 100;
    private float sectionLength;

    private bool rowBackgroundEnabled;
    private bool rowsCreated = false;

    /// <summary>
    /// Adds a row under this object, turning its background image on for every other row to stripe
    /// the list. It relies on the prefab's child order: the first text gets the localized label and
    /// the second is returned as the value field.
    /// </summary>
    private TextMeshProUGUI CreateRow(string label)
    {
        GameObject row = Instantiate(elementRowPrefab, Vector3.zero, Quaternion.identity, gameObject.transform);
        row.GetComponentsInChildren<UnityEngine.UI.Image>()[0].enabled = rowBackgroundEnabled;
        rowBackgroundEnabled = !rowBackgroundEnabled;

        TextMeshProUGUI[] texts = row.GetComponentsInChildren<TextMeshProUGUI>();

        texts[0].text = Localization.Strings.Get(label);

        return texts[1];
    }

    void Start()
    {
        if (!GlobalVariables.Instance.IsPracticeMode)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (gameManager.PracticePlayer != null)
        {
            if (!rowsCreated)
            {
                // Set before CreateRows because CreateRows calls SetSpeed, which reaches
                // ResetDisplay; without this, ResetDisplay would build the rows a second time.
                rowsCreated = true;
                CreateRows();
            }

            // Only a rise in the player's count triggers a redraw. Drops are kept in step because
            // ResetDisplay zeroes both counters together.
            if (notesHit < gameManager.PracticePlayer.NotesHit)
            {
                notesHit = gameManager.PracticePlayer.NotesHit;
                // Truncates toward zero, so 7 of 9 notes shows 77.
                hitPercent = (int)(notesHit / (float)totalNotes * 100f);

                hitPercentText.text = string.Format("<b>{0}</b>%", hitPercent);
                hitNotesText.text = string.Format("<b>{0}</b>/<b>{1}</b>", notesHit, totalNotes);

                if (fretGhostsText != null)
                {
                    fretGhostsText.text = string.Format("<b>{0}</b>", gameManager.PracticePlayer.FretsBetweenNotesValue);
                }

                if (dynamicsText != null)
                {
                    dynamicsText.text = string.Format("<b>{0}</b>/<b>{1}</b>", gameManager.PracticePlayer.GhostAndAccentNotes, gameManager.PracticePlayer.GhostAndAccentNotesTotal);
                }
            }
        }
    }
    public void LoadSongSections(List<SectionMarker> sections, int noteCount, float length)
    {
        notesHit = 0;
        totalNotes = noteCount;

        // This creates the rows if they are missing, so hitNotesText exists before the next line
        // writes to it.
        ResetHitCounts();

        hitNotesText.text = string.Format("<b>0</b>/<b>{0}</b>", noteCount);

        sectionLength = length;
        UpdateAverageNps();

        sectionDisplay.LoadSections(sections);
    }

    public void LoadSongTotals(int noteCount, float length)
    {
        notesHit = 0;
        totalNotes = noteCount;

        // Folds the last run's percent into the best score before switching to full-song totals;
        // hitPercent itself is left as it is.
        if (hitPercent > bestHitPercent)
        {
            bestHitPercent = hitPercent;
        }

        sectionLength = length;
        UpdateAverageNps();

        sectionDisplay.Clear();
    }

    public void SetSpeed(int newSpeed)
    {
        speed = newSpeed;

        speedText.text = string.Format("<b>{0}</b>%", speed);

        // Changing speed throws away both the best and the current score.
        ResetHitCounts();
    }

    public void ResetDisplay()
    {
        if (!rowsCreated)
        {
            rowsCreated = true;
            CreateRows();
        }

        hitPercent = 0;
        bestHitText.text = string.Format("<b>{0}</b>%", bestHitPercent);
        hitPercentText.text = "<b>0</b>%";

        if (fretGhostsText != null)
        {
            fretGhostsText.text = "<b>0</b>";
        }

        if (dynamicsText != null)
        {
            dynamicsText.text = string.Format("<b>0</b>/<b>{0}</b>", gameManager.PracticePlayer.GhostAndAccentNotesTotal);
        }

        hitNotesText.text = string.Format("<b>0</b>/<b>{0}</b>", totalNotes);

        // Zeroing the player's counter keeps it equal to the cached notesHit that Update compares
        // against.
        gameManager.PracticePlayer.NotesHit = 0;

        notesHit = 0;
        UpdateAverageNps();
    }
    public void ResetHitCounts()
    {
        bestHitPercent = 0;
        ResetDisplay();
    }

    private void CreateRows()
    {
        speedText = CreateRow("Speed");
        bestHitText = CreateRow("Best Hit");
        hitPercentText = CreateRow("Hit Percent");
        hitNotesText = CreateRow("Hit Notes");
        averageNpsText = CreateRow("Avg. NPS");

        // Only one of dynamicsText and fretGhostsText is ever created, which is why the other is
        // null-checked wherever it is used.
        if (gameManager.PracticePlayer.Input.Profile.IsAnyDrumsController)
        {
            dynamicsText = CreateRow("Dynamics");
        }
        else
        {
            fretGhostsText = CreateRow("Fret Ghosts");
        }

        SetSpeed(100);
    }
    private void UpdateAverageNps()
    {
        int noteGaps = totalNotes - 1;
        if (noteGaps > 0 && sectionLength > 0f)
        {
            // Counts gaps between notes over the length scaled by speed, then cuts the result to
            // two decimals. For example, 101 notes over 50 s gives 1 nps at speed 50 and 4 nps at
            // speed 200.
            averageNpsText.text = string.Format("<b>{0}</b> nps", (int)(noteGaps / (sectionLength / (speed / 100f)) * 100f) / 100f);
        }
        else
        {
            averageNpsText.text = "<b>0</b> nps";
        }
    }
}
