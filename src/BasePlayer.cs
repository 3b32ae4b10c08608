using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using StrikeCore;

/// <summary>
/// Per-player gameplay state: hit windows, note resolution, combo, health, star power and scoring.
/// </summary>
public abstract class BasePlayer : MonoBehaviour
{
	[SerializeField]
	public BaseNoteRenderer noteRenderer;
	public BeatRenderer BeatDisplay;
	[NonSerialized]
	public GameManager gameManager;
	public BrutalFader Fader;
	public bool AllowStarPower = true;
	[SerializeField]
	protected BaseNeckController neckController;
	[SerializeField]
	public Camera camera;
	[SerializeField]
	public ComboColor comboCounter;
	[SerializeField]
	protected HealthContainer healthContainer;
	[SerializeField]
	protected GameObject FCIndicator;
	protected DesaturateSprite[] FcSprites;
	[SerializeField]
	private SpNeckRenderer spNeckRenderer;
	public SoloCounter SoloStats;
	public Countdown CountdownTimer;
	public TextMeshProUGUI PlayerNameLabel;
	public GameObject AccuracyDisplay;
	public TextMeshProUGUI AccuracyText;
	[HideInInspector]
	public PlayerControl Input;
	[SerializeField]
	protected SPBar spBar;
	[SerializeField]
	protected TrackSidebarColoring trackSidebarLeft, trackSidebarRight;
	private NoteColorPalette colorPalette;
	public NoteEvent CodaSection;
	[SerializeField]
	public GameObject[] highwayObjects;
	/// <summary>
	/// Times are in seconds (the accuracy text multiplies by 1000 for ms), so this gives ±70 ms and
	/// a 140 ms width.
	/// </summary>
	protected float BaseHitWindow = 0.07f;
	public HighwayScroll Highway;
	public CameraShake CameraShaker;
	[HideInInspector]
	public bool EnableNoteGlow = true;
	public const int BaseNoteScore = 50;
	protected float Health = 0.5f;
	/// <summary>
	/// Health starts at 0.5. 18 straight misses leave 0.0014, and the 19th drops below 0 and fails.
	/// The cap check comes before adding, so health can end up to one gain step above 1.
	/// </summary>
	protected float HealthGain = 0.0069f, HealthDrain = 0.0277f, StarPowerHealthGain = 0.045f;
	protected List<float> AccuracyHistory = new List<float>(128);
	public ChartProcessor.LoadedTrack LoadedChart;
	public List<Note> Notes;
	public List<DrumLane> DrumLanes;
	public List<PlayerNetworkData> DrumFills;
	public float LateWindow, EarlyWindow, HitWindowWidth;
	protected float TimeOffset = 0f;
	/// <summary>
	/// Non-null placeholder so LastNote can be read before any chord resolves.
	/// </summary>
	public Note LastNote = new Note(0, 0, 0, Articulations.ArticulationType.Strum, Note.NoteFlags.NONE, 0, 0);
	protected bool ScaleHitWindow = false, StopOnHit = false;
	public bool NoStarPowers = false, HiddenNotes = false, SuddenNotes = false, NoSustains = false, SoloTrackOnly = false, Brutal = false;
	public bool ForceStrum;
	protected ushort PressedFretMask = 0;
	protected ushort ReleasedFrets = 0;
	[HideInInspector]
	public bool HasPendingNote = false;
	[HideInInspector]
	public bool StarPowerActive = false;
	public bool InstrumentMuted = false;
	protected bool InSolo = false, FcIndicatorHidden = false, PhraseCompleted = false, IsBotControlled = false, InstantSwitch = false;
	protected int AudioHandle;
	protected bool audioStarted = false;
	[HideInInspector]
	public bool InStarPowerPhrase = false;
	protected int Multiplier;
	[HideInInspector]
	public int StarPowersHitCount = 0;
	protected int NoteIndex;
	protected Note[] NoteBuffer;
	[HideInInspector]
	public int CurrentCombo;
	[HideInInspector]
	public int NotesAddedCount;
	[HideInInspector]
	public int Score;
	[HideInInspector]
	public int MaxCombo;
	[HideInInspector]
	public int NotesHit;
	[HideInInspector]
	public int SoloScore;
	public int Overstrums;
	public int ScoreMultiplier { get { return this.Multiplier; } }
	public int TotalScore { get { return this.Score + this.SoloScore; } }
	public int FretsBetweenNotesValue { get { return this.FretsBetween; } }
	public int GhostAndAccentNotes { get { return this.GhostNotes + this.AccentNotes; } }
	public int GhostAndAccentNotesTotal { get { return this.GhostNotesTotal + this.AccentNotesTotal; } }
	public bool IsStarPowerEnabled { get { return this.StarPowerActive && GameOptions.StarPowerHighlight; } }
	/// <summary>
	/// Activation needs at least half a bar.
	/// </summary>
	public bool CanActivateStarPower { get { return !this.StarPowerActive && this.StarPower >= 0.5f; } }
	protected float StarPower;
	private bool isPassivePlayer = false;
	private float starPowerAccrued = 0.0f;
	private int noteScore = 0;
	private int sustainScore = 0;
	private int comboScore = 0;
	private int starPowerScore = 0;
	protected float LastTimingOffset;
	protected int FretsBetween = 0;
	protected int GhostNotes = 0;
	protected int AccentNotes = 0;
	protected int GhostNotesTotal = 0;
	protected int AccentNotesTotal = 0;
	private int activations = 0;
	private float timeInStarPower = 0.0f;
	protected abstract void HandleHumanInput();
	protected abstract void HandleBotInput();
	protected abstract bool CanHitNote(Note note, ushort fretMask);
	protected abstract bool CanSustainNote(Note note);
	protected bool InCoda;
	protected bool WasInCoda;
	private bool hasResetOnce;
	private int cachedBaseScore;
	/// <summary>
	/// The true argument includes inactive children. This must run after colorPalette is filled, as
	/// Awake does.
	/// </summary>
	protected void PropagateSidebarColoring()
	{
		foreach(IFretListener listener in GetComponentsInChildren<IFretListener>(true) )
			listener.ColorPalette = colorPalette;
	}
	/// <summary>
	/// Without GlobalVariables nothing below runs, and the player is left unconfigured. Pacifist,
	/// no-fail, online and versus play all turn health drain off.
	/// </summary>
	protected virtual void Awake ()
	{
		if(GlobalVariables.Instance == null) return;
		if(GlobalVariables.Instance.IsPacifist)
		{
			spBar.gameObject.SetActive(false);
			healthContainer.gameObject.SetActive(false);
			neckController.HideToggleObjects();
			HealthDrain = 0f;
		}
		else if(GameOptions.NoFail || CHNetManager.Instance.IsOnline || GlobalVariables.Instance.CurrentGameMode == GameMode.Versus)
		{
			HealthDrain = 0f;
			healthContainer.gameObject.SetActive(false);
		}
		if(GlobalVariables.Instance.CurrentGameMode != GameMode.Versus || GlobalVariables.Instance.IsPacifist) transform.Find("PlayerOverlays/Versus").gameObject.SetActive(false);
		SoloStats.Player = this;
		gameManager = GameObject.FindObjectOfType<GameManager>();
		BeatDisplay = GetComponent<BeatRenderer>();
		LateWindow = BaseHitWindow;
		EarlyWindow = -BaseHitWindow;
		HitWindowWidth = BaseHitWindow * 2;
		NoStarPowers = Input.Profile.HasModifier(Modifier.NoStarPower);
		HiddenNotes = Input.Profile.HasModifier(Modifier.HiddenNotes);
		SuddenNotes = Input.Profile.HasModifier(Modifier.SuddenNotes);
		NoSustains = Input.Profile.HasModifier(Modifier.NoSustains);
		SoloTrackOnly = Input.Profile.HasModifier(Modifier.SoloTrackOnly);
		InstantSwitch = Input.Profile.HasModifier(Modifier.InstantSwitch);
		Brutal = Input.Profile.HasModifier(Modifier.Brutal);
		ForceStrum = Input.Profile.HasModifier(Modifier.ForceStrum);
		if (SoloTrackOnly || InstantSwitch)
        {
			GlobalVariables.Instance.ScoreDisabledReason = ScoreDisableReason.Modifier;
        }
        else
        {
			GlobalVariables.Instance.ScoreDisabledReason = ScoreDisableReason.None;
		}
		if(Brutal) Fader.Arm();
		// Starts at 20 entries; AddToNoteBuffer doubles it when full.
		NoteBuffer = new Note[20];
		colorPalette = new NoteColorPalette();
		// Random colours are rolled only offline.
		if(Input.Profile.colorProfileName == "Random" && !CHNetManager.Instance.IsOnline)
        {
			Input.Profile.RandomizeColors();
		}
		colorPalette.ApplySettings( Input.Profile.colorSettings );
		PropagateSidebarColoring();
	}
	protected virtual void DesaturateFcSprites()
	{
		// Desaturated while scoring is disabled for any reason. Update calls this again while
		// paused, so a reason set mid-song shows up.
		float value = GlobalVariables.Instance.ScoreDisabledReason != ScoreDisableReason.None ? 0f : 1f;
		foreach(DesaturateSprite d in FcSprites)
		{
			d.SetSaturationFive(value);
		}
	}
	protected virtual void Start()
	{
		FcSprites = FCIndicator.GetComponentsInChildren<DesaturateSprite>();
		DesaturateFcSprites();
		if(Input.Profile.leftyFlip)
        {
			neckController.EnableRemapOnReset();
        }
		// Audio-only skips the other visual modifiers.
		if (Input.Profile.HasModifier(Modifier.AudioOnly))
		{
			camera.enabled = false;
			GameObject.Find("HUD").gameObject.SetActive(false);
		}
		else
		{
			if(Input.Profile.HasModifier(Modifier.NoNotes))
			{
				neckController.HideAllNotes();
				neckController.HideFretboard();
				// highwayObjects must hold at least two entries.
				highwayObjects[0].SetActive(false);
				highwayObjects[1].SetActive(false);
			}
			if(Input.Profile.HasModifier(Modifier.NoFretboard))
			{
				neckController.HideFretboard();
			}
			if(Input.Profile.HasModifier(Modifier.NoHighway))
			{
				neckController.HideFretboard();
				highwayObjects[0].SetActive(false);
				highwayObjects[1].SetActive(false);
			}
		}
		if (Input.Profile.displayName || (CHNetManager.Instance.IsOnline && GameOptions.ShowOnlineNames))
		{
			PlayerNameLabel.text = Input.Profile.playerName.CurrentValue;
			PlayerNameLabel.gameObject.SetActive(true);
		}
		if(AccuracyDisplay != null)
        {
			if(Input.Profile.isAccuracyDisplay && !Input.IsAutoPlay)
            {
				AccuracyDisplay.SetActive(true);
				if(GlobalVariables.Instance.PlayerCount <= 2 && GlobalVariables.Instance.CurrentGameMode == GameMode.Versus)
                {
					AccuracyDisplay.GetComponent<RectTransform>().localPosition = new Vector3(AccuracyDisplay.GetComponent<RectTransform>().localPosition.x, 408f, 277f);
                }
            }
            else
            {
				AccuracyDisplay.SetActive(false);
            }
        }
		SoloStats.Game = gameManager;
		// Offline, a bot disables scoring and becomes passive, with its bars and combo hidden.
		if(Input.IsAutoPlay)
		{
			if (CHNetManager.Instance.IsOnline)
            {	
				Input.Profile.isBot.CurrentValue = 0;
            }
            else
            {
				GlobalVariables.Instance.ScoreDisabledReason = ScoreDisableReason.Bot;
				isPassivePlayer = true;
				spBar.gameObject.SetActive(false);
				healthContainer.gameObject.SetActive(false);
				comboCounter.gameObject.SetActive(false);
            }
		}
		if (Input.Profile.isRemotePlayer)
        {
			isPassivePlayer = true;
        }
		UpdateMultiplier();

		// Online bots are hidden when the option is set, except from a spectator.
		if( CHNetManager.Instance.IsOnline && Input.IsAutoPlay && GameOptions.HideOnlineBots && !OnlineLobbyMenu.Instance.IsSpectator ) gameObject.SetActive( false );
	}
	public void CountSpecialNotes()
	{
		GhostNotesTotal = 0;
		AccentNotesTotal = 0;
		foreach(Note n in Notes )
		{
			if(n.IsAccent) AccentNotesTotal++;
			if(n.IsGhost) GhostNotesTotal++;
		}
	}
	public virtual void LoadChart()
	{
		if(!GlobalVariables.Instance.IsPacifist)
		{
			ChartProcessor.LoadedTrack loaded = ChartProcessor.LoadTrack(this, gameManager.Chart, true);
			Notes = loaded.Notes;
			LoadedChart = loaded;
			CountSpecialNotes();
			DrumFills = loaded.DrumFills;
			DrumLanes = loaded.DrumLanes;
			CodaSection = loaded.CodaSection;
		}
		CountdownTimer.gameManager = gameManager;
		SoloStats.LoadTrackPhrases(gameManager.Chart);
	}
	/// <summary>
	/// The incoming state is compared with the current fields before they are overwritten. A combo
	/// drop breaks the combo, silently if this component is inactive. A star power drop while
	/// inactive means it was deployed. A remote combo above 0 marks the player as bot-controlled.
	/// </summary>
	public virtual void ApplyPlayerState( PlayerState state )
	{
		if (state.Combo < this.CurrentCombo)
			BreakCombo( !base.isActiveAndEnabled );
		if(!StarPowerActive && state.StarPower < StarPower) ActivateStarPower();
		if(StarPowerActive && state.StarPower <= 0f) DeactivateStarPower();
		CurrentCombo = state.Combo;
		Score = state.Score;
		StarPower = state.StarPower;
		IsBotControlled = CurrentCombo > 0;
		comboCounter.SetCombo(CurrentCombo);
		spBar.SetValue(StarPower, StarPowerActive);
		UpdateMultiplier();
		if(!IsBotControlled) PressedFretMask = 0;
	}
	public virtual void SavePlayerState( PlayerState state )
	{
		state.Combo = CurrentCombo;
		state.Score = Score;
		state.StarPower = StarPower;
	}
	public void DisableFcIndicator()
	{
		FcIndicatorHidden = true;
		FCIndicator.SetActive(false);
	}
	/// <summary>
	/// Half the gap between two notes, clamped to [minWindow, maxWindow]. A missing neighbour or
	/// identical times give maxWindow. A 0.1 s gap gives 0.05.
	/// </summary>
	protected float ComputeTimeRatio( Note previous, Note next, float minWindow, float maxWindow )
	{
		float window = 0;
		if( previous == null || next == null || previous.Time - next.Time == 0 )
		{
			window = maxWindow;
		}
		else
		{
			window = Mathf.Clamp( ( next.Time - previous.Time )/2 , minWindow, maxWindow );
		}
		return window;
	}
	protected virtual float ApplyModifier(float window)
	{
		return window;
	}
	/// <summary>
	/// Sums the forward and backward halves. With min 0 and max 0.07, a previous chord 0.06 s
	/// earlier and the next 0.2 s later give 0.03 + 0.07 = 0.1.
	/// </summary>
	protected float GetNoteWindowValue( Note note, float minWindow, float maxWindow )
	{
		int index = ChordHelpers.IndexOfNote<Note>( this.Notes, note, NoteIndex );
		Note next = ChordHelpers.FindNextChord<Note>( this.Notes, note.Tick, index );
		Note previous = ChordHelpers.FindPreviousChord<Note>( this.Notes, note.Tick, index, false );
		float nextWindow = ComputeTimeRatio( note, next, minWindow, maxWindow );
		float previousWindow = ComputeTimeRatio( previous, note, minWindow, maxWindow );
		return ApplyModifier( nextWindow + previousWindow );
	}
	/// <summary>
	/// The phrase pays only when every note of the final chord is hit. Clearing STAR_POWER_END
	/// stops that chord from paying twice.
	/// </summary>
	protected virtual void OnNoteHit(Note note)
	{
		bool allHit = true;
		PhraseCompleted = false;
		Note.ChordEnumerator chord = note.Chord.GetEnumerator();
		while(chord.MoveNext())
		{
			if(!chord.Current.WasHit)
			{
				allHit = false;
				break;
			}
		}
		if(!Input.Profile.isRemotePlayer)
		{
			NotesHit++;
			comboCounter.SetCombo(++CurrentCombo);
			ModifyHealth( true );
			UpdateMultiplier();
			if(CurrentCombo > MaxCombo) MaxCombo = CurrentCombo;
			if(note.IsSoloBegin && !InSolo) BeginSolo();
			if(InSolo)
			{
				SoloStats.UpdateDisplay();
				if(note.IsSoloEnd & allHit)
					EndSolo();
			}
		}
		if(!InStarPowerPhrase)
			InStarPowerPhrase = note.IsStarPower;
		if(note.IsStarPowerEnd)
		{
			if(InStarPowerPhrase && allHit)
			{
				if(!GlobalVariables.Instance.IsPacifist)
				{
					note.Flags &= ~Note.NoteFlags.STAR_POWER_END;
					GainStarPower(0.25f, true);
					PhraseCompleted = true;
				}
				InStarPowerPhrase = false;
			}
		}
		Fader.StepDown();
	}
	/// <summary>
	/// SongFailed makes the fail sound and FailSong happen once per song.
	/// </summary>
	protected void ModifyHealth( bool gain )
	{
		if( Input.Profile.isRemotePlayer )
			return;
		if( gain  )
		{
			if( Health >= 1f ) return;
			if( StarPowerActive ) Health += StarPowerHealthGain;
			else Health += HealthGain;
		}
		else
		{
			Health -= HealthDrain;
			if( Health < 0f && !GlobalVariables.Instance.SongFailed )
			{
				GlobalVariables.Instance.SongFailed = true;
				SfxManager.PlayEffect(SoundEffectType.SongFail);
				gameManager.FailSong();
			}
		}
		healthContainer.SetHealth(Health);
	}
	/// <summary>
	/// Precondition: NoteIndex &lt; Notes.Count. Strips the star power flags backwards through the
	/// current phrase, then forwards through its ending chord, so a broken phrase can no longer
	/// pay.
	/// </summary>
	public void ResetNoteFlags()
	{
		if(Notes[NoteIndex].IsStarPower)
		{
			for(int i = NoteIndex - 1; i >= 0; i--)
			{
				Note previous = Notes[i];
				if(!previous.IsStarPower)
					break;
				previous.Flags &= ~Note.NoteFlags.STAR_POWER;
			}
		}
		foreach(Note note in EnumerableRanges.EnumerateRange<Note>( Notes, NoteIndex, int.MaxValue ) )
		{
			if(note.IsStarPowerEnd)
			{
				Note.ChordEnumerator chord = note.Chord.GetEnumerator();
				while(chord.MoveNext())
				{
					Note chordNote = chord.Current;
					chordNote.Flags &= ~Note.NoteFlags.STAR_POWER;
					chordNote.Flags &= ~Note.NoteFlags.STAR_POWER_END;
				}
				return;
			}
			if(note.IsStarPower)
				note.Flags &= ~Note.NoteFlags.STAR_POWER;
		}
	}
	protected void DrainStarPower( float amount )
	{
		if( Input.Profile.isRemotePlayer )
			return;
		StarPower -= amount;
		if( StarPower <= 0 )
			DeactivateStarPower();
		spBar.SetValue(StarPower, StarPowerActive);
	}
	/// <summary>
	/// Capped at 1. starPowerAccrued counts only what was actually added: 0.9 + 0.25 stops at 1 and
	/// adds 0.1. The phrase-award sound takes precedence over the availability sound.
	/// </summary>
	protected virtual void GainStarPower( float amount, bool phraseAward = false )
	{
		if( Input.Profile.isRemotePlayer || Input.IsAutoPlay )
			return;
		bool wasUnavailable = StarPower < 0.5f && !StarPowerActive;
		float previousAmount = StarPower;
		StarPower += amount;
		if( phraseAward ){StarPowersHitCount++;SfxManager.PlayEffect(SoundEffectType.StarPowerAwarded);}
		else if( wasUnavailable && StarPower >= 0.5f ) SfxManager.PlayEffect(SoundEffectType.StarPowerAvailable);
		if( StarPower >= 1f ) StarPower = 1f;
		starPowerAccrued += (StarPower - previousAmount);
		spBar.SetValue(StarPower, StarPowerActive);
	}
	/// <summary>
	/// State and multiplier change before the isActiveAndEnabled check, so inactive players keep
	/// consistent numbers and skip only the effects.
	/// </summary>
	protected void ActivateStarPower()
	{
		StarPowerActive = true;
		comboCounter.StartStarPower();
		neckController.HandleOpenHitToggle(true);
		Multiplier *= 2;
		activations++;
		if(!base.isActiveAndEnabled) return;
		SfxManager.PlayEffect(SoundEffectType.StarPowerDeployed);
		if(!Input.Profile.HasModChartModifier)
        {
			spNeckRenderer.Show();
        }
		
	}
	protected void DeactivateStarPower()
	{
		StarPowerActive = false;
		comboCounter.EndStarPower();
		neckController.HandleOpenHitToggle(false);
		StarPower = 0;
		// While active the multiplier is a doubled 1–4, so halving is exact.
		Multiplier /= 2;
		if(!base.isActiveAndEnabled) return;
		SfxManager.PlayEffect(SoundEffectType.StarPowerRelease);
		spNeckRenderer.Hide();
	}
	/// <summary>
	/// Slave notes are marked missed but do not break the combo again, so a chord counts once.
	/// </summary>
	public virtual void ProcessMissedNote( Note note )
	{
		note.WasMissed = true;
		if(note.IsSlave)
			return;
		InStarPowerPhrase = note.IsStarPower;
		BreakCombo(false);
		if(!Input.IsAutoPlay && !Input.IsRemote)
		{
			if(InSolo && note.IsSoloEnd)
				EndSolo();
			else if(note.IsSoloBegin)
				BeginSolo();
		}
		Fader.StepUp();
	}
	/// <summary>
	/// The sound and shake happen only at a combo of 10 or more. Autoplay keeps its combo.
	/// </summary>
	protected virtual void BreakCombo( bool silent )
	{
		if (CurrentCombo >= 10)
		{
			if(!silent)
				SfxManager.PlayEffect(SoundEffectType.LoseMultiplier);
			CameraShaker.Shake(CameraShaker.ShakeOffset, 0.25f);
		}
		if(InStarPowerPhrase)
		{
			ResetNoteFlags();
			InStarPowerPhrase = false;
		}
		if(!Input.IsAutoPlay)
		{
			CurrentCombo = 0;
			UpdateMultiplier();
			comboCounter.SetCombo(0);
			ModifyHealth(false);
			if(!FcIndicatorHidden)
			{
				FCIndicator.SetActive(false);
				FcIndicatorHidden = true;
				if (CHNetManager.Instance.IsOnline && !Input.IsRemote)
				{
					SoloStats.Effects.HideFullCombo();
				}
			}
		}
	}
	/// <summary>
	/// Cached after the first non-zero result. A 2-fret accent note with extra points scores 2 ×
	/// (50 + 15) × 2 = 260. Sustains count from ceil(resolution/3) ticks and pay one point per
	/// resolution/25 ticks, rounded up: at 192, 480 ticks give 63. Drums get no sustain points.
	/// </summary>
	public int CalculateBaseScore()
	{
		if(cachedBaseScore > 0)
			return cachedBaseScore;
		int total = 0;
		int sustainTicks = 0;
		foreach(Note note in Notes)
		{
			int bonus;
			if(note.HasExtraPoints) bonus = 15;
			else bonus = 0;

			int factor;
			if(note.IsAccent || note.IsGhost) factor = 2;
			else factor = 1;

			int count = ((note.FretCount == -1) ? ColorConverter.CountBits(note.FretMask) : note.FretCount);
			total += count * (BaseNoteScore + bonus) * factor;
			if(note.TickLength >= Mathf.Ceil(gameManager.Chart.Resolution / 3f))
				sustainTicks += note.TickLength;
		}
		if(Input.Profile.IsDrumsInstrument)
			sustainTicks = 0;
		total += Mathf.CeilToInt(sustainTicks / (gameManager.Chart.Resolution / 25f));
		cachedBaseScore = total;
		return cachedBaseScore;
	}
	/// <summary>
	/// The breakdown adds back up to Score. At multiplier 8 with star power and 10 points: Score
	/// +80, sustain 10, combo 30, star power 40.
	/// </summary>
	protected void ScoreSustain(int points)
	{
		if(Input.Profile.isRemotePlayer)
		{
			return;
		}
		Score += points * Multiplier;
		sustainScore += points;
		if(StarPowerActive)
		{
			int half = Multiplier / 2;
			comboScore += points * (half - 1);
			starPowerScore += points * half;
		}
		else
		{
			comboScore += points * (Multiplier - 1);
		}
	}
	protected virtual void ScoreNote(Note note, int pointsPerNote = 50)
	{
		if(Input.Profile.isRemotePlayer)
		{
			return;
		}
		// A FretCount of -1 means counting the mask's bits.
		int points = ((note.FretCount == -1) ? ColorConverter.CountBits(note.FretMask) : note.FretCount) * pointsPerNote;
		Score += points * Multiplier;
		noteScore += points;
		if(StarPowerActive)
		{
			int half = Multiplier / 2;
			comboScore += points * (half - 1);
			starPowerScore += points * half;
		}
		else
		{
			comboScore += points * (Multiplier - 1);
		}
	}
	/// <summary>
	/// Combo 0–9 gives 1, 10–19 gives 2, 20–29 gives 3, and 30 or more gives 4. Star power doubles
	/// it, up to 8.
	/// </summary>
	public void UpdateMultiplier()
	{
		if(CurrentCombo > 30)
			Multiplier = 4;
		else Multiplier = CurrentCombo / 10 + 1;
		if (StarPowerActive)
        {
			Multiplier *= 2;
        }
	}
	public void BeginSolo()
	{
		if (InSolo) return;
		SoloStats.BeginSolo();
		InSolo = true;
	}
	public void EndSolo()
	{
		if (!InSolo) return;
		InSolo = false;
		SoloStats.EndSolo();
	}
	/// <summary>
	/// Keeps the last 256 offsets. The sign is flipped and the values are shown in ms.
	/// </summary>
	protected void UpdateAccuracyDisplay()
	{
		if( Input.Profile.isAccuracyDisplay  )
		{
			if( AccuracyHistory.Count >= 256 ) AccuracyHistory.RemoveAt( 0 );
			AccuracyHistory.Add( LastTimingOffset );
			double count = 0;
			foreach( float f in AccuracyHistory ) count += f;
			count /= AccuracyHistory.Count;
			AccuracyText.text = String.Format( "Accuracy: {0:0.0} ms\nAverage: {1:0.0} ms", -LastTimingOffset*1000f, -count*1000f );
		}
	}
	/// <summary>
	/// The buffer count restarts each frame. Notes keep processing while paused only online.
	/// </summary>
	protected virtual void Update()
	{
		NotesAddedCount = 0;
		if(gameManager.IsPaused)
		{	
			DesaturateFcSprites();
		}
		else if(!Input.Profile.isRemotePlayer && Input.RewiredPlayer.GetButtonDown(16))
		{
			gameManager.Pause(Input);
		}
		if(!gameManager.IsPaused || CHNetManager.Instance.IsOnline) ProcessNotes();
		if(StarPowerActive)
		{
			timeInStarPower += gameManager.DeltaTime;
			DrainStarPower(gameManager.GetStarPowerDrain());
		}
		if(gameManager.IsPaused && InstrumentMuted)
		{
			InstrumentMuted = false;
		}
		if(Input.Profile.isBot || IsBotControlled)
		{
			HandleBotInput();
		}
		else
		{
			HandleHumanInput();
		}
		if(!audioStarted && gameManager.SongTime >= 0)
		{
			AudioHandle = BassAudioManager.Instance.CountActiveStems(Input.Profile.ChartInstrument);
			audioStarted = true;
		}
		// The coda covers ticks [Flags, Flags + Lane). WasInCoda keeps the previous frame's value.
		if(CodaSection != null)
		{
			WasInCoda = InCoda;
			long endTick = CodaSection.Flags + CodaSection.Lane;
			if(gameManager.CurrentTick >= CodaSection.Flags && (long)gameManager.CurrentTick < endTick)
			{
				InCoda = true;
			}
			else
			{
				InCoda = false;
			}
		}
		neckController.ApplyUpperFrets(PressedFretMask);
	}
	/// <summary>
	/// Scans from NoteIndex and stops at the first note beyond the late window. Notes past the
	/// early window miss their whole chord. Within the window only the first note per tick is
	/// buffered; tick 0 is exempt because previousTick starts at 0.
	/// </summary>
	protected virtual void ProcessNotes()
	{
		if(Notes == null || Notes.Count == 0)
			return;
		Note n = Notes[Notes.Count - 1];
		HasPendingNote = !gameManager.IsPaused && Notes.Count > 0 && NoteIndex > 0 && !n.IsResolved;
		uint previousTick = 0;
		foreach(Note noteInfo in EnumerableRanges.EnumerateRange<Note>( Notes, NoteIndex, int.MaxValue ) )
		{
			if(ScaleHitWindow)
			{
				HitWindowWidth = GetNoteWindowValue( noteInfo, TimeOffset, BaseHitWindow);
				float h = HitWindowWidth / 2;
				LateWindow = h;
				EarlyWindow = -h;
			}
			// Passive players register a note only once its time has passed.
			if(isPassivePlayer)
			{
				LateWindow = 0f;
				EarlyWindow = -BaseHitWindow;
			}
			double delta = noteInfo.Time - gameManager.SongTime;
			if(delta > LateWindow) break;
			if(!noteInfo.IsResolved)
			{
				if(delta < EarlyWindow)
				{
					Note.ChordEnumerator chordNotes = noteInfo.Chord.GetEnumerator();
					while (chordNotes.MoveNext())
					{
						Note chordNote = chordNotes.Current;
						if (!chordNote.IsResolved)
						{
							ProcessMissedNote(chordNote);
						}
					}
				}
				else
				{
					if (noteInfo.Tick != previousTick || noteInfo.Tick == 0U)
					{
						if (delta <= LateWindow && delta >= EarlyWindow)
						{
							AddToNoteBuffer(noteInfo, true);
							if (StopOnHit && CurrentCombo > 0)
							{
								break;
							}
						}
					}
					previousTick = noteInfo.Tick;
				}
			}
		}
		// NoteIndex advances by whole chords, and only while the head chord is fully resolved.
		while(NoteIndex < Notes.Count)
		{
			Note headNote = Notes[NoteIndex];
			bool bNoteFound = false;
			
			Note.ChordEnumerator headChord = headNote.Chord.GetEnumerator();
			while(headChord.MoveNext())
			{
				if(!headChord.Current.IsResolved)
				{
					bNoteFound = true;
					break;
				}
			}
			
			if (bNoteFound)
				break;
			NoteIndex += headNote.ChordSize;
			LastNote = headNote;
		}
	}
	/// <summary>
	/// Expects notes and sections both sorted by tick. The last section takes every remaining note,
	/// and linked slave notes are not counted.
	/// </summary>
	public PlayerStats BuildPlayerStats(List<SectionMarker> sections)
	{
		SectionNotesInfo[] sectionsNotesInfo = new SectionNotesInfo[sections.Count];
		int k = 0;
		int numberOfTotalNotes = 0;
		for (int i = 0; i < sections.Count; i++)
		{
			uint nextTick = 0U;
			int numberOfHitNotes = 0;
			int numberOfNotes = 0;
			if (i < sections.Count - 1)
			{
				nextTick = sections[i + 1].Tick;
			}
			while (k < Notes.Count)
			{
				Note note = Notes[k];
				if (nextTick > 0U && note.Tick >= nextTick)
				{
					break;
				}
				if (!note.HasLinkedNotes || !note.IsSlave)
				{
					if (note.WasHit)
					{
						numberOfHitNotes++;
					}
					numberOfNotes++;
				}
				k++;
			}
			sectionsNotesInfo[i].numberOfHitNotes = numberOfHitNotes;
			sectionsNotesInfo[i].numberOfTotalNotes = numberOfNotes;
			numberOfTotalNotes += numberOfNotes;
		}
		noteScore -= (GhostNotes + AccentNotes) * BaseNoteScore;
		return new PlayerStats
		{
			score = Score,
			soloScore = SoloScore,
			combo = MaxCombo,
			notesHit = NotesHit,
			totalNotes = numberOfTotalNotes,
			starPowersHit = StarPowersHitCount,
			sectionNotesInfo = sectionsNotesInfo,
			starPowerAccrued = (int)(starPowerAccrued * 100f),
			timeInSP = (int)(timeInStarPower * 100f),
			overstrums = Overstrums,
			activations = activations,
			noteScore = noteScore,
			sustainScore = sustainScore,
			starPowerScore = starPowerScore,
			comboScore = comboScore,
			fretsBetweenNotes = FretsBetween,
			ghostNotes = GhostNotes,
			accentNotes = AccentNotes,
			accentNotesTotal = AccentNotesTotal,
			ghostNotesTotal = GhostNotesTotal
		};
	}
	public virtual void ResetState()
	{
		gameManager.Stats.Reset();
		NotesAddedCount = 0;
		BassAudioManager.Instance.SetInstrumentLevel(Input.Profile.ChartInstrument, true, -1);
		InstrumentMuted = false;
		FcIndicatorHidden = false;
		CurrentCombo = MaxCombo = Score = SoloScore = NotesHit = 0;
		NoteIndex = 0;
		FCIndicator.SetActive(true);
		SoloStats.Reset();
		noteRenderer.Reset();
		BeatDisplay.Reset();
		UpdateMultiplier();
		comboCounter.SetCombo(CurrentCombo);
		HasPendingNote = false;
		neckController.ClearPendingNotes();
		InSolo = false;
		if(Input.IsAutoPlay)
			PressedFretMask = 0;
		if (Fader.IsReady)
        {
			// The first reset after the fader is ready only marks it; later resets restore the
			// fade.
			if (hasResetOnce)
            {
				Fader.ResetFade();
			}
			hasResetOnce = true;
        }
	}
	/// <summary>
	/// Null once every note has been passed.
	/// </summary>
	public Note NextNote
	{
		get
		{
			if(NoteIndex >= Notes.Count)
				return null;
			return Notes[NoteIndex];
		}
	}
	/// <summary>
	/// With allowResize false and the buffer full, the write goes past the end and throws.
	/// </summary>
	private void AddToNoteBuffer(Note note, bool allowResize)
	{
		if(allowResize && NoteBuffer.Length == NotesAddedCount)
			Array.Resize(ref NoteBuffer, NoteBuffer.Length * 2);
		NoteBuffer[NotesAddedCount] = note;
		NotesAddedCount++;
	}

	protected virtual bool MatchesLaneMask(Note note, ushort pressedMask)
	{
		return false;
	}

	protected virtual bool IsLaneHeldInRoll(Note note, ushort pressedMask)
	{
		return false;
	}

	protected virtual bool IsNoteHeld(Note note)
	{
		return false;
	}

	protected bool AnimateHits => GameOptions.ShowSpriteAnimations;
}
