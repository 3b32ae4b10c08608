/*
 * Plain record of one track's span in seconds and ticks, its name, lyrics and preview window.
 */
using System.Collections.Generic;

public class TrackData
{
	public double Duration;
	public double StartTime;
	public double EndTime;
	public long StartTick;
	public long EndTick;
	public string Name;
	public List<Lyric> Lyrics = new List<Lyric>();
	public double PreviewStart = -1.0;
	public double PreviewEnd = -1.0;
}
