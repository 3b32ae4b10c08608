using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Versus mode: Main Menu → Versus → a song played by two joined profiles.</summary>
public class VersusTests
{
	// Versus, then the first song; five.chart starts at 1.017 s and ends at 6.142 s.
	const string ToVersus = "0.1 key DownArrow down\n0.15 key DownArrow up\n0.5 key Return down\n0.55 key Return up\n1.0 key Return down\n1.05 key Return up\n";

	static readonly List<string> Log = new List<string>();

	static void Start(string player1, string player2)
	{
		new GameData().Song("t", "Test Song", seconds: 7).Profile(1, player1).Profile(2, player2);
		Log.Clear();
		Debug.Logged = Log.Add;
		Host.Start("Main Menu", ToVersus);
	}

	static string Text(string path) => GameObject.Find(path).GetComponent<TextMeshProUGUI>().text;

	static float Needle => GameObject.Find("HUD/Versus/Needle").transform.rotation.eulerAngles.z;

	[Fact]
	public void TheNeedleTurnsToTheLeaderAndTheResultNamesTheWinner()
	{
		Start("", "bot = 1\n");
		Host.Run(3f, quit: false);
		// At 3 s only the P2 bot scores, and the needle leans negative, toward P2, by at most 60
		// degrees.
		Assert.InRange(Needle, -60f, -0.1f);
		Host.Run(4f);
		string screen = Host.Screen();
		Assert.DoesNotContain(Log, line => line.StartsWith("Exception:"));
		Assert.Matches("HUD/Versus/Needle: sprite versus needle turned -[0-9.]+ degrees", screen);
		Assert.Contains("Player 1/Highway: sprite highway at (0.00, 0.00)", screen);
		// The second highway stands 3 units right of the first.
		Assert.Contains("Player 2/Highway: sprite highway at (3.00, 0.00)", screen);
		// P1 never plays, so P2 wins alone and the team score is P2's 1425.
		Assert.Equal("P1: score 0, notes 0/14, best streak 0, stars 0\nP2: score 1425, notes 14/14, best streak 14, stars 3\nTeam: score 1425, stars 2\nWinner: P2",
			Text("Canvas/Results/Stats"));

		// Two joined profiles whose controller has no rig for their instrument: no player plays, and the needle waits.
		Start("instrument = 5\n", "instrument = 5\n");
		Host.Run(2f);
		Assert.DoesNotContain(Log, line => line.StartsWith("Exception:"));
	}

	[Fact]
	public void TiesShareTheWinTeamStarsLeaveOutSoloBonusesRemoteResultsCountAndNoPlayerLeftHasNoWinner()
	{
		// Two bots: equal scores, both win; the team's stars count the note scores only, its score adds the solo bonuses.
		Start("bot = 1\n", "bot = 1\n");
		Host.Run(7f);
		Assert.DoesNotContain(Log, line => line.StartsWith("Exception:"));
		Assert.EndsWith("Winner: P1 and P2", Text("Canvas/Results/Stats"));
		// With equal scores the needle stays at 0.
		Assert.Equal(0f, Needle);
		PlayerStats one = VersusScoring.Players[0];
		Assert.True(one.soloScore > 0 && one.versusWinner && VersusScoring.Players[1].versusWinner);
		Assert.Equal(2 * (one.score + one.soloScore), VersusScoring.TeamScore);
		Assert.Equal(VersusScoring.ComputeStarLevel(2 * one.score, 2 * one.chartBaseScore), VersusScoring.TeamStars);
		Assert.Equal(3, one.stars);
		Assert.Equal(new[] { "Intro", "Verse" }, VersusScoring.SectionNames);

		// A remote player's stats are not built here, only marked; their results message replaces them, keeping the chart's
		// base score, and they count for the team and the win.
		GameManager game = GameManager.Instance;
		GlobalVariables.Instance.Players[1].Profile.isRemotePlayer = true;
		VersusScoring.BuildPlayerStats(game.Chart, game.Players);
		Assert.True(VersusScoring.Players[1].isRemotePlayer && !VersusScoring.Players[0].isRemotePlayer);
		VersusScoring.ReplacePlayerSlot(new PlayerSlot { playerIndex = 1, stats = new PlayerStats { score = 99 } });
		// The message carried only score 99, yet chartBaseScore keeps the value built for P1 and
		// the remote mark stays.
		Assert.Equal((99, one.chartBaseScore, true), (VersusScoring.Players[1].score, VersusScoring.Players[1].chartBaseScore, VersusScoring.Players[1].isRemotePlayer));
		VersusScoring.ComputeTeamTotals();
		// The remote 99 is added as given, with no solo bonus.
		Assert.Equal(one.score + one.soloScore + 99, VersusScoring.TeamScore);
		// With 99 below P1's total, P1 alone wins.
		Assert.True(VersusScoring.Players[0].versusWinner && !VersusScoring.Players[1].versusWinner);

		// With no player left nobody wins, and that is logged.
		VersusScoring.ReplacePlayerSlot(new PlayerSlot { playerIndex = 0, stats = new PlayerStats { score = 98 } });
		VersusScoring.ReplacePlayerSlot(new PlayerSlot { playerIndex = 1, stats = new PlayerStats { score = 98 } });
		// With every profile cleared, the 98s placed in the slots do not reach the team score,
		// which falls to 0.
		GlobalVariables.Instance.Players.ForEach(player => player.Profile = null);
		VersusScoring.ComputeTeamTotals();
		Assert.Equal(0, VersusScoring.TeamScore);
		Assert.Contains("No Winner for Test Song!", Log);
	}
}
