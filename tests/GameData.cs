using System;
using System.IO;

/// <summary>A data folder as a player keeps it: songs, profiles, settings, news; made fresh for each test.</summary>
class GameData
{
	/// <summary>
	/// A new GUID per instance keeps each test's files in a folder of their own.
	/// </summary>
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

	public GameData()
	{
		Directory.CreateDirectory(Path.Combine(Dir, "songs"));
		Directory.CreateDirectory(Path.Combine(Dir, "profiles", "colors"));
		// The constructor points the host at this folder, so the newest GameData is the one a
		// scene reads. The song folder is cleared so no song chosen for an earlier start carries
		// over.
		Host.DataDir = Dir;
		Host.SongFolder = null;
	}

	public string PathOf(string file) => Path.Combine(Dir, file);

	public GameData File(string file, string text)
	{
		// Missing parents are created first, so nested names such as profiles/colors/Neon.ini can
		// be written.
		Directory.CreateDirectory(Path.GetDirectoryName(PathOf(file)));
		System.IO.File.WriteAllText(PathOf(file), text);
		return this;
	}

	/// <summary>A song folder with a test chart, its song.ini and a silent stem of the given length.</summary>
	public GameData Song(string folder, string name, string chart = "five.chart", int seconds = 10, string stem = "song")
	{
		System.IO.File.Copy(ChartFixture.PathOf(chart), Directory.CreateDirectory(PathOf("songs/" + folder)).FullName + "/notes.chart");
		// A later File call on this path replaces the whole song.ini, name and artist included.
		File("songs/" + folder + "/song.ini", "[song]\nname = " + name + "\nartist = Tester\n");
		Wav("songs/" + folder + "/" + stem + ".wav", seconds);
		return this;
	}

	/// <summary>profiles/playerN.ini with the given [Profile] lines.</summary>
	public GameData Profile(int player, string lines = "") => File("profiles/player" + player + ".ini", "[Profile]\nplayer_name = P" + player + "\n" + lines);

	/// <summary>
	/// This writes 16-bit mono PCM at 8000 Hz, all zero samples. That is 16000 bytes a second, so
	/// 10 s gives a 160000-byte data chunk and a RIFF size of 160036.
	/// </summary>
	public void Wav(string file, int seconds)
	{
		const int rate = 8000;
		using var writer = new BinaryWriter(System.IO.File.Create(PathOf(file)));
		// The u8 literals write raw bytes. Write(string) would add a length prefix and shift the
		// header.
		writer.Write("RIFF"u8); writer.Write(36 + rate * 2 * seconds); writer.Write("WAVEfmt "u8);
		writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(rate); writer.Write(rate * 2); writer.Write((short)2); writer.Write((short)16);
		writer.Write("data"u8); writer.Write(rate * 2 * seconds); writer.Write(new byte[rate * 2 * seconds]);
	}

	public string Read(string file) => System.IO.File.ReadAllText(PathOf(file));
}
