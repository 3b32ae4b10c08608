/*
 * Drives the calibration scene with scripted button presses: one press to start each phase, then
 * 48 presses timed to land late after each click or flash. It checks the latencies shown on screen
 * and the ones written to settings.ini.
 */
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class CalibrationTests
{
	/// <summary>
	/// Each press is a down and then an up 0.1 s later, with times written to two decimals in
	/// invariant culture: Press(script, 3.07) gives "3.07 button 0 0 down" and "3.17 button 0 0
	/// up".
	/// </summary>
	static void Press(StringBuilder script, double time, int action = 0) =>
		script.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:0.00} button 0 {1} down\n{2:0.00} button 0 {1} up", time, action, time + 0.1));

	[Fact]
	public void PressesAfterTheClicksAndFlashesGiveTheLatenciesSavedToTheSettings()
	{
		Host.DataDir = Directory.CreateTempSubdirectory().FullName;
		var script = new StringBuilder();
		Press(script, 1.0);
		// 48 clicks, 2 s after the start and 0.5 s apart; a press 70 ms late lands on the frame 5/60 s late.
		for (int k = 0; k < 48; k++)
			Press(script, 3.07 + 0.5 * k);
		Press(script, 28.0);
		// The flashes, 2/60 s late.
		for (int k = 0; k < 48; k++)
			Press(script, 30.03 + 0.5 * k);
		Press(script, 56.0);
		Host.Start("Calibration", script.ToString());

		// Runs of 27.9 s and 27.6 s bring the run to 55.5 s, still before the closing press at
		// 56.0 s; the last second takes it past that press.
		Host.Run(27.9f);
		Assert.Contains("Canvas/Start: \"Audio Cal: 84 ms", Host.Screen());
		Host.Run(27.6f);
		Assert.Contains("Canvas/Start: \"Video Cal: 34 ms", Host.Screen());
		string settings = File.ReadAllText(Path.Combine(Host.DataDir, "settings.ini"));
		Assert.Contains("audio_latency = 84", settings);
		Assert.Contains("video_latency = 34", settings);

		Host.Run(1f);
		Assert.NotNull(Object.FindObjectOfType<MainMenu>());
	}
}
