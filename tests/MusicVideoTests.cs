/*
 * Plays the Gameplay scene with a bot profile, a 20-second song and a video.mp4 copied from the
 * build's data/Videos folder, with video_start_time set in song.ini. The first test scripts pause,
 * resume and restart input and reads the background video line from the screen print; the second
 * calls MusicVideo's play and seek methods directly and checks VideoPlayer.time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

/// <summary>A song folder's video.mp4 behind the Gameplay scene, in step with the song.</summary>
public class MusicVideoTests
{
	static string Press(float time, string key) => $"{time} key {key} down\n{time + 0.05f} key {key} up\n";

	/// <summary>
	/// Controller 0's action 16, pressed for 0.05 s.
	/// </summary>
	static string Pause(float time) => $"{time} button 0 16 down\n{time + 0.05f} button 0 16 up\n";

	[Fact]
	public void TheVideoPlaysFromItsStartTimeIsHeldByThePauseAndStartsAgainWithARestart()
	{
		// This song.ini replaces the one Song wrote, setting video_start_time to 2000 ms.
		var data = new GameData().Song("v", "Video Song", seconds: 20).Profile(1, "bot = 1\n")
			.File("songs/v/song.ini", "[song]\nname = Video Song\nvideo_start_time = 2000\n");
		System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data", "Videos", "background 1.mp4"), data.PathOf("songs/v/video.mp4"));
		var log = new List<string>();
		Debug.Logged = log.Add;
		Host.SongFolder = "v";
		// Pause at 1 s, Return at 2 s, pause again at 3 s, then DownArrow and two Returns, which
		// the two "Song started" lines below show as a restart.
		Host.Start("Gameplay", Pause(1f) + Press(2f, "Return") + Pause(3f) + Press(3.2f, "DownArrow") + Press(3.4f, "Return") + Press(3.6f, "Return"));
		Host.SongFolder = null;
		Host.Run(1.5f, quit: false);
		var video = Object.FindObjectOfType<VideoPlayer>();
		// Held at 3.00 s: the 2000 ms start plus the song's one second before the pause.
		Assert.Contains("Background Video: video video.mp4 at 3.00 s paused", Host.Screen());
		Assert.Equal(30, video.length);

		Host.Run(1f, quit: false);
		// The video runs about two seconds ahead of the song's 1.483 s, as the start time sets.
		Assert.Contains("Background Video: video video.mp4 at 3.50 s playing", Host.Screen());
		Assert.Contains("Audio: song.wav at 1.483 s", Host.Screen());

		Host.Run(1.5f);
		Debug.Logged = System.Console.WriteLine;
		Assert.DoesNotContain(log, line => line.StartsWith("Exception:"));
		Assert.Equal(2, log.FindAll(line => line.StartsWith("Song started")).Count);
		Assert.Contains("Background Video: video video.mp4 at 2.40 s playing", Host.Screen());
	}

	/// <summary>The other plays and seeks: a start time (ms) ahead plays the video from it, one below zero holds the video that long.</summary>
	[Fact]
	public void ThePlaysAndSeeksKeepTheVideoAtTheChartsStartTime()
	{
		foreach (int start in new[] { 2000, -1000 })
		{
			var data = new GameData().Song("v", "Video Song", seconds: 20).Profile(1, "bot = 1\n")
				.File("songs/v/song.ini", "[song]\nname = Video Song\nvideo_start_time = " + start + "\n");
			System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data", "Videos", "background 1.mp4"), data.PathOf("songs/v/video.mp4"));
			Host.SongFolder = "v";
			Host.Start("Gameplay");
			Host.SongFolder = null;
			Host.Run(0.5f, quit: false);
			var music = Object.FindObjectOfType<MusicVideo>();
			var video = Object.FindObjectOfType<VideoPlayer>();
			// Paused and rewound to 0 before each, both play methods must give the same result: a
			// 2000 ms start plays from 2 s, a -1000 ms start stays held at 0.
			foreach (System.Action play in new System.Action[] { () => music.PlayDelayed(), () => music.PlayDelayedLong() })
			{
				music.PauseVideo();
				video.time = 0;
				play();
				Assert.Equal(start > 0, video.isPlaying);
				Assert.Equal(start > 0 ? 2 : 0, video.time);
			}
			Host.Run(1.2f, quit: false);
			Assert.True(video.isPlaying);
			// Each seek lands at start plus the offset, e.g. 2000 gives 3.0 s, -1000 gives 0.0 s.
			music.SeekRelativeFast(1f);
			Assert.Equal(start / 1000f + 1f, video.time);
			music.SeekRelativeMedium(1.5f);
			Assert.Equal(start / 1000f + 1.5f, video.time);
			// After half a second of frames the slow seek has left the time at start + 1.5 s, to
			// two decimals, e.g. 0.5 s for -1000.
			music.SeekRelativeSlow(1f);
			Host.Run(0.5f);
			Assert.Equal(start / 1000f + 1.5f, video.time, 2);
		}
	}
}
