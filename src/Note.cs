/*
 * Represents one chart note: its start and length in seconds and in ticks, a fret bitmask, an
 * articulation and NoteFlags bits, plus public play-state fields that gameplay sets as the note is
 * hit, missed or held. Notes are linked through PreviousNote and NextNote, and ChordEnumerator
 * walks that chain from any note. ChordSize and ChordMask are both built from that walk. Most
 * boolean properties test one NoteFlags bit or a range of the fret mask.
 */
using System;

public class Note : ChartObject
{
	[Flags]
	public enum NoteFlags : uint
	{
		NONE = 0u,
		CHORD = 1u,
		DISJOINT = 2u,
		SLAVE = 4u,
		EXTENDED_SUSTAIN = 8u,
		STAR_POWER = 0x10u,
		STAR_POWER_END = 0x20u,
		SOLO_BEGIN = 0x40u,
		SOLO_END = 0x80u,
		DRUM_ACTIVATION = 0x100u,
		DRUMS_DISCO = 0x200u,
		DRUMS_LANE = 0x400u,
		DRUMS_LANE_DOUBLE = 0x800u,
		DRUMS_LANE_END = 0x1000u,
		DRUMS_FLAM = 0x2000u,
		DRUMS_GHOST = 0x4000u,
		DRUMS_ACCENT = 0x8000u,
		DRUMS_CYMBAL = 0x10000u,
		DRUMS_TOM = 0x20000u,
		DRUMS_SNARE = 0x40000u,
		FORCED = 0x80000u,
		TAP = 0x100000u
	}

	[Flags]
	public enum DrumPads : ushort
	{
		None = 0,
		TomRed = 1,
		TomYellow = 2,
		TomBlue = 4,
		TomGreen = 8,
		CymbalYellow = 0x10,
		CymbalBlue = 0x20,
		CymbalGreen = 0x40,
		KickOrange = 0x80,
		DoubleKickOrange = 0x100,
		FiveLaneGreen = 0x200
	}

	[Flags]
	public enum FretFlags : ushort
	{
		None = 0,
		B1 = 1,
		B2 = 2,
		B3 = 4,
		W1 = 8,
		W2 = 0x10,
		W3 = 0x20,
		Open = 0x40
	}

	[Flags]
	public enum LaneFlags
	{
		Lane1 = 1,
		Lane2 = 2,
		Lane3 = 4,
		OpenLane = 8
	}

	/// <summary>
	/// Yields every note reachable from the start note: first those after it along NextNote, then
	/// those before it along PreviousNote, and the start note itself last. For a chain A, B, C
	/// started at B, the order is C, then A, then B.
	/// </summary>
	public struct ChordEnumerator
	{
		private readonly Note start;

		private Note current;

		private bool forwardDone;

		private bool backwardDone;

		private bool startReturned;

		public ChordEnumerator(Note note)
		{
			start = note;
			current = start;
			forwardDone = false;
			backwardDone = false;
			startReturned = false;
		}

		/// <summary>
		/// Returning this lets foreach use the struct directly; because it is a value type, the
		/// caller works on its own copy.
		/// </summary>
		public ChordEnumerator GetEnumerator()
		{
			return this;
		}

		public bool MoveNext()
		{
			if (!forwardDone && !backwardDone && !startReturned)
			{
				current = current.NextNote;
				if (current != null)
				{
					return true;
				}
				forwardDone = true;
				// Resetting to start makes the backward walk begin at the start note's
				// PreviousNote rather than at the end of the forward chain.
				current = start;
			}
			if (!backwardDone && forwardDone && !backwardDone)
			{
				current = current.PreviousNote;
				if (current != null)
				{
					return true;
				}
				backwardDone = true;
				// Going back to start once more lets the final branch yield the start note itself.
				current = start;
			}
			if (forwardDone && backwardDone && !startReturned && current != null)
			{
				startReturned = true;
				return true;
			}
			return false;
		}

		public Note Current => current;
	}

	private ushort fretMask;

	private float time;

	private float length;

	private uint tick;

	private int tickLength;

	private bool isFlagged;

	public Note PreviousNote;

	public Note NextNote;

	public bool WasHit;

	public bool WasMissed;

	public bool IsVisible;

	public bool IsHeld;

	public bool IsReleased;

	public Articulations.ArticulationType Articulation;

	public NoteFlags Flags;

	public ChordEnumerator Chord => new ChordEnumerator(this);

	public int FretCount = -1;

	public Note(float time, float length, ushort fretMask, Articulations.ArticulationType articulation, NoteFlags flags, uint tick, int tickLength)
	{
		Time = time;
		Length = length;
		FretMask = fretMask;
		Articulation = articulation;
		Flags = flags;
		Tick = tick;
		TickLength = tickLength;
	}

	public float EndTime => Time + Length;

	public bool IsStarPower => (Flags & NoteFlags.STAR_POWER) != 0;

	public ushort FretMask
	{
		get
		{
			return fretMask;
		}
		set
		{
			fretMask = value;
		}
	}

	/// <summary>
	/// A note marked both hit and missed counts as hit, not missed, while IsResolved is true in
	/// either case.
	/// </summary>
	public bool IsMissed()
	{
		return !WasHit && WasMissed;
	}

	/// <summary>
	/// Counts the enumerator's yields, so a lone unlinked note gives 1 and a three-note chain gives
	/// 3, from whichever note in the chain it is read.
	/// </summary>
	public int ChordSize
	{
		get
		{
			int count = 0;
			ChordEnumerator enumerator = Chord.GetEnumerator();
			while (enumerator.MoveNext())
			{
				_ = enumerator.Current;
				count++;
			}
			return count;
		}
	}

	/// <summary>
	/// Mask 0x3D keeps B1, B3, W1, W2 and W3. The result is at least 2 only when some bit other
	/// than B1 remains: B1 alone gives 1 (false), B3 gives 4 (true), and B2 is ignored.
	/// </summary>
	public bool HasUpperFrets()
	{
		return (FretMask & 0x3D) >= 2;
	}

	/// <summary>
	/// 0x70 covers W2, W3 and Open.
	/// </summary>
	public bool HasHighFrets => (FretMask & 0x70) != 0;

	public bool IsStrum()
	{
		return Articulation == Articulations.ArticulationType.Strum;
	}

	public bool IsTap => Articulation == Articulations.ArticulationType.Tap;

	public bool IsOpenNote => (FretMask & (ushort)FretFlags.Open) != 0;

	public bool IsHopoOrTap => IsHopo() || IsTap;

	public bool IsSoloEnd => (Flags & NoteFlags.SOLO_END) != 0;

	/// <summary>A chord of sustains of different lengths is split into linked notes; each is hit by the whole chord's frets.</summary>
	public bool HasLinkedNotes => (Flags & NoteFlags.DISJOINT) != 0;

	public bool IsHopo()
	{
		return Articulation == Articulations.ArticulationType.Hopo;
	}

	public bool IsFlagged
	{
		get
		{
			return isFlagged;
		}
		set
		{
			isFlagged = value;
		}
	}

	public bool IsTom => (Flags & NoteFlags.DRUMS_TOM) != 0;

	public bool IsSlave => (Flags & NoteFlags.SLAVE) != 0;

	public bool IsAccent => (Flags & NoteFlags.DRUMS_ACCENT) != 0;

	public bool IsResolved => WasHit || WasMissed;

	public bool IsSnare => (Flags & NoteFlags.DRUMS_SNARE) != 0;

	/// <summary>
	/// 0xF covers B1, B2, B3 and W1.
	/// </summary>
	public bool HasLowFrets => (FretMask & 0xF) != 0;

	public float Time
	{
		get
		{
			return time;
		}
		set
		{
			time = value;
		}
	}

	/// <summary>
	/// ORs the fret masks of every linked note, so notes with B1 (1) and W1 (8) give 9.
	/// </summary>
	public ushort ChordMask
	{
		get
		{
			ushort mask = 0;
			ChordEnumerator enumerator = Chord.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Note note = enumerator.Current;
				mask |= note.FretMask;
			}
			return mask;
		}
	}

	public bool IsCymbal => (Flags & NoteFlags.DRUMS_CYMBAL) != 0;

	public float Length
	{
		get
		{
			return length;
		}
		set
		{
			length = value;
		}
	}

	public bool IsGhost => (Flags & NoteFlags.DRUMS_GHOST) != 0;

	public bool IsChord => (Flags & NoteFlags.CHORD) != 0;

	public bool IsStarPowerEnd => (Flags & NoteFlags.STAR_POWER_END) != 0;

	/// <summary>
	/// Copies chart data only. The copy has no PreviousNote or NextNote links and fresh play-state
	/// fields, FretCount is -1, and HoldTime falls back to Length.
	/// </summary>
	public Note(Note other)
	{
		Time = other.Time;
		Length = other.Length;
		FretMask = other.FretMask;
		Articulation = other.Articulation;
		Flags = other.Flags;
		Tick = other.Tick;
		TickLength = other.TickLength;
	}

	public uint Tick
	{
		get
		{
			return tick;
		}
		set
		{
			tick = value;
		}
	}

	public bool IsDrumActivation => (Flags & NoteFlags.DRUM_ACTIVATION) != 0;

	public bool IsSoloBegin => (Flags & NoteFlags.SOLO_BEGIN) != 0;

	public int TickLength
	{
		get
		{
			return tickLength;
		}
		set
		{
			tickLength = value;
		}
	}

	private float? holdTime;

	/// <summary>The sustain time left to hold, in seconds: the note's length until play changes it.</summary>
	public float HoldTime { get => holdTime ?? Length; set => holdTime = value; }

	public bool IsSustainComplete;

	public bool IsDynamicHit;

	public bool HasExtraHold;

	public bool IsExtendedSustain => (Flags & NoteFlags.EXTENDED_SUSTAIN) != 0;

	/// <summary>A note that a strum may hit: a strum note or a HOPO, not a tap.</summary>
	public bool IsStrummable => !IsTap;

	public bool IsForcedHopo => IsHopo() && (Flags & NoteFlags.FORCED) != 0;

	/// <summary>
	/// Also counts a tap, since it goes through IsHopoOrTap, whereas IsForcedHopo needs a HOPO
	/// articulation.
	/// </summary>
	public bool IsNaturalHopo => IsHopoOrTap && (Flags & NoteFlags.FORCED) == 0;

	public bool HasExtraPoints => (Flags & NoteFlags.DRUMS_FLAM) != 0;

	/// <summary>
	/// ghostIsSingle and ghostIsDouble are exact opposites over the DRUMS_LANE_DOUBLE bit.
	/// </summary>
	public bool ghostIsSingle => (Flags & NoteFlags.DRUMS_LANE_DOUBLE) == 0;

	public bool ghostIsDouble => (Flags & NoteFlags.DRUMS_LANE_DOUBLE) != 0;
}
