using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class HudTests
{
	[Fact]
	public void FrameRateShowsTheFramesPerSecondInGreen()
	{
		Host.Start("Gameplay");
		Host.Run(1f);
		var fps = Object.FindObjectsOfType<FrameRate>().Single().GetComponent<TextMeshProUGUI>();
		Assert.Equal("60 FPS", fps.text);
		Assert.Equal(Color.green, fps.color);
		Assert.Contains("Canvas/FPS: \"60 FPS\"", Host.Screen());
	}
}
