/*
 * Keeps the results of a multiplayer song in static state: one PlayerStats per slot, the chart's
 * section names, and team score, combo and stars. BuildPlayerStats fills the stats from the chart
 * and the players. ReplacePlayerSlot puts another player's stats into a slot and marks that slot
 * remote. ComputeTeamTotals then totals the active slots, sets per-player and team star levels,
 * and marks the versus winners. Players is allocated only by BuildPlayerStats or
 * ReplacePlayerSlot, so one of them must run before the other methods read it.
 */
using System;
using System.Collections.Generic;
using StrikeCore;
using UnityEngine;

public static class VersusScoring
{
   public delegate int PlayerStatSelector(PlayerStats _stats);

   private static int aggregatedScore;
   private static int aggregatedCombo = 0;
   private static int teamStars;
   private static string[] sectionStrings;
   private static PlayerStats[] playerStatsList;

   public static int TeamScore
   {
      get { return aggregatedScore; }
      private set { aggregatedScore = value; }
   }

   public static int TeamCombo
   {
      get { return aggregatedCombo; }
      private set { aggregatedCombo = value; }
   }

   public static int TeamStars
   {
      get { return teamStars; }
      private set { teamStars = value; }
   }

   public static string[] SectionNames
   {
      get { return sectionStrings; }
      private set { sectionStrings = value; }
   }

   public static PlayerStats[] Players
   {
      get { return playerStatsList; }
      private set { playerStatsList = value; }
   }

   // Sums a stat over all local player stats, selected by the given function.  Example:
   //
   // int _scoreTotal = VersusScoring.SumOverLocalPlayers(_stats => _stats.score);
   //
   public static int SumOverLocalPlayers(PlayerStatSelector _SumFunction)
   {
      // Null slots and remote players are skipped, so the total counts only stats recorded on this
      // machine.
      int _sum = 0;

      for (int _p = 0; _p < Players.Length; _p++)
         if (Players[_p] != null && !Players[_p].isRemotePlayer)
            _sum += _SumFunction(Players[_p]);

      return _sum;
   }

   public static int ComputeStarLevel(int _score, int _chartBaseScore)
   {
      // Counts how many of the first seven StepValues thresholds the score reaches, stopping at
      // the first one it misses, so the result is 0 to 7. Each threshold is rounded up: with a
      // base of 1000 and a step of 0.5 the threshold is 500, so a score of 499 stops there.
      int i = 0;
      for (; i < 7; i++)
         if (_score < Mathf.CeilToInt(_chartBaseScore * StarProgress.StepValues[i]))
            break;
      return i;
   }

   public static bool AllPlayersFullCombo()
   {
      int _fullComboCount = 0;
      for (int p = 0; p < Players.Length; p++)
         if (Players[p].IsFC) _fullComboCount++;

      // The full-combo count is checked against the global player count, not against the array
      // length of four.
      return _fullComboCount == GlobalVariables.Instance.PlayerCount;
   }

   public static byte AverageAccuracy()
   {
      int _totalAccuracySum = 0;
      int _numberOfValidPlayers = 0;

      for (int p = 0; p < Players.Length; p++)
         if (GlobalVariables.Instance.Players[p].IsActive)
         {
            _numberOfValidPlayers++;
            _totalAccuracySum += (int)Players[p].Accuracy;
         }

      // Divides by the active count times 100, then multiplies by 100, which gives the mean:
      // accuracies of 90 and 80 give 170 / 200 * 100 = 85. The byte cast drops any fraction.
      return (byte)(((float)_totalAccuracySum / (_numberOfValidPlayers*100)) * 100.0f);
   }

   private static void InitializeStatsArray()
   {
      // Allocates four blank stats only on the first call. Later calls keep the existing array and
      // its values.
      if (playerStatsList == null)
      {
         playerStatsList = new PlayerStats[4];

         for (int i = 0; i < playerStatsList.Length; i++)
         {
            playerStatsList[i] = new PlayerStats();
         }
      }
   }

   public static void ReplacePlayerSlot(PlayerSlot _slot)
   {
      InitializeStatsArray();

      // The slot's previous chartBaseScore is carried over to the incoming stats object, which is
      // stored as is. The remote flag makes SumOverLocalPlayers skip the slot.
      PlayerStats _replacedStats = playerStatsList[_slot.playerIndex];
      playerStatsList[_slot.playerIndex]                = _slot.stats;
      playerStatsList[_slot.playerIndex].chartBaseScore = _replacedStats.chartBaseScore;
      playerStatsList[_slot.playerIndex].isRemotePlayer = true;
   }

   public static void BuildPlayerStats(ChartData _chart, BasePlayer[] _players)
   {
      // This starts as the chart's own list. When the last marker is _endofsong it is swapped for
      // a copy without that marker, so the marker never reaches SectionNames and the chart's list
      // is left unchanged.
      var _sectionDataCopy = _chart.Sections;
      
      InitializeStatsArray();
      
      // Copy SectionData
      if (_chart.Sections[_chart.Sections.Count-1].Name.Equals("_endofsong", StringComparison.OrdinalIgnoreCase))
      {
         _sectionDataCopy = new List<SectionMarker>(_chart.Sections.Count - 1);


         foreach (SectionMarker section in _chart.Sections.GetRange(0, _chart.Sections.Count - 1))
            _sectionDataCopy.Add(section);
      }

      SectionNames = new String[_sectionDataCopy.Count];
      for (int i = 0; i < SectionNames.Length; i++)
         SectionNames[i] = _sectionDataCopy[i].Name;

      for (int p = 0; p < _players.Length; p++)
      {
         BasePlayer _player = _players[p];

         if (_player == null) continue; // Versus Only
         if (!_player.Input.IsActive) continue;

         if (!_player.Input.Profile.isRemotePlayer)
            Players[p] = _player.BuildPlayerStats(_chart.Sections);
         else
            Players[p].isRemotePlayer = true;

         // Get Total Star Powers
         var _instrument = _player.Input.Profile.ChartInstrument;
         // Pro drums charts take their star power phrase count from the normal drums track.
         if (_player.Input.Profile.ChartInstrument == ChartData.Instrument.ProDrums)
            _instrument = ChartData.Instrument.Drums;

         SongTrack _track =_chart.GetTrack(_instrument, _player.Input.Profile.Difficulty);


         // The base score and star power total are set for remote slots as well.
         Players[p].chartBaseScore     = _player.CalculateBaseScore();
         Players[p].totalStarPowers    = _track.StarPowerPhrases.Count;
      }
   }

   public static void MarkVersusWinner()
   {
      int _maxValue = 0;
      for (int i = 0; i < Players.Length; i++)
      {
         if (GlobalVariables.Instance.Players[i].IsActive)
            if (_maxValue < Players[i].TotalScore) _maxValue = Players[i].TotalScore;
      }

      for (int i = 0; i < Players.Length; i++)
         if (GlobalVariables.Instance.Players[i].IsActive)
            Players[i].versusWinner = _maxValue == Players[i].TotalScore;
   }

   public static void ComputeTeamTotals()
   {
      // Reset the totals between multiple calls.
      int _chartBaseScoreSum = 0, _totalSoloScoreSum = 0;
      
      TeamCombo = 0;
      TeamScore = 0;

      for (int p = 0; p < Players.Length; p++)
      {
         if (!GlobalVariables.Instance.Players[p].IsActive) continue;

         TeamScore           += Players[p].score;
         TeamCombo           += Players[p].combo;
         _chartBaseScoreSum  += Players[p].chartBaseScore;
         _totalSoloScoreSum  += Players[p].soloScore;

         // Each player's stars use only their own score and base score, before any solo score is
         // added.
         Players[p].stars = ComputeStarLevel(Players[p].score, Players[p].chartBaseScore);
      }
      
      // Calculate Team Stars
      TeamStars = ComputeStarLevel(TeamScore, _chartBaseScoreSum);

      // Only Take Into Account Solo Score After Star Calulation
      TeamScore += _totalSoloScoreSum;

      // The winner is the highest TotalScore among active slots, starting from zero. Every tied
      // player gets the flag.
      MarkVersusWinner();

      // Debug step for the versus winner status bits.  There can be multiple players who hold 
      // this bit if they tie.
      bool _winnerFound = false;
      // This scans all four slots, inactive ones included, while the log below lists only active
      // players.
      foreach (PlayerStats i in playerStatsList)
         if (i.versusWinner)
         {
            _winnerFound = true;
            break;
         }

      if (!_winnerFound)
      {
         Debug.Log("No Winner for " + GlobalVariables.Instance.CurrentSong.Name_StrippedTags + "!");
            for (int i = 0; i < playerStatsList.Length; i++)
            if (GlobalVariables.Instance.Players[i].IsActive)
               Debug.Log(string.Format("Player {0} Score: {1} isWinner: {2}", i + 1,
                  Players[i].TotalScore, Players[i].versusWinner));
      }
   }
}
