// Stand-in for the BASS audio library (BassNative, BassMixNative, BassFxNative and their enums and
// structs). No sound card: a stream made from a file has the file's real length (WAV read directly, OGG
// through NVorbis), channels play, pause, seek and slide attributes on the frame clock (a mixer's or
// tempo stream's tempo moves the channels it plays too), and attributes and effects are kept so that
// they can be read back.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum ConfigOption { DevicePeriod, DefaultDevice, FloatDsp, AsyncFileBuffer, UpdateThreads, StreamVolume, SampleVolume, PlaybackBufferLength, UpdatePeriod, DeviceBufferLength }
public enum PlaybackState { Stopped, Playing, Paused }
public enum FxFlags { PitchShift = 0x10011 }
public enum FxPriority { All = -1 }
[Flags] public enum PlayFlags { Bytes = 0 }
[Flags] public enum InitFlags { Latency = 0x100 }
public enum ChannelAttribute { Volume = 2, MixerThreads = 0x13000, Tempo = 0x10000, TempoPreventClick = 0x10005 }
[Flags] public enum StreamFlags { Default = 0, Float = 0x100, Decode = 0x200000, FxFreeSource = 0x10000 }
public enum SyncType { Slide = 5 }
public enum Errors { OK = 0, FileOpen = 2, Handle = 5, FileFormat = 41 }

public delegate void SyncProcedure(int handle, int channel, int data, IntPtr user);

public class PitchShiftParams
{
	public float PitchShift = 1f;
	public int FftSize = 2048;
	public int Oversampling = 8;
	public FxPriority Channel = FxPriority.All;
}

public struct DeviceInfo
{
	internal int index;
	public int GetIndex() => index;
}

public struct ErrorInfo
{
	internal string message;
	public string GetMessage() => message;
}

public struct ChannelInfo
{
	internal int frequency;
	public int GetFrequency() => frequency;
}

public static class BassNative
{
	internal class Channel
	{
		/// <summary>
		/// BytesPerSecond counts 4 bytes per sample for every channel. BASS uses 16-bit samples
		/// unless the Float flag is given, so byte lengths and positions differ from BASS.
		/// </summary>
		public int Frequency = 48000, Channels = 2;
		public double Length;
		public double Position;
		public float PlayClock;
		public bool Playing, Paused, IsMixer, FromSample;
		public int Source, Parent;
		public string Path;
		public readonly List<int> Sources = new List<int>();
		public readonly Dictionary<ChannelAttribute, float> Attributes = new Dictionary<ChannelAttribute, float>();
		public readonly Dictionary<ChannelAttribute, (float from, float to, float start, float seconds)> Slides = new Dictionary<ChannelAttribute, (float, float, float, float)>();
		public readonly Dictionary<int, PitchShiftParams> Effects = new Dictionary<int, PitchShiftParams>();
		public readonly List<(int handle, SyncProcedure proc, IntPtr user)> Syncs = new List<(int, SyncProcedure, IntPtr)>();
		public int BytesPerSecond => Frequency * Channels * 4;
	}

	internal static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
	static readonly Dictionary<ConfigOption, int> config = new Dictionary<ConfigOption, int>();
	static int nextHandle = 1;
	static Errors lastError;
	static bool initialized;
	/// <summary>Each sample played, by its file's name, for the screen and the tests.</summary>
	public static readonly List<string> PlayedSamples = new List<string>();

	static BassNative()
	{
		Engine.FrameEnded += FireSlideSyncs;
	}

	static float Clock => Time.realtimeSinceStartup;

	internal static int Add(Channel channel)
	{
		channel.Attributes[ChannelAttribute.Volume] = 1f;
		channels[nextHandle] = channel;
		return nextHandle++;
	}

	internal static Channel Get(int handle)
	{
		// lastError is only ever set on failures and never reset on success, unlike BASS, which
		// sets OK after a call that succeeds.
		if (channels.TryGetValue(handle, out Channel channel)) return channel;
		lastError = Errors.Handle;
		return null;
	}

	// The speed of a channel: its own tempo times that of the mixer or tempo stream that plays it.
	static double RateOf(Channel c)
	{
		float tempo = c.Attributes.TryGetValue(ChannelAttribute.Tempo, out float t) ? t : 0f;
		return (1 + tempo / 100.0) * (channels.TryGetValue(c.Parent, out Channel parent) ? RateOf(parent) : 1.0);
	}

	// Sets a playing channel's position, and those of the channels it plays, as of now (before its speed changes).
	static void Rebase(Channel c)
	{
		if (c.Playing)
		{
			c.Position = PositionOf(c);
			c.PlayClock = Clock;
		}
		foreach (int source in c.Sources)
			if (Get(source) is Channel s) Rebase(s);
	}

	static double PositionOf(Channel c)
	{
		if (!c.Playing) return c.Position;
		double position = c.Position + (Clock - c.PlayClock) * RateOf(c);
		return c.IsMixer || c.Length <= 0 ? position : Math.Min(position, c.Length);
	}

	public static int GetVersion() => 0x02041100;
	public static Errors GetLastError() => lastError;
	/// <summary>
	/// This ignores device and frequency and always succeeds. Streams can also be made without
	/// calling it, where BASS fails until Init has run.
	/// </summary>
	public static bool Init(int device, int frequency, InitFlags flags, IntPtr window, IntPtr clsid)
	{
		initialized = true;
		lastError = Errors.OK;
		return true;
	}
	public static void Free()
	{
		channels.Clear();
		initialized = false;
	}
	public static int PluginLoad(string file)
	{
		// Plugin loading always fails here, whereas BASS loads the plugin file.
		lastError = Errors.FileOpen;
		return 0;
	}
	public static void PluginFree(int plugin) { }
	public static void Configure(ConfigOption option, int value) => config[option] = value;
	public static void Configure(ConfigOption option, bool value) => config[option] = value ? 1 : 0;
	public static void SetPlaybackBufferLength(int ms) => Configure(ConfigOption.PlaybackBufferLength, ms);
	public static void SetUpdatePeriod(int ms) => Configure(ConfigOption.UpdatePeriod, ms);
	public static void SetDeviceBufferLength(int ms) => Configure(ConfigOption.DeviceBufferLength, ms);

	public static void GetDeviceInfo(ref DeviceInfo info) => info.index = initialized ? 1 : 0;
	public static void GetErrorInfo(int code, ref ErrorInfo info) => info.message = ((Errors)code).ToString();

	/// <summary>A stream of a file: a WAV file's header or an OGG file's Vorbis stream gives its length; other formats fail to open.</summary>
	public static int CreateStream(string file, StreamFlags flags)
	{
		if (!File.Exists(file))
		{
			lastError = Errors.FileOpen;
			return 0;
		}
		// Flags are ignored, and only WAV and OGG files open. Formats BASS reads itself, such as
		// MP3, fail here.
		Channel channel = System.IO.Path.GetExtension(file).ToLowerInvariant() == ".ogg" ? ReadOgg(file) : ReadWav(file);
		if (channel == null)
		{
			lastError = Errors.FileFormat;
			return 0;
		}
		return Add(channel);
	}

	static Channel ReadWav(string file)
	{
		using (var reader = new BinaryReader(File.OpenRead(file)))
		{
			if (reader.BaseStream.Length < 12 || new string(reader.ReadChars(4)) != "RIFF") return null;
			reader.ReadInt32();
			if (new string(reader.ReadChars(4)) != "WAVE") return null;
			int channelCount = 0, rate = 0, bits = 0;
			while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
			{
				string id = new string(reader.ReadChars(4));
				int size = reader.ReadInt32();
				if (id == "fmt ")
				{
					reader.ReadInt16();
					channelCount = reader.ReadInt16();
					rate = reader.ReadInt32();
					reader.ReadInt32();
					reader.ReadInt16();
					bits = reader.ReadInt16();
					reader.BaseStream.Position += size - 16;
				}
				else if (id == "data" && rate > 0)
					return new Channel { Frequency = rate, Channels = channelCount, Length = (double)size / (rate * channelCount * bits / 8), Path = file };
				else reader.BaseStream.Position += size;
			}
			return null;
		}
	}

	static Channel ReadOgg(string file)
	{
		try
		{
			using (var reader = new NVorbis.VorbisReader(file))
				return new Channel { Frequency = reader.SampleRate, Channels = reader.Channels, Length = reader.TotalTime.TotalSeconds, Path = file };
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static int SampleLoad(string file) => CreateStream(file, StreamFlags.Default);

	public static int SampleGetChannel(int sample, bool onlyNew)
	{
		Channel source = Get(sample);
		if (source == null) return 0;
		return Add(new Channel { Frequency = source.Frequency, Channels = source.Channels, Length = source.Length, Path = source.Path, FromSample = true });
	}

	/// <summary>
	/// Only the sample's own handle is removed. BASS also frees the channels made from the sample
	/// by SampleGetChannel.
	/// </summary>
	public static void FreeSample(int sample) => channels.Remove(sample);
	public static void StreamFree(int handle) => channels.Remove(handle);

	public static PlaybackState ChannelIsActive(int handle)
	{
		Channel c = Get(handle);
		if (c == null) return PlaybackState.Stopped;
		if (c.Playing && !c.IsMixer && c.Length > 0 && PositionOf(c) >= c.Length) return PlaybackState.Stopped;
		return c.Playing ? PlaybackState.Playing : c.Paused ? PlaybackState.Paused : PlaybackState.Stopped;
	}

	public static bool ChannelPlay(int handle, bool restart)
	{
		Channel c = Get(handle);
		if (c == null) return false;
		if (c.FromSample) PlayedSamples.Add(System.IO.Path.GetFileNameWithoutExtension(c.Path));
		// restart is ignored. BASS plays from the start when it is true.
		c.Position = c.Playing ? PositionOf(c) : c.Position;
		c.PlayClock = Clock;
		c.Playing = true;
		c.Paused = false;
		foreach (int source in c.Sources)
			if (Get(source) is Channel s && !s.Playing) ChannelPlay(source, false);
		return true;
	}

	public static bool ChannelPause(int handle)
	{
		Channel c = Get(handle);
		if (c == null || !c.Playing) return false;
		c.Position = PositionOf(c);
		c.Playing = false;
		c.Paused = true;
		foreach (int source in c.Sources) ChannelPause(source);
		return true;
	}

	public static bool ChannelStop(int handle)
	{
		Channel c = Get(handle);
		if (c == null) return false;
		c.Position = PositionOf(c);
		c.Playing = c.Paused = false;
		return true;
	}

	public static long ChannelGetLength(int handle, PlayFlags mode) => Get(handle) is Channel c ? (long)(c.Length * c.BytesPerSecond) : -1;
	public static long ChannelGetPosition(int handle, PlayFlags mode) => Get(handle) is Channel c ? (long)(PositionOf(c) * c.BytesPerSecond) : -1;

	public static bool ChannelSetPosition(int handle, long position, PlayFlags mode)
	{
		Channel c = Get(handle);
		if (c == null) return false;
		c.Position = (double)position / c.BytesPerSecond;
		c.PlayClock = Clock;
		return true;
	}

	public static long ChannelSeconds2Bytes(int handle, double seconds) => Get(handle) is Channel c ? (long)(seconds * c.BytesPerSecond) : -1;
	public static double ChannelBytes2Seconds(int handle, long bytes) => Get(handle) is Channel c ? (double)bytes / c.BytesPerSecond : -1;
	public static ChannelInfo ChannelGetInfo(int handle) => new ChannelInfo { frequency = Get(handle)?.Frequency ?? 0 };

	public static bool ChannelSetAttribute(int handle, ChannelAttribute attribute, float value)
	{
		Channel c = Get(handle);
		if (c == null) return false;
		if (attribute == ChannelAttribute.Tempo)
			Rebase(c);
		c.Slides.Remove(attribute);
		c.Attributes[attribute] = value;
		return true;
	}

	public static bool ChannelGetAttribute(int handle, ChannelAttribute attribute, out float value)
	{
		value = 0f;
		Channel c = Get(handle);
		if (c == null) return false;
		if (c.Slides.TryGetValue(attribute, out var slide))
		{
			float t = slide.seconds <= 0 ? 1f : Mathf.Clamp01((Clock - slide.start) / slide.seconds);
			value = slide.from + (slide.to - slide.from) * t;
			return true;
		}
		return c.Attributes.TryGetValue(attribute, out value);
	}

	public static bool ChannelSlideAttribute(int handle, ChannelAttribute attribute, float value, int milliseconds, bool logarithmic)
	{
		Channel c = Get(handle);
		if (c == null) return false;
		ChannelGetAttribute(handle, attribute, out float from);
		// logarithmic is ignored, so every slide is linear.
		c.Slides[attribute] = (from, value, Clock, milliseconds / 1000f);
		return true;
	}

	static void FireSlideSyncs()
	{
		foreach (var pair in new List<KeyValuePair<int, Channel>>(channels))
		{
			Channel c = pair.Value;
			foreach (var attribute in new List<ChannelAttribute>(c.Slides.Keys))
			{
				var slide = c.Slides[attribute];
				if (Clock - slide.start < slide.seconds) continue;
				c.Slides.Remove(attribute);
				c.Attributes[attribute] = slide.to;
				foreach (var sync in c.Syncs.ToArray())
					sync.proc(sync.handle, pair.Key, 2, sync.user);
			}
		}
	}

	/// <summary>
	/// type and parameter are ignored. Every sync on a channel fires whenever any of its attribute
	/// slides ends.
	/// </summary>
	public static int ChannelSetSync(int handle, SyncType type, long parameter, SyncProcedure procedure, IntPtr user)
	{
		Channel c = Get(handle);
		if (c == null) return 0;
		int sync = nextHandle++;
		c.Syncs.Add((sync, procedure, user));
		return sync;
	}

	public static bool ChannelRemoveSync(int handle, int sync)
	{
		Channel c = Get(handle);
		return c != null && c.Syncs.RemoveAll(s => s.handle == sync) > 0;
	}

	public static int ChannelSetFX(int handle, FxFlags type, int priority)
	{
		Channel c = Get(handle);
		if (c == null) return 0;
		int fx = nextHandle++;
		c.Effects[fx] = new PitchShiftParams();
		return fx;
	}

	public static bool ChannelRemoveFX(int handle, int fx) => Get(handle) is Channel c && c.Effects.Remove(fx);

	public static bool FXSetParameters(int fx, PitchShiftParams parameters)
	{
		foreach (Channel c in channels.Values)
			if (c.Effects.ContainsKey(fx))
			{
				c.Effects[fx] = new PitchShiftParams { PitchShift = parameters.PitchShift, FftSize = parameters.FftSize, Oversampling = parameters.Oversampling, Channel = parameters.Channel };
				return true;
			}
		lastError = Errors.Handle;
		return false;
	}
}

public static class BassMixNative
{
	public static int GetVersion() => 0x02041100;

	public static int CreateMixerStream(int frequency, int channelCount, StreamFlags flags) =>
		BassNative.Add(new BassNative.Channel { Frequency = frequency, Channels = channelCount, IsMixer = true });

	public static bool MixerAddChannel(int mixer, int handle, StreamFlags flags)
	{
		BassNative.Channel m = BassNative.Get(mixer);
		// There is no check that the source is a decoding channel, which BASSmix requires.
		// TempoCreate skips the same check.
		if (m == null || BassNative.Get(handle) == null) return false;
		m.Sources.Add(handle);
		BassNative.Get(handle).Parent = mixer;
		return true;
	}

	public static bool ChannelSetPosition(int handle, long position, PlayFlags mode) => BassNative.ChannelSetPosition(handle, position, mode);
}

public static class BassFxNative
{
	public static int GetVersion() => 0x02040C00;

	public static int TempoCreate(int source, StreamFlags flags)
	{
		BassNative.Channel s = BassNative.Get(source);
		if (s == null) return 0;
		var tempo = new BassNative.Channel { Frequency = s.Frequency, Channels = s.Channels, IsMixer = true, Source = source };
		tempo.Sources.Add(source);
		return s.Parent = BassNative.Add(tempo);
	}

	public static int TempoGetSource(int handle) => BassNative.Get(handle)?.Source ?? 0;
}
