using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// It handles the HUD's elements at the "Versus" game mode.
/// </summary>
public class VersusHUD : MonoBehaviour
{
    /// <summary>
    /// The players taking part in the match.
    /// </summary>
    BasePlayer[] players;

    /// <summary>
    /// The needle image of the gauge.
    /// </summary>
    public Image needleImage;

    /// <summary>
    /// The score difference at which the needle reaches its full tilt.
    /// </summary>
    public int maxDistance = 20000;

    /// <summary>
    /// The needle's rotation at full tilt.
    /// </summary>
    public float rotationScale;

    Vector3 needleRotation;

    private void Awake()
    {
        // The gauge compares exactly two players, so it is shown only in a non-practice Versus
        // match with PlayerCount 2.
        if (GlobalVariables.Instance.CurrentGameMode != StrikeCore.GameMode.Versus || GlobalVariables.Instance.IsPracticeMode || GlobalVariables.Instance.PlayerCount != 2)
            this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits until the game manager has its players and collects them.
    /// </summary>
    private IEnumerator Start()
    {
        GameManager gameManager = GameObject.Find("Game Manager").GetComponent<GameManager>();

        // GameManager may fill Players after this Start begins, so this polls once per frame until
        // the array exists and has entries.
        while (gameManager.Players == null || gameManager.Players.Length == 0)
            yield return null;

        players = new BasePlayer[2];
        int count = 0;
        for (int i = 0; i < gameManager.Players.Length; i++)
        {
            if (gameManager.Players[i] != null)
                players[count++] = gameManager.Players[i];
        }
    }

    /// <summary>
    /// Tilts the needle toward the player with the higher score.
    /// </summary>
    void FixedUpdate()
    {
        // This stays null until Start has collected the players.
        if (players == null)
            return;

        // Tilt is the score gap divided by maxDistance, capped at 1: a 5000-point gap with
        // maxDistance 20000 gives 0.25 of rotationScale.
        float tilt = Mathf.Clamp((float)(Mathf.Abs(players[0].TotalScore - players[1].TotalScore)) / maxDistance, 0, 1);

        needleRotation.z = rotationScale * tilt;

        if (players[1].TotalScore > players[0].TotalScore) // Checks if player 1 score is less than player 2
        {
            // Negating the angle makes the needle lean the other way when the second player leads.
            needleRotation.z *= -1;
        }

        needleImage.transform.rotation = Quaternion.Euler(0, 0, needleRotation.z);
    }
}
