/*
 * Moves a paddle up and down within minY and maxY each frame, driven by one of three sources
 * chosen once in Start: a computer tracker that follows the ball, a Rewired player taken from
 * GlobalVariables, or the keyboard arrows. Start also records the local position that the many
 * reset-style methods write back. Each frame's step is scaled by a random factor from 0.7 to 1, so
 * the speed varies slightly.
 */
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/** @brief The paddle that the players use to move. */
public class Paddle : MonoBehaviour
{
    /// <summary>
    /// Set in Start along with cachedTransform, so the reset-style methods only work once Start has
    /// run.
    /// </summary>
    Vector2 startPosition;
    Transform cachedTransform;
    public bool useFirstPlayer;
    bool isComputerControlled;
    public Transform ballTransform;
    public float moveSpeed;
    public float trackingSpeed;
    public float maxY;
    public float minY;
    PlayerControl player;

    public Camera mainCamera;

    public void ResetPosition()
    {
        cachedTransform.localPosition = startPosition;
    }

    /** @brief Resets the paddle. */
    public void Reset()
    {
        cachedTransform.localPosition = startPosition;
    }

    public void RestoreStartPosition()
    {
        cachedTransform.localPosition = startPosition;
    }

    private void Start()
    {
        cachedTransform = base.transform;
        startPosition = cachedTransform.localPosition;
        PlayerControl firstPlayer = null;
        PlayerControl secondPlayer = null;
        if (GlobalVariables.Instance)
        {
            // Scans the first four player slots in order. The first active player goes to the
            // first-player paddle and the second active one to the other paddle. For example, if
            // slots 0 and 2 are active, the first paddle gets slot 0 and the other gets slot 2.
            for (int i = 0; i < 4; i++)
            {
                PlayerControl candidate = GlobalVariables.Instance.Players[i];
                if (candidate != null && candidate.IsActive)
                {
                    if (firstPlayer == null)
                    {
                        firstPlayer = candidate;
                    }
                    else if (secondPlayer == null)
                    {
                        secondPlayer = candidate;
                    }
                }
            }
        }
        if (useFirstPlayer)
        {
            player = firstPlayer;
        }
        else
        {
            player = secondPlayer;
            // Only the second paddle can become computer-controlled, and only when fewer than two
            // players are active. A first paddle with no player keeps player null and falls back
            // to the keyboard in Update.
            isComputerControlled = secondPlayer == null;
        }
    }

    public void ReturnToStart()
    {
        cachedTransform.localPosition = startPosition;
    }

    public void SnapToStart()
    {
        cachedTransform.localPosition = startPosition;
    }

    private void Update()
    {
        Vector2 position = cachedTransform.localPosition;
        if (isComputerControlled)
        {
            if (!ballTransform)
            {
                // Looks the ball up by its name, once per frame, until it is found. Until then the
                // paddle does not move.
                GameObject ball = GameObject.Find("Ball(Clone)");
                if (ball)
                {
                    ballTransform = ball.transform;
                }
            }
            else
            {
                // For example, with trackingSpeed 5 and deltaTime 0.02, each step is between 0.07
                // and 0.1 toward the ball's y, then clamped.
                if (ballTransform.localPosition.y > position.y)
                {
                    position.y = Mathf.Clamp(position.y + trackingSpeed * Time.deltaTime * Random.Range(0.7f, 1), minY, maxY);
                }
                else if (ballTransform.localPosition.y < position.y)
                {
                    position.y = Mathf.Clamp(position.y - trackingSpeed * Time.deltaTime * Random.Range(0.7f, 1), minY, maxY);
                }
            }
        }
        else if (player != null)
        {
            // Both button actions return early, so the position is not written back on that frame.
            // Moving up takes priority when both move buttons are held.
            if (player.RewiredPlayer.GetButtonDown(1))
            {
                SceneManager.LoadScene("Main Menu");
                return;
            }
            else if (player.RewiredPlayer.GetButtonDown(2))
            {
                mainCamera.clearFlags = mainCamera.clearFlags == CameraClearFlags.SolidColor ? CameraClearFlags.Nothing : CameraClearFlags.SolidColor;
                return;
            }
            else if (player.RewiredPlayer.GetButton(5))
            {
                position.y = Mathf.Clamp(position.y + moveSpeed * Time.deltaTime * Random.Range(0.7f, 1), minY, maxY);
            }
            else if (player.RewiredPlayer.GetButton(14))
            {
                position.y = Mathf.Clamp(position.y - moveSpeed * Time.deltaTime * Random.Range(0.7f, 1), minY, maxY);
            }
        }
        else
        {
            // Up takes priority over down. Pressing Space drops this frame's movement because of
            // the early return.
            if (Input.GetKey(KeyCode.UpArrow))
            {
                position.y = Mathf.Clamp(position.y + moveSpeed * Time.deltaTime * Random.Range(0.7f, 1), minY, maxY);
            }
            else if (Input.GetKey(KeyCode.DownArrow))
            {
                position.y = Mathf.Clamp(position.y - moveSpeed * Time.deltaTime * Random.Range(0.7f, 1), minY, maxY);
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                mainCamera.clearFlags = mainCamera.clearFlags == CameraClearFlags.SolidColor ? CameraClearFlags.Nothing : CameraClearFlags.SolidColor;
                return;
            }
        }
        // Assigning the Vector2 back keeps x but sets local z to 0.
        cachedTransform.localPosition = position;
    }

    public void HoldStartPosition()
    {
        cachedTransform.localPosition = startPosition;
    }

    public void ResetLocation()
    {
        cachedTransform.localPosition = startPosition;
    }

    public void ApplyStartPosition()
    {
        cachedTransform.localPosition = startPosition;
    }
}
