// The Calibration scene (what Unity would load from its asset): the calibrator with its flashing note,
// the strikeline, the start text and the latency spread.
using UnityEngine;

public static partial class Scenes
{
	static void CalibrationScene()
	{
		var calibrator = Make("Calibrator", typeof(Calibrator), typeof(CalVideoRenderer)).GetComponent<Calibrator>();
		var flash = Make("Calibrator/Flash", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
		flash.sprite = new Sprite("calibration note");
		flash.enabled = false;
		calibrator.GetComponent<CalVideoRenderer>().Flash = flash;
		Set(calibrator, "strikeline", Make("Calibrator/Strikeline").transform);
		Set(calibrator, "startText", Text("Canvas/Start", "Press any button to start the audio calibration,\nthen press along with the clicks."));
		var graph = Make("Canvas/Latency Graph", typeof(RectTransform), typeof(LatencySpreadDisplay)).GetComponent<LatencySpreadDisplay>();
		graph.SpreadText = Text("Canvas/Latency Graph/Spread");
		Set(calibrator, "latencyGraph", graph);
	}
}
