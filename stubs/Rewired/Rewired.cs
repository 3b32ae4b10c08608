// Stand-in for Rewired (the input library): each player's buttons and axes by action id, set by the host program.
using System.Collections.Generic;

namespace Rewired
{
	public class Player
	{
		readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
		readonly Dictionary<int, float> axes = new Dictionary<int, float>();
		public int id { get; internal set; }
		public bool GetButton(int actionId) => held.Contains(actionId);
		public bool GetButtonDown(int actionId) => down.Contains(actionId);
		public float GetAxis(int actionId) => axes.TryGetValue(actionId, out var v) ? v : 0f;
		public bool GetAnyButtonDown() => down.Count > 0;

		/// <summary>Host side: presses or releases a button for the coming frame.</summary>
		public void SetButton(int actionId, bool pressed)
		{
			if (pressed && held.Add(actionId)) down.Add(actionId);
			if (!pressed && held.Remove(actionId)) up.Add(actionId);
		}
		/// <summary>Host side: sets an axis.</summary>
		public void SetAxis(int actionId, float value) => axes[actionId] = value;
		internal void NextFrame() { down.Clear(); up.Clear(); }
	}

	public static class ReInput
	{
		public static readonly PlayerHelper players = new PlayerHelper();
		internal static void Reset() => players.all.Clear();
		internal static void NextFrame() { foreach (var p in players.all.Values) p.NextFrame(); }
	}

	public class PlayerHelper
	{
		internal readonly Dictionary<int, Player> all = new Dictionary<int, Player>();
		public Player GetPlayer(int id)
		{
			if (!all.TryGetValue(id, out var p)) all[id] = p = new Player { id = id };
			return p;
		}
	}
}
