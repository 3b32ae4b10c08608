/// <summary>A player's results for one song.</summary>
public class PlayerStats
{
    public int score;
    public int soloScore;
    public int combo;
    public int notesHit;
    public int totalNotes;
    public int starPowersHit;
    public int totalStarPowers;
    public SectionNotesInfo[] sectionNotesInfo;
    public int starPowerAccrued;
    public int timeInSP;
    public int overstrums;
    public int activations;
    public int noteScore;
    public int sustainScore;
    public int starPowerScore;
    public int comboScore;
    public int fretsBetweenNotes;
    public int ghostNotes;
    public int accentNotes;
    public int ghostNotesTotal;
    public int accentNotesTotal;
    public int chartBaseScore;
    public int stars;
    public bool isRemotePlayer;
    public bool versusWinner;

    /// <summary>
    /// The solo bonus is added on top of the note score.
    /// </summary>
    public int TotalScore => score + soloScore;
    /// <summary>
    /// A chart with no notes also counts as a full combo, since 0 equals 0.
    /// </summary>
    public bool IsFC => notesHit == totalNotes;
    /// <summary>
    /// A percentage from 0 to 100. For example, 45 of 60 notes gives 75. A chart with no notes
    /// gives 0 instead of dividing by zero.
    /// </summary>
    public float Accuracy => totalNotes == 0 ? 0f : notesHit * 100f / totalNotes;
}

public struct SectionNotesInfo
{
    public int numberOfHitNotes;
    public int numberOfTotalNotes;
}
