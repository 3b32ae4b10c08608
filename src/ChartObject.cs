using System;

/// <summary>Something placed on a chart's timeline: a note, a solo section or a drum fill.</summary>
public abstract class ChartObject
{
	/// <summary>
	/// Dispatches on the concrete subtype; any other subclass throws NotSupportedException.
	/// </summary>
	public float Time => this switch
	{
		Note note => note.Time,
		NoteEvent noteEvent => noteEvent.Time,
		PlayerNetworkData fill => fill.StartTime,
		_ => throw new NotSupportedException()
	};

	public float Duration => this switch
	{
		Note note => note.Length,
		NoteEvent noteEvent => noteEvent.Duration,
		PlayerNetworkData fill => fill.TimeLength,
		_ => throw new NotSupportedException()
	};

	/// <summary>
	/// Fills carry no mask, so this throws for PlayerNetworkData.
	/// </summary>
	public ushort NoteMask => this switch
	{
		Note note => note.FretMask,
		NoteEvent noteEvent => noteEvent.NoteMask,
		_ => throw new NotSupportedException()
	};
}
