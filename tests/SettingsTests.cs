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
		offset.Value = new Vector3(4.5f, -1, 0);
		Settings.Save(path);
		Assert.Contains("test_offset_x = 4.5", File.ReadAllText(path));

		offset.Reset();
		Settings.Load(path);
		Assert.Equal(new Vector3(4.5f, -1, 0), offset.Value);
		Assert.False(offset.IsChanged);

		File.WriteAllText(path, "[Settings]\ntest_offset_x = 7\n");
		Settings.Load(path);
		Assert.Equal(new Vector3(7, 2, 3), offset.Value);
		Assert.Contains("test_offset_z = 3", File.ReadAllText(path));
	}
}
