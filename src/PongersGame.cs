using TMPro;
using UnityEngine;

/// <summary>The Pong mini-game's score keeper.</summary>
public class PongersGame : MonoBehaviour
{
    public TextMeshProUGUI LeftScoreText;
    public TextMeshProUGUI RightScoreText;
    public int LeftScore { get; private set; }
    public int RightScore { get; private set; }

    /// <summary>The ball went out at the right end (the left player scores) or the left end.</summary>
    public void ScoreEnemy(bool outOnRight)
    {
        if (outOnRight) LeftScore++;
        else RightScore++;
        LeftScoreText.text = LeftScore.ToString();
        RightScoreText.text = RightScore.ToString();
    }
}
