using StrikeCore;
using UnityEngine;

public class GHLNoteRenderer : GuitarNoteRenderer
{
	protected override void CreateNotePool()
	{
		base.CreateNotePool();
	}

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
		scrollOffset += Time.deltaTime * (float)((NumericGameSetting<int>)basePlayer.Input.Profile.noteSpeed).CurrentValue * ((!gameManager.IsPaused) ? 1f : 0f);
		Vector3 pos = Vector3.zero;
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		while (true)
		{
			if (num2 >= NotePoolSize)
			{
				break;
			}
			int num4 = noteCursor + num;
			if ((num4 >= basePlayer.Notes.Count))
			{
				break;
			}
			Note noteStrumming = basePlayer.Notes[num4];
			if (noteStrumming.Time - gameManager.TimeInGreenNotes > timeScale)
			{
				break;
			}
			float num5 = ColorConverter.CalcNoteYPosition(noteStrumming.Time, gameManager.TimeInGreenNotes, timeOffset, noteSpeed);
			float num6 = noteStrumming.Length * noteSpeed;
			if (num == 0 && noteStrumming.Time + noteStrumming.Length < visibleStart)
			{
				noteCursor++;
				continue;
			}
			if (noteStrumming.WasHit && !noteStrumming.IsReleased)
			{
				num++;
				continue;
			}
			if (!noteStrumming.WasHit)
			{
				ushort noteFlag = noteStrumming.FretMask;
				ushort laneMask = (ushort)ChartProcessor.ToLaneMask(noteFlag);
				for (int i = 0; i < 4; i++)
				{
					if ((laneMask & (1 << i)) == 0)
					{
						continue;
					}
					if (!noteStrumming.WasHit && !noteStrumming.IsSlave)
					{
						pos.z = num5;
						noteObjects[num2].SetActive(!modChartActive);
						if (noteFlag == 64)
						{
							pos.x = 0f;
						}
						else
						{
							pos.x = firstNoteXPos + laneSpacing * (float)i;
						}
						noteRenderers[num2].SetPositions(pos, i, noteStrumming, basePlayer.IsStarPowerEnabled, basePlayer.Input.Profile.leftyFlip.GetBoolValue);
						num2++;
					}
					if (noteStrumming.Length > 0f)
					{
						GameObject sustainObject = SustainObjects[num3];
						SpriteRenderer spriteRenderer = SustainBodyRenderers[num3];
						SustainCapRenderers[num3].enabled = false;
						sustainObject.SetActive(!modChartActive);
						float xPosition = 0f;
						if (noteFlag != 64)
						{
							xPosition = firstNoteXPos + laneSpacing * (float)i;
						}
						sustainObject.transform.localPosition = new Vector3(xPosition, 0f, num5);
						spriteRenderer.sortingOrder = -100;
						SustainCapRenderers[num3].sortingOrder = 0;
						if (noteStrumming.IsReleased)
						{
							spriteRenderer.color = Color.white;
							spriteRenderer.sprite = Sustains[2];
						}
						else
						{
							if (basePlayer.IsStarPowerEnabled)
							{
								spriteRenderer.color = ColorPalette.SixFretGuitarSustainSpActive;
							}
							else
							{
								spriteRenderer.color = ColorPalette.SixFretSustainColors[i];
							}
							if (noteStrumming.IsExtendedSustain)
							{
								spriteRenderer.sprite = Sustains[1];
							}
							else
							{
								spriteRenderer.sprite = Sustains[0];
							}
						}
						spriteRenderer.GetPropertyBlock(PropertyBlock);
						PropertyBlock.SetFloat(TailLengthId, num6);
						spriteRenderer.SetPropertyBlock(PropertyBlock);
						num3++;
					}
				}
			}
			num++;
		}
		if (notes != null)
		{
			foreach (Note currentStarPowerStrumming in notes)
			{
				float num6 = ((!gameManager.IsPaused) ? currentStarPowerStrumming.Length : (currentStarPowerStrumming.EndTime - (float)gameManager.TimeInGreenNotes)) * noteSpeed;
				byte whiteLanes = (byte)(currentStarPowerStrumming.FretMask >> 3);
				byte blackLanes = (byte)(currentStarPowerStrumming.FretMask & 7);
				byte lanes = (byte)(whiteLanes | blackLanes);
				for (int j = 0; j < 4; j++)
				{
					if ((lanes & (1 << j)) == 0)
					{
						continue;
					}
					GameObject sustainObject = SustainObjects[num3];
					SpriteRenderer spriteRenderer2 = SustainBodyRenderers[num3];
					spriteRenderer2.sprite = Sustains[3];
					SpriteRenderer spriteRenderer3 = SustainCapRenderers[num3];
					spriteRenderer3.enabled = true;
					sustainObject.SetActive(value: true);
					float xPosition = firstNoteXPos + laneSpacing * (float)j;
					if (j == 3)
					{
						xPosition = 0f;
					}
					sustainObject.transform.localPosition = new Vector3(xPosition, 0f, timeOffset);
					if (basePlayer.IsStarPowerEnabled || (currentStarPowerStrumming.IsHopo() && ((BaseGuitarPlayer)basePlayer).StringChangeTimer > 0f))
					{
						spriteRenderer2.color = ColorPalette.SixFretGuitarSustainSpActive;
					}
					else
					{
						spriteRenderer2.color = ColorPalette.SixFretSustainColors[j];
					}
					spriteRenderer2.sortingOrder = -27001;
					spriteRenderer3.sortingOrder = -27000;
					spriteRenderer3.color = spriteRenderer2.color;
					int channel = ChannelMapper.GetStarPowerSideForNumber(((lanes & 8) != 0) ? 1 : j, basePlayer.Input.starPowerType);
					float strumAxis = (basePlayer as BaseGuitarPlayer).StrumAxis;
					if (IsGamepadMode)
					{
						strumAxis = Mathf.Abs(strumAxis);
					}
					ControllerLights.ChangeNotifier.ChangeMaterialByID(channel, strumAxis);
					spriteRenderer3.GetPropertyBlock(PropertyBlock);
					PropertyBlock.SetVector(SustainPropertiesId, new Vector4(channel, num6, scrollOffset, (ControllerLights.ChangeNotifier.redSideRow + ControllerLights.ChangeNotifier.redFlippedSideRow) / 1024f));
					PropertyBlock.SetVector(UvPropertiesId, TailUvRect);
					spriteRenderer3.SetPropertyBlock(PropertyBlock);
					spriteRenderer2.GetPropertyBlock(PropertyBlock);
					PropertyBlock.SetFloat(TailLengthId, num6);
					spriteRenderer2.SetPropertyBlock(PropertyBlock);
					num3++;
				}
			}
		}
		HideUnusedNotes(noteObjects, num2);
		HideUnusedNotes(SustainObjects, num3);
	}
}
