/*
 * Draws guitar note heads and sustain trails each frame from pooled objects, and sets the
 * controller light channels that held sustains drive. Start caches UV rectangles from the Sustains
 * sprites. CreateNotePool builds the sustain pools on top of the base note pool. Update walks the
 * chart from noteCursor and places heads with PositionNoteHeads and trails with PositionSustains.
 * It then draws each entry of notes with DrawSustain and hides every pooled object past this
 * frame's active counts. The three active counters, noteIndex and noteCount are reset at the top
 * of Update and shared by all the placement methods.
 */
using StrikeCore;
using System;
using UnityEngine;

public class GuitarNoteRenderer : BaseNoteRenderer
{
	public float MaxSpeedScale;

	protected GameObject[] SustainObjects;

	protected GameObject[] OpenSustainObjects;

	protected SpriteRenderer[] SustainBodyRenderers;

	protected SpriteRenderer[] SustainCapRenderers;

	protected SpriteRenderer[] OpenSustainBodyRenderers;

	protected SpriteRenderer[] OpenSustainCapRenderers;

	/// <summary>
	/// Indexed by role: 0 normal body, 1 extended body, 2 released body, 3 body drawn by
	/// DrawSustain, 4 open body, 5 open tail (UVs only), so at least six sprites are needed.
	/// </summary>
	[SerializeField]
	protected Sprite[] Sustains;

	protected float SustainBorderRatio;

	protected float SustainPixelRatio;

	private Vector4 openBodyUvRect;

	private Vector4 openTailUvRect;

	protected Vector4 TailUvRect;

	protected MaterialPropertyBlock PropertyBlock;

	protected bool IsGamepadMode;

	private int activeNoteCount;

	private int activeSustainCount;

	private int activeOpenSustainCount;

	private int noteIndex;

	private int noteCount;

	/// <summary>
	/// Pool sizes fixed at creation; more simultaneous fretted or open trails than these are not
	/// drawn.
	/// </summary>
	protected int MaxSustainCount = 250;

	protected int MaxOpenSustainCount = 50;

	/// <summary>
	/// Shader property IDs are looked up once so the per-frame property block writes avoid string
	/// hashing.
	/// </summary>
	protected int SustainPropertiesId = Shader.PropertyToID("_uSustainProperties");

	protected int UvPropertiesId = Shader.PropertyToID("_uUVProperties");

	protected int TailLengthId = Shader.PropertyToID("_TailLength");

	protected override void Update()
	{
		if (basePlayer.Notes == null)
		{
			return;
		}
		for (int i = 0; i < 6; i++)
		{
			// Moves each of the six fret light levels toward full at 20 units per second, so a
			// level pulled down elsewhere is back to 1 within 0.05 s.
			ControllerLights.ChangeNotifier.FretLightLevels[i] = Mathf.Min(1f, Mathf.MoveTowards(ControllerLights.ChangeNotifier.FretLightLevels[i], 1f, Time.deltaTime * 20f));
		}
		// The multiplier is 0 while paused, so the scroll texture offset stays still.
		scrollOffset += Time.deltaTime * basePlayer.Input.Profile.noteSpeed.CurrentValue * ((!gameManager.IsPaused) ? 1f : 0f);
		UpdateVisibleBounds();
		// Each frame restarts from the first note still on screen and rebuilds every pooled object
		// from zero.
		noteIndex = noteCursor;
		activeNoteCount = 0;
		activeSustainCount = 0;
		activeOpenSustainCount = 0;
		noteCount = basePlayer.Notes.Count;
		// The loop ends when the head pool is used up, when noteIndex passes the last note
		// (checked before indexing), or at the break below.
		while (!IsNotePoolFull())
		{
			Note note = basePlayer.Notes[noteIndex];
			// Notes are visited in time order, so the first note at least timeScale ahead of the
			// current time ends the scan.
			if (note.Time - gameManager.TimeInGreenNotes >= timeScale)
			{
				break;
			}
			// Only the note at the cursor can move the cursor, so the cursor passes a finished
			// note only once every earlier note is also past visibleStart.
			if (noteIndex == noteCursor && note.Time + note.Length < visibleStart)
			{
				noteCursor++;
				noteIndex = noteCursor;
				continue;
			}
			else
			{
				// Notes that were hit and are still held are not drawn here; hit notes that were
				// released are drawn by neither branch.
				if (note.WasHit && !note.IsReleased)
				{
					noteIndex++;
					continue;
				}
				if (!note.WasHit)
				{
					float zPosition = ColorConverter.CalcNoteYPosition(note.Time, gameManager.TimeInGreenNotes, timeOffset, noteSpeed);
					if (!note.IsSlave)
					{
						PositionNoteHeads(note, zPosition);
					}
					if (note.Length > 0f)
					{
						PositionSustains(note, zPosition);
					}
				}
			}
			noteIndex++;
		}
		if (notes != null)
		{
			foreach (Note sustainNote in notes)
			{
				// Each of these sustains is drawn at one fixed depth just ahead of timeOffset
				// rather than at its chart time.
				DrawSustain(sustainNote, new Vector3(0f, 0f, timeOffset + 0.09f));
			}
		}
		BaseNoteRenderer.HideUnusedNotes(noteObjects, activeNoteCount);
		BaseNoteRenderer.HideUnusedNotes(SustainObjects, activeSustainCount);
		BaseNoteRenderer.HideUnusedNotes(OpenSustainObjects, activeOpenSustainCount);
	}

	protected override void CreateNotePool()
	{
		base.CreateNotePool();
		CreateSustainPool();
		ApplyAltTaps();
	}

	/// <summary>
	/// Fret values are single bits: 1, 2, 4, 8 and 16 for the five colours and 64 for open; any
	/// other value gives white.
	/// </summary>
	protected override Color GetNoteColor(ushort fret)
	{
		switch (fret)
		{
		case 1:
			return ColorPalette.GuitarNoteGreen;
		case 2:
			return ColorPalette.GuitarNoteRed;
		case 4:
			return ColorPalette.GuitarNoteYellow;
		case 8:
			return ColorPalette.GuitarNoteBlue;
		case 16:
			return ColorPalette.GuitarNoteOrange;
		case 64:
			return ColorPalette.GuitarNoteOpen;
		default:
			return Color.white;
		}
	}

	/// <summary>
	/// Also reports full once noteIndex has reached the end of the note list, the same as the other
	/// two pool checks.
	/// </summary>
	private bool IsOpenSustainPoolFull()
	{
		if (activeOpenSustainCount < MaxOpenSustainCount)
		{
			return noteIndex >= noteCount;
		}
		return true;
	}

	/// <summary>
	/// Open (64) maps to lane 6, past the five fretted lanes 0 to 4; unknown values give -1.
	/// </summary>
	protected override int GetLane(ushort fret)
	{
		switch (fret)
		{
		case 1:
			return 0;
		case 2:
			return 1;
		case 4:
			return 2;
		case 8:
			return 3;
		case 16:
			return 4;
		case 64:
			return 6;
		default:
			return -1;
		}
	}

	protected void DrawSustain(Note note, Vector3 position)
	{
		// While playing, the full note length is used; while paused, only the time left to
		// EndTime. For example, Length 2 and noteSpeed 3 give 6 world units.
		float sustainLength = ((!gameManager.IsPaused) ? note.Length : (note.EndTime - (float)gameManager.TimeInGreenNotes)) * noteSpeed;
		ColorConverter.NoteCursor enumerator = ColorConverter.FromMask(note.FretMask).GetCursor();
		while (enumerator.MoveNext())
		{
			byte lane = (byte)enumerator.Index;
			// Tests the Open bit within the mask, while PositionSustains and PositionNoteHeads
			// treat a note as open only when the mask equals Open exactly.
			bool isOpen = (note.FretMask & (ushort)Note.FretFlags.Open) != 0;
			SpriteRenderer bodyRenderer;
			SpriteRenderer capRenderer;
			if (isOpen)
			{
				GameObject openSustainObject = OpenSustainObjects[activeOpenSustainCount];
				openSustainObject.SetActive(!modChartActive);
				bodyRenderer = OpenSustainBodyRenderers[activeOpenSustainCount];
				capRenderer = OpenSustainCapRenderers[activeOpenSustainCount];
				capRenderer.enabled = true;
				position.x = 0f;
				openSustainObject.transform.localPosition = position;
				bodyRenderer.sprite = Sustains[4];
				if (basePlayer.IsStarPowerEnabled)
				{
					capRenderer.color = ColorPalette.GuitarSustainSpActive;
					bodyRenderer.color = ColorPalette.GuitarSustainSpActive;
				}
				else if (note.IsHopo() && (basePlayer as BaseGuitarPlayer).StringChangeTimer > 0f)
				{
					Color color = ((!basePlayer.IsStarPowerEnabled) ? ColorPalette.GuitarSustainSpPhrase : ColorPalette.GuitarSustainSpPhraseActive);
					capRenderer.color = color;
					bodyRenderer.color = color;
				}
				else
				{
					capRenderer.color = ColorPalette.GuitarSustainOpen;
					bodyRenderer.color = ColorPalette.GuitarSustainOpen;
				}
				// Counters are incremented here, so the code below reaches this lane's renderers
				// with count minus 1.
				activeOpenSustainCount++;
			}
			else
			{
				GameObject sustainObject = SustainObjects[activeSustainCount];
				sustainObject.SetActive(!modChartActive);
				bodyRenderer = SustainBodyRenderers[activeSustainCount];
				capRenderer = SustainCapRenderers[activeSustainCount];
				capRenderer.enabled = true;
				// Lane spacing from the first lane, e.g. lane 2 sits at firstNoteXPos + 2 *
				// laneSpacing.
				position.x = firstNoteXPos + laneSpacing * lane;
				sustainObject.transform.localPosition = position;
				bodyRenderer.sprite = Sustains[3];
				if (basePlayer.IsStarPowerEnabled)
				{
					bodyRenderer.color = ColorPalette.GuitarSustainSpActive;
				}
				else if (note.IsHopo() && (basePlayer as BaseGuitarPlayer).StringChangeTimer > 0f)
				{
					bodyRenderer.color = ((!basePlayer.IsStarPowerEnabled) ? ColorPalette.GuitarSustainSpPhrase : ColorPalette.GuitarSustainSpPhraseActive);
				}
				else
				{
					bodyRenderer.color = ColorPalette.GuitarSustainColors[lane];
				}
				capRenderer.color = bodyRenderer.color;
				activeSustainCount++;
			}
			// Open sustains use channel number 5, fretted ones their lane; the player's star power
			// type then picks the side.
			int channel = ChannelMapper.GetStarPowerSideForNumber((!isOpen) ? lane : 5, basePlayer.Input.starPowerType);
			float strumAxis = (basePlayer as BaseGuitarPlayer).StrumAxis;
			if (IsGamepadMode)
			{
				// In gamepad mode the strum axis may be negative, so only its size is passed on.
				strumAxis = Mathf.Abs(strumAxis);
			}
			ControllerLights.ChangeNotifier.ChangeMaterialByID(channel, strumAxis);
			SpriteRenderer sustainRenderer;
			Vector4 uvRect;
			if (isOpen)
			{
				sustainRenderer = OpenSustainCapRenderers[activeOpenSustainCount - 1];
				uvRect = openTailUvRect;
			}
			else
			{
				sustainRenderer = SustainCapRenderers[activeSustainCount - 1];
				uvRect = TailUvRect;
			}
			// Packs channel, length in world units, scroll offset and the two light rows scaled by
			// 1/1024 into one vector shared by cap and body.
			Vector4 sustainProperties = new Vector4(channel, sustainLength, scrollOffset, (ControllerLights.ChangeNotifier.redSideRow + ControllerLights.ChangeNotifier.redFlippedSideRow) / 1024f);
			// Reading the renderer's current block into the shared instance first keeps its other
			// properties when the block is written back.
			sustainRenderer.GetPropertyBlock(PropertyBlock);
			PropertyBlock.SetVector(SustainPropertiesId, sustainProperties);
			PropertyBlock.SetVector(UvPropertiesId, uvRect);
			sustainRenderer.SetPropertyBlock(PropertyBlock);
			if (isOpen)
			{
				sustainRenderer = OpenSustainBodyRenderers[activeOpenSustainCount - 1];
				sustainRenderer.GetPropertyBlock(PropertyBlock);
				PropertyBlock.SetVector(SustainPropertiesId, sustainProperties);
				PropertyBlock.SetVector(UvPropertiesId, openBodyUvRect);
				sustainRenderer.SetPropertyBlock(PropertyBlock);
				continue;
			}
			sustainRenderer = SustainBodyRenderers[activeSustainCount - 1];
			sustainRenderer.GetPropertyBlock(PropertyBlock);
			// Fretted bodies get only the tail length; cap and open body get the full vector and a
			// UV rect.
			PropertyBlock.SetFloat(TailLengthId, sustainLength);
			sustainRenderer.SetPropertyBlock(PropertyBlock);
		}
	}

	private bool IsSustainPoolFull()
	{
		if (activeSustainCount < MaxSustainCount)
		{
			return noteIndex >= noteCount;
		}
		return true;
	}

	protected void PositionSustains(Note note, float zPosition)
	{
		float sustainLength = note.Length * noteSpeed;
		ColorConverter.NoteCursor enumerator = ColorConverter.FromMask(note.FretMask).GetCursor();
		while (enumerator.MoveNext())
		{
			byte lane = (byte)enumerator.Index;
			// Once the head passes z = -0.7 it is held there and the trail shortens by the
			// overshoot: length 5 at z = -1.0 gives 5 + (-0.3) = 4.7, while any z above -0.7
			// leaves 5.
			float tailLength = sustainLength + Mathf.Min(0f, zPosition - -0.7f);
			if (note.FretMask == (ushort)Note.FretFlags.Open)
			{
				if (IsOpenSustainPoolFull())
				{
					break;
				}
				GameObject openSustainObject = OpenSustainObjects[activeOpenSustainCount];
				SpriteRenderer openBodyRenderer = OpenSustainBodyRenderers[activeOpenSustainCount];
				// Caps stay hidden for chart trails; only DrawSustain shows them.
				OpenSustainCapRenderers[activeOpenSustainCount].enabled = false;
				openSustainObject.SetActive(!modChartActive);
				openSustainObject.transform.localPosition = new Vector3(0f, 0f, Mathf.Max(zPosition, -0.7f));
				if (note.IsReleased)
				{
					openBodyRenderer.color = Color.gray;
				}
				else if (basePlayer.IsStarPowerEnabled)
				{
					openBodyRenderer.color = ColorPalette.GuitarSustainSpActive;
				}
				else
				{
					openBodyRenderer.color = ColorPalette.GuitarSustainOpen;
				}
				openBodyRenderer.sprite = Sustains[4];
				openBodyRenderer.GetPropertyBlock(PropertyBlock);
				// The first component is 1 here, where DrawSustain passes the mapped channel.
				PropertyBlock.SetVector(SustainPropertiesId, new Vector4(1f, tailLength, scrollOffset, (ControllerLights.ChangeNotifier.redSideRow + ControllerLights.ChangeNotifier.redFlippedSideRow) / 1024f));
				PropertyBlock.SetVector(UvPropertiesId, openBodyUvRect);
				openBodyRenderer.SetPropertyBlock(PropertyBlock);
				activeOpenSustainCount++;
				continue;
			}
			if (IsSustainPoolFull())
			{
				// Breaking leaves the remaining lanes of this chord without trails this frame.
				break;
			}
			GameObject sustainObject = SustainObjects[activeSustainCount];
			SpriteRenderer bodyRenderer = SustainBodyRenderers[activeSustainCount];
			bodyRenderer.enabled = true;
			SustainCapRenderers[activeSustainCount].enabled = false;
			sustainObject.SetActive(!modChartActive);
			sustainObject.transform.localPosition = new Vector3(firstNoteXPos + laneSpacing * lane, 0f, Mathf.Max(zPosition, -0.7f));
			if (note.IsReleased)
			{
				// Released trails use sprite 2 in white; otherwise extended sustains use sprite 1
				// and others sprite 0.
				bodyRenderer.color = Color.white;
				bodyRenderer.sprite = Sustains[2];
			}
			else
			{
				if (basePlayer.IsStarPowerEnabled)
				{
					bodyRenderer.color = ColorPalette.GuitarSustainSpActive;
				}
				else
				{
					bodyRenderer.color = ColorPalette.GuitarSustainColors[lane];
				}
				bodyRenderer.sprite = ((!note.IsExtendedSustain) ? Sustains[0] : Sustains[1]);
			}
			bodyRenderer.GetPropertyBlock(PropertyBlock);
			PropertyBlock.SetFloat(TailLengthId, tailLength);
			bodyRenderer.SetPropertyBlock(PropertyBlock);
			activeSustainCount++;
		}
	}

	private bool IsNotePoolFull()
	{
		if (activeNoteCount < NotePoolSize)
		{
			return noteIndex >= noteCount;
		}
		return true;
	}

	private void CreateSustainPool()
	{
		// Only widths scale with the note size option; heights stay near 100 units.
		float noteScale = GameOptions.noteSize.GetFloatPercent;
		Vector2 bodySize = new Vector2(0.13f * noteScale, 100.2f);
		Vector2 capSize = new Vector2(0.3f * noteScale, 101.2f);
		Vector2 openBodySize = new Vector2(0.9f * noteScale, 100.2f);
		Vector2 openCapSize = new Vector2(0.85f * noteScale, 100.2f);
		SustainObjects = new GameObject[MaxSustainCount];
		GameObject sustainPrefab = UnityEngine.Resources.Load("Prefabs/Gameplay/Notes/Sustain") as GameObject;
		SustainBodyRenderers = new SpriteRenderer[MaxSustainCount];
		SustainCapRenderers = new SpriteRenderer[MaxSustainCount];
		for (int i = 0; i < SustainObjects.Length; i++)
		{
			SustainObjects[i] = UnityEngine.Object.Instantiate(sustainPrefab, Vector3.zero, sustainPrefab.transform.rotation);
			SustainObjects[i].SetActive(value: false);
			SustainObjects[i].transform.parent = base.transform;
			// The prefabs are expected to yield the body as the first SpriteRenderer and the cap
			// as the second; the cap's sorting order of -999 draws it over the body at -1000.
			SpriteRenderer[] renderers = SustainObjects[i].GetComponentsInChildren<SpriteRenderer>();
			SustainBodyRenderers[i] = renderers[0];
			SustainBodyRenderers[i].sortingOrder = -1000;
			SustainBodyRenderers[i].size = bodySize;
			SustainCapRenderers[i] = renderers[1];
			SustainCapRenderers[i].sortingOrder = -999;
			SustainCapRenderers[i].size = capSize;
		}
		OpenSustainObjects = new GameObject[MaxOpenSustainCount];
		GameObject openSustainPrefab = UnityEngine.Resources.Load("Prefabs/Gameplay/Notes/Open_Sustain") as GameObject;
		OpenSustainBodyRenderers = new SpriteRenderer[MaxOpenSustainCount];
		OpenSustainCapRenderers = new SpriteRenderer[MaxOpenSustainCount];
		for (int j = 0; j < OpenSustainObjects.Length; j++)
		{
			OpenSustainObjects[j] = UnityEngine.Object.Instantiate(openSustainPrefab, Vector3.zero, openSustainPrefab.transform.rotation);
			OpenSustainObjects[j].SetActive(value: false);
			OpenSustainObjects[j].transform.parent = base.transform;
			SpriteRenderer[] renderers = OpenSustainObjects[j].GetComponentsInChildren<SpriteRenderer>();
			OpenSustainBodyRenderers[j] = renderers[0];
			OpenSustainBodyRenderers[j].sortingOrder = -1000;
			OpenSustainBodyRenderers[j].size = openBodySize;
			OpenSustainCapRenderers[j] = renderers[1];
			OpenSustainCapRenderers[j].sortingOrder = -999;
			OpenSustainCapRenderers[j].size = openCapSize;
		}
	}

	protected override void Start()
	{
		IsGamepadMode = basePlayer.Input.Profile.IsGamepadMode();
		// Half the sprite's top border as a share of its height, e.g. border 20 and height 200
		// give 0.05; the pixel ratio is pixelsPerUnit / height, e.g. 100 / 200 = 0.5.
		SustainBorderRatio = Sustains[0].border[3] / 2f / Sustains[0].rect.height;
		SustainPixelRatio = 1f / (Sustains[0].rect.height / Sustains[0].pixelsPerUnit);
		// Runs before base.Start, so the property block and UV rects already exist when the base
		// class starts.
		PropertyBlock = new MaterialPropertyBlock();
		Vector2[] openTailUv = Sustains[5].uv;
		// UV rect stored as (uv[0].x, uv[0].y, uv[3].x, uv[3].y), the corners the shader reads
		// from.
		openTailUvRect = new Vector4(openTailUv[0].x, openTailUv[0].y, openTailUv[3].x, openTailUv[3].y);
		Vector2[] openBodyUv = Sustains[4].uv;
		openBodyUvRect = new Vector4(openBodyUv[0].x, openBodyUv[0].y, openBodyUv[3].x, openBodyUv[3].y);
		Vector2[] tailUv = Sustains[3].uv;
		TailUvRect = new Vector4(tailUv[0].x, tailUv[0].y, tailUv[3].x, tailUv[3].y);
		base.Start();
	}

	private void ApplyAltTaps()
	{
		// GHL controllers keep each note renderer's existing altTaps value; other profiles copy
		// theirs to every renderer.
		if (!basePlayer.Input.Profile.IsGHLController)
		{
			for (int i = 0; i < noteRenderers.Length; i++)
			{
				noteRenderers[i].altTaps = basePlayer.Input.Profile.altTaps;
			}
		}
	}

	protected void PositionNoteHeads(Note note, float zPosition)
	{
		Vector3 position = default(Vector3);
		ColorConverter.NoteCursor enumerator = ColorConverter.FromMask(note.FretMask).GetCursor();
		while (enumerator.MoveNext())
		{
			byte lane = (byte)enumerator.Index;
			if (IsNotePoolFull())
			{
				break;
			}
			bool isOpen = note.FretMask == (ushort)Note.FretFlags.Open;
			noteObjects[activeNoteCount].SetActive(!modChartActive);
			// When BaseMenu.upsideDown is set, each head has a 1 in 33 chance (Range(0, 33) gives
			// 0 to 32) of being placed at a random lane 0 to 4 and a random depth inside the
			// window.
			if (BaseMenu.upsideDown && UnityEngine.Random.Range(0, 33) == 23)
			{
				position.x = firstNoteXPos + laneSpacing * UnityEngine.Random.Range(0, 5);
				position.y = 0f;
				position.z = UnityEngine.Random.Range(windowStart, windowEnd);
			}
			else
			{
				// Open heads sit centred at x = 0; fretted heads use the same lane spacing as
				// their trails.
				position.x = (isOpen ? 0f : (firstNoteXPos + laneSpacing * lane));
				position.y = 0f;
				position.z = zPosition;
			}
			noteRenderers[activeNoteCount].SetPositions(position, lane, note, basePlayer.IsStarPowerEnabled, false);
			activeNoteCount++;
		}
	}
}
