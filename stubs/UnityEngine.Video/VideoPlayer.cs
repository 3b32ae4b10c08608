// Stand-in for Unity's video player (UnityEngine.Video): keeps the clip, its length, playing state and time.
using System;
using System.IO;

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public string url;
		public bool isLooping;
		public bool playOnAwake = true;
		public bool isPlaying { get; private set; }
		public bool isPrepared { get; private set; }
		public double time;
		/// <summary>Seconds: with no decoder here, a file counts 10 s a megabyte, at least 1 s.</summary>
		public double length { get; private set; }
		public event Action<VideoPlayer> loopPointReached;
		public event Action<VideoPlayer> prepareCompleted;

		public void Prepare()
		{
			length = File.Exists(url) ? Math.Max(1.0, new FileInfo(url).Length / 100000.0) : 0;
			isPrepared = length > 0;
			if (isPrepared) prepareCompleted?.Invoke(this);
		}

		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;

		void Update()
		{
			if (!isPlaying) return;
			time += Time.deltaTime;
			if (time < length) return;
			if (isLooping) time -= length;
			else
			{
				isPlaying = false;
				loopPointReached?.Invoke(this);
			}
		}
	}
}
