/*
 * Tests that drive the Pongers scene through Host, feeding it a timed input script and then
 * checking the resulting scene objects and the Host.Screen text dump. Each test points
 * Host.DataDir at a fresh temporary folder before Host.Start. Host.Run then advances game time.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class PongersTests
{
	[Fact]
	public void ARallyScoresAtBothEndsWhileTheArrowKeysHoldTheLeftPaddleAtItsLimit()
	{
		Host.DataDir = Directory.CreateTempSubdirectory().FullName;
		// The Up Arrow is pressed at 0.5 s and never released, so it stays held for the rest of
		// the 60 s run.
		Host.Start("Pongers", "0.5 key UpArrow down");
		Host.Run(60f);
		var game = Object.FindObjectOfType<PongersGame>();
		Assert.True(game.LeftScore > 0 && game.RightScore > 0);
		string screen = Host.Screen();
		Assert.Contains($"Canvas/Left Score: \"{game.LeftScore}\"", screen);
		Assert.Contains($"Canvas/Right Score: \"{game.RightScore}\"", screen);
		// After 60 s with Up held, the left paddle is expected to rest at y 4.00.
		Assert.Contains("Left Paddle: sprite paddle at (-8.00, 4.00)", screen);
		Assert.NotNull(GameObject.Find("Ball(Clone)"));
	}

	[Fact]
	public void AJoinedPlayerMovesTheLeftPaddleByButtonsAndCancelsToTheMainMenu()
	{
		Host.DataDir = Directory.CreateTempSubdirectory().FullName;
		Directory.CreateDirectory(Path.Combine(Host.DataDir, "profiles"));
		File.WriteAllText(Path.Combine(Host.DataDir, "profiles", "player1.ini"), "[Profile]\nplayer_name = Alex\n");
		Host.Start("Pongers", "0.5 button 0 14 down\n2.0 button 0 1 down");
		// Running for 1.9 s stops before the 2.0 s press of button 1, so the paddle is read before
		// the cancel.
		Host.Run(1.9f);
		Assert.Equal(-4f, GameObject.Find("Left Paddle").transform.localPosition.y);
		Host.Run(0.2f);
		Assert.NotNull(Object.FindObjectOfType<MainMenu>());
		Assert.Null(Object.FindObjectOfType<PongersGame>());
	}
}
