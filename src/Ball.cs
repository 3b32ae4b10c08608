/*
 * Drives a Pong-style ball. Collisions with paddles, walls and goal zones change a stored
 * velocity, which is clamped and written to the rigidbody. Each reset picks a random skin (a
 * built-in sprite, a custom sprite or a note-style object) and decides whether the ball spins.
 * Start caches components and launches the first ball.
 */
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Ball : MonoBehaviour {
  public PongersGame GameController;
  public float LaunchSpeedX;
  public float SpeedMultiplier;
  Vector2 speed;
  float spinSpeed;
  public float MaxX;
  public float MaxY;
  Rigidbody2D ball;
  public Sprite[] Sprites;
  bool spinnable;
  SpriteRenderer renderer;
  Transform trans;
  CircleCollider2D col;
  int defaultNoteIndex;
  public int SequenceLimit;
  public GameObject HiddenObject;

  public SpriteRenderer OutlineRenderer, GlowRenderer;

  bool playSfx;

  void Start () {
    playSfx = BassAudioManager.Instance != null && BassAudioManager.Instance.IsDeviceReady;
    ball = GetComponent<Rigidbody2D>();
    renderer = GetComponent<SpriteRenderer>();
    col = GetComponent<CircleCollider2D>();
    trans = transform;
    ResetBall();
  }

  void OnCollisionEnter2D (Collision2D coll) {
    if (coll.collider.CompareTag("Player")) {
      // A paddle-center offset of 2 gives y = 0.5, so speed.y = 0.5 * SpeedMultiplier. Near-zero
      // offsets get a random nudge so the ball never returns perfectly flat.
      var y = (trans.localPosition.y - coll.collider.transform.localPosition.y) / 4;
      speed.x *= -1.3f;
      if (Mathf.Abs(y) < 0.01f)
        y += Random.Range(-0.2f, 0.2f);

      speed.y = SpeedMultiplier * y;
      if (playSfx)
        BassAudioManager.Instance.PlaySound((SoundEffectType) Random.Range(5, 9));
    }

    if (coll.collider.CompareTag("Untagged")) {
      speed.y *= -1f;
      if (playSfx)
        BassAudioManager.Instance.PlaySound((SoundEffectType) Random.Range(5, 9));
    }

    if (coll.collider.CompareTag("Respawn")) {
      GameController.ScoreEnemy(trans.localPosition.x > 0);
      ResetBall();
      if (playSfx)
        BassAudioManager.Instance.PlaySound(SoundEffectType.SongFail);
    } else {
      // Keeps the sign of each axis while bounding its magnitude to MaxX and MaxY.
      if (speed.x < 0)
        speed.x = Mathf.Clamp(speed.x, -MaxX, 0);
      else
        speed.x = Mathf.Clamp(speed.x, 0, MaxX);
      if (speed.y < 0)
        speed.y = Mathf.Clamp(speed.y, -MaxY, 0);
      else
        speed.y = Mathf.Clamp(speed.y, 0, MaxY);
      ball.velocity = speed;
    }
  }

  void ResetBall () {
    IncrementIndex();
    // Read before the position is reset, to record which side the ball left from.
    var negative = trans.localPosition.x > 0;
    trans.localPosition = Vector2.zero;
    // The first launch picks a random direction. Later launches move away from the side the ball
    // was on.
    speed.x = HasStarted ? Random.value > .5f ? LaunchSpeedX : -LaunchSpeedX : !negative ? LaunchSpeedX : -LaunchSpeedX;
    // The result is uniform in [-MaxY/2 + 0.1, MaxY/2 + 0.1].
    speed.y = -(MaxY / 2) + Random.value * MaxY + 0.1f;
    ball.velocity = speed;
    HasStarted = false;
  }
  void IncrementIndex () {
    int sum = 0;
    if (GlobalVariables.Instance && GlobalVariables.Instance.CustomSprites != null)
      if (defaultNoteIndex++ < SequenceLimit)
        sum = GlobalVariables.Instance.CustomSprites.Count;
    sum += Sprites.Length;
    // The integer upper bound is exclusive. With 3 built-in and 2 custom sprites, -1 selects the
    // note ball, 0–2 a built-in sprite and 3–4 a custom one.
    var selectedSkin = Random.Range(-1, sum);
    spinnable = selectedSkin <= 4;
    spinSpeed = 0;
    ball.freezeRotation = !spinnable;
    trans.localRotation = Quaternion.identity;
    if (selectedSkin == -1) {
      ShowNoteBall();
      return;
    }
    renderer.enabled = true;
    HiddenObject.SetActive(false);
    if (selectedSkin >= Sprites.Length) {
      selectedSkin -= Sprites.Length;
      renderer.sprite = GlobalVariables.Instance.CustomSprites.Values.ElementAt(selectedSkin);
      col.offset = new(0.32f, 0.32f);
      return;
    }

    renderer.sprite = Sprites[selectedSkin];
    defaultNoteIndex = 0;
    col.offset = Vector2.zero;
  }
  bool HasStarted=true;

  void ShowNoteBall () {
    renderer.enabled = false;
    HiddenObject.SetActive(true);
    var colorIndex = Random.Range(0, 5);
    GlowRenderer.color = NoteColors.GlowColors[colorIndex];
    OutlineRenderer.color = NoteColors.OutlineColors[colorIndex];
  }

  void Update () {
    if (spinnable) {
      // Spin grows each frame, and Rotate applies it in degrees per frame.
      spinSpeed += 0.4f * Time.deltaTime;
      trans.Rotate(Vector3.forward, spinSpeed);
    }
  }
}
