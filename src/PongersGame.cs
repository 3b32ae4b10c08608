using TMPro;
using UnityEngine;

/// <summary>The Pong mini-game's score keeper.</summary>
public class PongersGame : MonoBehaviour
{
    public TextMeshProUGUI LeftScoreText;
    public TextMeshProUGUI RightScoreText;
    public Ball BallPrefab;
    public int LeftScore { get; private set; }
    public int RightScore { get; private set; }

    /// <summary>Launches the ball that the paddles find as "Ball(Clone)".</summary>
    void Start()
    {
        Ball ball = Instantiate(BallPrefab);
        ball.GameController = this;
        ball.gameObject.SetActive(true);
    }

    /// <summary>The ball went out at the right end (the left player scores) or the left end.</summary>
    public void ScoreEnemy(bool outOnRight)
    {
        if (outOnRight) LeftScore++;
        else RightScore++;
        LeftScoreText.text = LeftScore.ToString();
        RightScoreText.text = RightScore.ToString();
    }
}
