// The Pongers scene (what Unity would load from its asset): the court with its walls and goals, two
// paddles, the score texts and the camera; the ball prefab that the game launches.
using UnityEngine;

public static partial class Scenes
{
	static void PongersScene()
	{
		var camera = Make("Main Camera", typeof(Camera)).GetComponent<Camera>();
		camera.tag = "MainCamera";
		foreach (var (name, y) in new[] { ("Top Wall", 5.5f), ("Bottom Wall", -5.5f) })
			Box(name, new Vector2(0, y), new Vector2(20, 1));
		foreach (var (name, x) in new[] { ("Left Goal", -10f), ("Right Goal", 10f) })
			Box(name, new Vector2(x, 0), new Vector2(1, 12)).tag = "Respawn";
		foreach (var (name, x) in new[] { ("Left Paddle", -8f), ("Right Paddle", 8f) })
		{
			var g = Box(name, new Vector2(x, 0), new Vector2(0.25f, 2));
			g.tag = "Player";
			g.AddComponent<SpriteRenderer>().sprite = new Sprite("paddle");
			var paddle = g.AddComponent<Paddle>();
			paddle.useFirstPlayer = x < 0;
			paddle.mainCamera = camera;
			paddle.moveSpeed = 8;
			paddle.trackingSpeed = 3.5f;
			paddle.maxY = 4;
			paddle.minY = -4;
		}

		var game = Make("Pongers", typeof(PongersGame)).GetComponent<PongersGame>();
		game.LeftScoreText = Text("Canvas/Left Score", "0");
		game.RightScoreText = Text("Canvas/Right Score", "0");
		game.BallPrefab = BallPrefab();
	}

	static GameObject Box(string name, Vector2 position, Vector2 size)
	{
		var g = Make(name, typeof(BoxCollider2D));
		g.transform.localPosition = position;
		g.GetComponent<BoxCollider2D>().size = size;
		return g;
	}

	/// <summary>The ball prefab, inactive outside the scene: one of its sprites, or a note in one of the fret colours.</summary>
	static Ball BallPrefab()
	{
		var g = Make("Ball", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Ball));
		g.transform.localScale = new Vector3(0.5f, 0.5f, 1);
		var ball = g.GetComponent<Ball>();
		ball.LaunchSpeedX = 6;
		ball.SpeedMultiplier = 12;
		ball.MaxX = 14;
		ball.MaxY = 6;
		ball.SequenceLimit = 3;
		ball.Sprites = new Sprite[6];
		for (int i = 0; i < ball.Sprites.Length; i++)
			ball.Sprites[i] = new Sprite("ball " + (i + 1));
		ball.HiddenObject = Make("Ball/Note");
		ball.OutlineRenderer = Make("Ball/Note/Outline", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		ball.OutlineRenderer.sprite = new Sprite("note outline");
		ball.GlowRenderer = Make("Ball/Note/Glow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		ball.GlowRenderer.sprite = new Sprite("note glow");
		ball.HiddenObject.SetActive(false);
		g.SetActive(false);
		return ball;
	}
}
