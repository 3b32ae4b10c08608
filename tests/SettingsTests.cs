/*
 * Tests for the StrikeCore settings layer. A VectorSetting is saved and loaded as per-axis keys,
 * and settings.ini values are expected to survive a pause-and-quit menu flow. An out-of-range
 * number reads as its default and is written back to the file.
 */
using System.IO;
using StrikeCore;
using UnityEngine;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void VectorSettingIsWrittenAndReadBackAndMissingKeysAreWritten()
	{
		string path = Path.GetTempFileName();
		var offset = new VectorSetting(SectionKey.Settings, "test_offset", new Vector3(1, 2, 3));
		// The value differs from the default (1, 2, 3), so the saved file shows the set value.
		offset.Value = new Vector3(4.5f, -1, 0);
		Settings.Save(path);
		Assert.Contains("test_offset_x = 4.5", File.ReadAllText(path));

		// Resetting before the load means the next equality can only come from the file.
		offset.Reset();
		Settings.Load(path);
		Assert.Equal(new Vector3(4.5f, -1, 0), offset.Value);
		Assert.False(offset.IsChanged);

		// Only the x key is present, so y and z keep their defaults (2, 3), and loading writes the
		// missing z key back.
		File.WriteAllText(path, "[Settings]\ntest_offset_x = 7\n");
		Settings.Load(path);
		Assert.Equal(new Vector3(7, 2, 3), offset.Value);
		Assert.Contains("test_offset_z = 3", File.ReadAllText(path));
	}

	[Fact]
	public void TheSongSpeedFromSettingsIsBackAfterPauseThenQuit()
	{
		var data = new GameData().Song("a", "Alpha").Profile(1).File("settings.ini", "[Settings]\nsong_speed = 80\n");
		Host.Start("Main Menu", "0.5 key Return down\n0.6 key Return up\n1 key Return down\n1.1 key Return up\n3 button 0 16 down\n3.1 button 0 16 up\n" +
			"3.3 key UpArrow down\n3.4 key UpArrow up\n3.6 key Return down\n3.7 key Return up\n3.9 key Return down\n4 key Return up\n");
		Host.Run(5f);
		Assert.NotNull(Object.FindObjectOfType<MainMenu>());
		Assert.Contains("song_speed = 80", data.Read("settings.ini"));
	}

	[Fact]
	public void ANumberTooLargeForItsSettingReadsAsTheDefaultAndTheProfilesStillLoad()
	{
		// With 1e12 for song_speed, the file is expected to be rewritten with 100 while profile
		// loading still proceeds.
		var data = new GameData().Profile(1).File("settings.ini", "[Settings]\nsong_speed = 1e12\n");
		Host.Start("Main Menu");
		Host.Run(0.1f);
		Assert.True(GlobalVariables.Instance.Players[0].IsActive);
		Assert.Contains("song_speed = 100", data.Read("settings.ini"));
	}
}
