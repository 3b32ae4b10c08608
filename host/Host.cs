// The start: does Unity's part and no more. It builds the scenes (Scenes.cs), runs the frames,
// feeds the input script, prints each Debug.Log line as it comes and, at the end, the screen.
// With --server it runs the lobby server stand-in instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;

public static class Host
{
	public static string DataDir = ".";
	/// <summary>The song folder that song select would have chosen, for a direct start of the Gameplay scene: a path, or a folder name under the data folder's songs/.</summary>
	public static string SongFolder;
	static readonly List<(float time, string[] words)> script = new List<(float, string[])>();

	public static int Main(string[] args)
	{
		string scene = "Main Menu", input = null, password = "";
		float seconds = 10f;
		int port = CHNet.Core.Protocol.DefaultPort;
		bool server = args.Contains("--server");
		if (server)
			seconds = 0f;
		args = args.Where(a => a != "--server").ToArray();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--password": password = args[i + 1]; break;
				case "--scene": scene = args[i + 1]; break;
				case "--data": DataDir = args[i + 1]; break;
				case "--input": input = args[i + 1]; break;
				case "--song": SongFolder = args[i + 1]; break;
				case "--seconds": seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		if (server)
			return RunServer(port, password, seconds);
		if (scene == "Gameplay" && SongFolder == null)
		{
			Console.Error.WriteLine("--scene Gameplay needs --song FOLDER (song select would have chosen it)");
			return 2;
		}
		try
		{
			Start(scene, input == null ? "" : File.ReadAllText(input));
		}
		catch (ArgumentException e)
		{
			Console.Error.WriteLine(e.Message);
			return 2;
		}
		Run(seconds);
		Console.Write(Screen());
		return 0;
	}

	/// <summary>Resets the engine and loads the first scene; the input script's lines are applied as game time reaches them.</summary>
	public static void Start(string scene, string inputScript = "")
	{
		Engine.Reset();
		Application.persistentDataPath = DataDir;
		Application.dataPath = Path.Combine(AppContext.BaseDirectory, "data");
		script.Clear();
		foreach (var channel in BassNative.channels.Values)
			channel.Playing = false; // nothing of the last run plays on
		BassNative.PlayedSamples.Clear();
		heard = "";
		foreach (var line in inputScript.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			script.Add((float.Parse(words[0], CultureInfo.InvariantCulture), words.Skip(1).ToArray()));
		}
		script.Sort((a, b) => a.time.CompareTo(b.time));
		Engine.SceneBuilder = Scenes.Build;
		Engine.BeforeFrame = ApplyInput;
		Engine.LoadScene(scene);
		if (SongFolder != null)
		{
			GlobalVariables.Instance.CurrentSong = SongEntry.Load(Directory.Exists(SongFolder) ? SongFolder : Path.Combine(DataDir, "songs", SongFolder));
			ScoreCollection.Read(new[] { GlobalVariables.Instance.CurrentSong });
		}
	}

	/// <summary>Runs frames for the given game time, or until the game quits; then quits, unless told to go on later.
	/// While the game is online the frames keep to the wall clock, as the network does.</summary>
	public static void Run(float seconds, bool quit = true)
	{
		int frames = (int)Math.Round(seconds * 60);
		var clock = System.Diagnostics.Stopwatch.StartNew();
		double next = 0;
		for (int i = 0; i < frames && !Engine.QuitRequested; i++)
		{
			Engine.Frame();
			next = Math.Max(next, clock.Elapsed.TotalSeconds) + Time.FrameSeconds;
			if (CHNetManager.Instance && CHNetManager.Instance.Lobby != null)
				Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, next - clock.Elapsed.TotalSeconds)));
		}
		heard = Heard();
		if (quit)
			Engine.Quit();
	}

	/// <summary>Runs the lobby server on 127.0.0.1 for the given seconds of wall-clock time (0: until stopped).</summary>
	static int RunServer(int port, string password, float seconds)
	{
		var server = new CHNet.Server.LobbyServer(password);
		if (!server.Start(port))
		{
			Console.Error.WriteLine("cannot listen on port " + port);
			return 1;
		}
		Console.WriteLine("Server: listening on 127.0.0.1:" + server.Port);
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (seconds <= 0 || clock.Elapsed.TotalSeconds < seconds)
		{
			server.PollEvents();
			Thread.Sleep(TimeSpan.FromSeconds(Time.FrameSeconds));
		}
		server.Stop();
		Console.WriteLine("Server: stopped");
		return 0;
	}

	static string heard = "";

	/// <summary>A disabled camera renders nothing: the objects under it are not on the screen.</summary>
	static bool UnderDisabledCamera(GameObject g) =>
		g.GetComponents<Camera>().Any(c => !c.enabled) || g.transform.parent != null && UnderDisabledCamera(g.transform.parent.gameObject);

	/// <summary>A channel's volume as heard: its own times that of each mixer or tempo stream that plays it.</summary>
	static float HeardVolume(int handle) =>
		BassNative.ChannelGetAttribute(handle, ChannelAttribute.Volume, out float volume) ? volume * (BassNative.channels[handle].Parent == 0 ? 1f : HeardVolume(BassNative.channels[handle].Parent)) : 0f;

	/// <summary>What is heard now: each playing stream of a file (position, volume heard, whammy pitch), and the sound effects played.</summary>
	static string Heard()
	{
		var output = new System.Text.StringBuilder();
		foreach (int handle in BassNative.channels.Where(c => c.Value.Path != null && !c.Value.FromSample).Select(c => c.Key).ToList())
			if (BassNative.ChannelIsActive(handle) == PlaybackState.Playing)
				output.AppendLine(string.Format(CultureInfo.InvariantCulture, "Audio: {0} at {1:0.000} s, volume {2:0.00}, pitch {3:0.00}", Path.GetFileName(BassNative.channels[handle].Path),
					BassNative.ChannelBytes2Seconds(handle, BassNative.ChannelGetPosition(handle, PlayFlags.Bytes)), HeardVolume(handle),
					BassNative.channels[handle].Effects.Values.Select(e => e.PitchShift).DefaultIfEmpty(1f).First()));
		if (BassNative.PlayedSamples.Count > 0)
			output.AppendLine("Sounds played: " + string.Join(", ", BassNative.PlayedSamples));
		return output.ToString();
	}

	static void ApplyInput()
	{
		while (script.Count > 0 && script[0].time <= Time.unscaledTime + 1e-4f)
		{
			var w = script[0].words;
			script.RemoveAt(0);
			switch (w[0])
			{
				case "key":
					Input.SetKey(Enum.Parse<KeyCode>(w[1]), w[2] == "down");
					break;
				case "button":
					Rewired.ReInput.players.GetPlayer(int.Parse(w[1])).SetButton(int.Parse(w[2]), w[3] == "down");
					break;
				case "chat":
					OnlineLobbyMenu.Instance?.SendChatMessage(string.Join(" ", w.Skip(1)));
					break;
				case "screen":
					heard = Heard();
					Console.Write("Screen at " + Time.unscaledTime.ToString("0.00", CultureInfo.InvariantCulture) + " s:\n" + Screen());
					break;
				case "axis":
					Rewired.ReInput.players.GetPlayer(int.Parse(w[1])).SetAxis(int.Parse(w[2]), float.Parse(w[3], CultureInfo.InvariantCulture));
					break;
			}
		}
	}

	/// <summary>An object's turn about the screen's axis, where the game sets one.</summary>
	static string Turn(GameObject g) => g.transform.rotation.eulerAngles.z == 0f ? "" : string.Format(CultureInfo.InvariantCulture, " turned {0:0.0} degrees", g.transform.rotation.eulerAngles.z);

	/// <summary>An object's place on the screen, with its depth along the highway where it has one.</summary>
	static string Place(GameObject g) => g.transform.position.z == 0f ? ((Vector2)g.transform.position).ToString() : g.transform.position.ToString();

	/// <summary>An object's size, where the game scales it (its own scale times its parents').</summary>
	static string Scale(GameObject g)
	{
		Vector3 scale = Vector3.one;
		for (Transform t = g.transform; t != null; t = t.parent)
			scale = new Vector3(scale.x * t.localScale.x, scale.y * t.localScale.y, scale.z * t.localScale.z);
		return scale == Vector3.one ? "" : " scale " + (Vector2)scale;
	}

	public static string PathOf(GameObject g) => g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

	/// <summary>By object path: each active text, sprite (with its position and turn), raw image, video and slider; then what was heard when the run ended.</summary>
	public static string Screen()
	{
		var output = new System.Text.StringBuilder();
		foreach (var g in Engine.AllGameObjects().Where(g => g.activeInHierarchy && !UnderDisabledCamera(g)))
		{
			foreach (var text in g.GetComponents<TMP_Text>().Where(t => t.enabled))
				output.AppendLine($"{PathOf(g)}: \"{text.text}\" {text.color}");
			foreach (var text in g.GetComponents<UnityEngine.UI.Text>().Where(t => t.enabled))
				output.AppendLine($"{PathOf(g)}: \"{text.text}\" {text.color}");
			foreach (var sprite in g.GetComponents<SpriteRenderer>().Where(r => r.enabled && r.sprite != null))
				output.AppendLine($"{PathOf(g)}: sprite {sprite.sprite.name} at {Place(g)}{Turn(g)}{Scale(g)}{(sprite.color == Color.white ? "" : " " + sprite.color)}");
			foreach (var image in g.GetComponents<UnityEngine.UI.Image>().Where(r => r.enabled && r.sprite != null))
				output.AppendLine($"{PathOf(g)}: sprite {image.sprite.name}{Turn(g)}");
			foreach (var image in g.GetComponents<UnityEngine.UI.RawImage>().Where(r => r.enabled))
				output.AppendLine($"{PathOf(g)}: texture {(image.texture == null ? "none" : image.texture.name)} {image.color}");
			foreach (var video in g.GetComponents<UnityEngine.Video.VideoPlayer>().Where(v => v.enabled && v.url != null))
				output.AppendLine($"{PathOf(g)}: video {Path.GetFileName(video.url)} at {video.time.ToString("0.00", CultureInfo.InvariantCulture)} s {(video.isPlaying ? "playing" : "paused")}");
			foreach (var slider in g.GetComponents<UnityEngine.UI.Slider>().Where(s => s.enabled))
				output.AppendLine($"{PathOf(g)}: slider {slider.value.ToString("0.000", CultureInfo.InvariantCulture)}");
		}
		output.Append(heard);
		return output.ToString();
	}
}
