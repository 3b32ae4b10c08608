// Stand-in for Unity's video player (UnityEngine.Video): keeps the clip, its length, playing state and time.
// No frames are decoded: a clip's length is read from the container where it says it (an MP4's movie
// header), else it is unknown (0) and the clip plays on as long as it is played.
using System;
using System.IO;

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public string url;
		public bool isLooping;
		public bool playOnAwake = true;
		public float playbackSpeed = 1f;
		public bool isPlaying { get; private set; }
		public bool isPrepared { get; private set; }
		public double time;
		public double length { get; private set; }
		public event Action<VideoPlayer> loopPointReached;
		public event Action<VideoPlayer> prepareCompleted;

		public void Prepare()
		{
			isPrepared = File.Exists(url);
			length = isPrepared ? Mp4Length(File.ReadAllBytes(url)) : 0;
			if (isPrepared) prepareCompleted?.Invoke(this);
		}

		/// <summary>The duration in the movie header box ("mvhd"): version, flags, times, time scale, duration, big-endian.</summary>
		static double Mp4Length(byte[] data)
		{
			for (int i = 4; i + 32 <= data.Length; i++)
			{
				if (data[i] != 'm' || data[i + 1] != 'v' || data[i + 2] != 'h' || data[i + 3] != 'd') continue;
				bool wide = data[i + 4] == 1;
				int scaleAt = i + 8 + (wide ? 16 : 8);
				double scale = BigEndian(data, scaleAt, 4), duration = BigEndian(data, scaleAt + 4, wide ? 8 : 4);
				return scale > 0 ? duration / scale : 0;
			}
			return 0;
		}

		static double BigEndian(byte[] data, int at, int count)
		{
			double value = 0;
			for (int i = 0; i < count; i++) value = value * 256 + data[at + i];
			return value;
		}

		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;

		// The clip runs on unscaled time, at its playback speed: the game's pause holds it, not the time scale.
		void Update()
		{
			if (!isPlaying) return;
			time += Time.unscaledDeltaTime * playbackSpeed;
			if (length <= 0 || time < length) return;
			if (isLooping) time -= length;
			else
			{
				isPlaying = false;
				loopPointReached?.Invoke(this);
			}
		}
	}
}
