/*
 * Starts from a fresh engine world and builds only what a chart load needs: a GlobalVariables
 * whose current song carries the chart file's hash, a profile with instrument, controller and
 * modifiers, and a player that fits the controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StrikeCore;
using UnityEngine;

/// <summary>Loads a test chart for a player with a profile, as the gameplay scene does.</summary>
static class ChartFixture
{
	public static string PathOf(string chart) => Path.Combine(AppContext.BaseDirectory, "data", "charts", chart);

	public static ChartProcessor.LoadedTrack Load(string chart, StrikeCore.Instrument instrument, ControllerType controller, Modifier modifiers = Modifier.None, ChartData data = null)
	{
		Engine.Reset();
		Engine.BeginBuild();
		GlobalVariables.Instance = new GameObject("Globals").AddComponent<GlobalVariables>();
		GlobalVariables.Instance.CurrentSong = new SongEntry { checksum = SongHash.Of(File.ReadAllBytes(PathOf(chart))) };
		var profile = new NetPlayerProfile();
		profile.instrument = instrument;
		profile.controllerType.CurrentValue = (int)controller;
		profile.modifiers.CurrentValue = (int)modifiers;
		var gameObject = new GameObject("Player");
		// The drums check comes first, so it decides before the controller is looked at;
		// GHLiveGuitar gives a GHLPlayer, and every other controller gives a GuitarPlayer.
		BasePlayer player = profile.IsAnyDrumsController ? gameObject.AddComponent<DrumsPlayer>()
			: controller == ControllerType.GHLiveGuitar ? (BasePlayer)gameObject.AddComponent<GHLPlayer>() : gameObject.AddComponent<GuitarPlayer>();
		player.Input = new PlayerControl { Profile = profile };
		// A ChartData passed in is used as it is; otherwise the chart is read from the test data
		// folder.
		return ChartProcessor.LoadTrack(player, data ?? ChartData.Load(PathOf(chart)), true);
	}
}
