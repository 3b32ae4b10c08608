/*
 * Renders a scrolling guitar highway whose notes carry a bit mask of fret flags, folding pairs of
 * flags onto three shared lanes plus a fourth lane for flag 64. Each frame, Update walks the
 * player's note list from a persistent cursor and places pooled note and sustain objects for notes
 * inside the visible time window. It then draws held sustains from a separate collection, with
 * controller-light channel data, and hides any pooled objects left unused. Start must run before
 * Update because the shared MaterialPropertyBlock is created there.
 */
using StrikeCore;
using UnityEngine;

public class GHLNoteRenderer : GuitarNoteRenderer
{
	protected override void CreateNotePool()
	{
		base.CreateNotePool();
	}

	/// <summary>
	/// Flags 1 and 8 share lane 0, flags 2 and 16 share lane 1, flags 4 and 32 share lane 2, and
	/// flag 64 has lane 3. Any other value, including combined masks such as 3, gives -1.
	/// </summary>
	protected override int GetLane(ushort flag)
	{
		switch (flag)
		{
		case 1:
		case 8:
			return 0;
		case 2:
		case 16:
			return 1;
		case 4:
		case 32:
			return 2;
		case 64:
			return 3;
		default:
			return -1;
		}
	}

	/// <summary>
	/// Flag 64 and any combined mask fall through to white.
	/// </summary>
	protected override Color GetNoteColor(ushort flag)
	{
		switch (flag)
		{
		case 8:
			return ColorPalette.SixFretGuitarNoteWhiteLeft;
		case 16:
			return ColorPalette.SixFretGuitarNoteWhiteMiddle;
		case 32:
			return ColorPalette.SixFretGuitarNoteWhiteRight;
		case 1:
			return ColorPalette.SixFretGuitarNoteBlackLeft;
		case 2:
			return ColorPalette.SixFretGuitarNoteBlackMiddle;
		case 4:
			return ColorPalette.SixFretGuitarNoteBlackRight;
		default:
			return Color.white;
		}
	}

	protected override void Start()
	{
		base.Start();
		PropertyBlock = new MaterialPropertyBlock();
	}

	protected override void Update()
	{
		if (basePlayer.Notes == null)
		{
			return;
		}
		UpdateVisibleBounds();
		// Frame time is multiplied by the profile note speed and by zero while paused, so the
		// scroll freezes during a pause.
		scrollOffset += Time.deltaTime * (float)((NumericGameSetting<int>)basePlayer.Input.Profile.noteSpeed).CurrentValue * ((!gameManager.IsPaused) ? 1f : 0f);
		Vector3 pos = Vector3.zero;
		int offset = 0;
		int activeNoteCount = 0;
		int activeSustainCount = 0;
		while (true)
		{
			// Once the pool is full, later notes in a dense window are not drawn this frame.
			if (activeNoteCount >= NotePoolSize)
			{
				break;
			}
			int noteIndex = noteCursor + offset;
			if ((noteIndex >= basePlayer.Notes.Count))
			{
				break;
			}
			Note note = basePlayer.Notes[noteIndex];
			// The note list is taken as sorted by time, so the first note more than timeScale
			// ahead ends the walk.
			if (note.Time - gameManager.TimeInGreenNotes > timeScale)
			{
				break;
			}
			float zPosition = ColorConverter.CalcNoteYPosition(note.Time, gameManager.TimeInGreenNotes, timeOffset, noteSpeed);
			float sustainLength = note.Length * noteSpeed;
			// Only the note at the cursor advances noteCursor, and only once its whole tail has
			// passed visibleStart. For example, a note at 2.0 with length 0.5 is dropped once
			// visibleStart exceeds 2.5.
			if (offset == 0 && note.Time + note.Length < visibleStart)
			{
				noteCursor++;
				continue;
			}
			// Notes still being held are skipped here, and their tails are drawn in the loop over
			// notes below.
			if (note.WasHit && !note.IsReleased)
			{
				offset++;
				continue;
			}
			if (!note.WasHit)
			{
				ushort noteFlag = note.FretMask;
				ushort laneMask = (ushort)ChartProcessor.ToLaneMask(noteFlag);
				// Each set bit of the lane mask uses its own note slot and sustain slot, so a
				// chord fills several pool entries.
				for (int i = 0; i < 4; i++)
				{
					if ((laneMask & (1 << i)) == 0)
					{
						continue;
					}
					if (!note.WasHit && !note.IsSlave)
					{
						pos.z = zPosition;
						noteObjects[activeNoteCount].SetActive(!modChartActive);
						if (noteFlag == (ushort)Note.FretFlags.Open)
						{
							pos.x = 0f;
						}
						else
						{
							pos.x = firstNoteXPos + laneSpacing * (float)i;
						}
						noteRenderers[activeNoteCount].SetPositions(pos, i, note, basePlayer.IsStarPowerEnabled, basePlayer.Input.Profile.leftyFlip.GetBoolValue);
						activeNoteCount++;
					}
					if (note.Length > 0f)
					{
						GameObject sustainObject = SustainObjects[activeSustainCount];
						SpriteRenderer bodyRenderer = SustainBodyRenderers[activeSustainCount];
						SustainCapRenderers[activeSustainCount].enabled = false;
						sustainObject.SetActive(!modChartActive);
						float xPosition = 0f;
						if (noteFlag != (ushort)Note.FretFlags.Open)
						{
							xPosition = firstNoteXPos + laneSpacing * (float)i;
						}
						sustainObject.transform.localPosition = new Vector3(xPosition, 0f, zPosition);
						bodyRenderer.sortingOrder = -100;
						SustainCapRenderers[activeSustainCount].sortingOrder = 0;
						// Released tails use sprite 2 in white. Other tails take the star power or
						// lane colour, and extended sustains use sprite 1.
						if (note.IsReleased)
						{
							bodyRenderer.color = Color.white;
							bodyRenderer.sprite = Sustains[2];
						}
						else
						{
							if (basePlayer.IsStarPowerEnabled)
							{
								bodyRenderer.color = ColorPalette.SixFretGuitarSustainSpActive;
							}
							else
							{
								bodyRenderer.color = ColorPalette.SixFretSustainColors[i];
							}
							if (note.IsExtendedSustain)
							{
								bodyRenderer.sprite = Sustains[1];
							}
							else
							{
								bodyRenderer.sprite = Sustains[0];
							}
						}
						// The block is read back first so that other properties on the renderer
						// survive when the tail length is set.
						bodyRenderer.GetPropertyBlock(PropertyBlock);
						PropertyBlock.SetFloat(TailLengthId, sustainLength);
						bodyRenderer.SetPropertyBlock(PropertyBlock);
						activeSustainCount++;
					}
				}
			}
			offset++;
		}
		if (notes != null)
		{
			foreach (Note note in notes)
			{
				// While paused, the tail shows only the time remaining, so EndTime 5.0 at time 4.2
				// gives 0.8 times noteSpeed.
				float sustainLength = ((!gameManager.IsPaused) ? note.Length : (note.EndTime - (float)gameManager.TimeInGreenNotes)) * noteSpeed;
				// The upper three flags shift onto the lower three bits, so both flags of a side
				// share bit j, and flag 64 becomes bit 3.
				byte whiteLanes = (byte)(note.FretMask >> 3);
				byte blackLanes = (byte)(note.FretMask & 7);
				byte lanes = (byte)(whiteLanes | blackLanes);
				for (int j = 0; j < 4; j++)
				{
					if ((lanes & (1 << j)) == 0)
					{
						continue;
					}
					GameObject sustainObject = SustainObjects[activeSustainCount];
					SpriteRenderer bodyRenderer = SustainBodyRenderers[activeSustainCount];
					bodyRenderer.sprite = Sustains[3];
					SpriteRenderer capRenderer = SustainCapRenderers[activeSustainCount];
					capRenderer.enabled = true;
					sustainObject.SetActive(value: true);
					float xPosition = firstNoteXPos + laneSpacing * (float)j;
					if (j == 3)
					{
						xPosition = 0f;
					}
					// Held tails are anchored at timeOffset rather than at the note's own time
					// position.
					sustainObject.transform.localPosition = new Vector3(xPosition, 0f, timeOffset);
					if (basePlayer.IsStarPowerEnabled || (note.IsHopo() && ((BaseGuitarPlayer)basePlayer).StringChangeTimer > 0f))
					{
						bodyRenderer.color = ColorPalette.SixFretGuitarSustainSpActive;
					}
					else
					{
						bodyRenderer.color = ColorPalette.SixFretSustainColors[j];
					}
					bodyRenderer.sortingOrder = -27001;
					capRenderer.sortingOrder = -27000;
					capRenderer.color = bodyRenderer.color;
					// If bit 3 is set, every lane of the note uses number 1 instead of j for its
					// channel.
					int channel = ChannelMapper.GetStarPowerSideForNumber(((lanes & 8) != 0) ? 1 : j, basePlayer.Input.starPowerType);
					float strumAxis = (basePlayer as BaseGuitarPlayer).StrumAxis;
					if (IsGamepadMode)
					{
						strumAxis = Mathf.Abs(strumAxis);
					}
					ControllerLights.ChangeNotifier.ChangeMaterialByID(channel, strumAxis);
					capRenderer.GetPropertyBlock(PropertyBlock);
					// The vector packs the channel, tail length, scroll offset and the two summed
					// rows divided by 1024.
					PropertyBlock.SetVector(SustainPropertiesId, new Vector4(channel, sustainLength, scrollOffset, (ControllerLights.ChangeNotifier.redSideRow + ControllerLights.ChangeNotifier.redFlippedSideRow) / 1024f));
					PropertyBlock.SetVector(UvPropertiesId, TailUvRect);
					capRenderer.SetPropertyBlock(PropertyBlock);
					bodyRenderer.GetPropertyBlock(PropertyBlock);
					PropertyBlock.SetFloat(TailLengthId, sustainLength);
					bodyRenderer.SetPropertyBlock(PropertyBlock);
					activeSustainCount++;
				}
			}
		}
		// Pool slots beyond this frame's counts are hidden, so objects used in the previous frame
		// do not linger.
		HideUnusedNotes(noteObjects, activeNoteCount);
		HideUnusedNotes(SustainObjects, activeSustainCount);
	}
}
