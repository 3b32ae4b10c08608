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
		TAP = 0x100000u,
		StarPower = STAR_POWER,
		StarPowerEnd = STAR_POWER_END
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

	private float sortKey;

	private uint time2;

	private int linkCount;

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

	public ChordEnumerator Siblings => new ChordEnumerator(this);

	public int FretCount = -1;

	public Note(float time, float sortKey, ushort fretMask, Articulations.ArticulationType articulation, NoteFlags flags, uint time2, int linkCount)
	{
		Time = time;
		SortKey = sortKey;
		FretMask = fretMask;
		Articulation = articulation;
		Flags = flags;
		Time2 = time2;
		LinkCount = linkCount;
	}

	public float EndTime => Time + SortKey;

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

	public bool IsMissed()
	{
		return !WasHit && WasMissed;
	}

	public int ChordSize
	{
		get
		{
			int num = 0;
			ChordEnumerator enumerator = Siblings.GetEnumerator();
			while (enumerator.MoveNext())
			{
				_ = enumerator.Current;
				num++;
			}
			return num;
		}
	}

	public bool HasUpperFrets()
	{
		return (FretMask & 0x3D) >= 2;
	}

	public bool HasHighFrets => (FretMask & 0x70) != 0;

	public bool CountsAsMiss()
	{
		return !WasHit && WasMissed;
	}

	public bool IsStrum()
	{
		return Articulation == Articulations.ArticulationType.Strum;
	}

	public bool IsTap => Articulation == Articulations.ArticulationType.Tap;

	public bool IsOpenNote => (FretMask & (ushort)FretFlags.Open) != 0;

	public bool IsHopoOrTap => IsPlayable || IsTap;

	public bool IsSoloEnd => (Flags & NoteFlags.SOLO_END) != 0;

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

	public bool IsPlayable => Articulation == Articulations.ArticulationType.Hopo;

	public bool IsTom => (Flags & NoteFlags.DRUMS_TOM) != 0;

	public bool IsSlave => (Flags & NoteFlags.SLAVE) != 0;

	public bool IsAccent => (Flags & NoteFlags.DRUMS_ACCENT) != 0;

	public bool IsResolved => WasHit || WasMissed;

	public bool IsSnare => (Flags & NoteFlags.DRUMS_SNARE) != 0;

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

	public ushort LaneMask
	{
		get
		{
			ushort num = 0;
			ChordEnumerator enumerator = Siblings.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Note note = enumerator.Current;
				num |= note.FretMask;
			}
			return num;
		}
	}

	public bool IsCymbal => (Flags & NoteFlags.DRUMS_CYMBAL) != 0;

	public float SortKey
	{
		get
		{
			return sortKey;
		}
		set
		{
			sortKey = value;
		}
	}

	public bool IsGhost => (Flags & NoteFlags.DRUMS_GHOST) != 0;

	public bool IsChord => (Flags & NoteFlags.CHORD) != 0;

	public bool IsStarPowerEnd => (Flags & NoteFlags.STAR_POWER_END) != 0;

	public Note(Note other)
	{
		Time = other.Time;
		SortKey = other.SortKey;
		FretMask = other.FretMask;
		Articulation = other.Articulation;
		Flags = other.Flags;
		Time2 = other.Time2;
		LinkCount = other.LinkCount;
	}

	public uint Time2
	{
		get
		{
			return time2;
		}
		set
		{
			time2 = value;
		}
	}

	public bool IsStrummed => Articulation == Articulations.ArticulationType.Strum;

	public float GetSortKey()
	{
		return sortKey;
	}

	public bool IsDrumActivation => (Flags & NoteFlags.DRUM_ACTIVATION) != 0;

	public bool IsSoloBegin => (Flags & NoteFlags.SOLO_BEGIN) != 0;

	public int LinkCount
	{
		get
		{
			return linkCount;
		}
		set
		{
			linkCount = value;
		}
	}

	private float? holdTime;

	/// <summary>The sustain time left to hold, in seconds: the note's length until play changes it.</summary>
	public float HoldTime { get => holdTime ?? SortKey; set => holdTime = value; }

	public bool IsSustainComplete;

	public bool IsDynamicHit;

	public bool HasExtraHold;

	/// <summary>A chord of sustains of different lengths is split into linked notes; each is hit by the whole chord's frets.</summary>
	public bool UsesAlternateMask => HasLinkedNotes;

	public ushort AlternateMask => ChordMask;

	public uint Tick { get => Time2; set => Time2 = value; }

	public uint notePosInTicks { get => Time2; set => Time2 = value; }

	public int TickLength { get => LinkCount; set => LinkCount = value; }

	public int SustainLength { get => LinkCount; set => LinkCount = value; }

	public int sustainLength => LinkCount;

	public float Length => SortKey;

	public float sustain => SortKey;

	public float StartTime => Time;

	public float timestampMS => Time;

	public float endTimestampMS => EndTime;

	public ushort noteMask { get => FretMask; set => FretMask = value; }

	public ushort Mask { get => FretMask; set => FretMask = value; }

	public ushort Lanes => FretMask;

	public ushort Frets => FretMask;

	public ushort fret => FretMask;

	public ushort noteFlag => FretMask;

	public ushort ChordMask => LaneMask;

	public ushort intendedNoteMask => LaneMask;

	public bool HasChordMask => HasLinkedNotes;

	public NoteFlags flags { get => Flags; set => Flags = value; }

	public Note Next { get => NextNote; set => NextNote = value; }

	public Note next { get => NextNote; set => NextNote = value; }

	public Note Previous { get => PreviousNote; set => PreviousNote = value; }

	public Note previous { get => PreviousNote; set => PreviousNote = value; }

	public ChordEnumerator Chord => Siblings;

	public ChordEnumerator ChordNotes => Siblings;

	public ChordEnumerator chord => Siblings;

	public int chordSize => ChordSize;

	public int ChordCount => ChordSize;

	public int NoteCount => FretCount;

	public int fretCount { get => FretCount; set => FretCount = value; }

	public Articulations.ArticulationType drumNoteType { get => Articulation; set => Articulation = value; }

	public bool WasReleased { get => IsReleased; set => IsReleased = value; }

	public bool isChord => IsChord;

	public bool IsDisjoint => HasLinkedNotes;

	public bool IsExtendedSustain => (Flags & NoteFlags.EXTENDED_SUSTAIN) != 0;

	public bool isExtendedSustain => IsExtendedSustain;

	public bool isCrazySustain => IsExtendedSustain;

	public bool IsSoloStart => IsSoloBegin;

	public bool IsActivationNote => IsDrumActivation;

	public bool IsPhraseNote => IsStarPower;

	public bool isSphere => IsHopo();

	public bool isHOPO => IsHopo();

	/// <summary>What the guitar players' strum paths read as IsHopo: a note that a strum may hit (a strum note or a HOPO, not a tap).</summary>
	public bool IsStrummable => !IsTap;

	public bool IsForcedHopo => IsHopo() && (Flags & NoteFlags.FORCED) != 0;

	public bool IsNaturalHopo => IsHopoOrTap && (Flags & NoteFlags.FORCED) == 0;

	public bool IsUnscored => IsSlave;

	public bool HasExtraPoints => (Flags & NoteFlags.DRUMS_FLAM) != 0;

	public bool HasBonus => HasExtraPoints;

	/// <summary>A disjoint chord's other note, hit with its chord: with IsUnscored, the results leave it out of the notes.</summary>
	public bool IsBonus => (Flags & NoteFlags.DISJOINT) != 0;

	public bool isInvisible => WasHit;

	public bool isUnplayable => WasHit;

	public bool isCompleted => IsReleased;

	public bool IsChordNoteNonSelected => IsSlave;

	public bool hasAccent => IsAccent;

	public bool ghostIsSingle => (Flags & NoteFlags.DRUMS_LANE_DOUBLE) == 0;

	public bool ghostIsDouble => (Flags & NoteFlags.DRUMS_LANE_DOUBLE) != 0;

	public int GetSustainTicks() => LinkCount;

	public ushort position => FretMask;

	public ushort Id => FretMask;
}
